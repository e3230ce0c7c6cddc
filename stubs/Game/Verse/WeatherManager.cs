// Stand-in for the host game's map weather (WeatherManager): the map's current weather, clear at the start.
using RimWorld;

namespace Verse
{
    public partial class WeatherManager
    {
        public Map map;
        public WeatherDef curWeather = DefDatabase<WeatherDef>.GetNamedSilentFail("Clear");
        public WeatherManager(Map map) { this.map = map; }
    }
}
