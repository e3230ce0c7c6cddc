// Stand-in for the host game's GenConstruct: places a blueprint (the def's blueprintDef) for a build.
using Verse;

namespace RimWorld
{
    public static partial class GenConstruct
    {
        /// <summary>
        /// sendBPSpawnedSignal is ignored here; RimWorld sends a quest signal with it.
        /// </summary>
        public static Blueprint_Build PlaceBlueprintForBuild(BuildableDef sourceDef, IntVec3 center, Map map, Rot4 rotation, Faction faction, ThingDef stuff, Precept_ThingStyle styleSource = null, ThingStyleDef styleDef = null, bool sendBPSpawnedSignal = true)
        {
            Blueprint_Build bp = (Blueprint_Build)ThingMaker.MakeThing(sourceDef.blueprintDef);
            bp.thingToBuild = sourceDef;
            bp.stuffToUse = stuff;
            bp.StyleSourcePrecept = styleSource;
            bp.StyleDef = styleDef;
            bp.SetFaction(faction);
            GenSpawn.Spawn(bp, center, map, rotation);
            return bp;
        }
    }
}
