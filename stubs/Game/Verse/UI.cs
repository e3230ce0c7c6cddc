// Stand-in for the host game's UI (Widgets, Text, Listing_Standard, Window, WindowStack, TooltipHandler, Mouse):
// every control records what it draws through UnityEngine.GUIRecord and reports a click inside its rect.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public enum GameFont { Tiny, Small, Medium }

    public static partial class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;
        public static bool WordWrap = true;
        public static float LineHeight => Font == GameFont.Tiny ? 18f : Font == GameFont.Small ? 22f : 29f;
        private static float CharWidth => Font == GameFont.Tiny ? 6f : Font == GameFont.Small ? 7f : 10f;
        /// <summary>
        /// Width is the character count times a fixed per-font width, not measured glyphs as in the
        /// game: "abc" in Small gives 21 by 22, and null counts as empty.
        /// </summary>
        public static Vector2 CalcSize(string text) => new Vector2((text ?? "").Length * CharWidth, LineHeight);
        /// <summary>
        /// Lines are the fixed-width text width divided by the given width, rounded up, with at
        /// least one; the game wraps by real font metrics. Example: 100 characters in Small are 700
        /// wide, so at width 300 that is 3 lines, or 66 high.
        /// </summary>
        public static float CalcHeight(string text, float width) => width <= 0 ? LineHeight : Mathf.Max(1, Mathf.CeilToInt(CalcSize(text).x / width)) * LineHeight;
        public static GUIStyle CurFontStyle => new GUIStyle { alignment = Anchor, wordWrap = WordWrap };
    }

    public static partial class Mouse
    {
        public static bool IsOver(Rect rect) => GUIRecord.MouseOver(rect);
    }

    public static partial class TooltipHandler
    {
        public static void TipRegion(Rect rect, string tip) => GUIRecord.Add("Tip", rect, tip);
        public static void TipRegion(Rect rect, TaggedString tip) => TipRegion(rect, tip.RawText);
        /// <summary>
        /// The getter runs at once, on every call, whereas the game keeps it and calls it only when
        /// the tooltip is shown; uniqueId is ignored.
        /// </summary>
        public static void TipRegion(Rect rect, Func<string> tip, int uniqueId) => TipRegion(rect, tip());
        public static void TipRegionByKey(Rect rect, string key) => TipRegion(rect, key.Translate().RawText);
    }

    public static partial class Widgets
    {
        public const float CheckboxSize = 24f;
        public const float CheckboxSizeF = 24f;

        public static void Label(Rect rect, string label) => GUIRecord.Add("Label", rect, label);
        public static void Label(Rect rect, TaggedString label) => Label(rect, label.RawText);
        public static void Label(Rect rect, GUIContent c) => Label(rect, c.text);
        /// <summary>
        /// Records a plain label; unlike the game, the font is not shrunk to fit the rect.
        /// </summary>
        public static void LabelFit(Rect rect, string label) => Label(rect, label);
        public static bool ButtonText(Rect rect, string label, bool drawBackground = true, bool doMouseoverSound = true, bool active = true, TextAnchor? overrideTextAnchor = null)
        {
            GUIRecord.Add("Button", rect, label);
            return active && GUIRecord.Clicked(rect);
        }
        /// <summary>
        /// textColor is dropped, so the recorded button is the same as with the default color.
        /// </summary>
        public static bool ButtonText(Rect rect, string label, bool drawBackground, bool doMouseoverSound, Color textColor, bool active = true, TextAnchor? overrideTextAnchor = null) =>
            ButtonText(rect, label, drawBackground, doMouseoverSound, active, overrideTextAnchor);
        public static bool ButtonInvisible(Rect rect, bool doMouseoverSound = true) { GUIRecord.Add("ButtonInvisible", rect, null); return GUIRecord.Clicked(rect); }
        public static bool ButtonImage(Rect rect, Texture2D tex, bool doMouseoverSound = true, string tooltip = null) { GUIRecord.Add("ButtonImage", rect, tooltip ?? tex?.name); return GUIRecord.Clicked(rect); }
        public static bool ButtonImage(Rect rect, Texture2D tex, Color baseColor, bool doMouseoverSound = true, string tooltip = null) => ButtonImage(rect, tex, doMouseoverSound, tooltip);
        public static bool ButtonImage(Rect rect, Texture2D tex, Color baseColor, Color mouseoverColor, bool doMouseoverSound = true, string tooltip = null) => ButtonImage(rect, tex, doMouseoverSound, tooltip);
        public static bool ButtonImageFitted(Rect butRect, Texture2D tex, Color baseColor) => ButtonImage(butRect, tex, baseColor);
        public static void DrawLine(Vector2 start, Vector2 end, Color color, float width) => GUIRecord.Add("Line", Rect.MinMaxRect(Mathf.Min(start.x, end.x), Mathf.Min(start.y, end.y), Mathf.Max(start.x, end.x), Mathf.Max(start.y, end.y)), null);
        public static void Checkbox(Vector2 topLeft, ref bool checkOn, float size = 24f, bool disabled = false, bool paintable = false, Texture2D texChecked = null, Texture2D texUnchecked = null)
        {
            Rect r = new Rect(topLeft.x, topLeft.y, size, size);
            GUIRecord.Add("Checkbox", r, checkOn ? "on" : "off");
            if (!disabled && GUIRecord.Clicked(r)) checkOn = !checkOn;
        }
        public static void Checkbox(float x, float y, ref bool checkOn, float size = 24f, bool disabled = false, bool paintable = false, Texture2D texChecked = null, Texture2D texUnchecked = null) =>
            Checkbox(new Vector2(x, y), ref checkOn, size, disabled, paintable, texChecked, texUnchecked);
        public static void CheckboxLabeled(Rect rect, string label, ref bool checkOn, bool disabled = false, Texture2D texChecked = null, Texture2D texUnchecked = null, bool placeCheckboxNearText = false, bool paintable = false)
        {
            GUIRecord.Add("CheckboxLabeled", rect, label);
            if (!disabled && GUIRecord.Clicked(rect)) checkOn = !checkOn;
        }
        public static void CheckboxDraw(float x, float y, bool active, bool disabled, float size = 24f, Texture2D texChecked = null, Texture2D texUnchecked = null) =>
            GUIRecord.Add("CheckboxDraw", new Rect(x, y, size, size), active ? "on" : "off");
        /// <summary>A click inside the slider sets the value at the clicked point, as a drag of its handle does.</summary>
        public static float HorizontalSlider(Rect rect, float value, float min, float max, bool middleAlignment = false, string label = null, string leftAlignedLabel = null, string rightAlignedLabel = null, float roundTo = -1f)
        {
            GUIRecord.Add("Slider", rect, label);
            Vector2 mouse = Event.current.screenMousePosition;
            if (!GUIRecord.Clicked(rect)) return value;
            float v = Mathf.Lerp(min, max, (mouse.x - GUIRecord.ToScreen(rect).x) / rect.width);
            return roundTo > 0f ? Mathf.Round(v / roundTo) * roundTo : v;
        }
        /// <summary>
        /// Records the slider but never changes value, unlike the game, where dragging within the
        /// range sets it.
        /// </summary>
        public static void HorizontalSlider(Rect rect, ref float value, FloatRange range, string label = null, float roundTo = -1f)
        {
            GUIRecord.Add("Slider", rect, label);
        }
        public static string TextField(Rect rect, string text) { GUIRecord.Add("TextField", rect, text); return GUIRecord.TakeTyped(rect) ?? text; }
        /// <summary>
        /// Records the buffer, or the value when the buffer is null, but never parses typed input
        /// into val or buffer, unlike the game.
        /// </summary>
        public static void TextFieldNumeric<T>(Rect rect, ref T val, ref string buffer, float min = 0f, float max = 1E+09f) where T : struct
        {
            GUIRecord.Add("TextFieldNumeric", rect, buffer ?? val.ToString());
        }
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) => GUI.BeginScrollView(outRect, scrollPosition, viewRect);
        public static void EndScrollView() => GUI.EndScrollView();
        public static void BeginGroup(Rect rect) => GUI.BeginGroup(rect);
        public static void EndGroup() => GUI.EndGroup();
        public static void DrawBoxSolid(Rect rect, Color color) => GUIRecord.Add("BoxSolid", rect, null);
        public static Rect FillableBar(Rect rect, float fillPercent) { GUIRecord.Add("FillableBar", rect, fillPercent.ToStringPercent()); return rect; }
        public static void DrawBox(Rect rect, int thickness = 1, Texture2D lineTexture = null) => GUIRecord.Add("Box", rect, null);
        public static void DrawMenuSection(Rect rect) => GUIRecord.Add("MenuSection", rect, null);
        public static void DrawWindowBackground(Rect rect) => GUIRecord.Add("WindowBackground", rect, null);
        public static void DrawHighlight(Rect rect) => GUIRecord.Add("Highlight", rect, null);
        public static void DrawLightHighlight(Rect rect) => GUIRecord.Add("LightHighlight", rect, null);
        public static void DrawHighlightSelected(Rect rect) => GUIRecord.Add("HighlightSelected", rect, null);
        public static void DrawHighlightIfMouseover(Rect rect) { if (Mouse.IsOver(rect)) DrawHighlight(rect); }
        public static void DrawLineHorizontal(float x, float y, float length) => GUIRecord.Add("LineHorizontal", new Rect(x, y, length, 1f), null);
        public static void DrawLineVertical(float x, float y, float length) => GUIRecord.Add("LineVertical", new Rect(x, y, 1f, length), null);
        public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale) => GUI.DrawTexture(outerRect, tex);
        public static void ThingIcon(Rect rect, Thing thing, float alpha = 1f, Rot4? rot = null, bool stackOfOne = false) => GUIRecord.Add("ThingIcon", rect, thing?.LabelShort);
        public static void ThingIcon(Rect rect, ThingDef thingDef, ThingDef stuffDef = null, object style = null, float scale = 1f, Color? color = null, int? graphicIndexOverride = null, float alpha = 1f) => GUIRecord.Add("ThingIcon", rect, thingDef?.label);
        public static Texture2D GetIconFor(ThingDef thingDef, ThingDef stuffDef = null, object thingStyleDef = null, int? graphicIndexOverride = null) => thingDef?.uiIcon ?? BaseContent.BadTex;
    }

    [StaticConstructorOnStartup]
    public static partial class BaseContent
    {
        public static readonly Texture2D BadTex = new Texture2D(4, 4) { name = "BadTex" };
        public static readonly Texture2D WhiteTex = Texture2D.whiteTexture;
        public static readonly Texture2D BlackTex = Texture2D.blackTexture;
        public static readonly Texture2D ClearTex = new Texture2D(4, 4) { name = "ClearTex" };
    }

    /// <summary>Returns a blank placeholder texture for any path.</summary>
    public static partial class ContentFinder<T> where T : class
    {
        /// <summary>
        /// Every path succeeds: any Texture2D or Texture request yields a new blank 64 by 64
        /// texture named after the path. The game returns null for a missing asset and logs an
        /// error when reportFailure is true. Other types always give null here.
        /// </summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture)) return new Texture2D(64, 64) { name = itemPath } as T;
            return null;
        }
    }

    public partial class Listing_Standard
    {
        public float ColumnWidth;
        private Rect listingRect;
        protected float curY;
        public float verticalSpacing = 2f;
        public float CurHeight => curY;
        public Listing_Standard() { }
        /// <summary>
        /// The font argument is ignored; the game uses it for the listing's rows.
        /// </summary>
        public Listing_Standard(GameFont font) { }
        public void Begin(Rect rect) { listingRect = rect; ColumnWidth = rect.width; curY = 0f; GUI.BeginGroup(rect); }
        public void End() => GUI.EndGroup();
        public Rect GetRect(float height, float widthPct = 1f)
        {
            Rect r = new Rect(0f, curY, ColumnWidth * widthPct, height);
            curY += height + verticalSpacing;
            return r;
        }
        public void Gap(float gap = 12f) { curY += gap; }
        public void GapLine(float gap = 12f) { Widgets.DrawLineHorizontal(0f, curY + gap / 2f, ColumnWidth); curY += gap; }
        /// <summary>
        /// maxHeight is ignored, so the row is always as tall as the whole label measured at the
        /// column width.
        /// </summary>
        public Rect Label(string label, float maxHeight = -1f, string tooltip = null)
        {
            Rect r = GetRect(Text.CalcHeight(label, ColumnWidth));
            Widgets.Label(r, label);
            if (tooltip != null) TooltipHandler.TipRegion(r, tooltip);
            return r;
        }
        public Rect Label(TaggedString label, float maxHeight = -1f, string tooltip = null) => Label(label.RawText, maxHeight, tooltip);
        public void LabelDouble(string leftLabel, string rightLabel, string tip = null)
        {
            Rect r = GetRect(Text.CalcHeight(leftLabel, ColumnWidth / 2f));
            Widgets.Label(r.LeftHalf(), leftLabel);
            Widgets.Label(r.RightHalf(), rightLabel);
            if (tip != null) TooltipHandler.TipRegion(r, tip);
        }
        public bool ButtonText(string label, string highlightTag = null, float widthPct = 1f) => Widgets.ButtonText(GetRect(30f, widthPct), label);
        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null, float height = 0f, float labelPct = 1f)
        {
            Rect r = GetRect(Text.LineHeight);
            Widgets.CheckboxLabeled(r, label, ref checkOn);
            if (tooltip != null) TooltipHandler.TipRegion(r, tooltip);
        }
        /// <summary>
        /// tabIn is ignored; the game indents the row by it.
        /// </summary>
        public void CheckboxLabeled(string label, ref bool checkOn, float tabIn) => CheckboxLabeled(label, ref checkOn, (string)null);
        /// <summary>A radio button row: true on the frame it is clicked.</summary>
        public bool RadioButton(string label, bool active, float tabIn = 0f, string tooltip = null, float? tooltipDelay = null)
        {
            Rect r = GetRect(Text.LineHeight);
            GUIRecord.Add("RadioButton", r, label + (active ? " (on)" : ""));
            return GUIRecord.Clicked(r);
        }
        public float Slider(float val, float min, float max) => Widgets.HorizontalSlider(GetRect(22f), val, min, max);
        public float SliderLabeled(string label, float val, float min, float max, float labelPct = 0.5f, string tooltip = null)
        {
            Rect r = GetRect(30f);
            Widgets.Label(new Rect(r.x, r.y, r.width * labelPct, r.height), label);
            return Widgets.HorizontalSlider(new Rect(r.x + r.width * labelPct, r.y, r.width * (1f - labelPct), r.height), val, min, max, label: label);
        }
        public string TextEntry(string text, int lineCount = 1) => Widgets.TextField(GetRect(Text.LineHeight * lineCount), text);
        public void TextFieldNumeric<T>(ref T val, ref string buffer, float min = 0f, float max = 1E+09f) where T : struct => Widgets.TextFieldNumeric(GetRect(Text.LineHeight), ref val, ref buffer, min, max);
        public void TextFieldNumericLabeled<T>(string label, ref T val, ref string buffer, float min = 0f, float max = 1E+09f) where T : struct
        {
            Rect r = GetRect(Text.LineHeight);
            Widgets.Label(r.LeftHalf(), label);
            Widgets.TextFieldNumeric(r.RightHalf(), ref val, ref buffer, min, max);
        }
    }

    public static partial class GenUI
    {
        public struct AnonymousStackElement { public System.Action<Rect> drawer; public float width; }
        public static void DrawTextureWithMaterial(Rect rect, Texture texture, Material material, Rect texCoords = default) => GUI.DrawTexture(rect, texture);
        public const float Gap = 17f;
        public const float GapTiny = 4f;
        public const float GapSmall = 10f;
        public const float Pad = 10f;
        public static readonly Color SubtleMouseoverColor = new Color(0.7f, 0.7f, 0.7f);
        public const float ListSpacing = 28f;
        public static void DrawArrowPointingAtWorldspace(Vector3 worldPos, Camera camera) => GUIRecord.Add("Arrow", new Rect(worldPos.x, worldPos.z, 0f, 0f), null);
        public static Rect ContractedBy(this Rect r, float margin) => new Rect(r.x + margin, r.y + margin, r.width - margin * 2f, r.height - margin * 2f);
        public static Rect ContractedBy(this Rect r, float mx, float my) => new Rect(r.x + mx, r.y + my, r.width - mx * 2f, r.height - my * 2f);
        public static Rect ExpandedBy(this Rect r, float margin) => r.ContractedBy(-margin);
        public static Rect AtZero(this Rect r) => new Rect(0f, 0f, r.width, r.height);
        public static Rect LeftHalf(this Rect r) => new Rect(r.x, r.y, r.width / 2f, r.height);
        public static Rect RightHalf(this Rect r) => new Rect(r.x + r.width / 2f, r.y, r.width / 2f, r.height);
        public static Rect TopHalf(this Rect r) => new Rect(r.x, r.y, r.width, r.height / 2f);
        public static Rect BottomHalf(this Rect r) => new Rect(r.x, r.y + r.height / 2f, r.width, r.height / 2f);
        public static Rect LeftPart(this Rect r, float pct) => new Rect(r.x, r.y, r.width * pct, r.height);
        public static Rect RightPart(this Rect r, float pct) => new Rect(r.x + r.width * (1f - pct), r.y, r.width * pct, r.height);
        public static Rect LeftPartPixels(this Rect r, float w) => new Rect(r.x, r.y, w, r.height);
        public static Rect RightPartPixels(this Rect r, float w) => new Rect(r.x + r.width - w, r.y, w, r.height);
        public static Rect TopPart(this Rect r, float pct) => new Rect(r.x, r.y, r.width, r.height * pct);
        public static Rect BottomPart(this Rect r, float pct) => new Rect(r.x, r.y + r.height * (1f - pct), r.width, r.height * pct);
        public static Rect TopPartPixels(this Rect r, float h) => new Rect(r.x, r.y, r.width, h);
        public static Rect BottomPartPixels(this Rect r, float h) => new Rect(r.x, r.y + r.height - h, r.width, h);
    }

    public enum WindowLayer { GameUI, Dialog, SubSuper, Super }

    public abstract partial class Window
    {
        public Rect windowRect;
        public bool doCloseButton;
        public bool doCloseX;
        public bool forcePause;
        public bool absorbInputAroundWindow;
        public bool closeOnClickedOutside;
        public bool closeOnAccept = true;
        public bool closeOnCancel = true;
        public bool draggable;
        public bool resizeable;
        public bool preventCameraMotion = true;
        public bool onlyOneOfTypeAllowed = true;
        public bool drawShadow = true;
        public bool doWindowBackground = true;
        public string optionalTitle;
        public WindowLayer layer = WindowLayer.Dialog;
        public virtual Vector2 InitialSize => new Vector2(500f, 500f);
        protected virtual float Margin => 18f;
        public bool IsOpen => Find.WindowStack.IsOpen(this);
        public abstract void DoWindowContents(Rect inRect);
        public virtual void PreOpen() { SetInitialSizeAndPosition(); }
        public virtual void PostOpen() { }
        public virtual void PreClose() { }
        public virtual void PostClose() { }
        public virtual void WindowUpdate() { }
        public virtual void OnAcceptKeyPressed() { if (closeOnAccept) Close(); }
        public virtual void OnCancelKeyPressed() { if (closeOnCancel) Close(); }
        protected virtual void SetInitialSizeAndPosition()
        {
            Vector2 s = InitialSize;
            windowRect = new Rect((Screen.width - s.x) / 2f, (Screen.height - s.y) / 2f, s.x, s.y);
        }
        public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this, doCloseSound);
        /// <summary>Draws the window's contents at its rect, as the host's window stack does each frame.</summary>
        public void WindowOnGUI()
        {
            GUI.BeginGroup(windowRect);
            Rect inner = new Rect(Margin, Margin, windowRect.width - Margin * 2f, windowRect.height - Margin * 2f);
            DoWindowContents(inner);
            if (doCloseButton && Widgets.ButtonText(new Rect(inner.width / 2f - 60f, inner.yMax - 35f, 120f, 35f), "CloseButton".Translate())) Close();
            GUI.EndGroup();
        }
    }

    public partial class WindowStack
    {
        private readonly List<Window> windows = new List<Window>();
        public List<Window> Windows => windows;
        public int Count => windows.Count;
        public Window this[int i] => windows[i];
        public void Add(Window w)
        {
            if (w.onlyOneOfTypeAllowed) windows.RemoveAll(x => x.GetType() == w.GetType());
            w.PreOpen();
            windows.Add(w);
            w.PostOpen();
        }
        public bool TryRemove(Window w, bool doCloseSound = true)
        {
            if (!windows.Contains(w)) return false;
            w.PreClose();
            windows.Remove(w);
            w.PostClose();
            return true;
        }
        public bool TryRemove(Type t, bool doCloseSound = true) { Window w = windows.FirstOrDefault(x => t.IsInstanceOfType(x)); return w != null && TryRemove(w, doCloseSound); }
        public bool IsOpen(Window w) => windows.Contains(w);
        public bool IsOpen<T>() => windows.Any(w => w is T);
        public bool IsOpen(Type t) => windows.Any(t.IsInstanceOfType);
        public T WindowOfType<T>() where T : class => windows.OfType<T>().FirstOrDefault();
        /// <summary>One GUI frame: draws every open window.</summary>
        public void WindowStackOnGUI() { foreach (Window w in windows.ToList()) w.WindowOnGUI(); }
    }

    /// <summary>The host's settings dialog for one Mod: its contents are the Mod's DoSettingsWindowContents.</summary>
    public partial class Dialog_ModSettings : Window
    {
        private readonly Mod mod;
        public Dialog_ModSettings(Mod mod) { this.mod = mod; doCloseButton = true; }
        public override Vector2 InitialSize => new Vector2(900f, 700f);
        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(new Rect(0f, 0f, inRect.width, 35f), mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(0f, 40f, inRect.width, inRect.height - 40f - 40f));
        }
        public override void PreClose() { base.PreClose(); mod.WriteSettings(); }
    }
}
