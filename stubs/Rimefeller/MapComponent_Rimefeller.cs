// Stand-in for the refinery mod's map net (Rimefeller.MapComponent_Rimefeller): the consoles on the map.
using System.Linq;
using Verse;

namespace Rimefeller
{
    public class MapComponent_Rimefeller : MapComponent
    {
        public MapComponent_Rimefeller(Map map) : base(map) { }
        public Building_RefineryConsole Console => map.listerThings.AllThings.OfType<Building_RefineryConsole>().FirstOrDefault();
        public bool MannedConsole => map.listerThings.AllThings.OfType<Building_RefineryConsole>().Any(c => c.Manned);
    }
}
