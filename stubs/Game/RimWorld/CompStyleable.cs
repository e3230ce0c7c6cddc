// Stand-in for the host game's CompStyleable: the style of a styleable thing.
using Verse;

namespace RimWorld
{
    public partial class CompStyleable : ThingComp
    {
        public ThingStyleDef styleDef;
        public Precept_ThingStyle SourcePrecept { get; set; }
    }
}
