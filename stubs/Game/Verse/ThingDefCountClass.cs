// Stand-in for the host game's def-and-count pair (ThingDefCountClass).
namespace Verse
{
    public partial class ThingDefCountClass
    {
        public ThingDef thingDef;
        public int count = 1;
        public ThingDefCountClass() { }
        public ThingDefCountClass(ThingDef thingDef, int count) { this.thingDef = thingDef; this.count = count; }
    }
}
