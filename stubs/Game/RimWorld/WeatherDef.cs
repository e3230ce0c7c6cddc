// Stand-in for the host game's weathers (WeatherDef): its rates and its daytime sky colours.
using Verse;

namespace RimWorld
{
    public partial class WeatherDef : Def
    {
        public float rainRate;
        public float snowRate;
        public float sandRate;
        public SkyColorSet skyColorsDay;
    }
}
