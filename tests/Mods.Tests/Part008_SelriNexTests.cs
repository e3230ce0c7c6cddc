/*
 * The SelriNex immersive filter is tested through its settings window, slider rounding and reset,
 * saved settings, default rows built per weather, the camera filter's shader values and shader
 * bundle loading. The settings are static and shared, so the constructor records the map's weather
 * and calls Init, and Dispose closes leftover windows, restores the weather and calls Init again.
 * Rows are keyed by weather defName, and there are five extra keys: NoWeather and four seasons.
 * Several tests draw the window only for its side effects on the settings.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using SelriNex;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part008_SelriNexTests : IDisposable
    {
        private readonly HostFixture host;
        /// <summary>
        /// This is the mod's static settings object, not a copy; every test changes it, so Init
        /// runs both before and after each test.
        /// </summary>
        private readonly SelriNexSettings settings = SelriNexMod.settings;
        private readonly WeatherDef weatherBefore;

        public Part008_SelriNexTests(HostFixture host)
        {
            this.host = host;
            // The weather is saved so Dispose can put it back after tests that switch the map to
            // Rain, Clear or Fog.
            weatherBefore = host.Map.weatherManager.curWeather;
            settings.Init();
        }

        public void Dispose()
        {
            // Closing any float menu or settings dialog left open keeps one test's windows out of
            // the next test's window stack.
            Find.WindowStack.TryRemove(typeof(FloatMenu));
            Find.WindowStack.TryRemove(typeof(Dialog_ModSettings));
            host.Map.weatherManager.curWeather = weatherBefore;
            settings.Init();
        }

        /// <summary>
        /// Drawing the dialog also fills in missing rows and rounds the factors, which is why some
        /// tests call this without using the result.
        /// </summary>
        private Dialog_ModSettings Window() => HostFixture.Draw(new Dialog_ModSettings(host.ModOf<SelriNexMod>()));
        /// <summary>
        /// First throws if no row has the key, so a missing row fails the test here.
        /// </summary>
        private FilterSet Row(string key) => settings.SettingList.First(f => f.Weather == key);

        [Fact]
        public void J1_SettingsWindowTogglesLayersAndPicksCustomFilter()
        {
            Dialog_ModSettings window = Window();
            Assert.NotNull(GUIRecord.Find("OgIF"));
            Assert.NotNull(GUIRecord.Find("OgIFBaseFactor: 1.00"));
            Assert.NotNull(GUIRecord.Find("SeasonWinter OgIFEnabled"));
            Assert.NotNull(GUIRecord.Find("rain [Rain] OgIFEnabled"));

            HostFixture.Click(window, "OgIFWeatherGlobal");
            // The click flips the weather-global flag, which is on after Init, to off.
            Assert.False(settings.ifWeatherGlobal);

            // The row is enabled and the window redrawn before clicking, so its filter button is
            // among the recorded controls.
            Row("NoWeather").enable = true;
            HostFixture.Draw(window);
            HostFixture.Click(window, "OGIFDefaultFilter");
            FloatMenu menu = Find.WindowStack.WindowOfType<FloatMenu>();
            // The menu lists the default filter, then the custom filter, then every filter def's
            // label in database order.
            Assert.Equal(new[] { "OGIFDefaultFilter", "OGIFCustomFilter" }.Concat(DefDatabase<OgIFFilterDef>.AllDefs.Select(d => d.label)), menu.options.Select(o => o.Label));
            HostFixture.Draw(menu);
            HostFixture.Click(menu, "OGIFCustomFilter");
            // The choice is stored on the row as its key string.
            Assert.Equal("OGIFCustomFilter", Row("NoWeather").Filter);

            HostFixture.Draw(window);
            // Choosing the custom filter shows six sliders at neutral values: temperature and hue
            // shift at 0, the rest at 1.
            foreach (string slider in new[] { "OgIFTemperature: 0.00", "OgIFHueShift: 0.00", "OgIFSaturation: 1.00", "OgIFContrast: 1.00", "OgIFBrightness: 1.00", "OgIFGamma: 1.00" })
                Assert.NotNull(GUIRecord.Find(slider));
        }

        [Fact]
        public void J1_SlidersRoundToTwoDecimalsAndResetRestoresDefaults()
        {
            settings.BaseFactor = 0.125f;
            settings.SeasonFactor = 1.23456f;
            Dialog_ModSettings window = Window();
            // Drawing rounds both factors to two decimals: 0.125 becomes 0.13 and 1.23456 becomes
            // 1.23.
            Assert.Equal(0.13f, settings.BaseFactor);
            Assert.Equal(1.23f, settings.SeasonFactor);

            // A single enabled row with a rain filter replaces all rows, so the reset has
            // something visible to undo.
            settings.SettingList.Clear();
            settings.SettingList.Add(new FilterSet("NoWeather", true, "OGIF_Filter_Rain"));
            HostFixture.Click(window, "OgIFReset");
            Assert.Equal(1f, settings.BaseFactor);
            // After the reset, BaseFactor is back at 1 and the NoWeather row is disabled again.
            Assert.False(Row("NoWeather").enable);
        }

        [Fact]
        public void J1_SavedSettingsKeepFactorsAndRows()
        {
            SelriNexMod mod = host.ModOf<SelriNexMod>();
            settings.WeatherFactor = 0.4f;
            settings.ifSeasonGlobal = false;
            settings.SettingList.Add(new FilterSet("Rain", true, "OGIFCustomFilter") { CustomGamma = 0.5f });
            mod.WriteSettings();

            SelriNexSettings read = LoadedModManager.ReadModSettings<SelriNexSettings>(mod.Content.FolderName, nameof(SelriNexMod));
            // Comparing tuples checks several fields in one assertion.
            Assert.Equal((0.4f, false), (read.WeatherFactor, read.ifSeasonGlobal));
            FilterSet row = read.SettingList.Single();
            Assert.Equal(("Rain", true, "OGIFCustomFilter", 0.5f), (row.Weather, row.enable, row.Filter, row.CustomGamma));
        }

        [Fact]
        public void J2_MissingRowsGetDefaultsFromWeatherDefs()
        {
            Window();
            // The NoWeather and season rows start disabled with the default filter.
            foreach (string key in new[] { "NoWeather", "SeasonSpring", "SeasonSummer", "SeasonFall", "SeasonWinter" })
                Assert.Equal((false, "OGIFDefaultFilter"), (Row(key).enable, Row(key).Filter));
            // These weathers start enabled with their matching filter, while Fog starts disabled
            // with the default filter.
            Assert.Equal((true, "OGIF_Filter_Sand"), (Row("Sandstorm").enable, Row("Sandstorm").Filter));
            Assert.Equal((true, "OGIF_Filter_Snow"), (Row("SnowHard").enable, Row("SnowHard").Filter));
            Assert.Equal((true, "OGIF_Filter_Rain"), (Row("Rain").enable, Row("Rain").Filter));
            Assert.Equal((true, "OGIF_Filter_Clear"), (Row("Clear").enable, Row("Clear").Filter));
            Assert.Equal((false, "OGIFDefaultFilter"), (Row("Fog").enable, Row("Fog").Filter));
            // There is one row per weather def plus the five extra keys.
            Assert.Equal(DefDatabase<WeatherDef>.DefCount + 5, settings.SettingList.Count);
            Assert.NotNull(GUIRecord.Find(DefDatabase<OgIFFilterDef>.GetNamed("OGIF_Filter_Rain").label));
        }

        [Fact]
        public void J3_DrawnWindowAndSavingRefreshCameraFilter()
        {
            SelriNex.SelriNex filter = Find.Camera.GetComponent<SelriNex.SelriNex>();
            WeatherDef rain = DefDatabase<WeatherDef>.GetNamed("Rain");
            host.Map.weatherManager.curWeather = rain;
            settings.WeatherFactor = 0.5f;

            Window();
            OgIFFilterDef rainFilter = DefDatabase<OgIFFilterDef>.GetNamed("OGIF_Filter_Rain");
            Assert.Equal("Hidden/ImmersiveFilter/FilterShader", filter.material.shader.name);
            // At a weather factor of 0.5 the temperature is halved, and saturation moves halfway
            // from 1 toward the filter's value; for example, 0.8 gives 0.9.
            Assert.Equal(rainFilter.temperature * 0.5f, filter.material.GetFloat("_Temperature"), 4);
            Assert.Equal(Mathf.Lerp(1f, rainFilter.saturation, 0.5f), filter.material.GetFloat("_Saturation"), 4);

            settings.ifWeatherGlobal = false;
            host.ModOf<SelriNexMod>().WriteSettings();
            // With weather no longer global, saving refreshes the material and the rain
            // temperature drops to 0.
            Assert.Equal(0f, filter.material.GetFloat("_Temperature"));
        }

        [Fact]
        public void J3_CameraFilterFollowsTheWeatherEachFrame()
        {
            Window();
            // The window is closed after one draw, so the frames below run with no dialog open.
            Find.WindowStack.TryRemove(typeof(Dialog_ModSettings));
            GameObject camera = Find.Camera.gameObject;
            RenderTexture source = new RenderTexture(), destination = new RenderTexture();
            // Each simulated frame sets the weather, sends Update, then sends OnRenderImage with
            // the same pair of textures.
            void Frame(string weather)
            {
                host.Map.weatherManager.curWeather = DefDatabase<WeatherDef>.GetNamed(weather);
                camera.SendMessage("Update");
                camera.SendMessage("OnRenderImage", source, destination);
            }

            Frame("Rain");
            Material material = Find.Camera.GetComponent<SelriNex.SelriNex>().material;
            // With the factors as Init leaves them, the rain filter's temperature is applied
            // unscaled.
            Assert.Equal(DefDatabase<OgIFFilterDef>.GetNamed("OGIF_Filter_Rain").temperature, material.GetFloat("_Temperature"), 4);
            // The render pass blits the source into the destination through the filter's material.
            Assert.Equal((source, destination, material), Graphics.LastBlit);
            Frame("Clear");
            // The same material instance is updated when the weather changes to Clear.
            Assert.Equal(DefDatabase<OgIFFilterDef>.GetNamed("OGIF_Filter_Clear").temperature, material.GetFloat("_Temperature"), 4);
        }

        [Fact]
        public void J3_CustomBaseFilterScalesWithBaseFactor()
        {
            SelriNex.SelriNex filter = Find.Camera.GetComponent<SelriNex.SelriNex>();
            host.Map.weatherManager.curWeather = DefDatabase<WeatherDef>.GetNamed("Fog");
            settings.BaseFactor = 2f;
            // Fog's row is disabled by default, so this NoWeather custom row is the filter that
            // applies.
            settings.SettingList.Add(new FilterSet("NoWeather", true, "OGIFCustomFilter") { CustomBrightness = 1.5f, CustomHueShift = 0.25f });
            filter.updateCache();
            filter.updateFilter(host.Map);
            Assert.Equal(2f, filter.material.GetFloat("_Brightness"), 4);
            // A base factor of 2 doubles each value's distance from neutral: brightness 1 + (1.5 -
            // 1) * 2 = 2, and hue shift 0.25 * 2 = 0.5.
            Assert.Equal(0.5f, filter.material.GetFloat("_HueShift"), 4);
        }

        [Fact]
        public void J4_ShaderBundleLoadsFilterShader()
        {
            string path = ShaderLoader.path;
            // The bundle is expected under the mod's root directory in
            // Shaders1/Linux/filtershader.
            Assert.Equal(Path.Combine(host.ModOf<SelriNexMod>().Content.RootDir, "Shaders1", "Linux", "filtershader"), path);
            // Clearing both static fields makes Load read the bundle again instead of keeping the
            // earlier result.
            ShaderLoader.Bundle = null;
            ShaderLoader.FilterShader = null;
            ShaderLoader.Load();
            Assert.NotNull(ShaderLoader.Bundle);
            Assert.Equal("Hidden/ImmersiveFilter/FilterShader", ShaderLoader.FilterShader.name);
        }

        [Fact]
        public void J4_MissingBundleOrShaderIsLoggedAndRetried()
        {
            string path = ShaderLoader.path;
            string other = Path.Combine(Path.GetTempPath(), "selrinex-other-" + Guid.NewGuid());
            // The temporary file names only the shader Hidden/Other, so loading it gives a bundle
            // without the filter shader.
            File.WriteAllText(other, "Shader Hidden/Other\n");
            try
            {
                ShaderLoader.Bundle = null;
                ShaderLoader.FilterShader = null;
                // Loading from a path that does not exist logs an error and leaves Bundle null, so
                // a later Load tries again.
                ShaderLoader.path = other + ".missing";
                ShaderLoader.Load();
                Assert.Null(ShaderLoader.Bundle);
                Assert.True(Log.Has("Error", "[ImmersiveFilter] Failed to load AssetBundle: " + ShaderLoader.path));

                ShaderLoader.path = other;
                ShaderLoader.Load();
                Assert.NotNull(ShaderLoader.Bundle);
                Assert.Null(ShaderLoader.FilterShader);
                // The loader logs each shader it finds in the bundle.
                Assert.True(Log.Has("Message", "[ImmersiveFilter] Shader in bundle: Hidden/Other"));
            }
            finally
            {
                // The temporary file is deleted and the real path restored and reloaded, so later
                // tests get the filter shader back.
                File.Delete(other);
                ShaderLoader.path = path;
                ShaderLoader.Bundle = null;
                ShaderLoader.FilterShader = null;
                ShaderLoader.Load();
            }
        }
    }
}
