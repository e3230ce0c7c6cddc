using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace SelriNex
{
    /// <summary>
    /// The camera's colour filter. It keeps a material of ShaderLoader.FilterShader whose values come from
    /// the settings rows for the map: the base row ("NoWeather"), the season's row and the weather's row,
    /// each used when its layer switch and the row are on, scaled by the layer's factor.
    /// </summary>
    public class SelriNex : MonoBehaviour
    {
        public Material material;

        private readonly Dictionary<string, FilterSet> sets = new Dictionary<string, FilterSet>();

        /// <summary>Re-reads the settings rows; as in the settings window, the first row of a key wins.</summary>
        public void updateCache()
        {
            sets.Clear();
            foreach (FilterSet set in SelriNexMod.settings.SettingList)
            {
                if (!sets.ContainsKey(set.Weather))
                {
                    sets[set.Weather] = set;
                }
            }
        }

        /// <summary>Sets the filter material's values for the map's season and current weather.</summary>
        public void updateFilter(Map map)
        {
            ShaderLoader.Load();
            if (ShaderLoader.FilterShader == null || map == null)
            {
                return;
            }
            if (material == null)
            {
                material = new Material(ShaderLoader.FilterShader);
            }

            SelriNexSettings settings = SelriNexMod.settings;
            float temperature = 0f, hueShift = 0f, saturation = 1f, contrast = 1f, brightness = 1f, gamma = 1f;
            void Add(bool layerOn, string key, float factor)
            {
                if (!layerOn || key == null || !sets.TryGetValue(key, out FilterSet set) || !set.enable)
                {
                    return;
                }
                OgIFFilterDef def = DefDatabase<OgIFFilterDef>.GetNamedSilentFail(set.Filter);
                if (set.Filter == "OGIFCustomFilter")
                {
                    def = new OgIFFilterDef { temperature = set.CustomTemperature, hueShift = set.CustomHueShift, saturation = set.CustomSaturation, contrast = set.CustomContrast, brightness = set.CustomBrightness, gamma = set.CustomGamma };
                }
                if (def == null)
                {
                    // "OGIFDefaultFilter" (or an unknown def) changes nothing.
                    return;
                }
                temperature += def.temperature * factor;
                hueShift += def.hueShift * factor;
                saturation *= Mathf.LerpUnclamped(1f, def.saturation, factor);
                contrast *= Mathf.LerpUnclamped(1f, def.contrast, factor);
                brightness *= Mathf.LerpUnclamped(1f, def.brightness, factor);
                gamma *= Mathf.LerpUnclamped(1f, def.gamma, factor);
            }
            Add(settings.ifMainGlobal, "NoWeather", settings.BaseFactor);
            Add(settings.ifSeasonGlobal, SeasonKey(GenLocalDate.Season(map)), settings.SeasonFactor);
            Add(settings.ifWeatherGlobal, map.weatherManager.curWeather?.defName, settings.WeatherFactor);

            material.SetFloat("_Temperature", temperature);
            material.SetFloat("_HueShift", hueShift);
            material.SetFloat("_Saturation", saturation);
            material.SetFloat("_Contrast", contrast);
            material.SetFloat("_Brightness", brightness);
            material.SetFloat("_Gamma", Mathf.Max(gamma, 0.01f));
        }

        /// <summary>Each frame the filter follows the current map's season and weather.</summary>
        private void Update()
        {
            if (Current.ProgramState == ProgramState.Playing)
            {
                updateCache();
                updateFilter(Find.CurrentMap);
            }
        }

        /// <summary>Renders the camera's image through the filter material (as it is until the shader has loaded).</summary>
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (material != null)
            {
                Graphics.Blit(source, destination, material);
            }
            else
            {
                Graphics.Blit(source, destination);
            }
        }

        private static string SeasonKey(Season season)
        {
            switch (season)
            {
                case Season.Spring:
                    return "SeasonSpring";
                case Season.Summer:
                case Season.PermanentSummer:
                    return "SeasonSummer";
                case Season.Fall:
                    return "SeasonFall";
                case Season.Winter:
                case Season.PermanentWinter:
                    return "SeasonWinter";
                default:
                    return null;
            }
        }
    }
}
