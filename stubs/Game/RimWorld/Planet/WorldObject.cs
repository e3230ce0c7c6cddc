// Stand-in for the host game's world objects (WorldObject, MapParent, Settlement) and SettlementUtility.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld.Planet
{
    public partial class WorldObject : ILoadReferenceable
    {
        private static int nextId;
        /// <summary>
        /// IDs come from a static counter here, not the game's unique ID manager, so they restart
        /// each run.
        /// </summary>
        public int ID = nextId++;
        public int Tile;
        public string Label;
        private Faction factionInt;
        public Faction Faction => factionInt;
        public virtual void SetFaction(Faction newFaction) { factionInt = newFaction; }
        public string GetUniqueLoadID() => "WorldObject_" + ID;
    }

    public partial class MapParent : WorldObject
    {
        public Map Map;
        public bool HasMap => Map != null;
    }

    public partial class Settlement : MapParent
    {
        /// <summary>
        /// This yields no options here, unlike the game's settlements.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual System.Collections.Generic.IEnumerable<FloatMenuOption> GetFloatMenuOptions(Caravan caravan) { yield break; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual System.Collections.Generic.IEnumerable<Gizmo> GetCaravanGizmos(Caravan caravan) { yield break; }
    }

    public static partial class SettlementUtility
    {
        /// <summary>Attacking a faction's settlement turns that faction hostile to the player.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AffectRelationsOnAttacked(MapParent mapParent, ref TaggedString letterText)
        {
            Faction f = mapParent.Faction;
            if (f == null || f.IsPlayer || f.HostileTo(Faction.OfPlayer)) return;
            f.TryAffectGoodwillWith(Faction.OfPlayer, -100 - f.GoodwillWith(Faction.OfPlayer), false, false);
            letterText += "\\n\\n" + "RelationsWith".Translate(f.Name) + ": " + "Hostile".Translate();
        }
    }
}
