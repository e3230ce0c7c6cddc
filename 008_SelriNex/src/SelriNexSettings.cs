using System.Collections.Generic;
using Verse;

namespace SelriNex
{
    /// <summary>
    /// The filter settings: a strength and an on/off switch per layer (base, season, weather), and one
    /// FilterSet per key ("NoWeather", the four season keys, each weather defName).
    /// </summary>
    public class SelriNexSettings : ModSettings
    {
        public float BaseFactor;
        public float SeasonFactor;
        public float WeatherFactor;
        public bool ifMainGlobal;
        public bool ifSeasonGlobal;
        public bool ifWeatherGlobal;
        public List<FilterSet> SettingList;

        public SelriNexSettings()
        {
            Init();
        }

        /// <summary>
        /// Restores the defaults: full strength, every layer on, no rows (the settings window recreates
        /// its rows with their default filters).
        /// </summary>
        public void Init()
        {
            BaseFactor = 1f;
            SeasonFactor = 1f;
            WeatherFactor = 1f;
            ifMainGlobal = true;
            ifSeasonGlobal = true;
            ifWeatherGlobal = true;
            SettingList = new List<FilterSet>();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref BaseFactor, "BaseFactor", 1f);
            Scribe_Values.Look(ref SeasonFactor, "SeasonFactor", 1f);
            Scribe_Values.Look(ref WeatherFactor, "WeatherFactor", 1f);
            Scribe_Values.Look(ref ifMainGlobal, "ifMainGlobal", true);
            Scribe_Values.Look(ref ifSeasonGlobal, "ifSeasonGlobal", true);
            Scribe_Values.Look(ref ifWeatherGlobal, "ifWeatherGlobal", true);
            Scribe_Collections.Look(ref SettingList, "SettingList", LookMode.Deep);
            if (SettingList == null) SettingList = new List<FilterSet>();
        }
    }

    /// <summary>
    /// One settings row: its key (weather defName, season key or "NoWeather"), whether it is on, and its
    /// filter: "OGIFDefaultFilter" (no change), "OGIFCustomFilter" (the Custom values) or an OgIFFilterDef's defName.
    /// </summary>
    public class FilterSet : IExposable
    {
        public string Weather;
        public bool enable;
        private string filter;
        public float CustomTemperature = 0f;
        public float CustomHueShift = 0f;
        public float CustomSaturation = 1f;
        public float CustomContrast = 1f;
        public float CustomBrightness = 1f;
        public float CustomGamma = 1f;

        public string Filter
        {
            get => filter;
            set => filter = value;
        }

        public FilterSet()
        {
        }

        public FilterSet(string weather, bool enable, string filter)
        {
            Weather = weather;
            this.enable = enable;
            this.filter = filter;
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref Weather, "Weather");
            Scribe_Values.Look(ref enable, "enable");
            Scribe_Values.Look(ref filter, "Filter", "OGIFDefaultFilter");
            Scribe_Values.Look(ref CustomTemperature, "CustomTemperature", 0f);
            Scribe_Values.Look(ref CustomHueShift, "CustomHueShift", 0f);
            Scribe_Values.Look(ref CustomSaturation, "CustomSaturation", 1f);
            Scribe_Values.Look(ref CustomContrast, "CustomContrast", 1f);
            Scribe_Values.Look(ref CustomBrightness, "CustomBrightness", 1f);
            Scribe_Values.Look(ref CustomGamma, "CustomGamma", 1f);
        }
    }

    /// <summary>A named filter the settings rows can pick: its colour grading values.</summary>
    public class OgIFFilterDef : Def
    {
        public float temperature = 0f;
        public float hueShift = 0f;
        public float saturation = 1f;
        public float contrast = 1f;
        public float brightness = 1f;
        public float gamma = 1f;
    }
}
