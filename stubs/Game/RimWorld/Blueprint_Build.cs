// Stand-in for the host game's Blueprint_Build: a placed plan to build a def of a stuff.
using Verse;

namespace RimWorld
{
    public partial class Blueprint_Build : ThingWithComps
    {
        public BuildableDef thingToBuild;
        public ThingDef stuffToUse;
    }
}
