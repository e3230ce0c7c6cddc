// Stand-in for the host game's factions (Faction, FactionDef, FactionManager) and the core DefOfs the host itself uses.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public class FactionDef : Def
    {
        public bool isPlayer;
    }

    public class Faction : ILoadReferenceable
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

    public class FactionManager
    {
        private readonly List<Faction> allFactions = new List<Faction>();
        public List<Faction> AllFactionsListForReading => allFactions;
        public IEnumerable<Faction> AllFactions => allFactions;
        public Faction OfPlayer => allFactions.First(f => f.IsPlayer);
        public void Add(Faction f) => allFactions.Add(f);
    }

    [DefOf]
    public static class FactionDefOf
    {
        public static FactionDef PlayerColony;
    }

    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef Human;
    }

    [DefOf]
    public static class PawnKindDefOf
    {
        public static PawnKindDef Colonist;
    }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef MaxHitPoints;
    }
}
