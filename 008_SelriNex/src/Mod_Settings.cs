/*
 * Builds the mod's scrolling settings page and loads its filter shader. The page has three global
 * strength sliders, three global toggles and one filter row each for a no-weather entry, the four
 * seasons and every loaded WeatherDef. Each row looks up its FilterSet in settings.SettingList by
 * key and appends a new one when none matches. Picking a filter stores either a built-in key or an
 * OgIFFilterDef defName in FilterSet.Filter. While a game is running, each drawn frame and each
 * write makes the camera's SelriNex component run updateCache and then updateFilter.
 * ShaderLoader.Load opens the bundle at the path PreLoad stored, so PreLoad must run first.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace SelriNex
{
    /// <summary>
    /// Mod entry point; the static settings field lets other code read the values this window edits
    /// without holding the mod instance.
    /// </summary>
    public class SelriNexMod : Mod
    {
        // 设置实例
        public static SelriNexSettings settings;

        /// <summary>
        /// Kept as a field so the scroll offset survives between the per-frame calls to
        /// DoSettingsWindowContents.
        /// </summary>
        private Vector2 scrollPosition = Vector2.zero;

        /// <summary>
        /// Starts large so the first frame has scroll room, then is replaced at the end of each
        /// draw by the measured listing height plus 1000, so the view size always comes from the
        /// previous frame's content.
        /// </summary>
        private float settingsViewHeight = 10000f;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="content"></param>
        public SelriNexMod(ModContentPack content) : base(content)
        {
            // Only records the platform-specific bundle path here; the bundle itself is opened by
            // ShaderLoader.Load.
            ShaderLoader.PreLoad(content);
            // Loads the saved values into the shared static instance before anything reads them.
            settings = GetSettings<SelriNexSettings>();
            // Attaches the SelriNex component that DoSettingsWindowContents and WriteSettings
            // later find with GetComponent to push changes.
            Find.Camera.gameObject.AddComponent<SelriNex>();
        }
        public override void DoSettingsWindowContents(Rect inRect)
        {
            // The view is 20 pixels narrower than the window to leave room for the vertical
            // scrollbar, and never shorter than the window itself.
            Listing_Standard ls = new Listing_Standard();
            // Set scroll view height dynamically based on the content
            Rect viewRect = new Rect(0f, 0f, inRect.width - 20f, Mathf.Max(inRect.height, settingsViewHeight));

            // Begin the scroll view
            Widgets.BeginScrollView(inRect, ref scrollPosition, viewRect);

            // Start the list inside the scroll view
            ls.Begin(viewRect);

            // Title: Settings
            GameFont previousFont = Text.Font;
            // The font is restored right after the title so that the following controls draw at
            // normal size.
            Text.Font = GameFont.Medium;
            ls.Label("OgIFMainSetting".Translate());
            Text.Font = previousFont;
            if (ls.ButtonText("OgIFReset".Translate()))
            {
                // Reset acts within the same frame, so the sliders below already show the values
                // Init leaves.
                settings.Init();
            }

            // Slider
            SliderLabeledBig(ls, "OgIFBaseFactor".Translate(), ref settings.BaseFactor, 0, 2f);
            // All three global factors range from 0 to 2 and are rounded to two decimals by
            // SliderLabeledBig.
            SliderLabeledBig(ls, "OgIFSeasonFactor".Translate(), ref settings.SeasonFactor, 0, 2f);
            SliderLabeledBig(ls, "OgIFWeatherFactor".Translate(), ref settings.WeatherFactor, 0, 2f);

            // Enable switch.
            ls.CheckboxLabeled("OgIFMainGlobal".Translate(), ref settings.ifMainGlobal);
            ls.CheckboxLabeled("OgIFSeasonGlobal".Translate(), ref settings.ifSeasonGlobal);
            ls.CheckboxLabeled("OgIFWeatherGlobal".Translate(), ref settings.ifWeatherGlobal);


            // FirstOrDefault takes the first entry with this key. A missing entry is created
            // disabled with the default filter and appended, so the list grows while the window is
            // drawn.
            var set = settings.SettingList.FirstOrDefault(f => f.Weather == "NoWeather");
            if (set == null)
            {
                set = new FilterSet("NoWeather", false, "OGIFDefaultFilter");
                settings.SettingList.Add(set);
            }
            Rect rect = ls.GetRect(30f);
            // Row layout: the label takes 0–45% of the width, the checkbox sits at 47%, and the
            // dropdown takes 55–100%. For a 600-pixel row, that is a 270-pixel label, a checkbox
            // at x+282 and a 270-pixel button at x+330.
            Rect labelRect = new Rect(rect.x, rect.y, rect.width * 0.45f, rect.height);  // Label area on the left
            Rect checkboxRect = new Rect(rect.x + rect.width * 0.47f, rect.y + 3f, 24f, 24f);  // Checkbox area on the right
            // New dropdown rect
            Rect buttonRect = new Rect(rect.x + rect.width * 0.55f, rect.y, rect.width * 0.45f, rect.height);

            // Draw the weather label and checkbox inside the rects
            string labelText = "OGIFNoWeather".Translate() + " " + "OgIFEnabled".Translate();
            Widgets.Label(labelRect, labelText.Truncate(labelRect.width));
            Widgets.Checkbox(checkboxRect.x, checkboxRect.y, ref set.enable);
            if (set.enable)
            {
                // Shows the def's label when Filter names an OgIFFilterDef. Otherwise the key
                // itself goes through Translate, which covers the two built-in keys
                // OGIFDefaultFilter and OGIFCustomFilter.
                string buttonText = DefDatabase<OgIFFilterDef>.GetNamedSilentFail(set.Filter)?.label ?? set.Filter.ToString().Translate();
                if (Widgets.ButtonText(buttonRect, buttonText))
                {
                    // The options run when clicked, after this method has returned and set has
                    // been reassigned by later rows. capturedSet is a new local each time this
                    // block runs, so each delegate writes to this row's entry.
                    List<FloatMenuOption> options = new List<FloatMenuOption>();
                    // Add your predefined options first
                    var capturedSet = set;
                    options.Add(new FloatMenuOption("OGIFDefaultFilter".Translate(), delegate
                    {
                        capturedSet.Filter = "OGIFDefaultFilter";
                    }, MenuOptionPriority.Default));
                    options.Add(new FloatMenuOption("OGIFCustomFilter".Translate(), delegate
                    {
                        capturedSet.Filter = "OGIFCustomFilter";
                    }, MenuOptionPriority.Default));

                    // Add Def-based dropdown options
                    foreach (var filterDef in DefDatabase<OgIFFilterDef>.AllDefsListForReading)
                    {
                        // The foreach variable is fresh for each iteration in C#, so each option
                        // keeps its own def and stores that def's defName.
                        options.Add(new FloatMenuOption(filterDef.label, delegate
                        {
                            capturedSet.Filter = filterDef.defName;
                        }, MenuOptionPriority.Default));
                    }

                    // Opening the menu changes nothing yet; the chosen Filter shows on the next
                    // frame's button text.
                    Find.WindowStack.Add(new FloatMenu(options));
                }
                // The custom sliders are drawn through the listing, so they push later rows down.
                // Temperature and hue range from −1 to 1, saturation, contrast and brightness from
                // 0 to 2, and gamma from 0.01 to 2.
                if (set.Filter == "OGIFCustomFilter")
                {
                    SliderLabeled(ls, "OgIFTemperature".Translate(), ref set.CustomTemperature, -1f, 1f);
                    SliderLabeled(ls, "OgIFHueShift".Translate(), ref set.CustomHueShift, -1f, 1f);
                    SliderLabeled(ls, "OgIFSaturation".Translate(), ref set.CustomSaturation, 0.0f, 2.0f);
                    SliderLabeled(ls, "OgIFContrast".Translate(), ref set.CustomContrast, 0.0f, 2.0f);
                    SliderLabeled(ls, "OgIFBrightness".Translate(), ref set.CustomBrightness, 0.0f, 2.0f);
                    SliderLabeled(ls, "OgIFGamma".Translate(), ref set.CustomGamma, 0.01f, 2f);

                }
            }









            // Title: Season Filters
            ls.GapLine();
            // Same title pattern as the main heading: switch to Medium, draw the label, restore
            // the previous font.
            previousFont = Text.Font;
            Text.Font = GameFont.Medium;
            ls.Label("OgIFSeasonSetting".Translate());
            Text.Font = previousFont;

            // Each string is both the SettingList key and the translation key for the row label.
            string[] seasons = new string[] { "SeasonSpring", "SeasonSummer", "SeasonFall", "SeasonWinter" };

            foreach (var season in seasons)
            {
                // Reuses the shared set variable; the dropdown below copies it into capturedSet
                // for that reason.
                set = settings.SettingList.FirstOrDefault(f => f.Weather == season);
                if (set == null)
                {
                    set = new FilterSet(season, false, "OGIFDefaultFilter");
                    settings.SettingList.Add(set);
                }
                // Same three-part row geometry as the no-weather row.
                rect = ls.GetRect(30f);
                labelRect = new Rect(rect.x, rect.y, rect.width * 0.45f, rect.height);  // Label area on the left
                checkboxRect = new Rect(rect.x + rect.width * 0.47f, rect.y + 3f, 24f, 24f);  // Checkbox area on the right
                // New dropdown rect
                buttonRect = new Rect(rect.x + rect.width * 0.55f, rect.y, rect.width * 0.45f, rect.height);

                // Draw the season label and checkbox inside the rects
                labelText = season.Translate() + " " + "OgIFEnabled".Translate();
                Widgets.Label(labelRect, labelText.Truncate(labelRect.width));
                Widgets.Checkbox(checkboxRect.x, checkboxRect.y, ref set.enable);
                if (set.enable)
                {
                    string buttonText = DefDatabase<OgIFFilterDef>.GetNamedSilentFail(set.Filter)?.label ?? set.Filter.ToString().Translate();
                    if (Widgets.ButtonText(buttonRect, buttonText))
                    {
                        List<FloatMenuOption> options = new List<FloatMenuOption>();
                        // Add your predefined options first
                        var capturedSet = set;
                        options.Add(new FloatMenuOption("OGIFDefaultFilter".Translate(), delegate
                        {
                            capturedSet.Filter = "OGIFDefaultFilter";
                        }, MenuOptionPriority.Default));
                        options.Add(new FloatMenuOption("OGIFCustomFilter".Translate(), delegate
                        {
                            capturedSet.Filter = "OGIFCustomFilter";
                        }, MenuOptionPriority.Default));

                        // Add Def-based dropdown options
                        foreach (var filterDef in DefDatabase<OgIFFilterDef>.AllDefsListForReading)
                        {
                            options.Add(new FloatMenuOption(filterDef.label, delegate
                            {
                                capturedSet.Filter = filterDef.defName;
                            }, MenuOptionPriority.Default));
                        }

                        Find.WindowStack.Add(new FloatMenu(options));
                    }
                    if (set.Filter == "OGIFCustomFilter")
                    {
                        SliderLabeled(ls, "OgIFTemperature".Translate(), ref set.CustomTemperature, -1f, 1f);
                        SliderLabeled(ls, "OgIFHueShift".Translate(), ref set.CustomHueShift, -1f, 1f);
                        SliderLabeled(ls, "OgIFSaturation".Translate(), ref set.CustomSaturation, 0.0f, 2.0f);
                        SliderLabeled(ls, "OgIFContrast".Translate(), ref set.CustomContrast, 0.0f, 2.0f);
                        SliderLabeled(ls, "OgIFBrightness".Translate(), ref set.CustomBrightness, 0.0f, 2.0f);
                        SliderLabeled(ls, "OgIFGamma".Translate(), ref set.CustomGamma, 0.01f, 2f);
                    }
                }
                // Adds a 10-pixel gap after each season row and after any custom sliders it
                // opened.
                ls.Gap(10f);
            }

            // Title: Weather Filters
            ls.GapLine();
            previousFont = Text.Font;
            Text.Font = GameFont.Medium;
            ls.Label("OgIFWeatherSetting".Translate());
            Text.Font = previousFont;


            // One row per loaded WeatherDef, keyed by defName, so weather added by other content
            // gets a row and a saved entry the first time the window draws.
            foreach (var weather in DefDatabase<WeatherDef>.AllDefsListForReading)
            {
                set = settings.SettingList.FirstOrDefault(f => f.Weather == weather.defName);
                // auto generate
                if (set == null)
                {
                    // Auto-defaults are checked in order: sand, then snow, then rain, then an
                    // exactly white day sky. A weather with both snowRate and rainRate above zero
                    // therefore gets the snow filter. Anything else is added disabled with the
                    // default filter. Once stored, an entry is found by the lookup and never
                    // regenerated.
                    if (weather.sandRate > 0)
                    {
                        set = new FilterSet(weather.defName, true, "OGIF_Filter_Sand");
                    }
                    else if (weather.snowRate > 0)
                    {
                        set = new FilterSet(weather.defName, true, "OGIF_Filter_Snow");
                    }
                    else if (weather.rainRate > 0)
                    {
                        set = new FilterSet(weather.defName, true, "OGIF_Filter_Rain");
                    }
                    else if (weather.skyColorsDay.sky == Color.white)
                    {
                        set = new FilterSet(weather.defName, true, "OGIF_Filter_Clear");
                    }
                    else
                    {
                        set = new FilterSet(weather.defName, false, "OGIFDefaultFilter");
                    }
                    settings.SettingList.Add(set);
                }
                // Define a way to place the label, checkbox, and dropdown within the same rect
                rect = ls.GetRect(30f);
                labelRect = new Rect(rect.x, rect.y, rect.width * 0.45f, rect.height);  // Label area on the left
                checkboxRect = new Rect(rect.x + rect.width * 0.47f, rect.y + 3f, 24f, 24f);  // Checkbox area on the right
                                                                                              // New dropdown rect
                buttonRect = new Rect(rect.x + rect.width * 0.55f, rect.y, rect.width * 0.45f, rect.height);

                // Draw the weather label and checkbox inside the rects
                labelText = (weather.label + " [" + weather.defName + "] " + "OgIFEnabled".Translate());
                // The label shows defName next to the display label, so weathers with the same
                // label can still be told apart.
                Widgets.Label(labelRect, labelText.Truncate(labelRect.width));
                Widgets.Checkbox(checkboxRect.x, checkboxRect.y, ref set.enable);
                if (set.enable)
                {
                    string buttonText = DefDatabase<OgIFFilterDef>.GetNamedSilentFail(set.Filter)?.label ?? set.Filter.ToString().Translate();
                    if (Widgets.ButtonText(buttonRect, buttonText))
                    {
                        List<FloatMenuOption> options = new List<FloatMenuOption>();
                        // Add your predefined options first
                        var capturedSet = set;
                        options.Add(new FloatMenuOption("OGIFDefaultFilter".Translate(), delegate
                        {
                            capturedSet.Filter = "OGIFDefaultFilter";
                        }, MenuOptionPriority.Default));
                        options.Add(new FloatMenuOption("OGIFCustomFilter".Translate(), delegate
                        {
                            capturedSet.Filter = "OGIFCustomFilter";
                        }, MenuOptionPriority.Default));

                        // Add Def-based dropdown options
                        foreach (var filterDef in DefDatabase<OgIFFilterDef>.AllDefsListForReading)
                        {
                            options.Add(new FloatMenuOption(filterDef.label, delegate
                            {
                                capturedSet.Filter = filterDef.defName;
                            }, MenuOptionPriority.Default));
                        }

                        Find.WindowStack.Add(new FloatMenu(options));
                    }
                    if (set.Filter == "OGIFCustomFilter")
                    {
                        SliderLabeled(ls, "OgIFTemperature".Translate(), ref set.CustomTemperature, -1f, 1f);
                        SliderLabeled(ls, "OgIFHueShift".Translate(), ref set.CustomHueShift, -1f, 1f);
                        SliderLabeled(ls, "OgIFSaturation".Translate(), ref set.CustomSaturation, 0.0f, 2.0f);
                        SliderLabeled(ls, "OgIFContrast".Translate(), ref set.CustomContrast, 0.0f, 2.0f);
                        SliderLabeled(ls, "OgIFBrightness".Translate(), ref set.CustomBrightness, 0.0f, 2.0f);
                        SliderLabeled(ls, "OgIFGamma".Translate(), ref set.CustomGamma, 0.01f, 2f);
                    }
                }
                ls.Gap(10f);
            }
            // The 1000-pixel margin covers content added after this measurement, such as custom
            // sliders revealed by a click this frame.
            settingsViewHeight = ls.CurHeight + 1000f;

            // The listing ends before the scroll view closes, the reverse of the order they were
            // begun in.
            ls.End();
            Widgets.EndScrollView();

            base.DoSettingsWindowContents(inRect);
            // Runs only in play with a camera present. Because it runs every frame the window
            // draws, slider changes apply to the current map while the window is open. The Unity
            // bool check on helper skips a camera without the component.
            if (Current.ProgramState == ProgramState.Playing && Find.Camera)
            {
                var helper = Find.Camera.GetComponent<SelriNex>();
                if (helper)
                {
                    helper.updateCache();
                    helper.updateFilter(Find.CurrentMap);
                }
            }
        }
        /// <summary>
        /// Draws the label and value above a full-width slider. The result is rounded to two
        /// decimals with midpoints away from zero, so dragging to 0.4567 stores 0.46.
        /// </summary>
        private void SliderLabeledBig(Listing_Standard list, string label, ref float value, float min, float max)
        {

            list.Label($"{label}: {value:0.00}");
            value = (float)System.Math.Round(list.Slider(value, min, max), 2, System.MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Indented variant used for per-entry custom values, so they read as children of the row
        /// above.
        /// </summary>
        private void SliderLabeled(Listing_Standard list, string label, ref float value, float min, float max)
        {
            // Create an overall rect for the label and slider
            Rect rect = list.GetRect(30f);

            // Define smaller rects for each control
            Rect labelRect = new Rect(rect.x + rect.width * 0.2f, rect.y, rect.width * 0.2f, rect.height);  // Label takes 20% of width
            // The label spans 20–40% of the row width and the slider spans 45–100%. Values are
            // rounded to two decimals the same way as in SliderLabeledBig.
            Rect sliderRect = new Rect(rect.x + rect.width * 0.45f, rect.y, rect.width * 0.55f, rect.height);  // Slider takes 55% of width

            GameFont previousFont = Text.Font;
            // Tiny font fits the value into the narrow label; the caller's font is restored after
            // the slider.
            Text.Font = GameFont.Tiny;
            // Draw the label with value
            Widgets.Label(labelRect, (label + ": " + value.ToString("0.00")).Truncate(labelRect.width));

            // Draw the slider next to the label
            value = (float)System.Math.Round(Widgets.HorizontalSlider(sliderRect, value, min, max), 2, System.MidpointRounding.AwayFromZero);
            Text.Font = previousFont;
        }
        // 菜单名称
        public override string SettingsCategory()
        {
            // Text shown as this mod's entry in the mod settings list.
            return "OgIF".Translate();
        }
        // 写入设置
        public override void WriteSettings()
        {
            // Saves first, then refreshes the camera component the same way the window does each
            // frame, so closing the window applies the final values.
            base.WriteSettings();

            if (Current.ProgramState == ProgramState.Playing && Find.Camera)
            {
                var helper = Find.Camera.GetComponent<SelriNex>();
                if (helper)
                {
                    helper.updateCache();
                    helper.updateFilter(Find.CurrentMap);
                }
            }
        }
    }

    [StaticConstructorOnStartup]
    public static class ShaderLoader
    {
        /// <summary>
        /// Null until Load finds the shader by its exact name in the bundle.
        /// </summary>
        public static Shader FilterShader;
        /// <summary>
        /// A non-null bundle makes Load return at once, so the file is opened at most once after a
        /// successful load.
        /// </summary>
        public static AssetBundle Bundle;
        public static string path;

        public static void PreLoad(ModContentPack content)
        {
            // Builds RootDir/Shaders1/<OS folder>/filtershader; on Windows, for example, the last
            // segments are Shaders1/Windows/filtershader.
            path = System.IO.Path.Combine(content.RootDir, "Shaders1", GetOSFolder(), "filtershader");
        }
        /// <summary>
        /// Maps editor and player builds of each desktop OS to one folder name; any other platform
        /// logs an error and uses the Linux folder.
        /// </summary>
        private static string GetOSFolder()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return "Linux";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "Mac";
                default:
                    Log.Error("[ImmersiveFilter] Unknown Platform. Use Linux's shader.");
                    return "Linux";
            }
        }
        public static void Load()
        {
            // Also returns early when a bundle was opened but the named shader was missing, so
            // FilterShader then stays null.
            if (Bundle != null) return;

            // On failure Bundle stays null, so a later call tries the file again.
            Bundle = AssetBundle.LoadFromFile(path);
            if (Bundle == null)
            {
                Log.Error($"[ImmersiveFilter] Failed to load AssetBundle: {path}");
                return;
            }



            // The first shader whose name matches exactly is kept and the search stops.
            var shaders = Bundle.LoadAllAssets<Shader>();
            foreach (var s in shaders)
            {
                if (s.name == "Hidden/ImmersiveFilter/FilterShader")
                {
                    FilterShader = s;
                    break;
                }
            }

            // On a miss, logs the name of every shader in the bundle so the expected name can be
            // compared against them.
            if (FilterShader == null)
            {
                Log.Error("[ImmersiveFilter] Failed to load shader asset FilterShader.");
                // 打印里包含的所有 shader 名（调试时最有用）
                foreach (var s in shaders) Log.Message($"[ImmersiveFilter] Shader in bundle: {s.name}");
                return;
            }

            Log.Message($"[ImmersiveFilter] Loaded shader: {FilterShader.name}");
        }

    }
}
