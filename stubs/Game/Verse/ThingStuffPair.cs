// Stand-in for the host game's def-and-material pairs (ThingStuffPair): each def, with every stuff when it is made from stuff.
using System;
using System.Collections.Generic;

namespace Verse
{
    public partial struct ThingStuffPair
    {
        public ThingDef thing;
        public ThingDef stuff;
        public ThingStuffPair(ThingDef thing, ThingDef stuff) { this.thing = thing; this.stuff = stuff; }
        public static List<ThingStuffPair> AllWith(Predicate<ThingDef> thingValidator)
        {
            List<ThingStuffPair> list = new List<ThingStuffPair>();
            foreach (ThingDef d in DefDatabase<ThingDef>.AllDefs)
            {
                if (!thingValidator(d)) continue;
                if (!d.MadeFromStuff) { list.Add(new ThingStuffPair(d, null)); continue; }
                foreach (ThingDef s in DefDatabase<ThingDef>.AllDefs) if (s.IsStuff) list.Add(new ThingStuffPair(d, s));
            }
            return list;
        }
    }
}
