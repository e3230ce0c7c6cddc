/*
 * A modal picker that lists one section's armor recommendations and lets the user pin or unpin
 * each def. Pin state lives in EnforcementManager, so toggling a row's checkbox or clicking its
 * name saves the change straight away. DoWindowContents runs every frame: it draws the header and
 * search and filter controls, filters the pool, draws each visible row through DrawItemRow, and
 * draws a footer with a section-only clear button. Closing the window by any route calls the
 * owner's ExternalRefresh, so the main tab sees the new pins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace Quartermaster;
    // Pin ("Enforce") individual items for a set. Pinned items are always included
    // in the generated set; the optimizer builds the rest of the set around them.
public class Dialog_SetItemPicker : Window
{
    /// <summary>
    /// May be null; PreClose uses a null-conditional call, so a missing owner just skips the
    /// refresh.
    /// </summary>
    readonly MainTabWindow_BestArmor _owner;
    readonly string _sectionKey;
    /// <summary>
    /// Never null after construction, and this window only reads it; pins are keyed by each entry's
    /// ArmorDef.defName.
    /// </summary>
    readonly List<ArmorRecommendation> _pool;
    /// <summary>
    /// These three fields keep UI state between frames, because DoWindowContents rebuilds
    /// everything from scratch each frame.
    /// </summary>
    bool _pinnedOnly;
    Vector2 _scroll;
    string _search = "";

    const float CtrlH = 30f;
    const float RowH = 30f;
    const float FooterH = 34f;
    const float ColIcon = 30f;
    const float ColCheck = 28f;
    const float ColStat = 52f;                 // Sharp / Blunt / Heat columns
    static readonly Color SectionBg = new Color(0.15f, 0.15f, 0.22f, 0.85f);
    static readonly Color ColorDim = new Color(1f, 1f, 1f, 0.45f);
    static readonly Color ColorBlock = new Color(1f, 0.5f, 0.5f);

    public Dialog_SetItemPicker(string sectionKey, List<ArmorRecommendation> pool, MainTabWindow_BestArmor owner)
        : base()
    {
        _sectionKey = sectionKey;
        // A null pool becomes an empty list, so Count and Where need no null checks, and the list
        // area then shows the "No apparel known" message.
        _pool = pool ?? new List<ArmorRecommendation>();
        _owner = owner;
        doCloseX = true;
        draggable = true;
        resizeable = false;
        closeOnClickedOutside = true;
        preventCameraMotion = false;
    }

    public override Vector2 InitialSize => new Vector2(680f, 720f);

    public override void PreClose()
    {
        base.PreClose();
        // Runs for the Done button, the close X and a click outside alike, so each of them
        // triggers the refresh.
        _owner?.ExternalRefresh();
    }

    public override void DoWindowContents(Rect inRect)
    {
        // ---- Header ----
        float y = inRect.y;
        Text.Font = GameFont.Medium;
        // The header label reuses FooterH as its height.
        Widgets.Label(new Rect(inRect.x, y, inRect.width, FooterH), "Pin items: " + _sectionKey);
        Text.Font = GameFont.Small;
        y += 38f;

        GUI.color = new Color(0.7f, 0.7f, 0.75f);
        Text.Font = GameFont.Tiny;
        Widgets.Label(new Rect(inRect.x, y, inRect.width, 30f),
            "Checked items are always included in the generated set (shown as \"enforced\"). The optimizer builds the rest of the set around them.");
        Text.Font = GameFont.Small;
        GUI.color = Color.white;
        y += 32f;

        Rect searchRect = new Rect(inRect.x, y, 320f, CtrlH);
        _search = Widgets.TextField(searchRect, _search);
        // Draws a placeholder over the empty text field; it vanishes as soon as any text is typed.
        if (_search.NullOrEmpty())
        {
            GUI.color = new Color(0.6f, 0.6f, 0.6f);
            Widgets.Label(new Rect(searchRect.x + 6f, searchRect.y + 4f, searchRect.width - 10f, CtrlH), "Search...");
            GUI.color = Color.white;
        }

        Widgets.CheckboxLabeled(new Rect(searchRect.xMax + 12f, y + 3f, 160f, CtrlH), "Pinned only", ref _pinnedOnly);

        // Counts only the pins among this pool's defs, not the global total; the same count also
        // decides whether the clear button is shown.
        int pinnedTotal = _pool.Count(r => EnforcementManager.IsEnforced(r.ArmorDef));
        Text.Anchor = TextAnchor.MiddleRight;
        GUI.color = new Color(0.75f, 0.75f, 0.8f);
        Widgets.Label(new Rect(inRect.xMax - 180f, y, 180f, CtrlH), pinnedTotal + " pinned");
        GUI.color = Color.white;
        Text.Anchor = TextAnchor.UpperLeft;

        y += CtrlH + 6f;

        // ---- Item list (filtered) ----
        List<ArmorRecommendation> filtered = _pool.Where(r =>
                (!_pinnedOnly || EnforcementManager.IsEnforced(r.ArmorDef))
                && (_search.NullOrEmpty() || r.ArmorDef.label.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0))
            .ToList();

        // The list takes whatever height is left above the footer; with inRect.y = 0 and yMax =
        // 680, y has advanced 38 + 32 + 36 = 106, so listH = 680 - 106 - 34 - 6 = 534.
        float listH = inRect.yMax - y - FooterH - 6f;
        Rect listRect = new Rect(inRect.x, y, inRect.width, listH);

        // The two messages tell an empty pool apart from a filter that removed every entry.
        if (filtered.Count == 0)
        {
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = new Color(0.7f, 0.7f, 0.7f);
            Widgets.Label(listRect, _pool.Count == 0 ? "No apparel known for this category." : "No items match the current filter.");
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
        }
        else
        {
            // 16 px are left for the vertical scrollbar, and the content height is one RowH per
            // row, e.g. 20 matches give 600 px.
            Rect viewRect = new Rect(0f, 0f, listRect.width - 16f, filtered.Count * RowH);
            Widgets.BeginScrollView(listRect, ref _scroll, viewRect);

            float filtY = 0f;
            for (int i = 0; i < filtered.Count; i++)
            {
                // The index is the position in the filtered list, so row striping stays
                // alternating after filtering.
                DrawItemRow(new Rect(0f, filtY, viewRect.width, RowH), filtered[i], i);
                filtY += RowH;
            }

            Widgets.EndScrollView();
        }

        // ---- Footer ----
        float footY = inRect.yMax - FooterH;
        Rect clearRect = new Rect(inRect.x, footY, 220f, CtrlH);
        // The button is hidden while none of this pool's defs is pinned.
        if (pinnedTotal > 0)
        {
            if (Widgets.ButtonText(clearRect, "Clear " + _sectionKey + " pins"))
            {
                // Only this section's candidates -- not ClearAll.
                foreach (ArmorRecommendation r in _pool.ToList())
                    EnforcementManager.Unenforce(r.ArmorDef.defName);
            }
        }
        // Close leads to PreClose, which refreshes the owner.
        if (Widgets.ButtonText(new Rect(inRect.xMax - 140f, footY, 140f, CtrlH), "Done"))
            Close();
    }

    void DrawItemRow(Rect rect, ArmorRecommendation rec, int index)
    {
        // Even rows get a light highlight, which gives alternating stripes.
        if (index % 2 == 0)
            Widgets.DrawLightHighlight(rect);

        float x = rect.x + 2f;

        // Pin
        Text.Anchor = TextAnchor.MiddleLeft;
        bool enforced = EnforcementManager.IsEnforced(rec.ArmorDef);
        // The checkbox edits a local copy, and SetEnforced runs only when the user flipped it, so
        // drawing never saves each frame.
        bool pinTemp = enforced;
        Widgets.Checkbox(x, rect.y + (rect.height - 24f) / 2f, ref pinTemp, 24f);
        if (pinTemp != enforced)
            EnforcementManager.SetEnforced(rec.ArmorDef.defName, pinTemp);
        x += ColCheck;

        // Icon
        bool fullyAvailable = rec.IsFullyAvailable;
        Rect iconRect = new Rect(x, rect.y + 1f, 26f, rect.height - 2f);
        // Items that are not fully available get their icon drawn at 0.4 alpha.
        Widgets.ThingIcon(iconRect, rec.ArmorDef, rec.StuffDef, null, 1f, null, null, fullyAvailable ? 1f : 0.4f);
        x += ColIcon;

        // The dim color stays in effect for the name and stat labels until the reset further down.
        if (!fullyAvailable) GUI.color = ColorDim;

        // Name (fill)
        float statsW = ColStat * 3;
        // The name column takes the leftover width after the checkbox and icon columns, three stat
        // columns (156) and 110 px kept for the block reason; for a 600 px row, x - rect.x = 2 +
        // 28 + 30 = 60, so nameW = 600 - 60 - 156 - 110 = 274.
        float nameW = rect.width - (x - rect.x) - statsW - 110f;
        Rect nameRect = new Rect(x, rect.y, nameW, rect.height);
        Widgets.Label(nameRect, rec.ArmorDef.LabelCap);
        // Clicking the name toggles the pin as well, flipping the state that was read before the
        // checkbox was drawn.
        if (Widgets.ButtonInvisible(nameRect))
            EnforcementManager.SetEnforced(rec.ArmorDef.defName, !enforced);
        x += nameW;

        // A local function that captures x and moves it on by 52 after each 48 px label, leaving a
        // 4 px gap between stat columns.
        void Stat(float v)
        {
            // ToStringPercent shows a fraction as a whole percent, e.g. 0.28 becomes 28%.
            Widgets.Label(new Rect(x, rect.y, 48f, rect.height), v.ToStringPercent("F0"));
            x += ColStat;
        }
        Stat(rec.SharpRating);
        Stat(rec.BluntRating);
        Stat(rec.HeatRating);

        if (!fullyAvailable)
        {
            GUI.color = ColorBlock;
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleRight;
            // Right-aligned inside the last 108 px, which is the space the name width calculation
            // kept free.
            Widgets.Label(new Rect(rect.xMax - 108f, rect.y, 104f, rect.height), "needs " + rec.BlockReason);
            Text.Font = GameFont.Small;
        }

        // Color and anchor are reset here for every row; the font was already reset inside the
        // branch, so later widgets draw normally.
        GUI.color = Color.white;
        Text.Anchor = TextAnchor.UpperLeft;

        // The tooltip shows only when the def has a description, with the label above it.
        if (Mouse.IsOver(rect) && !rec.ArmorDef.description.NullOrEmpty())
            TooltipHandler.TipRegion(rect, rec.ArmorDef.LabelCap + "\n\n" + rec.ArmorDef.description);
    }
}
