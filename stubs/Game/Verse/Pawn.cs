// Stand-in for the host game's pawns (Pawn, Name) and the host's plain way to make one.
using System.Collections.Generic;
using RimWorld;

namespace Verse
{
    public abstract partial class Name : IExposable
    {
        public abstract string ToStringShort { get; }
        public abstract string ToStringFull { get; }
        public virtual void ExposeData() { }
        public override string ToString() => ToStringShort;
    }

    public partial class NameSingle : Name
    {
        private string nameInt;
        public NameSingle(string name) { nameInt = name; }
        public NameSingle() { }
        public string Name => nameInt;
        public override string ToStringShort => nameInt;
        public override string ToStringFull => nameInt;
        public override void ExposeData() => Scribe_Values.Look(ref nameInt, "name");
    }

    public partial class Pawn : ThingWithComps
    {
        public Name Name;
        public PawnKindDef kindDef;
        public override string LabelNoCount => Name?.ToStringShort ?? kindDef?.label ?? base.LabelNoCount;
        public override string LabelShort => Name?.ToStringShort ?? LabelNoCount;
        public bool IsColonist => Faction != null && Faction.IsPlayer;
        public bool RaceProps_Humanlike => true;
    }

    public partial class PawnKindDef : Def
    {
        public ThingDef race;
    }

    public static partial class PawnMaker
    {
        /// <summary>A colonist of the player's faction with the given name, of the core Human def.</summary>
        public static Pawn Colonist(string name)
        {
            Pawn p = (Pawn)ThingMaker.MakeThing(ThingDefOf.Human);
            p.Name = new NameSingle(name);
            p.InitTrackers();
            p.kindDef = PawnKindDefOf.Colonist;
            p.SetFaction(Faction.OfPlayer);
            return p;
        }
    }
}
