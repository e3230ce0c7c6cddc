// Stand-in for the host game's factions (Faction, FactionDef, FactionManager) and the core DefOfs the host itself uses.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class FactionDef : Def
    {
        public bool isPlayer;
    }

    public partial class Faction : ILoadReferenceable
    {
        private static int nextId;
        public FactionDef def;
        public int loadID = nextId++;
        public string Name;
        public bool IsPlayer => def != null && def.isPlayer;
        public static Faction OfPlayer => Find.FactionManager.AllFactionsListForReading.First(f => f.IsPlayer);
        public string GetUniqueLoadID() => "Faction_" + loadID;
        public override string ToString() => Name;
    }

    public partial class FactionManager
    {
        private readonly List<Faction> allFactions = new List<Faction>();
        public List<Faction> AllFactionsListForReading => allFactions;
        public IEnumerable<Faction> AllFactions => allFactions;
        public Faction OfPlayer => allFactions.First(f => f.IsPlayer);
        public void Add(Faction f) => allFactions.Add(f);
    }

    [DefOf]
    public static partial class FactionDefOf
    {
        public static FactionDef PlayerColony;
    }

    [DefOf]
    public static partial class ThingDefOf
    {
        public static ThingDef Human;
    }

    [DefOf]
    public static partial class PawnKindDefOf
    {
        public static PawnKindDef Colonist;
    }

    [DefOf]
    public static partial class StatDefOf
    {
        public static StatDef MaxHitPoints;
    }
}
