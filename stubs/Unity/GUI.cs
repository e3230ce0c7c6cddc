// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUIContent, Event, Input): drawing calls are recorded per frame,
// and a control reports a click when the current event is a mouse click inside its rect.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>One recorded drawing call: its kind (Label, Button, Texture, Checkbox, ...), screen rect and text.</summary>
    public partial class Drawn
    {
        public string kind;
        public Rect rect;
        public string text;
        public override string ToString() => $"{kind} '{text}' {rect}";
    }

    /// <summary>The per-frame record of what was drawn, and the way a run clicks a drawn control.</summary>
    public static partial class GUIRecord
    {
        public static readonly List<Drawn> Frame = new List<Drawn>();
        private static readonly Stack<Vector2> offsets = new Stack<Vector2>();
        public static Vector2 Offset => offsets.Count == 0 ? Vector2.zero : offsets.Peek();

        public static void NewFrame() { Frame.Clear(); offsets.Clear(); Event.current = new Event(); }
        public static void PushOffset(Vector2 delta) => offsets.Push(Offset + delta);
        public static void PopOffset() { if (offsets.Count > 0) offsets.Pop(); }
        public static Rect ToScreen(Rect r) => new Rect(r.x + Offset.x, r.y + Offset.y, r.width, r.height);

        public static Drawn Add(string kind, Rect rect, string text)
        {
            Drawn d = new Drawn { kind = kind, rect = ToScreen(rect), text = text };
            Frame.Add(d);
            return d;
        }

        /// <summary>True when the current event is a left mouse click inside the local rect; the click is used up.</summary>
        public static bool Clicked(Rect local)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseDown || !ToScreen(local).Contains(e.screenMousePosition)) return false;
            e.Use();
            return true;
        }

        public static bool MouseOver(Rect local) => Event.current != null && ToScreen(local).Contains(Event.current.screenMousePosition);

        public static IEnumerable<Drawn> Texts => Frame.Where(d => d.text != null);
        public static Drawn Find(string text) => Frame.LastOrDefault(d => d.text == text) ?? Frame.LastOrDefault(d => d.text != null && d.text.Contains(text));

        /// <summary>Sets up a mouse click at the centre of the drawn control whose text matches; the next draw sees it.</summary>
        public static void ClickOn(string text)
        {
            Drawn d = Find(text) ?? throw new InvalidOperationException("nothing drawn with text " + text);
            ClickAt(d.rect.center);
        }

        private static Drawn typedField;
        private static string typedText;

        /// <summary>Types text into a drawn text field: the next draw of the field at that place returns the text, once.</summary>
        public static void TypeInto(Drawn field, string text)
        {
            typedField = field; typedText = text;
            Frame.Clear(); offsets.Clear(); Event.current = new Event();
        }

        /// <summary>The text typed into the field at this local rect, or null; taking it ends the typing.</summary>
        public static string TakeTyped(Rect local)
        {
            if (typedField == null || ToScreen(local).position != typedField.rect.position) return null;
            typedField = null;
            return typedText;
        }

        public static void ClickAt(Vector2 screenPos)
        {
            Frame.Clear(); offsets.Clear();
            Event.current = new Event { type = EventType.MouseDown, button = 0, screenMousePosition = screenPos };
        }
    }

    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, DragUpdated, DragPerform, Ignore, Used, ContextClick, MouseEnterWindow, MouseLeaveWindow }
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

    public partial class Event
    {
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
        public EventType rawType => type;
        private Vector2 screenMouse = new Vector2(-1000, -1000);
        /// <summary>The mouse in the current group's coordinates (inside groups and scroll views), as the engine reports it.</summary>
        public Vector2 mousePosition { get => screenMouse - GUIRecord.Offset; set => screenMouse = value + GUIRecord.Offset; }
        public Vector2 screenMousePosition { get => screenMouse; set => screenMouse = value; }
        public Vector2 delta;
        public int button;
        public int clickCount = 1;
        public KeyCode keyCode = KeyCode.None;
        public char character;
        public EventModifiers modifiers;
        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag || type == EventType.MouseMove;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public void Use() { type = EventType.Used; }
    }

    public enum KeyCode { None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown, Home, End, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse0, Mouse1, Mouse2, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    /// <summary>Keys and buttons held or pressed this frame; a run sets them.</summary>
    public static partial class Input
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        /// <summary>
        /// Key and mouse-button releases are never reported and every axis reads 0 in this stub,
        /// unlike Unity.
        /// </summary>
        public static bool GetKeyUp(KeyCode k) => false;
        public static bool GetMouseButton(int b) => Held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => Down.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => false;
        public static float GetAxis(string name) => 0f;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextClipping { Overflow, Clip }

    public partial class Font : Object { }

    public partial class GUIStyleState
    {
        public Color textColor = Color.white;
        public Texture2D background;
    }

    public partial class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public partial class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public TextAnchor alignment;
        public int fontSize = 13;
        public FontStyle fontStyle;
        public Font font;
        public bool wordWrap;
        public bool richText = true;
        public TextClipping clipping;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public RectOffset margin = new RectOffset();
        public GUIStyle() { }
        /// <summary>
        /// Copies only some settings, so hover, margin and clipping keep their defaults; Unity's
        /// copy constructor copies every setting.
        /// </summary>
        public GUIStyle(GUIStyle other) { alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font; wordWrap = other.wordWrap; richText = other.richText; normal = other.normal; padding = other.padding; }
        /// <summary>
        /// A style name gives a fresh default style in this stub, unlike Unity, which looks the
        /// name up in the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string name) => new GUIStyle();
        /// <summary>Plain text metrics: 7 px a character at size 13, one line 22 px high.</summary>
        public Vector2 CalcSize(GUIContent c) => new Vector2((c.text ?? "").Length * 7f * fontSize / 13f, 22f * fontSize / 13f);
        public float CalcHeight(GUIContent c, float width)
        {
            Vector2 s = CalcSize(c);
            if (!wordWrap || width <= 0) return s.y;
            // Wrapping counts characters, not words: 20 characters at size 13 are 140 px wide, so
            // a 100 px width gives ceil(1.4) = 2 lines, 44 px high.
            return Mathf.Max(1, Mathf.CeilToInt(s.x / width)) * s.y;
        }
    }

    public partial class GUIContent
    {
        public string text;
        public Texture image;
        public string tooltip;
        public static GUIContent none => new GUIContent("");
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
    }

    public partial class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle box = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
        public GUIStyle textArea = new GUIStyle();
        public Font font;
    }

    public static partial class GUI
    {
        public static Color color = Color.white;
        public static Color contentColor = Color.white;
        public static Color backgroundColor = Color.white;
        public static bool enabled = true;
        public static int depth;
        /// <summary>
        /// No control here ever sets this, unlike Unity, where a control whose value changes sets
        /// it.
        /// </summary>
        public static bool changed;
        /// <summary>
        /// Recorded rects ignore this matrix; Unity applies it to every control.
        /// </summary>
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin = new GUISkin();
        private static readonly Stack<Vector2> scrolls = new Stack<Vector2>();

        public static void Label(Rect r, string text) => GUIRecord.Add("Label", r, text);
        public static void Label(Rect r, string text, GUIStyle style) => GUIRecord.Add("Label", r, text);
        public static void Label(Rect r, GUIContent c) => GUIRecord.Add("Label", r, c.text);
        public static void Label(Rect r, GUIContent c, GUIStyle style) => GUIRecord.Add("Label", r, c.text);
        public static void Box(Rect r, string text) => GUIRecord.Add("Box", r, text);
        public static void Box(Rect r, string text, GUIStyle style) => GUIRecord.Add("Box", r, text);
        /// <summary>
        /// Reports the click on mouse down, even while GUI.enabled is false; Unity's button returns
        /// true on mouse up and only while enabled.
        /// </summary>
        public static bool Button(Rect r, string text) { GUIRecord.Add("Button", r, text); return GUIRecord.Clicked(r); }
        public static bool Button(Rect r, string text, GUIStyle style) => Button(r, text);
        public static bool Button(Rect r, GUIContent c) => Button(r, c.text);
        public static bool Button(Rect r, GUIContent c, GUIStyle style) => Button(r, c.text);
        /// <summary>
        /// Flips on mouse down, as Button does here; Unity flips on mouse up.
        /// </summary>
        public static bool Toggle(Rect r, bool value, string text) { GUIRecord.Add("Toggle", r, text); return GUIRecord.Clicked(r) ? !value : value; }
        /// <summary>
        /// Always returns the text passed in; Unity returns the text as the user edited it.
        /// </summary>
        public static string TextField(Rect r, string text) { GUIRecord.Add("TextField", r, text); return text; }
        public static string TextField(Rect r, string text, GUIStyle style) => TextField(r, text);
        public static string TextArea(Rect r, string text) { GUIRecord.Add("TextArea", r, text); return text; }
        /// <summary>
        /// Always returns the value passed in; Unity returns the dragged value.
        /// </summary>
        public static float HorizontalSlider(Rect r, float value, float min, float max) { GUIRecord.Add("Slider", r, null); return value; }
        public static void DrawTexture(Rect r, Texture tex) => GUIRecord.Add("Texture", r, tex?.name);
        public static void DrawTexture(Rect r, Texture tex, ScaleMode mode) => DrawTexture(r, tex);
        public static void DrawTexture(Rect r, Texture tex, ScaleMode mode, bool alphaBlend) => DrawTexture(r, tex);
        public static void DrawTexture(Rect r, Texture tex, ScaleMode mode, bool alphaBlend, float aspect) => DrawTexture(r, tex);
        public static void DrawTexture(Rect r, Texture tex, ScaleMode mode, bool alphaBlend, float aspect, Color color, float borderWidth, float borderRadius) => DrawTexture(r, tex);
        public static void DrawTextureWithTexCoords(Rect r, Texture tex, Rect uv) => DrawTexture(r, tex);
        public static void DrawTextureWithTexCoords(Rect r, Texture tex, Rect uv, bool alphaBlend) => DrawTexture(r, tex);
        public static void BeginGroup(Rect r) => GUIRecord.PushOffset(r.position);
        public static void EndGroup() => GUIRecord.PopOffset();
        public static void BeginClip(Rect r) => BeginGroup(r);
        public static void EndClip() => EndGroup();
        /// <summary>
        /// Returns the scroll position unchanged and clips nothing, so controls outside the outer
        /// rect are still recorded and clickable; Unity updates the position from scrollbars and
        /// the wheel, and clips the view.
        /// </summary>
        public static Vector2 BeginScrollView(Rect outer, Vector2 scroll, Rect view) => BeginScrollView(outer, scroll, view, false, false);
        public static Vector2 BeginScrollView(Rect outer, Vector2 scroll, Rect view, bool alwaysH, bool alwaysV)
        {
            GUIRecord.PushOffset(outer.position - scroll);
            scrolls.Push(scroll);
            return scroll;
        }
        public static Vector2 BeginScrollView(Rect outer, Vector2 scroll, Rect view, bool alwaysH, bool alwaysV, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) => BeginScrollView(outer, scroll, view, alwaysH, alwaysV);
        public static void EndScrollView() { GUIRecord.PopOffset(); if (scrolls.Count > 0) scrolls.Pop(); }
        public static void EndScrollView(bool handleScrollWheel) => EndScrollView();
        public static void SetNextControlName(string name) { }
        public static void FocusControl(string name) { }
        /// <summary>
        /// Names and focus are not tracked: this always gives an empty name, whereas Unity returns
        /// the focused control's name.
        /// </summary>
        public static string GetNameOfFocusedControl() => "";
    }

    public static partial class GUIUtility
    {
        public static int hotControl;
        public static int keyboardControl;
        public static Vector2 GUIToScreenPoint(Vector2 p) => p + GUIRecord.Offset;
        public static Vector2 ScreenToGUIPoint(Vector2 p) => p - GUIRecord.Offset;
        public static Rect GUIToScreenRect(Rect r) => GUIRecord.ToScreen(r);
        /// <summary>
        /// Returns normally here; Unity throws an ExitGUIException to leave the GUI pass.
        /// </summary>
        public static void ExitGUI() { }
    }

    public static partial class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] o) => GUIRecord.Add("Label", Rect.zero, text);
        /// <summary>
        /// Layout controls get a zero rect, and this button never reports a click, unlike Unity's
        /// layout, which places them and returns clicks.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] o) { GUIRecord.Add("Button", Rect.zero, text); return false; }
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
    }

    public partial class GUILayoutOption { }
}
