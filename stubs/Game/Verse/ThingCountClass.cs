// Stand-in for the host game's ThingCountClass: a thing and a count of it.
namespace Verse
{
    public partial class ThingCountClass
    {
        public Thing thing;
        public int Count;
        public ThingCountClass() { }
        public ThingCountClass(Thing thing, int count) { this.thing = thing; Count = count; }
    }
}
