/*
 * Draws a window with two panels that move gear or material defs between a staging list on the
 * left and an excluded list on the right. Each frame, DoWindowContents first calls EnsureView,
 * which rebuilds the filtered, grouped lists only when the view, search text, grouping, detector
 * filter or exclusion count has changed. It then draws the tabs, the control rows, both panels and
 * the footer. Checkbox state lives in two defName sets that rows, select helpers and drag sweeps
 * all share. Footer buttons push those sets to ExclusionManager or MaterialExclusionManager, and
 * the resulting change in Count forces a rebuild on the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace Quartermaster
{
    /// <summary>
    /// Window that cannot be dragged or resized and has a close X; all of its mutable state is
    /// declared at the bottom of the class.
    /// </summary>
    public class Dialog_ExclusionManager : Window
    {
        /// <summary>
        /// Owning tab, told to refresh when this window closes; the null-conditional call in
        /// PreClose tolerates a null owner.
        /// </summary>
        private readonly MainTabWindow_BestArmor _owner;

        public Dialog_ExclusionManager(MainTabWindow_BestArmor owner)
        {
            _owner = owner;
            doCloseX = true;
            draggable = false;
            resizeable = false;
            // A click outside the window does not close it, so checks that are staged but not yet
            // applied survive a stray click.
            closeOnClickedOutside = false;
            preventCameraMotion = false;
        }

        /// <summary>
        /// Fixed size. The panels split the inner width as (width - 12) / 2 each, so an inner width
        /// of 1000 gives two lists 494 wide with a 12 gap.
        /// </summary>
        public override Vector2 InitialSize => new Vector2(1040f, 720f);

        public override void PreClose()
        {
            // Runs the base close handling first, then calls ExternalRefresh on the owner each
            // time the window closes.
            base.PreClose();
            _owner?.ExternalRefresh();
        }

        public override void DoWindowContents(Rect inRect)
        {
            // Must run before any drawing so the panels read lists that match this frame's view,
            // search, grouping, filter and exclusion count.
            EnsureView();

            float y = inRect.y;

            DrawViewTabs(new Rect(inRect.x, y, inRect.width, CtrlH));      // Gear / Materials
            // Rows are drawn CtrlH (30) tall but advance by FooterH (34), which leaves a 4px gap
            // under each top row.
            y += FooterH;
            DrawControlRow1(new Rect(inRect.x, y, inRect.width, CtrlH));   // Search + (Gear: detector filters)
            y += FooterH;

            // Only the Gear view has a grouping row. In Gear, lists start 34 + 34 + 36 = 104 below
            // the top; in Materials they start at 74.
            if (_view == ExclusionView.Gear)
            {
                DrawControlRow2(new Rect(inRect.x, y, inRect.width, CtrlH)); // grouping (Gear only)
                y += CtrlH + 6f;
            }
            else
            {
                y += 6f;
            }

            // Reserves FooterH plus a 6px gap at the bottom, so the list height is whatever
            // remains between y and the footer.
            float listsBottom = inRect.yMax - FooterH - 6f;
            float listHeight  = listsBottom - y;
            float halfWidth   = (inRect.width - 12f) / 2f;

            var leftRect  = new Rect(inRect.x,                     y, halfWidth, listHeight);
            var rightRect = new Rect(inRect.x + halfWidth + 12f,   y, halfWidth, listHeight);

            DrawLeftPanel(leftRect);
            DrawRightPanel(rightRect);
            DrawFooter(new Rect(inRect.x, listsBottom + 6f, inRect.width, FooterH));

            // End any drag-select sweep when the mouse button is released anywhere.
            if (Event.current.rawType == EventType.MouseUp)
            {
                // rawType still reports MouseUp after a control has consumed the event. Clearing
                // both fields stops HandleRowDragSelect from applying any further sweep.
                _dragging = false;
                _dragSet = null;
            }
        }

        // ---------- Gear / Materials tabs ----------

        private void DrawViewTabs(Rect rect)
        {
            float x = rect.x;
            // Each button returns the x where the next one starts, so the tabs lay out left to
            // right.
            x = DrawViewButton(x, rect.y, rect.height, ExclusionView.Gear, "Gear");
            DrawViewButton(x, rect.y, rect.height, ExclusionView.Materials, "Materials");
        }

        /// <summary>
        /// Returns the next x after a 6px gap. Clicking the tab that is already active changes
        /// nothing. Switching tabs clears both checked sets, because gear and material defNames
        /// share them.
        /// </summary>
        private float DrawViewButton(float x, float y, float h, ExclusionView v, string label)
        {
            // Width is the label width plus 22, but never below 110. A 50px label therefore still
            // gets a 110px button.
            float w = Mathf.Max(Text.CalcSize(label).x + 22f, 110f);
            var r = new Rect(x, y + 1f, w, h - 2f);
            if (Widgets.ButtonText(r, label) && _view != v)
            {
                _view = v;
                ClearSelections();
                _filter = null;   // detector filters are Gear-only
            }
            // The highlight is drawn after the button, so it overlays the button for the active
            // view.
            if (_view == v) Widgets.DrawHighlightSelected(r);
            return x + w + 6f;
        }

        // ---------- Filter / grouping control rows ----------

        private void DrawControlRow1(Rect rect)
        {
            float x = rect.x;

            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font   = GameFont.Small;
            Widgets.Label(new Rect(x, rect.y, 54f, rect.height), "Search:");
            x += 54f;
            // _search is read into the cache key at the start of the frame, before this field is
            // drawn, so typed text changes the lists one frame later.
            _search = Widgets.TextField(new Rect(x, rect.y + 3f, 220f, rect.height - 6f), _search);
            x += 230f;

            // Detector filters only apply to the Gear list.
            if (_view == ExclusionView.Gear)
            {
                Widgets.Label(new Rect(x, rect.y, 60f, rect.height), "Suggest:");
                x += 62f;
                x = DrawFilterButton(x, rect.y, rect.height, ExclusionDetector.HeavyWeaponExt, "Heavy weapons");
                DrawFilterButton(x, rect.y, rect.height, ExclusionDetector.KeywordScan, "Oversized (class/tag)");
            }

            // Only the anchor is reset here; the font is left as Small.
            Text.Anchor = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// `active` is captured before the click. Clicking the active detector turns the filter
        /// off, and clicking another one replaces it. Selections are cleared in both cases.
        /// </summary>
        private float DrawFilterButton(float x, float y, float h, ExclusionDetector det, string label)
        {
            float w = Mathf.Max(Text.CalcSize(label).x + 18f, 90f);
            var r = new Rect(x, y + 1f, w, h - 2f);
            bool active = _filter == det;
            if (Widgets.ButtonText(r, label))
            {
                ClearSelections();
                if (active)
                {
                    _filter = null;          // toggle off
                }
                else
                {
                    _filter = det;           // switch to this detector's suggestions
                    // StageAllShownLeft calls VisibleFor directly rather than reading the cache,
                    // because the cached lists still reflect the old filter until the next
                    // EnsureView.
                    StageAllShownLeft();     // highlight ALL of them for exclusion, ready to go
                }
            }
            if (active) Widgets.DrawHighlightSelected(r);
            return x + w + 6f;
        }

        private void DrawControlRow2(Rect rect)
        {
            float x = rect.x;

            Text.Anchor = TextAnchor.MiddleLeft;
            // Same left-to-right layout as the view tabs, each button returning the next x.
            Widgets.Label(new Rect(x, rect.y, 60f, rect.height), "Group by:");
            x += 64f;
            x = DrawGroupButton(x, rect.y, rect.height, ExclusionGrouping.Mod,      "By Mod");
            x = DrawGroupButton(x, rect.y, rect.height, ExclusionGrouping.Type,     "By Type");
            x = DrawGroupButton(x, rect.y, rect.height, ExclusionGrouping.ClassTag, "By Class/Tag");
            DrawGroupButton(x, rect.y, rect.height, ExclusionGrouping.Bench,         "By Bench");
            Text.Anchor = TextAnchor.UpperLeft;
        }

        private float DrawGroupButton(float x, float y, float h, ExclusionGrouping g, string label)
        {
            // Width is the label width plus 18, with a minimum of 80; selecting the current
            // grouping again does nothing.
            float w = Mathf.Max(Text.CalcSize(label).x + 18f, 80f);
            var r = new Rect(x, y + 1f, w, h - 2f);
            if (Widgets.ButtonText(r, label) && _grouping != g)
            {
                _grouping = g;
                ClearSelections();   // group keys differ across views/groupings
            }
            if (_grouping == g) Widgets.DrawHighlightSelected(r);
            return x + w + 6f;
        }

        // ---------- View + cache rebuild (filter -> sort -> group per _grouping) ----------

        private List<ExclusionCandidate> VisibleFor(bool excluded)
        {
            // The query is trimmed and lowercased, and an empty query disables text matching. For
            // example, " Steel " becomes "steel". A candidate stays when its exclusion state
            // equals `excluded`, when it matches the detector (or no filter is set), and when its
            // label or mod name contains the query. The text match is case-insensitive because
            // both sides are lowercased.
            string q = _search.Trim().ToLowerInvariant();
            return ExclusionDetectors.Candidates
                .Where(c => ExclusionManager.IsExcluded(c.Def) == excluded)
                .Where(c => !_filter.HasValue || c.MatchedBy(_filter.Value))
                .Where(c => q.Length == 0
                    || c.Label.ToLowerInvariant().Contains(q)
                    || c.ModName.ToLowerInvariant().Contains(q))
                .ToList();
        }

        private List<(string title, List<ExclusionCandidate> items)>
            GroupSections(List<ExclusionCandidate> items)
        {
            // Produces titled sections. Sections are ordered by key with the default string
            // ordering, and the items in each section are ordered by KeyStatValue, highest first.
            var sections = new List<(string, List<ExclusionCandidate>)>();

            switch (_grouping)
            {
                // In this grouping one candidate can appear in several sections. All of its rows
                // share one defName entry in the checked set, so checking any copy checks them
                // all.
                case ExclusionGrouping.ClassTag:
                    // pawnkinds/personas list several classes -> duplicated under each class
                    var bucket = new Dictionary<string, List<ExclusionCandidate>>();
                    foreach (var c in items)
                    {
                        // A candidate with no class tags goes into a single "(no class/tag)"
                        // bucket instead of being dropped.
                        var tags = c.ClassTags.Count > 0 ? c.ClassTags : new List<string> { "(no class/tag)" };
                        foreach (var tag in tags)
                        {
                            // Creates the list for a tag the first time that tag is seen, then
                            // appends to it.
                            if (!bucket.TryGetValue(tag, out var list)) bucket[tag] = list = new List<ExclusionCandidate>();
                            list.Add(c);
                        }
                    }
                    // The dictionary has no order, so buckets are sorted by tag only after all of
                    // them are filled.
                    foreach (var kv in bucket.OrderBy(k => k.Key))
                        sections.Add((kv.Key, kv.Value.OrderByDescending(c => c.KeyStatValue).ToList()));
                    break;

                case ExclusionGrouping.Type:
                    foreach (var g in items.GroupBy(c => c.TypeCategory).OrderBy(g => g.Key))
                        sections.Add((g.Key, g.OrderByDescending(c => c.KeyStatValue).ToList()));
                    break;

                case ExclusionGrouping.Bench:
                    // A null or empty bench label is grouped under "(not craftable)".
                    foreach (var g in items.GroupBy(c => string.IsNullOrEmpty(c.BenchLabel) ? "(not craftable)" : c.BenchLabel)
                                            .OrderBy(g => g.Key))
                        sections.Add((g.Key, g.OrderByDescending(c => c.KeyStatValue).ToList()));
                    break;

                // Handles Mod and any grouping value not named above.
                default: // Mod
                    foreach (var g in items.GroupBy(c => c.ModName).OrderBy(g => g.Key))
                        sections.Add((g.Key, g.OrderByDescending(c => c.KeyStatValue).ToList()));
                    break;
            }

            return sections;
        }

        // ---------- Selection helpers + per-(view/grouping/filter/size/search) cache ----------

        // Suggestion check-all: when a detector filter is applied, pre-stage ALL matching items (left panel).
        private void StageAllShownLeft()
        {
            // Adds to the current set rather than replacing it. Its one caller clears the set
            // first, so the result is exactly the unexcluded items that match the new filter and
            // the current search.
            foreach (var c in VisibleFor(false)) _stagedChecked.Add(c.Def.defName);
        }

        private void ClearSelections()
        {
            // Called on tab, grouping and filter changes, so a checked set never mixes items from
            // different views or filters.
            _stagedChecked.Clear();
            _excludedChecked.Clear();
        }

        private void EnsureView()
        {
            // The size of the active manager is part of the cache key. When the footer adds or
            // removes exclusions, the count changes and items move between panels on the next
            // frame.
            int sizeNow = _view == ExclusionView.Materials ? MaterialExclusionManager.Count : ExclusionManager.Count;
            // `_built` starts false and `_lastCount` starts at -1, so the first call always
            // rebuilds.
            if (_built && _lastView == _view && _lastSearch == _search
                && _lastGrouping == _grouping && _lastFilter == _filter && _lastCount == sizeNow) return;

            _built = true;
            _lastView = _view; _lastSearch = _search;
            _lastGrouping = _grouping; _lastFilter = _filter; _lastCount = sizeNow;

            // The Materials branch rebuilds only the material lists; the gear lists keep their
            // last contents until the Gear view is rebuilt.
            if (_view == ExclusionView.Materials)
            {
                _matLeftShown    = MaterialsFor(excluded: false);
                _matRightShown   = MaterialsFor(excluded: true);
                _matLeftSections = GroupMaterials(_matLeftShown);
                _matRightSections= GroupMaterials(_matRightShown);
                return;
            }

            // Each panel is filtered first and then grouped; the flat lists are kept because the
            // select helpers act on them.
            _leftShown  = VisibleFor(false);
            _rightShown = VisibleFor(true);
            _leftSections  = GroupSections(_leftShown);
            _rightSections = GroupSections(_rightShown);
        }

        // ---------- Materials-view data ----------

        private List<MaterialCandidate> MaterialsFor(bool excluded)
        {
            // Matches on the label only and ignores any detector filter; excluded state comes from
            // MaterialExclusionManager.
            string q = _search.Trim().ToLowerInvariant();
            return MaterialCatalog.All
                .Where(m => MaterialExclusionManager.IsExcluded(m.Def) == excluded)
                .Where(m => q.Length == 0 || m.Label.ToLowerInvariant().Contains(q))
                .ToList();
        }

        // Category-first grouping, curated order (Steel, Precious metals, Woods, ...), items by market value desc.
        private List<(string title, List<MaterialCandidate> items)> GroupMaterials(List<MaterialCandidate> items)
        {
            // Categories are ordered by MaterialCatalog.CategoryRank, with the category name
            // breaking ties. Within a category, items are ordered by MarketValue, highest first,
            // then by label.
            var sections = new List<(string, List<MaterialCandidate>)>();
            foreach (var g in items.GroupBy(m => m.Category)
                                   .OrderBy(g => MaterialCatalog.CategoryRank(g.Key)).ThenBy(g => g.Key))
            {
                sections.Add((g.Key, g.OrderByDescending(m => m.MarketValue).ThenBy(m => m.Label).ToList()));
            }
            return sections;
        }

        // ---------- Candidate rows ----------

        private void DrawCandidateRow(Rect rect, ExclusionCandidate c, HashSet<string> checkedSet)
        {
            // Column layout: checkbox (30), icon (row height + 2), name (flexible, at least 80),
            // key stat (90), reasons (180). For a row 470 wide and 30 tall starting at 0, the name
            // starts at 64 and nameW = max(80, 470 - 64 - 90 - 180 - 8) = 128.
            if (Mouse.IsOver(rect)) Widgets.DrawHighlight(rect);

            float x = rect.x + 2f;
            string defName   = c.Def.defName;
            bool   isChecked = checkedSet.Contains(defName);

            var checkRect = new Rect(x, rect.y + (rect.height - Widgets.CheckboxSize) / 2f,
                Widgets.CheckboxSize, Widgets.CheckboxSize);
            // Draw-only checkbox. The click is taken by HandleRowDragSelect over the whole row
            // rect, so pressing anywhere on the row toggles it.
            Widgets.CheckboxDraw(checkRect.x, checkRect.y, isChecked, false,
                Widgets.CheckboxSize, null, null);
            // Uses isChecked as read before the click, so the drawn box shows the new state from
            // the next frame.
            HandleRowDragSelect(rect, defName, checkedSet, isChecked);
            x += 30f;

            float iconSize = rect.height - 2f;
            Widgets.ThingIcon(new Rect(x, rect.y + 1f, iconSize, iconSize),
                c.Def, null, null, 1f, null, null, 1f);
            x += rect.height + 2f;

            const float statW   = 90f, flagsW = 180f;
            // On narrow rows the name keeps 80px, and the later columns can extend past the row's
            // right edge.
            float nameW = Mathf.Max(80f,
                rect.xMax - x - statW - flagsW - 8f);

            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font   = GameFont.Small;
            Widgets.Label(new Rect(x, rect.y, nameW, rect.height), c.DisplayLabel);
            x += nameW + 4f;

            Text.Anchor = TextAnchor.MiddleRight;
            GUI.color = new Color(0.7f, 0.85f, 1f);
            Widgets.Label(new Rect(x, rect.y, statW, rect.height), c.KeyStatLabel);
            x += statW + 4f;

            GUI.color = new Color(1f, 0.7f, 0.4f);
            Text.Anchor = TextAnchor.MiddleLeft;
            Widgets.Label(new Rect(x, rect.y, flagsW, rect.height), c.ReasonSummary);
            // Resets the color tint so later widgets are not drawn orange.
            GUI.color  = Color.white;

            Text.Anchor = TextAnchor.UpperLeft;

            // The tooltip appears only when the def has a description; the text is the capitalised
            // label followed by that description.
            if (Mouse.IsOver(rect) && !c.Def.description.NullOrEmpty())
                TooltipHandler.TipRegion(rect, c.Def.LabelCap + "\n\n" + c.Def.description);
        }

        // Click-drag sweep: click a row's checkbox to toggle and start a drag; hovering more rows while the
        // button is held applies the same state (value captured at drag start). Used by every candidate panel.
        private void HandleRowDragSelect(Rect rowRect, string defName, HashSet<string> checkedSet, bool isChecked)
        {
            // Called once per visible row for each event. A left press over the row starts a
            // sweep. `ev.Use()` consumes the press so no other control also reacts to it.
            var ev = Event.current;
            bool over = Mouse.IsOver(rowRect);

            if (ev.type == EventType.MouseDown && ev.button == 0 && over)
            {
                _dragging = true;
                _dragSet = checkedSet;
                // The sweep value is the opposite of the clicked row's state. Starting on an
                // unchecked row sets true, so every row swept afterwards becomes checked, whatever
                // its own state.
                _dragValue = !isChecked;          // toggle this row, then sweep with the new value
                SetChecked(checkedSet, defName, _dragValue);
                ev.Use();
            }
            else if (_dragging && _dragSet == checkedSet && over &&
                     (ev.type == EventType.MouseDrag || ev.type == EventType.MouseMove))
            {
                SetChecked(checkedSet, defName, _dragValue);
            }
        }

        /// <summary>
        /// Adding an entry that is already present, or removing one that is absent, leaves the set
        /// unchanged, so repeated sweep events over the same row are harmless.
        /// </summary>
        private static void SetChecked(HashSet<string> set, string defName, bool value)
        {
            if (value) set.Add(defName);
            else       set.Remove(defName);
        }

        // ---------- Candidate lists (virtualized grouped scroll) ----------

        private void DrawCandidateList(Rect rect,
            List<(string title, List<ExclusionCandidate> items)> sections,
            HashSet<string> checkedSet, ref Vector2 scroll)
        {
            // With no sections, shows a grey centred message and skips the scroll view entirely.
            if (sections.Count == 0)
            {
                Text.Anchor = TextAnchor.MiddleCenter;
                GUI.color = new Color(0.7f, 0.7f, 0.7f);
                Widgets.Label(rect, "No items match the current search/filter.");
                GUI.color = Color.white;
                Text.Anchor = TextAnchor.UpperLeft;
                return;
            }

            // Total height counts every section and row. For example, two sections with 3 and 5
            // items give 2*22 + 8*30 = 284.
            float contentHeight = 0f;
            for (int s = 0; s < sections.Count; s++)
                contentHeight += SectionH + sections[s].items.Count * RowH;

            // Leaves 16px for the scrollbar. The height is at least the visible rect's height, so
            // short lists fill the panel.
            var viewRect = new Rect(0f, 0f, rect.width - 16f, Mathf.Max(contentHeight, rect.height));
            Widgets.BeginScrollView(rect, ref scroll, viewRect);

            // Only headers and rows within one row of the visible window are drawn. `y` still
            // advances for every item, so the positions of later rows stay correct.
            float viewTop    = scroll.y - RowH;
            float viewBottom = scroll.y + rect.height + RowH;
            float y = 0f;
            int rowIndex = 0;

            foreach (var (title, items) in sections)
            {
                if (y + SectionH >= viewTop && y <= viewBottom)
                {
                    var headerRect = new Rect(0f, y, viewRect.width, SectionH);
                    Widgets.DrawBoxSolid(headerRect, SectionBg);
                    Text.Font   = GameFont.Tiny;
                    Text.Anchor = TextAnchor.MiddleLeft;
                    GUI.color   = new Color(0.85f, 0.85f, 1f);
                    Widgets.Label(new Rect(headerRect.x + 8f, headerRect.y, headerRect.width - 8f, headerRect.height),
                        $"{title}  ({items.Count})");
                    GUI.color   = Color.white;
                    Text.Font   = GameFont.Small;
                    Text.Anchor = TextAnchor.UpperLeft;
                }
                y += SectionH;

                foreach (var c in items)
                {
                    if (y + RowH >= viewTop && y <= viewBottom)
                    {
                        var rowRect = new Rect(0f, y, viewRect.width, RowH);
                        // rowIndex counts skipped rows too, so each item keeps the same stripe as
                        // the list scrolls.
                        if (rowIndex % 2 == 0) Widgets.DrawLightHighlight(rowRect);
                        DrawCandidateRow(rowRect, c, checkedSet);
                    }
                    rowIndex++;
                    y += RowH;
                }
            }

            Widgets.EndScrollView();
        }

        // ---------- Left / Right panels ----------

        private void DrawLeftPanel(Rect rect)
        {
            // Both views share `_leftScroll` and `_rightScroll`, so switching tabs keeps the
            // previous scroll offset.
            if (_view == ExclusionView.Materials)
            {
                var (header, content) = PanelFrame(rect, "Staging: materials to exclude");
                DrawMaterialSelectHelpers(header, _matLeftShown, _stagedChecked);
                DrawMaterialList(content, _matLeftSections, _stagedChecked, ref _leftScroll);
                return;
            }

            // Left panel rows read and write `_stagedChecked`, whose entries the footer's Add
            // button applies.
            var (headerRect, contentRect) = PanelFrame(rect, "Staging: items to exclude");
            DrawSelectHelpers(headerRect, _leftShown, _stagedChecked);
            DrawCandidateList(contentRect, _leftSections, _stagedChecked, ref _leftScroll);
        }

        private void DrawRightPanel(Rect rect)
        {
            if (_view == ExclusionView.Materials)
            {
                var (header, content) = PanelFrame(rect, $"Excluded: {MaterialExclusionManager.Count} material(s)");
                DrawMaterialSelectHelpers(header, _matRightShown, _excludedChecked);
                DrawMaterialList(content, _matRightSections, _excludedChecked, ref _rightScroll);
                return;
            }

            // The title shows the manager's total excluded count, not the number that passes the
            // current search and filter.
            var (headerRect, contentRect) = PanelFrame(rect, $"Excluded: {ExclusionManager.Count} item(s)");
            DrawSelectHelpers(headerRect, _rightShown, _excludedChecked);
            DrawCandidateList(contentRect, _rightSections, _excludedChecked, ref _rightScroll);
        }

        // Shared panel frame: bordered box with a title; returns the header and content rects.
        private (Rect header, Rect content) PanelFrame(Rect rect, string title)
        {
            // Content is inset 4px. The header is 24 tall, and the content starts 28 below the
            // inset top, leaving a 4px gap.
            Widgets.DrawMenuSection(rect);
            var inner = rect.ContractedBy(4f);

            var headerRect = new Rect(inner.x, inner.y, inner.width, 24f);
            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font   = GameFont.Small;
            Widgets.Label(headerRect, title);
            Text.Anchor = TextAnchor.UpperLeft;

            var contentRect = new Rect(inner.x, inner.y + 28f, inner.width, inner.height - 28f);
            return (headerRect, contentRect);
        }

        private void DrawSelectHelpers(Rect header, List<ExclusionCandidate> shown, HashSet<string> checkedSet)
        {
            // Does nothing while the flat list is null. Otherwise it acts on every item that
            // passes the current search and filter, including rows scrolled out of view. "None"
            // removes only those items, so checks on items hidden by the filter stay set.
            if (shown == null) return;
            // "None" is 54 wide at the header's right edge, and "Select all" is 76 wide, placed
            // 2px to its left.
            var btnRect = new Rect(header.xMax - 54f, header.y, 54f, header.height);

            if (Widgets.ButtonText(new Rect(btnRect.x - 78f, header.y, 76f, header.height), "Select all"))
                foreach (var c in shown) checkedSet.Add(c.Def.defName);

            if (Widgets.ButtonText(btnRect, "None"))
                foreach (var c in shown) checkedSet.Remove(c.Def.defName);
        }

        private void DrawMaterialSelectHelpers(Rect header, List<MaterialCandidate> shown, HashSet<string> checkedSet)
        {
            // Same as DrawSelectHelpers, but for material candidates; it shares the same checked
            // sets, keyed by defName.
            if (shown == null) return;
            var btnRect = new Rect(header.xMax - 54f, header.y, 54f, header.height);

            if (Widgets.ButtonText(new Rect(btnRect.x - 78f, header.y, 76f, header.height), "Select all"))
                foreach (var m in shown) checkedSet.Add(m.Def.defName);

            if (Widgets.ButtonText(btnRect, "None"))
                foreach (var m in shown) checkedSet.Remove(m.Def.defName);
        }

        private void DrawMaterialList(Rect rect,
            List<(string title, List<MaterialCandidate> items)> sections,
            HashSet<string> checkedSet, ref Vector2 scroll)
        {
            // Treats null sections like an empty list and shows a message that mentions only
            // search, since materials have no detector filter.
            if (sections == null || sections.Count == 0)
            {
                Text.Anchor = TextAnchor.MiddleCenter;
                GUI.color = new Color(0.7f, 0.7f, 0.7f);
                Widgets.Label(rect, "No materials match the current search.");
                GUI.color = Color.white;
                Text.Anchor = TextAnchor.UpperLeft;
                return;
            }

            // Same height sum and visible-window culling as DrawCandidateList, with
            // MaterialCandidate rows.
            float contentHeight = 0f;
            for (int s = 0; s < sections.Count; s++)
                contentHeight += SectionH + sections[s].items.Count * RowH;

            var viewRect = new Rect(0f, 0f, rect.width - 16f, Mathf.Max(contentHeight, rect.height));
            Widgets.BeginScrollView(rect, ref scroll, viewRect);

            float viewTop    = scroll.y - RowH;
            float viewBottom = scroll.y + rect.height + RowH;
            float y = 0f;
            int rowIndex = 0;

            foreach (var (title, items) in sections)
            {
                if (y + SectionH >= viewTop && y <= viewBottom)
                {
                    var headerRect = new Rect(0f, y, viewRect.width, SectionH);
                    Widgets.DrawBoxSolid(headerRect, SectionBg);
                    Text.Font   = GameFont.Tiny;
                    Text.Anchor = TextAnchor.MiddleLeft;
                    GUI.color   = new Color(0.85f, 0.85f, 1f);
                    Widgets.Label(new Rect(headerRect.x + 8f, headerRect.y, headerRect.width - 8f, headerRect.height),
                        $"{title}  ({items.Count})");
                    GUI.color   = Color.white;
                    Text.Font   = GameFont.Small;
                    Text.Anchor = TextAnchor.UpperLeft;
                }
                y += SectionH;

                foreach (var m in items)
                {
                    if (y + RowH >= viewTop && y <= viewBottom)
                    {
                        var rowRect = new Rect(0f, y, viewRect.width, RowH);
                        // Stripe parity comes from rowIndex across all sections, as in the gear
                        // list.
                        if (rowIndex % 2 == 0) Widgets.DrawLightHighlight(rowRect);
                        DrawMaterialRow(rowRect, m, checkedSet);
                    }
                    rowIndex++;
                    y += RowH;
                }
            }

            Widgets.EndScrollView();
        }

        private void DrawMaterialRow(Rect rect, MaterialCandidate m, HashSet<string> checkedSet)
        {
            // Same layout as the gear row without the reasons column: checkbox, icon, name of at
            // least 80, and a 90-wide value column.
            if (Mouse.IsOver(rect)) Widgets.DrawHighlight(rect);

            float x = rect.x + 2f;
            string defName = m.Def.defName;
            bool isChecked = checkedSet.Contains(defName);

            Widgets.CheckboxDraw(x, rect.y + (rect.height - Widgets.CheckboxSize) / 2f, isChecked,
                false, Widgets.CheckboxSize, null, null);
            // Shares the drag sweep with gear rows, so clicking or sweeping across material rows
            // works the same way.
            HandleRowDragSelect(rect, defName, checkedSet, isChecked);
            x += 30f;

            // Icon: drawn without stuff.
            float iconSize = rect.height - 2f;
            Widgets.ThingIcon(new Rect(x, rect.y + 1f, iconSize, iconSize), m.Def, null, null, 1f, null, null, 1f);
            x += rect.height + 2f;

            const float valueW = 90f;
            float nameW = Mathf.Max(80f, rect.xMax - x - valueW - 8f);

            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font   = GameFont.Small;
            Widgets.Label(new Rect(x, rect.y, nameW, rect.height), m.DisplayLabel);
            x += nameW + 4f;

            Text.Anchor = TextAnchor.MiddleRight;
            GUI.color = new Color(0.7f, 0.85f, 1f);
            // ValueLabel goes in the right-aligned, tinted column, matching the key stat column in
            // gear rows.
            Widgets.Label(new Rect(x, rect.y, valueW, rect.height), m.ValueLabel);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;

            // The tooltip appears only for defs with a description, just as in DrawCandidateRow.
            if (Mouse.IsOver(rect) && !m.Def.description.NullOrEmpty())
                TooltipHandler.TipRegion(rect, m.Def.LabelCap + "\n\n" + m.Def.description);
        }

        // ---------- Footer: global actions ----------

        // One shared tint for every group-section title bar so they read as headers vs candidate rows.
        private static readonly Color SectionBg = new Color(0.15f, 0.15f, 0.22f, 0.85f);

        /// <summary>
        /// Acts on whichever manager matches the current view. "Add" applies the left-panel checks
        /// as exclusions, "Remove" lifts the right-panel checks, and "Clear all" empties the whole
        /// manager.
        /// </summary>
        private void DrawFooter(Rect rect)
        {
            bool mats = _view == ExclusionView.Materials;
            // Read once, before any button runs, so the Clear all label and its guard both use the
            // count from the start of the frame.
            int excludedTotal = mats ? MaterialExclusionManager.Count : ExclusionManager.Count;

            string exLabel = $"Add exclusions ({_stagedChecked.Count})";
            if (Widgets.ButtonText(new Rect(rect.x, rect.y, 220f, rect.height), exLabel))
            {
                if (_stagedChecked.Count > 0)
                {
                    // Copies the set before SetExcluded and Clear, so the manager never receives
                    // the live set that is cleared right afterwards.
                    var list = _stagedChecked.ToList();
                    if (mats) MaterialExclusionManager.SetExcluded(list, true);
                    else      ExclusionManager.SetExcluded(list, true);
                    _stagedChecked.Clear();
                }
            }

            string incLabel = $"Remove exclusions ({_excludedChecked.Count})";
            // "Remove" is 220 wide against the right edge; "Clear all" is 140 wide, placed 10px to
            // its left.
            var incRect = new Rect(rect.xMax - 220f, rect.y, 220f, rect.height);
            if (Widgets.ButtonText(incRect, incLabel))
            {
                if (_excludedChecked.Count > 0)
                {
                    var list = _excludedChecked.ToList();
                    if (mats) MaterialExclusionManager.SetExcluded(list, false);
                    else      ExclusionManager.SetExcluded(list, false);
                    _excludedChecked.Clear();
                }
            }

            string clrLabel = $"Clear all ({excludedTotal})";
            if (Widgets.ButtonText(new Rect(incRect.x - 150f, rect.y, 140f, rect.height), clrLabel))
            {
                if (excludedTotal > 0)
                {
                    if (mats) MaterialExclusionManager.ClearAll();
                    else      ExclusionManager.ClearAll();
                    // Clear all also drops the right-panel checks, since every excluded item is
                    // gone, but it leaves left-panel checks staged.
                    _excludedChecked.Clear();
                }
            }
        }

        // ---------- State ----------

        private ExclusionGrouping         _grouping    = ExclusionGrouping.Mod;
        /// <summary>
        /// Reset to null on every tab switch because detectors exist only for the Gear list.
        /// </summary>
        private ExclusionDetector?        _filter      = null;   // null = Show All
        /// <summary>
        /// Starts as an empty string rather than null, so Trim and ToLowerInvariant in the filters
        /// always have a string to work on.
        /// </summary>
        private string                    _search      = "";
        private ExclusionView             _view        = ExclusionView.Gear;

        /// <summary>
        /// One pair of scroll offsets shared by both views.
        /// </summary>
        private Vector2                   _leftScroll, _rightScroll;

        /// <summary>
        /// DefNames checked in the left (staging) and right (excluded) panels, for whichever view
        /// is active; rows read them live, so checking a row needs no cache rebuild.
        /// </summary>
        private readonly HashSet<string>  _stagedChecked  = new HashSet<string>();
        private readonly HashSet<string>  _excludedChecked = new HashSet<string>();

        /// <summary>
        /// -1 never equals a real count, so it forces the first rebuild together with `_built`.
        /// </summary>
        private int _lastCount = -1;

        // Cached lists/grouping (filter -> sort -> group per panel); rebuilt in EnsureView() when stale.
        private string                    _lastSearch;
        private ExclusionGrouping         _lastGrouping;
        private ExclusionDetector?        _lastFilter;
        private ExclusionView             _lastView;
        /// <summary>
        /// False until EnsureView first fills the cached lists.
        /// </summary>
        private bool                      _built;
        private List<ExclusionCandidate>  _leftShown, _rightShown;
        private List<(string title, List<ExclusionCandidate> items)> _leftSections, _rightSections;

        private List<MaterialCandidate>   _matLeftShown, _matRightShown;
        private List<(string title, List<MaterialCandidate> items)>   _matLeftSections, _matRightSections;

        // Click-drag sweep state: which set, and what value (check/uncheck) to sweep.
        private bool        _dragging;
        private bool        _dragValue;
        /// <summary>
        /// The set the current sweep writes to; DoWindowContents resets it to null on mouse
        /// release.
        /// </summary>
        private HashSet<string> _dragSet;

        /// <summary>
        /// CtrlH is the height of the top rows and RowH the height of each list row; FooterH sets
        /// both the footer height and the vertical step between the top rows.
        /// </summary>
        private const float CtrlH = 30f, RowH = 30f, SectionH = 22f, FooterH = 34f;
    }
}
