// Stand-in for the host game's map weather (WeatherManager): the map's current and last weather, clear at the start, with no transition between them.
using RimWorld;

namespace Verse
{
    public partial class WeatherManager
    {
        public Map map;
        public WeatherDef curWeather = DefDatabase<WeatherDef>.GetNamedSilentFail("Clear");
        public WeatherDef lastWeather = DefDatabase<WeatherDef>.GetNamedSilentFail("Clear");
        public float TransitionLerpFactor => 1f;
        public WeatherManager(Map map) { this.map = map; }
    }
}
