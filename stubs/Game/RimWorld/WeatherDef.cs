// Stand-in for the host game's weathers (WeatherDef): its rates, its daytime sky colours and its worker's sky.
using Verse;

namespace RimWorld
{
    public partial class WeatherDef : Def
    {
        public float rainRate;
        public float snowRate;
        public float sandRate;
        public SkyColorSet skyColorsDay;
        private WeatherWorker worker;
        public WeatherWorker Worker => worker ??= new WeatherWorker();
    }

    public partial class WeatherWorker
    {
        /// <summary>The weather's own sky: the map's plain sky, which here holds no condition's tint.</summary>
        public SkyTarget CurSkyTarget(Map map) => map.skyManager.CurSky;
    }
}
