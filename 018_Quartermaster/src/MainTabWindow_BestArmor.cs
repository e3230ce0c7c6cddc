/*
 * Builds the main tab that recommends armor, utility apparel and weapons for the current map, and
 * lets the player queue crafting bills, jump to owned items, pin items and turn a set into an
 * apparel policy. HardRefresh scans the map through ArmorEvaluator into allRecommendations and
 * derives the standard, best-possible and per-stat utility views from it. Preset results are
 * memoized in _presetCache by ApplyPresetFromCache. A separate owned-items snapshot is captured by
 * CaptureOwnedPool and re-derived by RecomputeOwnedViews. Drawing code only reads these fields,
 * and the row-layout and combined-stat caches detect changes by list reference, so refreshes must
 * assign new lists rather than edit existing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;
using static Verse.Widgets;

namespace Quartermaster
{
    /// <summary>
    /// Keeps all of its state in instance fields, so toggles and tab state last only as long as
    /// this window object. Click handlers either call HardRefresh or SoftRefresh, or rebuild just
    /// the fields that their change affects.
    /// </summary>
    public class MainTabWindow_BestArmor : MainTabWindow
    {
        // ── Data ─────────────────────────────────────────────────────────────
        private List<ArmorRecommendation> allRecommendations;
        /// <summary>
        /// Standard set from the full scan, built with requireMaterials and enforce both true.
        /// </summary>
        private List<ArmorRecommendation> armorSet;
        // Preset state
        private PresetCategory activePreset;
        /// <summary>
        /// Armor set for the active preset, taken from the _presetCache entry, so it is the same
        /// list object as the cached one. Cleared when the Standard tab is chosen.
        /// </summary>
        private List<ArmorRecommendation> presetSet;
        /// <summary>
        /// For a ranged preset this holds the best non-thrown ranged weapon; for a melee preset it
        /// holds the best melee weapon.
        /// </summary>
        private WeaponRecommendation activeWeaponRec;
        /// <summary>
        /// Only set for ranged presets; stays null for melee presets and for the Standard tab.
        /// </summary>
        private WeaponRecommendation activeThrownWeaponRec;
        // Snapshot of items on the map, and the views derived from it.
        private List<ArmorRecommendation> ownedRecommendations;
        /// <summary>
        /// Best set picked from the ownedRecommendations snapshot. It is null whenever there is no
        /// snapshot, and then the ON THE MAP block is not drawn.
        /// </summary>
        private List<ArmorRecommendation> ownedArmorSet;
        /// <summary>
        /// Both owned weapon fields are filled only while a preset is active. Unlike the armor
        /// snapshot, they are re-read from the map on every RecomputeOwnedViews.
        /// </summary>
        private WeaponRecommendation ownedWeaponRec;
        private WeaponRecommendation ownedThrownWeaponRec;
        /// <summary>
        /// Per-stat lists built from the owned snapshot. DrawGroupedUtilityRows shows only the
        /// first item of each stat's list, under that stat's section.
        /// </summary>
        private List<(StatDef stat, List<(ArmorRecommendation rec, float value)> items)> ownedGroupedUtility;

        // When true, owned-pool recommendations also consider corpse-tainted
        // apparel. Wearing it applies a mood penalty in RimWorld, so default is off.
        private bool showTainted;
        // Whether the owned-items pool should also draw on the selected pawn's
        // currently-worn apparel. The pool is captured when the map is first
        // scanned, the toggle changes, or "Refresh list" is pressed — not every
        // frame — so re-selecting pawns doesn't shift the list under you.
        private bool includeSelectedPawnGear;
        /// <summary>
        /// Utility-tab rows, one (stat, items) pair per stat. They depend on showUnavailable and
        /// showBestPossible, so every handler that flips either toggle rebuilds this list.
        /// </summary>
        private List<(StatDef stat, List<(ArmorRecommendation rec, float value)> items)> groupedUtility;
        /// <summary>
        /// One scroll position shared by the armor list and the utility list. Handlers that replace
        /// the list contents set it back to the top.
        /// </summary>
        private Vector2 scrollPos;
        /// <summary>
        /// Separate scroll offset for the combined-stats panel, so scrolling the summary does not
        /// move the main list.
        /// </summary>
        private Vector2 _summaryScroll;
        /// <summary>
        /// Built lazily by BuildStatDisplayGroups on first use and then kept for the life of the
        /// window.
        /// </summary>
        private List<StatDisplayGroup> _statDisplayGroups;
        /// <summary>
        /// When on, the list shows every scanned recommendation relevant to the active group
        /// instead of the chosen set, and the summary panel is hidden.
        /// </summary>
        private bool showUnavailable;
        /// <summary>
        /// Switches availability, block reasons and displayed material to their ignore-materials
        /// variants, and flips requireMaterials to false for recomputed sets.
        /// </summary>
        private bool showBestPossible;
        /// <summary>
        /// Computed only while showBestPossible is on and left null otherwise. Turning the toggle
        /// on builds it lazily if it is missing.
        /// </summary>
        private List<ArmorRecommendation> bestPossibleArmorSet;
        /// <summary>
        /// Map of the last full scan; PreOpen rescans when the current map differs.
        /// </summary>
        private Map _scannedMap;
        /// <summary>
        /// Tracked apart from _scannedMap because the owned snapshot can be recaptured without a
        /// full scan, for example by "Refresh list".
        /// </summary>
        private Map _ownedScannedMap;
        // ── Window size/position state ────────────────────────────────────────
        // Docked rect captured when the window was opened, so "Reset window"
        // can snap back to it.
        private Rect _dockedRect;

        // ── Armor row layout cache ────────────────────────────────────────────
        private List<ArmorRecommendation> _rowItemsCache;
        /// <summary>
        /// Section name ("Head", "Body", "Legs", "Accessories") mapped to that section's rows, in
        /// the sorted order of _rowItemsCache.
        /// </summary>
        private Dictionary<string, List<ArmorRecommendation>> _rowSectionMap;
        private List<string> _rowSectionsCache;
        /// <summary>
        /// Compared by reference against either allRecommendations or CurrentArmorSet, which is why
        /// it is typed as object. A new list from any refresh therefore invalidates the layout.
        /// </summary>
        private object _rowKeySource;
        private bool _rowKeyUnavail;
        private bool _rowKeyBestPoss;
        private WeaponRecommendation _rowKeyWeapon;
        private WeaponRecommendation _rowKeyThrownWeapon;

        // ── Combined set stats cache ──────────────────────────────────────────
        private Dictionary<StatDef, float> _combinedCache;
        /// <summary>
        /// The set whose sums are held in _combinedCache. The match is by reference, so a
        /// recomputed set with equal contents still triggers a recount.
        /// </summary>
        private List<ArmorRecommendation> _combinedKeySet;

        // ── Preset result cache ───────────────────────────────────────────────
        // (presetSet, activeWeaponRec, activeThrownWeaponRec) per preset instance
        // for the current slider value and best-possible mode. Cleared in
        // HardRefresh and SoftRefresh. Slider values are rounded to 2dp.
        private readonly Dictionary<(PresetCategory preset, float slider, bool bestPossible),
            (List<ArmorRecommendation> set, WeaponRecommendation melee, WeaponRecommendation thrown)>
            _presetCache = new();

        // Armor tab: armor per body region (percent) the optimizer treats as
        // "enough". Editable via the compact field in the header.
        private string _armorCapInput = "200";

        /// <summary>
        /// Needs no setup; data is loaded lazily from PreOpen or the first DoWindowContents.
        /// </summary>
        public MainTabWindow_BestArmor() { }

        /// <summary>
        /// Ready tints the Craft button, Blocked colours block-reason text, Dimmed (45% alpha)
        /// fades unavailable rows, Section is the header strip background, and Bonus marks
        /// favourable stat values.
        /// </summary>
        private static readonly Color ColorReady = new Color(0.55f, 1f, 0.55f);
        private static readonly Color ColorBlocked = new Color(1f, 0.5f, 0.5f);
        private static readonly Color ColorDimmed = new Color(1f, 1f, 1f, 0.45f);
        private static readonly Color ColorSection = new Color(0.15f, 0.15f, 0.22f, 0.85f);
        private static readonly Color ColorBonus = new Color(0.7f, 1f, 0.7f);

        /// <summary>
        /// GetHeaderHeight stacks these: 46 + 30 = 76 for non-armor groups, plus 28 = 104 for
        /// armor, plus 38 = 142 while a preset is active.
        /// </summary>
        private const float RowHeight   = 30f;
        private const float SectionH    = 22f;   // body section header in list
        private const float OwnedHeaderH = 28f;  // "ON THE MAP" separator strip
        private const float Row1H       = 46f;   // title + toggles row
        private const float PriorityRowH = 30f;  // stat group tabs + window buttons
        private const float SubTabRowH   = 28f;  // preset tabs
        private const float SliderRowH   = 38f;  // Preset armor/bonus slider row
        private const float SummaryH     = 200f;

        /// <summary>
        /// Row columns run left to right in this order after the icon: item, slot, material, then
        /// three stat columns, which is 2 + 32 + 180 + 200 + 120 + 3 × 65 = 729 px. The weapon and
        /// utility rows use a 195 px bonus column instead of the stat columns and reach the same x.
        /// </summary>
        private const float ColIcon     = 32f;
        private const float ColSlot     = 200f;
        private const float ColItem     = 180f;
        private const float ColMaterial = 120f;
        private const float ColStat     = 65f;
        private const float ColStatus   = 120f;

        // Convenience: draw a label in rect
        private static void Lbl(Rect r, string s)
        {
            Widgets.Label(r, s);
        }

        /// <summary>
        /// A preset takes precedence over the best-possible toggle. Without a preset, the result
        /// can be null while bestPossibleArmorSet has not been built. The returned reference is
        /// also used as a cache key by the row layout and the summary.
        /// </summary>
        private List<ArmorRecommendation> CurrentArmorSet
        {
            get
            {
                if (activePreset != null) return presetSet;
                return showBestPossible ? bestPossibleArmorSet : armorSet;
            }
        }

        // ── Header height ────────────────────────────────────────────────────
        // Used by the grid to know where the table body starts.
        private float GetHeaderHeight()
        {
            // The first enabled group counts as the selected one. With no group enabled, the
            // window behaves as the armor tab, and the same rule is repeated in DoWindowContents,
            // DrawHeader, DrawColumnHeaders, DrawRows and DrawEmptyMessage.
            var selectedGroup = ArmorEvaluator.Groups.FirstOrDefault(g => g.Enabled);
            bool isArmor = selectedGroup == null || selectedGroup.IsArmorGroup;
            float h = Row1H + PriorityRowH;
            if (isArmor) h += SubTabRowH;
            if (isArmor && activePreset != null) h += SliderRowH;
            return h;
        }

        /// <summary>
        /// Starting size before SetInitialSizeAndPosition may swap in a saved rect.
        /// </summary>
        public override Vector2 InitialSize => new Vector2(887f, 760f);

        public override void PreOpen()
        {
            base.PreOpen();
            // A missing settings object counts as unlocked, so dragging and resizing stay enabled.
            bool locked = QuartermasterMod.Settings?.windowLocked ?? false;
            draggable = !locked;
            resizeable = !locked;
            // A full rescan runs on first open or after a map switch. Otherwise the earlier scan
            // is reused, and only the active preset is re-applied, which is a cache hit unless its
            // slider or mode changed.
            if (allRecommendations == null || Find.CurrentMap != _scannedMap)
            {
                HardRefresh();
                return;
            }
            if (activePreset != null)
                ApplyPresetFromCache(activePreset);
        }

        protected override void SetInitialSizeAndPosition()
        {
            // Captures the base layout's docked rect before a saved rect replaces it, so "Reset
            // window" has something to return to.
            base.SetInitialSizeAndPosition();
            _dockedRect = windowRect;
            Rect? saved = QuartermasterMod.Settings?.WindowRect;
            if (saved.HasValue)
                windowRect = ClampedToScreen(saved.Value);
        }

        public override void PreClose()
        {
            base.PreClose();
            // Persists the current rect every time the window closes.
            SaveWindowState();
        }

        /// <summary>
        /// Does nothing when settings are unavailable; otherwise it stores the rect and writes the
        /// settings immediately.
        /// </summary>
        private void SaveWindowState()
        {
            var s = QuartermasterMod.Settings;
            if (s == null) return;
            s.WindowRect = windowRect;
            QuartermasterMod.Save();
        }

        private static Rect ClampedToScreen(Rect r)
        {
            // Size is clamped before position so the x and y bounds use the clamped size. For
            // example, a 1000 px wide rect at x = 1500 on a 1920 px screen moves to x = 920.
            r.width  = Mathf.Clamp(r.width,  300f, UI.screenWidth);
            r.height = Mathf.Clamp(r.height, 200f, UI.screenHeight);
            r.x = Mathf.Clamp(r.x, 0f, UI.screenWidth  - r.width);
            r.y = Mathf.Clamp(r.y, 0f, UI.screenHeight - r.height);
            return r;
        }

        // ── HardRefresh / ExternalRefresh ────────────────────────────────────
        // Full rescan of the current map and rebuild of every recommendation.
        private void HardRefresh()
        {
            // Cached preset results were computed from the previous scan, so they are discarded
            // before anything is rebuilt.
            _presetCache.Clear();
            var map = Find.CurrentMap;
            _scannedMap = map;
            allRecommendations = ArmorEvaluator.GetAllArmorRecommendations(map);
            // The positional arguments are requireMaterials then enforce (pins).
            armorSet = ArmorEvaluator.GetBestArmorSet(allRecommendations, true, true);
            // The ignore-materials set is skipped unless the toggle is on, which saves a second
            // optimizer pass.
            bestPossibleArmorSet = showBestPossible
                ? ArmorEvaluator.GetBestArmorSet(allRecommendations, false, true)
                : null;
            // The third argument is requireMaterials, inverted from showBestPossible so that
            // best-possible mode ignores stockpiles.
            groupedUtility = ArmorEvaluator.GetGroupedUtilityItems(allRecommendations, showUnavailable, !showBestPossible);
            // Re-applies the preset against the new scan. Without a preset, the preset fields are
            // cleared so nothing stale is shown.
            if (activePreset != null)
            {
                ApplyPresetFromCache(activePreset);
            }
            else
            {
                presetSet = null;
                activeWeaponRec = null;
                activeThrownWeaponRec = null;
            }
            // Recaptures the owned snapshot only when it is missing or the map changed; otherwise
            // it just re-derives the views. The Refresh button nulls the snapshot first to force a
            // recapture.
            EnsureOwnedPool();
            scrollPos = Vector2.zero;
        }

        /// <summary>
        /// Runs a full HardRefresh for outside callers. The exclusion and set-item dialogs opened
        /// from this window are handed this instance.
        /// </summary>
        public void ExternalRefresh() => HardRefresh();

        // ── "✕" hide button for rows ──────────────────────────────────────────
        // Confirms before excluding (Shift-click to skip prompt).
        private void DrawRowExcludeButton(Rect rowRect, ThingDef def)
        {
            if (def == null) return;
            // The 20 px button sits 24 px in from the row's right edge, in the gap that the
            // craft-button width calculation leaves free.
            Rect r = new Rect(rowRect.xMax - 24f, rowRect.y + 4f, 20f, rowRect.height - 8f);
            GUI.color = new Color(1f, 0.5f, 0.5f);
            if (Widgets.ButtonText(r, "✕", true, true)) {
                // Shift skips the confirmation dialog. Either path ends in the local function
                // below, which records the exclusion and then runs a full HardRefresh, so the list
                // is rebuilt without the hidden def and scrolled back to the top.
                if (Event.current.shift) ExcludeFromRecommendations();
                else Find.WindowStack.Add(Dialog_MessageBox.CreateConfirmation(
                    $"Hide {def.LabelCap} from Quartermaster's recommendations?\n\n" +
                    "You can restore it anytime from the Exclusions menu.",
                    ExcludeFromRecommendations,
                    layer: WindowLayer.Dialog));
                void ExcludeFromRecommendations() {
                    ExclusionManager.Exclude(def.defName);
                    Messages.Message($"{def.LabelCap} hidden from Quartermaster. Restore it from the Exclusions menu.",
                        MessageTypeDefOf.TaskCompletion, false);
                    HardRefresh();
                }
            }
            GUI.color = Color.white;
            if (Mouse.IsOver(r))
                TooltipHandler.TipRegion(r, "Hide this item from recommendations (asks to confirm; Shift-click to skip).\nManage hidden items via the Exclusions button.");
        }

        // The owned pool: items on the current map (plus the selected pawn's worn
        // apparel when enabled). Kept as a stable snapshot so it doesn't shift as
        // you equip pieces.
        private void CaptureOwnedPool()
        {
            // The returned list is extended below with the pawn's worn apparel, so the snapshot is
            // this list plus those extra entries.
            var recs = ArmorEvaluator.GetOwnedArmorRecommendations(Find.CurrentMap, showTainted);
            if (includeSelectedPawnGear)
            {
                // Uses the first selected pawn that has an apparel tracker; with nothing suitable
                // selected, only map items are used.
                var pawn = Find.Selector?.SelectedObjects?.OfType<Pawn>()
                    .FirstOrDefault(p => p?.apparel != null);
                if (pawn != null)
                    recs.AddRange(ArmorEvaluator.GetWornApparelRecommendations(pawn, showTainted));
            }
            ownedRecommendations = recs;
            // Records which map the snapshot came from, so EnsureOwnedPool can tell when a map
            // switch requires a recapture.
            _ownedScannedMap = Find.CurrentMap;
            RecomputeOwnedViews();
        }

        /// <summary>
        /// Called after a full scan. It keeps the existing snapshot on the same map, so refreshes
        /// do not reshuffle the owned list while pieces are being equipped.
        /// </summary>
        private void EnsureOwnedPool()
        {
            if (ownedRecommendations == null || _ownedScannedMap != Find.CurrentMap)
                CaptureOwnedPool();
            else
                RecomputeOwnedViews();
        }

        /// <summary>
        /// Derive the owned-pool display lists from the fixed ownedRecommendations
        /// snapshot for the current preset.
        /// </summary>
        private void RecomputeOwnedViews()
        {
            // Without a snapshot, every owned view is cleared together so none of them outlives
            // the others.
            if (ownedRecommendations == null) {
                ownedArmorSet = null;
                ownedGroupedUtility = null;
                ownedWeaponRec = null;
                ownedThrownWeaponRec = null;
                return;
            }
            // Owned items are scored by the active preset when there is one, and by the standard
            // optimizer otherwise. Both calls require materials.
            ownedArmorSet = activePreset != null
                ? ArmorEvaluator.GetBestArmorSetForPreset(ownedRecommendations, activePreset, requireMaterials: true)
                : ArmorEvaluator.GetBestArmorSet(ownedRecommendations, requireMaterials: true);
            // Passes includeUnavailable true and requireMaterials true on every call, independent
            // of the header toggles.
            ownedGroupedUtility = ArmorEvaluator.GetGroupedUtilityItems(ownedRecommendations, includeUnavailable: true, requireMaterials: true);
            var map = Find.CurrentMap;
            if (activePreset != null) {
                // Weapons are read straight from the map rather than from the snapshot, so they
                // can change on any recompute. Ranged presets use non-thrown ranged weapons in the
                // main slot plus a separate thrown pick, while melee presets accept any melee
                // weapon.
                ownedWeaponRec = ArmorEvaluator.GetBestOwnedWeapon(map, activePreset.IsRanged,
                    activePreset.IsRanged ? RangedFilter.NonThrown : RangedFilter.Any);
                ownedThrownWeaponRec = activePreset.IsRanged
                    ? ArmorEvaluator.GetBestOwnedWeapon(map, ranged: true, filter: RangedFilter.Thrown)
                    : null;
            } else {
                ownedWeaponRec = null;
                ownedThrownWeaponRec = null;
            }
        }

        /// <summary>
        /// Re-optimizes from the existing scan without rescanning the map; the armor-cap field uses
        /// it because only scoring changes. The owned snapshot is re-derived, not recaptured.
        /// </summary>
        private void SoftRefresh()
        {
            _presetCache.Clear();
            armorSet = ArmorEvaluator.GetBestArmorSet(allRecommendations, requireMaterials: true);
            bestPossibleArmorSet = showBestPossible
                ? ArmorEvaluator.GetBestArmorSet(allRecommendations, requireMaterials: false)
                : null;
            groupedUtility = ArmorEvaluator.GetGroupedUtilityItems(allRecommendations, showUnavailable, requireMaterials: !showBestPossible);
            if (activePreset != null)
                ApplyPresetFromCache(activePreset);
            RecomputeOwnedViews();
            scrollPos = Vector2.zero;
        }

        /// <summary>
        /// Applies a preset set + weapon recs from the per-preset cache (slider-
        /// valued key, rounded to 2dp). Does not touch scrollPos — callers decide.
        /// </summary>
        private void ApplyPresetFromCache(PresetCategory preset)
        {
            // The slider is rounded to two decimals for the key. For example, 0.4537 and 0.4512
            // both become 0.45 and share one cached result, which keeps dragging from recomputing
            // every frame.
            float rounded = (float)Math.Round(preset.Slider, 2);
            // The key includes the preset object itself and the best-possible flag, because that
            // flag changes requireMaterials and therefore the result.
            var key = (preset, rounded, showBestPossible);
            if (!_presetCache.TryGetValue(key, out var cached)) {
                var map = Find.CurrentMap;
                bool requireMaterials = !showBestPossible;
                var set = ArmorEvaluator.GetBestArmorSetForPreset(allRecommendations, preset, requireMaterials);
                WeaponRecommendation melee = null, thrown = null;
                // Ranged presets fetch two weapons: the non-thrown one goes in the melee slot of
                // the tuple and the thrown one in the thrown slot. Melee presets fetch one weapon
                // with no ranged filter.
                if (preset.IsRanged) {
                    melee = ArmorEvaluator.GetBestWeapon(map, ranged: true, requireMaterials, RangedFilter.NonThrown);
                    thrown = ArmorEvaluator.GetBestWeapon(map, ranged: true, requireMaterials, RangedFilter.Thrown);
                } else {
                    melee = ArmorEvaluator.GetBestWeapon(map, ranged: false, requireMaterials, RangedFilter.Any);
                }
                cached = (set, melee, thrown);
                _presetCache[key] = cached;
            }
            presetSet = cached.set;
            activeWeaponRec = cached.melee;
            activeThrownWeaponRec = cached.thrown;
            // The owned views depend on the active preset and its slider but are not cached, so
            // they are recomputed even when the preset result was a cache hit.
            RecomputeOwnedViews();
        }

        // ── DoWindowContents ─────────────────────────────────────────────────
        public override void DoWindowContents(Rect inRect)
        {
            // Guards drawing when no scan has happened yet, before any field below is read.
            if (allRecommendations == null) HardRefresh();

            // Enforce a minimum window size.
            const float minW = 880f, minH = 500f;
            // Resizing below 880 × 500 snaps back on the next frame, because narrower windows
            // would not fit the fixed-width columns.
            if (windowRect.width  < minW) windowRect.width  = minW;
            if (windowRect.height < minH) windowRect.height = minH;

            var selectedGroup = ArmorEvaluator.Groups.FirstOrDefault(g => g.Enabled);
            bool isArmor = (selectedGroup == null) || selectedGroup.IsArmorGroup;
            // The summary shows only the chosen set, so it is hidden in show-unavailable mode and
            // on utility tabs.
            bool showSummary = isArmor && !showUnavailable;

            float headerH = GetHeaderHeight();

            Rect headerRect = inRect.TopPartPixels(headerH);
            DrawHeader(headerRect);

            float summaryH = showSummary ? SummaryH + 4f : 0f;
            // The body fills the space between the header and the summary. For example, with
            // inRect height 700 and header 104, the body is 700 − 104 − 4 − 204 = 388 px, of which
            // 358 px are left for the list after the column header row.
            Rect bodyRect = new Rect(inRect.x, inRect.y + headerH + 4f, inRect.width, inRect.height - headerH - 4f - summaryH);

            // Column headers
            Rect colHeaderRect = bodyRect.TopPartPixels(RowHeight);
            DrawColumnHeaders(colHeaderRect);

            // List
            Rect listRect = new Rect(bodyRect.x, bodyRect.y + RowHeight, bodyRect.width, bodyRect.height - RowHeight);
            DrawRows(listRect);

            // Summary (armor group only, not unavailable mode)
            if (showSummary) {
                // Anchored to the bottom of inRect; the body height above already subtracts this
                // block and a 4 px gap.
                Rect summRect = new Rect(inRect.x, inRect.yMax - SummaryH, inRect.width, SummaryH);
                DrawSetSummary(summRect, CurrentArmorSet);
            }
        }

        // ──────────────────────────────────────────────────────────────────────
        // Header
        // ──────────────────────────────────────────────────────────────────────
        private void DrawHeader(Rect rect)
        {
            var selectedGroup = ArmorEvaluator.Groups.FirstOrDefault(g => g.Enabled);
            bool isArmor = selectedGroup == null || selectedGroup.IsArmorGroup;

            float y0 = rect.y;
            Rect r1 = new Rect(rect.x, y0, rect.width, Row1H);

            // Small grey caption under a row-1 control.
            void SubLabel(float sx, float sw, string text)
            {
                Text.Font = GameFont.Tiny;
                Text.Anchor = TextAnchor.UpperLeft;
                GUI.color = new Color(0.62f, 0.62f, 0.68f);
                Lbl(new Rect(sx, r1.y + 27f, sw, 16f), text);
                GUI.color = Color.white;
                Text.Font = GameFont.Small;
            }

            // Title
            Text.Font = GameFont.Medium;
            Lbl(new Rect(r1.x, r1.y, 380f, 32f), "Quartermaster");
            Text.Font = GameFont.Small;

            // Right to left: Show unavailable, Best possible, Max armor.
            const float unavailW = 170f;
            const float bestW = 150f;
            Rect unavailR = new Rect(r1.xMax - unavailW, r1.y + 2f, unavailW, 24f);
            // The old value detects a click. Only the utility rows need an explicit rebuild,
            // because the armor row layout includes showUnavailable in its cache key.
            bool prevUnavail = showUnavailable;
            Widgets.CheckboxLabeled(unavailR, "Show unavailable", ref showUnavailable);
            SubLabel(unavailR.x, unavailW, "all items + what's missing");
            TooltipHandler.TipRegion(unavailR, "Lists every craftable item in the game, showing the research, bench, or materials you're still missing (in red) for each.");
            if (showUnavailable != prevUnavail && allRecommendations != null)
                groupedUtility = ArmorEvaluator.GetGroupedUtilityItems(allRecommendations, showUnavailable, requireMaterials: !showBestPossible);

            Rect bestR = new Rect(unavailR.x - bestW - 8f, r1.y + 2f, bestW, 24f);

            // Max armor input
            const float capW = 136f;
            float capX = bestR.x - capW - 14f;
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleRight;
            GUI.color = new Color(0.75f, 0.75f, 0.8f);
            Lbl(new Rect(capX, r1.y + 2f, 72f, 24f), "Max armor:");
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Rect capField = new Rect(capX + 72f + 2f, r1.y + 4f, 46f, 18f);
            // Every keystroke is kept in the field, but only whole numbers from 1 to 2000 are
            // applied, as pct / 100. For example, "250" sets ArmorCap to 2.5. Whole-percent steps
            // always differ by at least 0.01, so the 0.009 threshold only skips a value equal to
            // the current cap. ArmorCap lives on ArmorEvaluator, not on this window.
            string input = Widgets.TextField(capField, _armorCapInput);
            if (input != _armorCapInput)
            {
                _armorCapInput = input;
                if (int.TryParse(input, out int pct) && pct >= 1 && pct <= 2000)
                {
                    float cap = pct / 100f;
                    if (Mathf.Abs(cap - ArmorEvaluator.ArmorCap) > 0.009f)
                    {
                        ArmorEvaluator.ArmorCap = cap;
                        if (allRecommendations != null) SoftRefresh();
                    }
                }
            }
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleLeft;
            GUI.color = new Color(0.65f, 0.65f, 0.7f);
            Lbl(new Rect(capField.xMax + 2f, r1.y + 2f, 14f, 24f), "%");
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Tiny;
            // Centres the "default 200%" caption from where the right-aligned "Max armor:" text
            // starts to just past the "%" sign.
            float capLabelW = Text.CalcSize("Max armor:").x;
            float capSubX = capX + 72f - capLabelW;
            float capSubEnd = capField.xMax + 14f;
            Text.Anchor = TextAnchor.UpperCenter;
            GUI.color = new Color(0.62f, 0.62f, 0.68f);
            Lbl(new Rect(capSubX, r1.y + 27f, capSubEnd - capSubX, 16f), "default 200%");
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
            TooltipHandler.TipRegion(new Rect(capX, r1.y, capW, 24f), "Armor % per body region the optimizer treats as 'enough'. Above this, extra armor on that region scores nothing, so utility items are preferred there. RimWorld's effective armor cap is around 200%.");

            // Turning this on builds the ignore-materials set if it is missing. Rebuilding the
            // utility rows and re-applying the preset then pick up the flipped requireMaterials;
            // the preset cache key already separates the two modes.
            bool prevBest = showBestPossible;
            Widgets.CheckboxLabeled(bestR, "Best possible", ref showBestPossible);
            SubLabel(bestR.x, bestW + 6f, "craftable if you had mats");
            TooltipHandler.TipRegion(bestR, "Shows the best set your benches could craft if you had the materials. Ignores what's in your stockpiles right now.");
            if (showBestPossible != prevBest && allRecommendations != null)
            {
                if (showBestPossible && bestPossibleArmorSet == null)
                    bestPossibleArmorSet = ArmorEvaluator.GetBestArmorSet(allRecommendations, false, true);
                groupedUtility = ArmorEvaluator.GetGroupedUtilityItems(allRecommendations, showUnavailable, requireMaterials: !showBestPossible);
                if (activePreset != null)
                    ApplyPresetFromCache(activePreset);
                scrollPos = Vector2.zero;
            }

            // The remaining header rows stack below row 1. Preset tabs and the slider appear only
            // for the armor group, matching the height from GetHeaderHeight.
            y0 += Row1H;
            DrawPriorityRow(new Rect(rect.x, y0, rect.width, PriorityRowH));
            y0 += PriorityRowH;
            if (isArmor)
            {
                DrawPresetSubTabs(new Rect(rect.x, y0, rect.width, SubTabRowH));
                y0 += SubTabRowH;
                if (activePreset != null)
                    DrawPresetSlider(new Rect(rect.x, y0, rect.width, SliderRowH));
            }
        }

        // ── Stat group tab bar + window buttons ──────────────────────────────
        private void DrawPriorityRow(Rect rect)
        {
            // Holds the stat-group tabs on the left and the window buttons, placed from the right
            // edge, on the same line.
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleLeft;
            GUI.color = Color.gray;
            Widgets.Label(new Rect(rect.x, rect.y, 54f, rect.height), "Sort by:");
            GUI.color = Color.white;

            // Each button is as wide as its text plus 14 px, with a minimum width so short labels
            // still give a usable target.
            float refreshW = Mathf.Max(Text.CalcSize("Refresh").x + 14f, 60f);
            float resetW = Mathf.Max(Text.CalcSize("Reset window").x + 14f, 70f);
            float lockW = Mathf.Max(Text.CalcSize("Lock").x + 14f, 50f);

            float x = rect.x + 58f;

            foreach (var group in ArmorEvaluator.Groups)
            {
                float bw = Mathf.Max(Text.CalcSize(group.Label).x + 16f, 52f);
                Rect br = new Rect(x, rect.y + 2f, bw, rect.height - 4f);
                // Clicking the tab that is already enabled does nothing. Switching to a non-armor
                // group drops the active preset, because presets are shown only on the armor tab.
                if (Widgets.ButtonText(br, group.Label) && !group.Enabled) {
                    ArmorEvaluator.SelectGroup(group);
                    if (!group.IsArmorGroup) activePreset = null;
                    // Scores depend on the selected group, so the sets and utility rows are
                    // re-optimized from the existing scan. A full scan runs only if none exists
                    // yet.
                    if (allRecommendations != null) {
                        armorSet = ArmorEvaluator.GetBestArmorSet(allRecommendations, true, true);
                        bestPossibleArmorSet = showBestPossible ? ArmorEvaluator.GetBestArmorSet(allRecommendations, false, true) : null;
                        groupedUtility = ArmorEvaluator.GetGroupedUtilityItems(allRecommendations, showUnavailable, requireMaterials: !showBestPossible);
                        RecomputeOwnedViews();
                        scrollPos = Vector2.zero;
                    } else {
                        HardRefresh();
                    }
                }
                if (group.Enabled) Widgets.DrawHighlightSelected(br);

                x += bw + 4f;
            }

            // The exclusion count is shown in the button label, and the width is measured from
            // that final text.
            int exclCount = ExclusionManager.Count;
            string exclLabel = exclCount > 0 ? $"Exclusions ({exclCount})" : "Exclusions";
            float exclW = Mathf.Max(Text.CalcSize(exclLabel).x + 14f, 80f);

            // Buttons drawn right-to-left from the right edge of the rect.
            // Reset button — snaps the window back to its docked position + size,
            // clearing any saved rect.
            Rect resetR = new Rect(rect.xMax - resetW, rect.y + 2f, resetW, rect.height - 4f);
            // Clears the saved rect so the next open also uses the docked position, then snaps
            // back to the rect captured when the window was sized.
            if (Widgets.ButtonText(resetR, "Reset window")) {
                if (QuartermasterMod.Settings != null) {
                    QuartermasterMod.Settings.WindowRect = null;
                    QuartermasterMod.Save();
                }
                windowRect = _dockedRect;
            }
            TooltipHandler.TipRegion(resetR, "Snap the window back to its default size and docked position.");

            // Lock/Unlock toggle — prevents accidental dragging/resizing.
            Rect lockR = new Rect(resetR.x - lockW - 6f, rect.y + 2f, lockW, rect.height - 4f);
            // The lock state is read from settings every frame. A click flips the local value,
            // stores it when settings exist, and applies it to dragging and resizing straight
            // away.
            bool locked = QuartermasterMod.Settings?.windowLocked ?? false;
            if (Widgets.ButtonText(lockR, "Lock"))
            {
                locked = !locked;
                if (QuartermasterMod.Settings != null) {
                    QuartermasterMod.Settings.windowLocked = locked;
                    QuartermasterMod.Save();
                }
                draggable = !locked;
                resizeable = !locked;
            }
            if (locked) Widgets.DrawHighlightSelected(lockR);
            TooltipHandler.TipRegion(lockR, locked
                ? "Window locked. Click to allow dragging and resizing again."
                : "Click to lock the window so it can't be dragged or resized by accident.");

            Rect exclR = new Rect(lockR.x - exclW - 6f, rect.y + 2f, exclW, rect.height - 4f);
            GUI.color = new Color(1f, 0.72f, 0.72f);
            if (Widgets.ButtonText(exclR, exclLabel))
                Find.WindowStack.Add(new Dialog_ExclusionManager(this));
            GUI.color = Color.white;
            TooltipHandler.TipRegion(exclR, "Open the exclusion manager: hide items, whole mods, weapon classes, or benches from recommendations.");

            Rect refreshR = new Rect(exclR.x - refreshW - 6f, rect.y + 2f, refreshW, rect.height - 4f);
            GUI.color = new Color(0.6f, 1f, 0.6f);
            if (Widgets.ButtonText(refreshR, "Refresh"))
            {
                ownedRecommendations = null; // a rescan of the map takes in the owned items too
                HardRefresh();
            }
            GUI.color = Color.white;
            TooltipHandler.TipRegion(refreshR, "Rescan the map, research, benches, and materials, and rebuild all recommendations.");

            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
        }

        // ── Preset sub-tabs ──────────────────────────────────────────────────
        private void DrawPresetSubTabs(Rect rect)
        {
            // "Standard" is drawn first, followed by one tab per preset from
            // ArmorEvaluator.Presets, each as wide as its text plus 16 px with an 80 px minimum.
            Text.Font = GameFont.Tiny;

            float x = rect.x + 4f;

            // "Standard" always-first tab
            bool standardActive = activePreset == null;
            float standardW = Mathf.Max(Text.CalcSize("Standard").x + 16f, 68f);
            Rect standardR = new Rect(x, rect.y + 3f, standardW, rect.height - 6f);
            if (Widgets.ButtonText(standardR, "Standard") && !standardActive)
            {
                // Standard means no preset, so the preset set and both weapon picks are cleared
                // together. The owned views are re-derived with the standard optimizer.
                activePreset = null;
                presetSet = null;
                activeWeaponRec = null;
                activeThrownWeaponRec = null;
                RecomputeOwnedViews();
                scrollPos = Vector2.zero;
            }
            if (standardActive) Widgets.DrawHighlightSelected(standardR);
            x += standardW + 6f;

            foreach (var preset in ArmorEvaluator.Presets)
            {
                bool isActive = activePreset == preset;
                float bw = Mathf.Max(Text.CalcSize(preset.Name).x + 16f, 80f);
                Rect br = new Rect(x, rect.y + 3f, bw, rect.height - 6f);

                if (Widgets.ButtonText(br, preset.Name) && !isActive)
                {
                    // The preset must be assigned before ApplyPresetFromCache, because
                    // RecomputeOwnedViews inside it reads activePreset.
                    activePreset = preset;
                    ApplyPresetFromCache(preset);
                    scrollPos = Vector2.zero;
                }
                if (isActive) Widgets.DrawHighlightSelected(br);

                x += bw + 6f;
            }

            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
        }

        // ── Preset armor/bonus slider ────────────────────────────────────────
        private void DrawPresetSlider(Rect rect)
        {
            if (activePreset == null) return;

            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleLeft;

            // Left label
            GUI.color = new Color(0.7f, 0.85f, 1f);
            Widgets.Label(new Rect(rect.x + 4f, rect.y, 46f, rect.height), "Armor");

            // Right label
            Text.Anchor = TextAnchor.MiddleRight;
            GUI.color = new Color(0.7f, 1f, 0.7f);
            Widgets.Label(new Rect(rect.xMax - 60f, rect.y, 56f, rect.height), "Bonuses");

            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;

            // Slider track
            float sliderX     = rect.x + 58f;
            float sliderW     = rect.width - 122f;
            float sliderY     = rect.y + (rect.height - 18f) * 0.5f;

            Rect sliderRect = new Rect(sliderX, sliderY, sliderW, 18f);
            float current = activePreset.Slider;
            // 0 means all armor and 1 means all bonuses. The value is stored on the preset object,
            // so leaving a tab and returning keeps it.
            float newVal  = Widgets.HorizontalSlider(sliderRect, current, 0f, 1f);
            if (newVal != current)
            {
                activePreset.Slider = newVal;
                ApplyPresetFromCache(activePreset);
            }

            // The label inverts the slider. For example, a slider at 0.3 reads "70% armor / 30%
            // bonuses".
            int pct = Mathf.RoundToInt((1f - activePreset.Slider) * 100f);
            GUI.color = Color.gray;
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleCenter;
            Widgets.Label(
                new Rect(sliderX, sliderY - 2f, sliderW, 16f),
                $"{pct}% armor  /  {100 - pct}% bonuses");
            Text.Anchor = TextAnchor.UpperLeft;
            GUI.color = Color.white;
            Text.Font = GameFont.Small;
        }

        // ── Column headers ───────────────────────────────────────────────────
        private void DrawColumnHeaders(Rect rect)
        {
            // The header widths mirror the per-row columns so the labels line up with DrawArmorRow
            // and DrawUtilityRow cells.
            var selectedGroup = ArmorEvaluator.Groups.FirstOrDefault(g => g.Enabled);
            bool isArmor = selectedGroup == null || selectedGroup.IsArmorGroup;

            GUI.color = Color.gray;
            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font = GameFont.Tiny;

            float x = rect.x + ColIcon;

            if (isArmor)
            {
                Lbl(new Rect(x, rect.y, ColItem, rect.height), "ARMOR");
                x += ColItem;
                Lbl(new Rect(x, rect.y, ColSlot, rect.height), "SLOT");
                x += ColSlot;
                Lbl(new Rect(x, rect.y, ColMaterial, rect.height), "MATERIAL");
                x += ColMaterial;
                Lbl(new Rect(x, rect.y, ColStat, rect.height), "SHARP");
                x += ColStat;
                Lbl(new Rect(x, rect.y, ColStat, rect.height), "BLUNT");
                x += ColStat;
                Lbl(new Rect(x, rect.y, ColStat, rect.height), "HEAT");
                x += ColStat;
                // On the armor tab the status column header holds the "Create policy" button
                // instead of a label.
                DrawCreatePolicyButton(new Rect(x, rect.y, ColStatus, rect.height));
            }
            else
            {
                Lbl(new Rect(x, rect.y, ColItem, rect.height), "ITEM");
                x += ColItem;
                Lbl(new Rect(x, rect.y, ColSlot, rect.height), "SLOT");
                x += ColSlot;
                Lbl(new Rect(x, rect.y, ColMaterial, rect.height), "MATERIAL");
                x += ColMaterial;
                // 195 px matches the bonus and stats column that DrawUtilityRow and DrawWeaponRow
                // advance by.
                Lbl(new Rect(x, rect.y, 195f, rect.height), "BONUS");
                x += 195f;
                Lbl(new Rect(x, rect.y, ColStatus, rect.height), "STATUS");
            }

            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;
            GUI.color = Color.white;
        }

        // ── Row area (scrollable list) ────────────────────────────────────────
        private void DrawRows(Rect listRect)
        {
            // Utility groups get one section per stat; the armor group, or no enabled group, gets
            // body sections.
            var group = ArmorEvaluator.Groups.FirstOrDefault(g => g.Enabled);
            if (group == null || group.IsArmorGroup)
                DrawArmorRows(listRect);
            else
                DrawGroupedUtilityRows(listRect);
        }

        /// <summary>
        /// Ranks body groups top to bottom for sorting. Unknown groups get 50, which places them
        /// after all known groups, and null gets 99, which SlotSortKey treats as "nothing found".
        /// </summary>
        private static int BodyGroupPriority(BodyPartGroupDef g)
        {
            if (g == null) return 99;
            switch (g.defName)
            {
                case "FullHead":  return 0;
                case "UpperHead": return 1;
                case "Eyes":      return 2;
                case "Ears":      return 3;
                case "Teeth":     return 4;
                case "Neck":      return 5;
                case "Shoulders": return 6;
                case "Torso":     return 7;
                case "Arms":      return 8;
                case "Hands":     return 9;
                case "Legs":      return 10;
                case "Feet":      return 11;
                default:          return 50;
            }
        }

        /// <summary>
        /// Ranks layers from outermost to innermost, with belts last. Unknown layers get 50 and
        /// null gets 99.
        /// </summary>
        private static int LayerPriority(ApparelLayerDef l)
        {
            if (l == null) return 99;
            switch (l.defName)
            {
                case "Overhead":    return 0;
                case "EarsAndHead": return 1;
                case "Shell":       return 2;
                case "Middle":      return 3;
                case "OnSkin":      return 4;
                case "Belt":        return 5;
                default:            return 50;
            }
        }

        /// <summary>
        /// Picks the covered slot with the best body-group rank, breaking ties by layer, and
        /// returns group × 100 + layer. For example, Torso/Shell gives 702 and FullHead/Overhead
        /// gives 0. Items whose slots all have null groups, or that cover none, get 9999 and sort
        /// last.
        /// </summary>
        private static int SlotSortKey(ArmorRecommendation rec)
        {
            int bestGroup = 99;
            int bestLayer = 99;
            foreach (var (group, layer) in rec.CoveredSlots)
            {
                int gp = BodyGroupPriority(group);
                int lp = LayerPriority(layer);
                if (gp < bestGroup || (gp == bestGroup && lp < bestLayer))
                {
                    bestGroup = gp;
                    bestLayer = lp;
                }
            }
            return bestGroup != 99 ? bestGroup * 100 + bestLayer : 9999;
        }

        /// <summary>
        /// Belt-layer slots are ignored. Ranks 0 to 5 count as head, 6 to 9 as body and 10 to 11 as
        /// legs, and body beats legs beats head: a parka covering Torso, Arms and Legs goes to
        /// "Body". Items covering only unknown groups or belts fall to "Accessories".
        /// </summary>
        private static string GetBodySection(ArmorRecommendation rec)
        {
            bool head = false, body = false, legs = false;
            foreach (var (group, layer) in rec.CoveredSlots)
            {
                if (layer?.defName == "Belt") continue;
                int p = BodyGroupPriority(group);
                if (p <= 5) head = true;
                else if (p <= 9) body = true;
                else if (p <= 11) legs = true;
            }
            if (body) return "Body";
            if (legs) return "Legs";
            if (head) return "Head";
            return "Accessories";
        }

        /// <summary>
        /// A separate ranking from BodyGroupPriority, deciding which covered group names the slot
        /// label. Torso and Legs rank above Arms and Shoulders here.
        /// </summary>
        private static int LabelImportancePriority(BodyPartGroupDef g)
        {
            if (g == null) return 99;
            switch (g.defName)
            {
                case "FullHead":  return 0;
                case "UpperHead": return 1;
                case "Torso":     return 2;
                case "Legs":      return 3;
                case "Arms":      return 4;
                case "Shoulders": return 5;
                case "Hands":     return 6;
                case "Feet":      return 7;
                case "Eyes":      return 8;
                case "Ears":      return 9;
                case "Teeth":     return 10;
                case "Neck":      return 11;
                default:          return 50;
            }
        }

        // Most important covered group, its layers, and a "+" per extra group.
        private static string CompactSlotLabel(ArmorRecommendation rec)
        {
            var apparel = rec.ArmorDef?.apparel;
            if (apparel == null) return "?";
            var groups = apparel.bodyPartGroups;
            var layers = apparel.layers;
            if (groups == null || groups.Count == 0) return "?";

            BodyPartGroupDef main = groups[0];
            int mainPriority = LabelImportancePriority(main);
            for (int i = 1; i < groups.Count; i++)
            {
                int p = LabelImportancePriority(groups[i]);
                if (p < mainPriority)
                {
                    main = groups[i];
                    mainPriority = p;
                }
            }

            string layerText = "";
            if (layers != null && layers.Count > 0)
            {
                var parts = new string[layers.Count];
                for (int i = 0; i < layers.Count; i++)
                    parts[i] = AbbreviateLayer(layers[i]);
                layerText = string.Join("/", parts);
            }

            string label = AbbreviateBodyGroup(main);
            if (layerText.Length > 0) label += " [" + layerText + "]";
            int extra = groups.Count - 1;
            if (extra > 0) label += " " + new string('+', extra);
            return label;
        }

        /// <summary>
        /// FullHead and UpperHead both become "Head". Unlisted groups use their capitalised label,
        /// or the defName when the label is empty.
        /// </summary>
        private static string AbbreviateBodyGroup(BodyPartGroupDef g)
        {
            if (g == null) return "?";
            switch (g.defName)
            {
                case "FullHead":  return "Head";
                case "UpperHead": return "Head";
                case "Eyes":      return "Eyes";
                case "Ears":      return "Ears";
                case "Teeth":     return "Mouth";
                case "Neck":      return "Neck";
                case "Shoulders": return "Shoulders";
                case "Torso":     return "Body";
                case "Arms":      return "Arms";
                case "Hands":     return "Hands";
                case "Legs":      return "Legs";
                case "Feet":      return "Feet";
                default:
                    return !g.label.NullOrEmpty() ? g.label.CapitalizeFirst() : g.defName;
            }
        }

        /// <summary>
        /// Overhead and Shell both display as "Outer". Unlisted layers use their capitalised label,
        /// or fall through to the defName.
        /// </summary>
        private static string AbbreviateLayer(ApparelLayerDef l)
        {
            if (l == null) return "?";
            switch (l.defName)
            {
                case "Overhead":    return "Outer";
                case "EarsAndHead": return "Face";
                case "Shell":       return "Outer";
                case "Middle":      return "Mid";
                case "OnSkin":      return "Skin";
                case "Belt":        return "Belt";
                default:
                    if (!l.label.NullOrEmpty()) return l.label.CapitalizeFirst();
                    break;
            }
            return l.defName;
        }

        /// <summary>
        /// Only an existing thing contributes a quality, so craft candidates show just the
        /// material. A row with neither a quality nor a material shows "-".
        /// </summary>
        private static string MaterialLabel(Thing existing, ThingDef stuffDef)
        {
            if (existing != null && existing.TryGetQuality(out QualityCategory quality))
            {
                if (stuffDef == null) return quality.GetLabel();
                return quality.GetLabel() + " " + stuffDef.LabelCap.RawText;
            }
            return stuffDef == null ? "-" : stuffDef.LabelCap.RawText;
        }

        /// <summary>
        /// Tags are joined right-aligned inside the slot cell, and the colour follows the first
        /// matching flag in the order enforced, tainted, persona, worn. The text anchor is left at
        /// MiddleLeft afterwards, matching what the row drawing expects.
        /// </summary>
        private static void DrawStatusTags(Rect r, bool tainted, bool forbidden, bool persona, bool worn = false, bool enforced = false)
        {
            var tags = new List<string>();
            if (enforced) tags.Add("enforced");
            if (worn) tags.Add("worn");
            if (persona) tags.Add("persona");
            if (forbidden) tags.Add("forbidden");
            if (tainted) tags.Add("tainted");
            if (tags.Count == 0) return;

            Color color = enforced ? new Color(1f, 0.82f, 0.4f)
                : tainted ? new Color(0.95f, 0.6f, 0.3f)
                : persona ? new Color(0.78f, 0.62f, 1f)
                : worn ? new Color(0.6f, 0.85f, 1f)
                : new Color(0.78f, 0.78f, 0.82f);
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleRight;
            GUI.color = color;
            Lbl(r, string.Join("  ", tags));
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font = GameFont.Small;
        }

        // Focus button for items already on the map; otherwise a craftable
        // count plus a "Craft" button, or the block reason when unavailable.
        private void DrawCraftButton(Rect rect, bool available, string blockReason, RecipeDef recipe, ThingDef producedDef, ThingDef stuffDef, Thing existing = null)
        {
            if (existing != null)
            {
                Rect focusR = new Rect(rect.x, rect.y + 3f, rect.width, rect.height - 6f);
                GUI.color = new Color(0.72f, 0.85f, 1f);
                if (Widgets.ButtonText(focusR, "Focus"))
                    CameraJumper.TryJumpAndSelect((existing as Apparel)?.Wearer ?? existing, CameraJumper.MovementMode.Pan);
                GUI.color = Color.white;
                if (Mouse.IsOver(focusR))
                    TooltipHandler.TipRegion(focusR, "Jump to and select this item on the map.");
                return;
            }

            if (!available)
            {
                GUI.color = ColorBlocked;
                Lbl(rect, blockReason);
                GUI.color = Color.white;
                return;
            }

            // The count sits in a 34 px cell. Zero only changes the colour and tooltip, and the
            // Craft button is still drawn.
            int count = ArmorEvaluator.MaxCraftableCount(producedDef, stuffDef, Find.CurrentMap);
            Rect countR = new Rect(rect.x, rect.y, 34f, rect.height);
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleRight;
            GUI.color = count > 0 ? new Color(0.66f, 0.85f, 0.66f) : new Color(0.9f, 0.5f, 0.45f);
            Lbl(new Rect(countR.x, countR.y, countR.width - 5f, countR.height), "×" + count);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
            if (Mouse.IsOver(countR))
                TooltipHandler.TipRegion(countR, count > 0
                    ? $"Enough materials on hand to craft {count}."
                    : "No materials on hand for this yet, but the order can still be queued.");

            Rect craftR = new Rect(rect.x + 34f, rect.y + 3f, rect.width - 34f, rect.height - 6f);
            GUI.color = ColorReady;
            if (Widgets.ButtonText(craftR, "Craft"))
            {
                // A null bench means no bill was added; a non-null bench is used to label and link
                // the success message.
                Building_WorkTable bench = ArmorEvaluator.TryCraftBill(recipe, producedDef, stuffDef, Find.CurrentMap);
                if (bench != null)
                {
                    string itemLabel = producedDef != null ? (string)producedDef.LabelCap : "item";
                    string stuffLabel = stuffDef != null ? $" ({stuffDef.LabelCap})" : "";
                    Messages.Message("Crafting order added: " + itemLabel + stuffLabel + " at " + bench.LabelCap + ".",
                        bench, MessageTypeDefOf.PositiveEvent, false);
                }
                else
                {
                    Messages.Message("Could not find an available workbench for this recipe.", MessageTypeDefOf.RejectInput, false);
                }
            }
            GUI.color = Color.white;
        }

        private static void DrawSectionHeader(Rect rect, string label)
        {
            Widgets.DrawBoxSolid(rect, ColorSection);
            GUI.color = new Color(0.85f, 0.85f, 1f);
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleLeft;
            Lbl(new Rect(rect.x + 8f, rect.y, rect.width - 8f, rect.height), label);
            GUI.color = Color.white;
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;
        }

        // ── Pin button on each body section header ───────────────────────────
        private void DrawSectionPinButton(Rect headerRect, string sectionKey)
        {
            Text.Font = GameFont.Tiny;
            float bw = Mathf.Max(Text.CalcSize("+ Set item").x + 18f, 74f);
            Rect r = new Rect(headerRect.xMax - bw - 8f,
                headerRect.y + (headerRect.height - 17f) / 2f, bw, 17f);
            GUI.color = new Color(0.62f, 1f, 0.62f);
            if (Widgets.ButtonText(r, "+ Set item")) OpenSectionPicker(sectionKey);
            GUI.color = Color.white;
            Text.Font = GameFont.Small;
            if (Mouse.IsOver(r))
                TooltipHandler.TipRegion(r,
                    "Pin specific items into this category. Pinned items are always included in the generated set " +
                    "(marked \"enforced\"), and the rest of the set is built around them.");
        }

        private void OpenSectionPicker(string sectionKey)
        {
            // Candidates come from the full scan, not from the current set. They are limited to
            // items covering at least one slot in this section, reduced to the first
            // recommendation for each def, and sorted by label.
            var candidates = (allRecommendations ?? new List<ArmorRecommendation>())
                .Where(r => r.ArmorDef != null && r.CoveredSlots.Any()
                            && GetBodySection(r) == sectionKey)
                .GroupBy(r => r.ArmorDef).Select(g => g.First())
                .OrderBy(r => r.ArmorDef.LabelCap.RawText)
                .ToList();
            Find.WindowStack.Add(new Dialog_SetItemPicker(sectionKey, candidates, this));
        }

        private void DrawCreatePolicyButton(Rect cell)
        {
            Text.Font = GameFont.Tiny;
            // Up to 24 px wider than the 120 px status cell, capped at 122 px.
            float bw = Mathf.Min(cell.width + 24f, 122f);
            Rect r = new Rect(cell.x, cell.y + (cell.height - 18f) / 2f, bw, 18f);
            GUI.color = new Color(0.72f, 0.88f, 1f);
            if (Widgets.ButtonText(r, "Create policy")) CreateApparelPolicyFromSet();
            GUI.color = Color.white;
            Text.Font = GameFont.Small;
            if (Mouse.IsOver(r))
                TooltipHandler.TipRegion(r,
                    "Create a RimWorld apparel policy allowing only the apparel in the set shown above " +
                    "(including pinned items). Named after the active tab, with a number to avoid clashes. " +
                    "Assign it from a colonist's Apparel tab.");
        }

        private void CreateApparelPolicyFromSet()
        {
            // Only distinct apparel defs from the displayed set go into the policy. Material is
            // not part of the filter, and the owned-items block is not included.
            var defs = (CurrentArmorSet ?? new List<ArmorRecommendation>())
                .Select(r => r.ArmorDef).Where(d => d != null && d.IsApparel).Distinct().ToList();
            if (defs.Count == 0) { Messages.Message("No apparel in the current set to save into a policy.", MessageTypeDefOf.RejectInput, false); return; }

            var db = Current.Game?.outfitDatabase;
            if (db == null) { Messages.Message("Apparel policies are unavailable right now.", MessageTypeDefOf.RejectInput, false); return; }

            string baseName = "Quartermaster " + (activePreset?.Name ?? "Standard");
            string name = UniquePolicyName(db, baseName);

            // Starts from a new policy, disallows everything, then allows exactly the collected
            // defs.
            var policy = db.MakeNewOutfit();
            policy.label = name;
            policy.filter.SetDisallowAll();
            foreach (var def in defs) policy.filter.SetAllow(def, true);

            Messages.Message($"Created apparel policy \"{name}\" allowing {defs.Count} item(s). " +
                             "Assign it on a colonist's Apparel tab.", MessageTypeDefOf.TaskCompletion, false);
        }

        /// <summary>
        /// Appends the first free number starting at 2. For example, when "Quartermaster Standard"
        /// and "Quartermaster Standard 2" both exist, this returns "Quartermaster Standard 3". The
        /// loop ends because the set of existing names is finite.
        /// </summary>
        private static string UniquePolicyName(OutfitDatabase db, string baseName)
        {
            var existing = new HashSet<string>(db.AllOutfits.Select(o => o.label));
            if (!existing.Contains(baseName)) return baseName;
            for (int i = 2; ; i++)
            {
                string candidate = $"{baseName} {i}";
                if (!existing.Contains(candidate)) return candidate;
            }
        }

        // ── "ON THE MAP" separator strip + pool controls ─────────────────────
        private void DrawOwnedHeader(Rect rect)
        {
            Widgets.DrawBoxSolid(rect, ColorSection);
            GUI.color = new Color(0.85f, 0.85f, 1f);
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleLeft;
            Widgets.Label(new Rect(rect.x + 8f, rect.y, rect.width - 8f, rect.height), "ON THE MAP");
            GUI.color = Color.white;
            // Right to left: Refresh, Include gear, Show tainted.
            Rect refReq = new Rect(rect.xMax - 96f - 6f, rect.y + (rect.height - 20f) / 2f, 96f, 20f);
            // A manual recapture is the only way to pick up map changes without a full refresh,
            // since the snapshot is deliberately kept stable.
            if (Widgets.ButtonText(refReq, "Refresh list")) CaptureOwnedPool();
            if (Mouse.IsOver(refReq))
                TooltipHandler.TipRegion(refReq,
                    "Re-scan items on the map for this set. The list stays put while you equip pieces, so you don't lose your place; press this to re-evaluate against what's left on the map.");

            string gearLbl = "Include selected pawn's gear";
            Text.Font = GameFont.Tiny;
            float gearW = Text.CalcSize(gearLbl).x + 28f;
            Rect gearChk = new Rect(refReq.x - gearW - 12f, rect.y + (rect.height - 20f) / 2f, gearW, 20f);
            bool prevGear = includeSelectedPawnGear;
            Widgets.CheckboxLabeled(gearChk, gearLbl, ref includeSelectedPawnGear);
            // Both checkboxes recapture immediately, because they change what goes into the
            // snapshot rather than how it is scored.
            if (includeSelectedPawnGear != prevGear) CaptureOwnedPool();
            if (Mouse.IsOver(gearChk))
                TooltipHandler.TipRegion(gearChk,
                    "Also consider the selected pawn's currently worn apparel (no weapons) when picking the best set on the map. Captured when you toggle this or press Refresh list; reselect a pawn and refresh to update.");

            string tainLbl = "Show tainted";
            float tainW = Text.CalcSize(tainLbl).x + 28f;
            Rect tainChk = new Rect(gearChk.x - tainW - 12f, rect.y + (rect.height - 20f) / 2f, tainW, 20f);
            bool prevTaint = showTainted;
            Widgets.CheckboxLabeled(tainChk, tainLbl, ref showTainted);
            if (showTainted != prevTaint) CaptureOwnedPool();
            if (Mouse.IsOver(tainChk))
                TooltipHandler.TipRegion(tainChk,
                    "Include corpse-tainted apparel in this list (marked tainted). Colonists take a mood penalty for wearing tainted clothing.");
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;
        }

        private void DrawWeaponRow(Rect rect, WeaponRecommendation rec)
        {
            // Uses the same availability and material rules as armor rows, via the
            // WeaponRecommendation overloads.
            bool available = IsAvailableForDisplay(rec);
            ThingDef stuff = StuffForDisplay(rec);
            Text.Anchor = TextAnchor.MiddleLeft;
            float x = rect.x + 2f;
            GUI.color = Color.white;
            Widgets.ThingIcon(new Rect(x, rect.y + 1f, 28f, rect.height - 2f), rec.WeaponDef, stuff, null, 1f, null, null, available ? 1f : 0.4f);
            x += ColIcon;
            if (!available) GUI.color = ColorDimmed;
            Lbl(new Rect(x, rect.y, ColItem - 4f, rect.height), rec.WeaponDef.LabelCap);
            x += ColItem;

            Rect kindRect = new Rect(x, rect.y, ColSlot - 4f, rect.height);
            Lbl(kindRect, rec.IsThrown ? "Throwing weapon" : rec.IsRanged ? "Ranged weapon" : "Melee weapon");
            // Only owned weapons get tags: forbidden and persona, with worn and enforced always
            // off.
            if (rec.IsOwned)
                DrawStatusTags(kindRect, false, rec.IsForbidden, rec.IsPersona, false, false);
            x += ColSlot;

            Lbl(new Rect(x, rect.y, ColMaterial - 4f, rect.height), MaterialLabel(rec.ExistingThing, stuff));
            x += ColMaterial;

            string stats;
            // Ranged weapons show their score as DPSA, plus the range in cells when it is
            // positive; melee weapons show DPS. A zero score shows "-".
            if (rec.IsRanged)
            {
                stats = rec.Score > 0f ? $"DPSA {rec.Score:F2}" : "-";
                if (rec.SecondaryValue > 0f)
                    stats += $"   Range {rec.SecondaryValue:F0}c";
            }
            else
            {
                stats = rec.Score > 0f ? $"DPS {rec.Score:F2}" : "-";
            }
            Lbl(new Rect(x, rect.y, 191f, rect.height), stats);
            x += 195f;

            GUI.color = Color.white;
            // Width for the craft cell: the space to the right edge minus 4, capped at 116, minus
            // 26 reserved for the ✕ button, with a 40 px floor. For example, on an 840 px row
            // starting at x = 729, min(116, 107) − 26 = 81 px.
            float btnW = Mathf.Max(40f, Mathf.Min(116f, rect.xMax - x - 4f) - 26f);
            DrawCraftButton(new Rect(x, rect.y, btnW, rect.height), available, BlockReasonForDisplay(rec), rec.Recipe, rec.WeaponDef, stuff, rec.ExistingThing);
            DrawRowExcludeButton(rect, rec.WeaponDef);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
        }

        // ── Availability shown per mode (stockpiles vs. best possible) ────────
        private bool IsAvailableForDisplay(ArmorRecommendation rec)
            => showBestPossible ? rec.IsCraftableIgnoringMaterials : rec.IsFullyAvailable;

        private string BlockReasonForDisplay(ArmorRecommendation rec)
            => showBestPossible ? rec.BlockReasonIgnoringMaterials : rec.BlockReason;

        /// <summary>
        /// A recommendation's own material wins. Only in best-possible mode does a missing material
        /// fall back to the best possible one; otherwise null is returned.
        /// </summary>
        private ThingDef StuffForDisplay(ArmorRecommendation rec)
        {
            ThingDef stuff = rec.StuffDef;
            if (stuff == null)
            {
                if (!showBestPossible) return null;
                stuff = rec.BestPossibleStuffDef;
            }
            return stuff;
        }

        private bool IsAvailableForDisplay(WeaponRecommendation rec)
            => showBestPossible ? rec.IsCraftableIgnoringMaterials : rec.IsFullyAvailable;

        private string BlockReasonForDisplay(WeaponRecommendation rec)
            => showBestPossible ? rec.BlockReasonIgnoringMaterials : rec.BlockReason;

        private ThingDef StuffForDisplay(WeaponRecommendation rec)
        {
            ThingDef stuff = rec.StuffDef;
            if (stuff == null)
            {
                if (!showBestPossible) return null;
                stuff = rec.BestPossibleStuffDef;
            }
            return stuff;
        }

        // Sorted armor rows grouped by body section; rebuilt only when the
        // source list or display mode changes.
        private void EnsureArmorRowLayout()
        {
            // The cache key combines the source list reference, both toggles and both weapon
            // picks. Refreshes assign new lists, which is enough to invalidate it.
            object source = showUnavailable ? allRecommendations : CurrentArmorSet;
            if (_rowItemsCache != null && source == _rowKeySource
                && _rowKeyUnavail == showUnavailable && _rowKeyBestPoss == showBestPossible
                && _rowKeyWeapon == activeWeaponRec && _rowKeyThrownWeapon == activeThrownWeaponRec)
                return;

            _rowKeySource = source;
            _rowKeyUnavail = showUnavailable;
            _rowKeyBestPoss = showBestPossible;
            _rowKeyWeapon = activeWeaponRec;
            _rowKeyThrownWeapon = activeThrownWeaponRec;

            // Show-unavailable lists every scanned item relevant to the active group; otherwise it
            // lists the displayed set.
            IEnumerable<ArmorRecommendation> items = showUnavailable
                ? allRecommendations?.Where(r => ArmorEvaluator.IsRelevantToActiveGroup(r))
                : CurrentArmorSet;

            // Sorted by slot key, then available before unavailable, then by score descending. A
            // null source yields an empty list instead of null.
            _rowItemsCache = items?
                .OrderBy(SlotSortKey)
                .ThenByDescending(r => IsAvailableForDisplay(r))
                .ThenByDescending(r => ArmorEvaluator.ComputeScore(r))
                .ToList() ?? new List<ArmorRecommendation>();

            // All four sections are kept even when empty, so each header and its "+ Set item" pin
            // button is still drawn.
            string[] sections = { "Head", "Body", "Legs", "Accessories" };
            _rowSectionMap = sections.ToDictionary(k => k, _ => new List<ArmorRecommendation>());
            foreach (var rec in _rowItemsCache)
                _rowSectionMap[GetBodySection(rec)].Add(rec);
            _rowSectionsCache = sections.ToList();
        }

        private void DrawArmorRows(Rect listRect)
        {
            EnsureArmorRowLayout();
            var items = _rowItemsCache;
            var sectionMap = _rowSectionMap;
            var sections = _rowSectionsCache;

            // Weapons are listed only under a preset: crafted picks first, then owned picks.
            var weapons = new List<WeaponRecommendation>();
            if (activePreset != null)
            {
                if (activeWeaponRec != null) weapons.Add(activeWeaponRec);
                if (activeThrownWeaponRec != null) weapons.Add(activeThrownWeaponRec);
                if (ownedWeaponRec != null) weapons.Add(ownedWeaponRec);
                if (ownedThrownWeaponRec != null) weapons.Add(ownedThrownWeaponRec);
            }
            bool hasWeapons = weapons.Count > 0;
            var owned = ownedArmorSet ?? new List<ArmorRecommendation>();
            bool hasOwned = owned.Count > 0;

            // The empty message appears only when there are no armor rows, no weapons and no owned
            // items at all.
            if (items.Count == 0 && !hasWeapons && !hasOwned)
            {
                DrawEmptyMessage(listRect);
                return;
            }

            float weaponH = hasWeapons ? SectionH + weapons.Count * RowHeight : 0f;
            float ownedH = hasOwned ? OwnedHeaderH + owned.Count * RowHeight : 0f;
            // The view height must match what is drawn below. For example, 2 weapons, 5 items and
            // 3 owned items give (22 + 60) + 4 × 22 + 150 + (28 + 90) = 438 px.
            float totalH = weaponH + sections.Count * SectionH + items.Count * RowHeight + ownedH;
            Rect viewRect = new Rect(0f, 0f, listRect.width - 16f, totalH);
            Widgets.BeginScrollView(listRect, ref scrollPos, viewRect, true);

            float y = 0f;
            int rowIndex = 0;
            // Rows outside the visible window, widened by one row height on each side, are
            // skipped, but y still advances so positions stay correct.
            float visTop = scrollPos.y - RowHeight;
            float visBottom = scrollPos.y + listRect.height + RowHeight;
            bool Vis(float yy, float hh) => yy + hh >= visTop && yy <= visBottom;

            if (hasWeapons)
            {
                if (Vis(y, SectionH))
                    DrawSectionHeader(new Rect(0f, y, viewRect.width, SectionH), "WEAPON");
                y += SectionH;
                foreach (var weapon in weapons)
                {
                    if (Vis(y, RowHeight))
                    {
                        Rect rowRect = new Rect(0f, y, viewRect.width, RowHeight);
                        Widgets.DrawLightHighlight(rowRect);
                        DrawWeaponRow(rowRect, weapon);
                    }
                    y += RowHeight;
                }
            }

            foreach (string section in sections)
            {
                if (Vis(y, SectionH))
                {
                    Rect headerRect = new Rect(0f, y, viewRect.width, SectionH);
                    DrawSectionHeader(headerRect, section.ToUpper());
                    DrawSectionPinButton(headerRect, section);
                }
                y += SectionH;
                foreach (var rec in sectionMap[section])
                {
                    if (Vis(y, RowHeight))
                    {
                        Rect rowRect = new Rect(0f, y, viewRect.width, RowHeight);
                        // rowIndex keeps counting across sections and into the owned block, so
                        // stripes alternate continuously. Weapon rows are all highlighted and do
                        // not count toward it.
                        if (rowIndex % 2 == 0) Widgets.DrawLightHighlight(rowRect);
                        DrawArmorRow(rowRect, rec);
                    }
                    y += RowHeight;
                    rowIndex++;
                }
            }

            if (hasOwned)
            {
                if (Vis(y, OwnedHeaderH))
                    DrawOwnedHeader(new Rect(0f, y, viewRect.width, OwnedHeaderH));
                y += OwnedHeaderH;
                foreach (var rec in owned)
                {
                    if (Vis(y, RowHeight))
                    {
                        Rect rowRect = new Rect(0f, y, viewRect.width, RowHeight);
                        if (rowIndex % 2 == 0) Widgets.DrawLightHighlight(rowRect);
                        DrawArmorRow(rowRect, rec);
                    }
                    y += RowHeight;
                    rowIndex++;
                }
            }

            Widgets.EndScrollView();
        }

        /// <summary>
        /// Uses the same column positions as DrawColumnHeaders' armor branch. Sharp, blunt and heat
        /// are shown as whole percents.
        /// </summary>
        private void DrawArmorRow(Rect rect, ArmorRecommendation rec)
        {
            bool available = IsAvailableForDisplay(rec);
            ThingDef stuff = StuffForDisplay(rec);
            Text.Anchor = TextAnchor.MiddleLeft;
            float x = rect.x + 2f;
            GUI.color = Color.white;
            Widgets.ThingIcon(new Rect(x, rect.y + 1f, 28f, rect.height - 2f), rec.ArmorDef, stuff, null, 1f, null, null, available ? 1f : 0.4f);
            x += ColIcon;
            if (!available) GUI.color = ColorDimmed;
            Lbl(new Rect(x, rect.y, ColItem - 4f, rect.height), rec.ArmorDef.LabelCap);
            x += ColItem;

            Rect slotRect = new Rect(x, rect.y, ColSlot - 4f, rect.height);
            Lbl(slotRect, CompactSlotLabel(rec));
            // Pinned items are tagged "enforced" even when they are not owned.
            bool enforced = EnforcementManager.IsEnforced(rec.ArmorDef);
            if (rec.IsOwned || enforced)
                DrawStatusTags(slotRect, rec.IsTainted, rec.IsForbidden, false, rec.IsWorn, enforced);
            x += ColSlot;

            Lbl(new Rect(x, rect.y, ColMaterial - 4f, rect.height), MaterialLabel(rec.ExistingThing, stuff));
            x += ColMaterial;
            Lbl(new Rect(x, rect.y, ColStat - 4f, rect.height), rec.SharpRating.ToStringPercent("F0"));
            x += ColStat;
            Lbl(new Rect(x, rect.y, ColStat - 4f, rect.height), rec.BluntRating.ToStringPercent("F0"));
            x += ColStat;
            Lbl(new Rect(x, rect.y, ColStat - 4f, rect.height), rec.HeatRating.ToStringPercent("F0"));
            x += ColStat;

            GUI.color = Color.white;
            float btnW = Mathf.Max(40f, Mathf.Min(116f, rect.xMax - x - 4f) - 26f);
            DrawCraftButton(new Rect(x, rect.y, btnW, rect.height), available, BlockReasonForDisplay(rec), rec.Recipe, rec.ArmorDef, stuff, rec.ExistingThing);
            DrawRowExcludeButton(rect, rec.ArmorDef);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            // The tooltip text is built only when it is shown; the recommendation's hash code
            // identifies the tip between frames.
            TooltipHandler.TipRegion(rect, () => BuildTooltip(rec), rec.GetHashCode());
        }

        private void DrawGroupedUtilityRows(Rect listRect)
        {
            if (groupedUtility == null || groupedUtility.Count == 0)
            {
                DrawEmptyMessage(listRect);
                return;
            }

            // Best item on the map for a stat, appended under that stat's section.
            (ArmorRecommendation rec, float value)? OwnedBest(StatDef stat)
            {
                if (ownedGroupedUtility == null) return null;
                foreach (var (ownedStat, ownedItems) in ownedGroupedUtility)
                    if (ownedStat == stat && ownedItems.Count > 0) return ownedItems[0];
                return null;
            }

            // Each stat adds one extra row when an owned best exists, matching the extra row drawn
            // after that stat's items.
            float totalH = groupedUtility.Sum(g => SectionH + (g.items.Count + (OwnedBest(g.stat).HasValue ? 1 : 0)) * RowHeight);
            Rect viewRect = new Rect(0f, 0f, listRect.width - 16f, totalH);
            Widgets.BeginScrollView(listRect, ref scrollPos, viewRect, true);

            float y = 0f;
            int rowIndex = 0;
            float visTop = scrollPos.y - RowHeight;
            float visBottom = scrollPos.y + listRect.height + RowHeight;
            bool Vis(float yy, float hh) => yy + hh >= visTop && yy <= visBottom;

            foreach (var (stat, items) in groupedUtility)
            {
                if (Vis(y, SectionH))
                {
                    Rect headerRect = new Rect(0f, y, viewRect.width, SectionH);
                    Widgets.DrawBoxSolid(headerRect, ColorSection);
                    GUI.color = new Color(0.85f, 0.85f, 1f);
                    Text.Font = GameFont.Tiny;
                    Text.Anchor = TextAnchor.MiddleLeft;
                    // Stats without a label fall back to their defName, shown uppercase like the
                    // body-section headers.
                    string statLabel = stat.label.NullOrEmpty() ? stat.defName : stat.label.CapitalizeFirst();
                    Lbl(new Rect(headerRect.x + 8f, headerRect.y, headerRect.width - 8f, headerRect.height), statLabel.ToUpper());
                    GUI.color = Color.white;
                    Text.Font = GameFont.Small;
                    Text.Anchor = TextAnchor.UpperLeft;
                }
                y += SectionH;

                foreach (var (rec, value) in items)
                {
                    if (Vis(y, RowHeight))
                    {
                        Rect rowRect = new Rect(0f, y, viewRect.width, RowHeight);
                        if (rowIndex % 2 == 0) Widgets.DrawLightHighlight(rowRect);
                        DrawUtilityRow(rowRect, rec, stat, value);
                    }
                    y += RowHeight;
                    rowIndex++;
                }

                var ownedBest = OwnedBest(stat);
                if (ownedBest.HasValue)
                {
                    if (Vis(y, RowHeight))
                    {
                        Rect rowRect = new Rect(0f, y, viewRect.width, RowHeight);
                        if (rowIndex % 2 == 0) Widgets.DrawLightHighlight(rowRect);
                        DrawUtilityRow(rowRect, ownedBest.Value.rec, stat, ownedBest.Value.value);
                    }
                    y += RowHeight;
                    rowIndex++;
                }
            }

            Widgets.EndScrollView();
        }

        private void DrawUtilityRow(Rect rect, ArmorRecommendation rec, StatDef stat, float value)
        {
            bool available = IsAvailableForDisplay(rec);
            ThingDef stuff = StuffForDisplay(rec);
            Text.Anchor = TextAnchor.MiddleLeft;
            float x = rect.x + 2f;
            GUI.color = Color.white;
            Widgets.ThingIcon(new Rect(x, rect.y + 1f, 28f, rect.height - 2f), rec.ArmorDef, stuff, null, 1f, null, null, available ? 1f : 0.4f);
            x += ColIcon;
            if (!available) GUI.color = ColorDimmed;
            Lbl(new Rect(x, rect.y, ColItem - 4f, rect.height), rec.ArmorDef.LabelCap);
            x += ColItem;

            Rect slotRect = new Rect(x, rect.y, ColSlot - 4f, rect.height);
            Lbl(slotRect, CompactSlotLabel(rec));
            bool enforced = EnforcementManager.IsEnforced(rec.ArmorDef);
            if (rec.IsOwned || enforced)
                DrawStatusTags(slotRect, rec.IsTainted, rec.IsForbidden, false, rec.IsWorn, enforced);
            x += ColSlot;

            Lbl(new Rect(x, rect.y, ColMaterial - 4f, rect.height), MaterialLabel(rec.ExistingThing, stuff));
            x += ColMaterial;

            // Available items show the value in the bonus colour; unavailable ones stay dimmed.
            // ToStringNumberSense.Offset formats the value as an offset.
            GUI.color = available ? ColorBonus : ColorDimmed;
            Lbl(new Rect(x, rect.y, 191f, rect.height), value.ToStringByStyle(stat.toStringStyle, ToStringNumberSense.Offset));
            x += 195f;

            GUI.color = Color.white;
            float btnW = Mathf.Max(40f, Mathf.Min(116f, rect.xMax - x - 4f) - 26f);
            DrawCraftButton(new Rect(x, rect.y, btnW, rect.height), available, BlockReasonForDisplay(rec), rec.Recipe, rec.ArmorDef, stuff, rec.ExistingThing);
            DrawRowExcludeButton(rect, rec.ArmorDef);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            TooltipHandler.TipRegion(rect, () => BuildTooltip(rec), rec.GetHashCode());
        }

        // ── Set summary: body diagram + combined stats ───────────────────────
        private void DrawSetSummary(Rect rect, List<ArmorRecommendation> set)
        {
            // The left 200 px holds the body diagram; the rest, after a divider, holds the
            // combined stat columns.
            Widgets.DrawLineHorizontal(rect.x, rect.y, rect.width);
            rect.yMin += 4f;
            float splitX = rect.x + 200f;
            DrawBodyDiagram(new Rect(rect.x, rect.y, 200f, rect.height), set);
            GUI.color = new Color(0.3f, 0.3f, 0.35f);
            Widgets.DrawLineVertical(splitX, rect.y + 4f, rect.height - 8f);
            GUI.color = Color.white;
            DrawStatBonuses(new Rect(splitX + 6f, rect.y, rect.width - 200f - 10f, rect.height), set);
        }

        // Summed sharp/blunt/heat per body region; each item counts once per region.
        private static Dictionary<string, (float sharp, float blunt, float heat)> GetBodyPartArmorTotals(List<ArmorRecommendation> set)
        {
            var totals = new Dictionary<string, (float sharp, float blunt, float heat)>
            {
                { "Head", (0f, 0f, 0f) },
                { "Torso", (0f, 0f, 0f) },
                { "Arms", (0f, 0f, 0f) },
                { "Hands", (0f, 0f, 0f) },
                { "Legs", (0f, 0f, 0f) },
                { "Feet", (0f, 0f, 0f) },
            };
            var regionOf = new Dictionary<string, string>
            {
                { "FullHead", "Head" },
                { "UpperHead", "Head" },
                { "Eyes", "Head" },
                { "Ears", "Head" },
                { "Teeth", "Head" },
                { "Neck", "Head" },
                { "Torso", "Torso" },
                { "Shoulders", "Torso" },
                { "Arms", "Arms" },
                { "Hands", "Hands" },
                { "Legs", "Legs" },
                { "Feet", "Feet" },
            };
            if (set == null) return totals;

            foreach (var rec in set)
            {
                var counted = new HashSet<string>();
                foreach (var (group, _) in rec.CoveredSlots)
                {
                    if (group != null && regionOf.TryGetValue(group.defName, out string region) && counted.Add(region))
                    {
                        var t = totals[region];
                        totals[region] = (t.sharp + rec.SharpRating, t.blunt + rec.BluntRating, t.heat + rec.HeatRating);
                    }
                }
            }
            return totals;
        }

        private static void DrawBodyDiagram(Rect rect, List<ArmorRecommendation> set)
        {
            // Only the sharp total drives the colour: the fill brightens with sharp / cap and the
            // border turns gold at or above the cap. For example, with cap 2.0 and sharp 1.0 the
            // fill is halfway between the two greys. Arms and Hands are drawn twice from the same
            // totals.
            var totals = GetBodyPartArmorTotals(set);
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = Color.white;
            Lbl(new Rect(rect.x, rect.y, rect.width, 16f), "ARMOR PER BODY PART");

            float centerX = rect.x + rect.width * 0.5f;
            float top = rect.y + 18f;
            // (totals key, x offset from centre, y offset, width, height, label)
            var parts = new (string key, float dx, float dy, float w, float h, string label)[]
            {
                ("Head",  -22f,   0f, 44f, 22f, "Head"),
                ("Torso", -24f,  26f, 48f, 30f, "Torso"),
                ("Arms",  -70f,  26f, 38f, 30f, "Arms"),
                ("Arms",   26f,  26f, 38f, 30f, "Arms"),
                ("Hands", -70f,  60f, 38f, 20f, "Hands"),
                ("Hands",  26f,  60f, 38f, 20f, "Hands"),
                ("Legs",  -24f,  84f, 48f, 28f, "Legs"),
                ("Feet",  -22f, 116f, 44f, 20f, "Feet"),
            };
            float cap = ArmorEvaluator.ArmorCap;

            foreach (var (key, dx, dy, w, h, label) in parts)
            {
                totals.TryGetValue(key, out var t);
                float sharp = t.sharp;
                bool atCap = sharp >= cap;
                Color fill, border;
                if (sharp <= 0f)
                {
                    fill = new Color(0.16f, 0.16f, 0.18f);
                    border = new Color(0.3f, 0.3f, 0.33f);
                }
                else
                {
                    float frac = Mathf.Clamp01(sharp / cap);
                    fill = Color.Lerp(new Color(0.2f, 0.2f, 0.23f), new Color(0.31f, 0.31f, 0.34f), frac);
                    border = atCap ? new Color(0.8f, 0.66f, 0.26f, 0.85f) : new Color(0.46f, 0.46f, 0.5f, 0.9f);
                }

                Rect box = new Rect(centerX + dx, top + dy, w, h);
                Widgets.DrawBoxSolid(box, fill);
                GUI.color = border;
                Widgets.DrawBox(box);
                GUI.color = Color.white;

                Text.Font = GameFont.Tiny;
                Text.Anchor = TextAnchor.MiddleCenter;
                GUI.color = Color.white;
                string pctText = sharp > 0f ? sharp.ToStringPercent("F0") : "--";
                // Boxes at least 28 px tall show the region name above the percent; shorter boxes
                // show only the percent.
                if (h >= 28f)
                {
                    Lbl(new Rect(box.x, box.y + 1f, box.width, box.height * 0.45f), label);
                    Lbl(new Rect(box.x, box.y + box.height * 0.45f, box.width, box.height * 0.55f), pctText);
                }
                else
                {
                    Lbl(box, pctText);
                }

                // The tooltip appears only when the region has some armor of any type, and then
                // lists all three totals to one decimal.
                if (sharp > 0f || t.blunt > 0f || t.heat > 0f)
                {
                    string capNote = atCap ? " (at cap: " + cap.ToStringPercent("F0") + ")" : "";
                    TooltipHandler.TipRegion(box, label + capNote
                        + "\nSharp: " + t.sharp.ToStringPercent("F1")
                        + "\nBlunt: " + t.blunt.ToStringPercent("F1")
                        + "\nHeat:  " + t.heat.ToStringPercent("F1"));
                }
                GUI.color = Color.white;
            }

            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;
        }

        // Combined stat values for the set, cached per set instance.
        private Dictionary<StatDef, float> GetCombinedStats(List<ArmorRecommendation> set, List<StatDisplayGroup> groups)
        {
            if (_combinedCache != null && set == _combinedKeySet) return _combinedCache;

            var combined = new Dictionary<StatDef, float>();
            if (set != null)
            {
                foreach (var group in groups)
                {
                    foreach (var (stat, _, fromStatBases) in group.Stats)
                    {
                        if (combined.ContainsKey(stat)) continue;
                        float sum = 0f;
                        // Stat-base entries read the def's base value, using the first matching
                        // entry per item, as with insulation. Other stats sum the precomputed
                        // UtilStatValues; items without the stat add nothing.
                        if (fromStatBases)
                        {
                            foreach (var rec in set)
                            {
                                if (rec.ArmorDef.statBases == null) continue;
                                foreach (var mod in rec.ArmorDef.statBases)
                                {
                                    if (mod.stat == stat)
                                    {
                                        sum += mod.value;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (var rec in set)
                                if (rec.UtilStatValues.TryGetValue(stat, out float v)) sum += v;
                        }
                        combined[stat] = sum;
                    }
                }
            }

            _combinedKeySet = set;
            _combinedCache = combined;
            return combined;
        }

        private void DrawStatBonuses(Rect rect, List<ArmorRecommendation> set)
        {
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleLeft;
            GUI.color = Color.gray;
            Lbl(new Rect(rect.x + 4f, rect.y, 200f, 18f), "COMBINED SET STATS");
            GUI.color = Color.white;
            rect.yMin += 20f;

            var groups = BuildStatDisplayGroups();
            var combined = GetCombinedStats(set, groups);

            // Each group goes to one of three columns by its ColumnHint, clamped to 0 to 2. Values
            // within 0.0001 of zero are dropped.
            var columns = new List<(StatDisplayGroup group, List<(StatDef stat, float weight, float value)> rows)>[3];
            for (int i = 0; i < 3; i++)
                columns[i] = new List<(StatDisplayGroup group, List<(StatDef stat, float weight, float value)> rows)>();

            foreach (var group in groups)
            {
                var rows = new List<(StatDef stat, float weight, float value)>();
                foreach (var (stat, weight, _) in group.Stats)
                {
                    combined.TryGetValue(stat, out float value);
                    if (Mathf.Abs(value) > 0.0001f)
                        rows.Add((stat, weight, value));
                }
                columns[Mathf.Clamp(group.ColumnHint, 0, 2)].Add((group, rows));
            }

            float contentH = 0f;
            for (int i = 0; i < 3; i++)
            {
                // Each group takes a header plus 20 px per row, with at least one row for the "-"
                // placeholder. The tallest column sets the scroll height.
                float colH = 0f;
                foreach (var (_, rows) in columns[i])
                    colH += SectionH + Mathf.Max(rows.Count, 1) * 20f;
                if (colH > contentH) contentH = colH;
            }

            // The view is never shorter than the panel, so a short summary still fills it.
            Rect viewRect = new Rect(0f, 0f, rect.width - 16f, Mathf.Max(contentH, rect.height - 1f));
            Widgets.BeginScrollView(rect, ref _summaryScroll, viewRect, true);
            // Three columns share the view width minus two 10 px gaps. For example, a 600 px view
            // gives columns of about 193 px.
            float colW = (viewRect.width - 20f) / 3f;

            for (int i = 0; i < 3; i++)
            {
                float colX = i * (colW + 10f);
                float y = 0f;
                foreach (var (group, rows) in columns[i])
                {
                    DrawStatColumnHeader(colX, y, colW, group.Name);
                    y += SectionH;

                    if (rows.Count == 0)
                    {
                        Text.Font = GameFont.Tiny;
                        Text.Anchor = TextAnchor.MiddleLeft;
                        GUI.color = new Color(0.5f, 0.5f, 0.5f);
                        Lbl(new Rect(colX + 2f, y, colW - 4f, 20f), "-");
                        GUI.color = Color.white;
                        Text.Anchor = TextAnchor.UpperLeft;
                        y += 20f;
                        continue;
                    }

                    foreach (var (stat, weight, value) in rows)
                    {
                        Rect rowRect = new Rect(colX, y, colW, 20f);
                        if (Mouse.IsOver(rowRect))
                        {
                            Widgets.DrawHighlight(rowRect);
                            if (!stat.description.NullOrEmpty())
                                TooltipHandler.TipRegion(rowRect, stat.LabelCap.RawText + "\n\n" + stat.description);
                        }

                        string statLabel = stat.label.NullOrEmpty() ? stat.defName : stat.label.CapitalizeFirst();
                        string valueText = value.ToStringByStyle(stat.toStringStyle, ToStringNumberSense.Offset);
                        // Positive weight: higher is better; negative weight: lower is better.
                        bool good = weight >= 0f ? value > 0f : value < 0f;

                        Text.Font = GameFont.Tiny;
                        Text.Anchor = TextAnchor.MiddleLeft;
                        GUI.color = Color.white;
                        Lbl(new Rect(rowRect.x + 2f, rowRect.y, rowRect.width - 56f, rowRect.height), statLabel);
                        Text.Anchor = TextAnchor.MiddleRight;
                        GUI.color = good ? ColorBonus : new Color(1f, 0.5f, 0.4f);
                        Lbl(new Rect(rowRect.xMax - 54f, rowRect.y, 54f, rowRect.height), valueText);
                        y += 20f;
                    }
                }
            }

            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
            Widgets.EndScrollView();
        }

        private static void DrawStatColumnHeader(float x, float y, float width, string label)
        {
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleLeft;
            GUI.color = new Color(0.82f, 0.82f, 0.85f);
            Lbl(new Rect(x + 2f, y, width - 2f, 16f), label);
            GUI.color = new Color(0.35f, 0.35f, 0.38f);
            Widgets.DrawLineHorizontal(x, y + 17f, width);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
        }

        // Stat groups shown in the summary; stats missing from the loaded game
        // (e.g. DLC-only) are skipped.
        private List<StatDisplayGroup> BuildStatDisplayGroups()
        {
            if (_statDisplayGroups != null) return _statDisplayGroups;
            _statDisplayGroups = new List<StatDisplayGroup>();

            AddStatGroup("Utility", 0,
                ("MoveSpeed", 30f, false),
                ("CarryingCapacity", 0.1f, false),
                ("Insulation_Cold", 1f, true),
                ("Insulation_Heat", 1f, true));
            AddStatGroup("Combat", 0,
                ("MeleeHitChance", 30f, false),
                ("MeleeDodgeChance", 30f, false),
                ("MeleeDamageFactor", 30f, false),
                ("MeleeArmorPenetration", 25f, false),
                ("MeleeCooldownFactor", -25f, false),
                ("ShootingAccuracyPawn", 35f, false),
                ("ShootingAccuracyFactor_Touch", 30f, false),
                ("ShootingAccuracyFactor_Short", 30f, false),
                ("ShootingAccuracyFactor_Medium", 30f, false),
                ("ShootingAccuracyFactor_Long", 30f, false),
                ("AimingDelayFactor", -30f, false),
                ("RangedCooldownFactor", -25f, false),
                ("MortarMissRadiusFactor", -15f, false));
            AddStatGroup("Social", 1,
                ("SocialImpact", 30f, false),
                ("PawnBeauty", 30f, false),
                ("TradePriceImprovement", 30f, false),
                ("DrugSellPriceImprovement", 30f, false),
                ("NegotiationAbility", 30f, false),
                ("ArrestSuccessChance", 30f, false),
                ("BondAnimalChanceFactor", 30f, false),
                ("DiplomacyPower", 30f, false),
                ("ConversionPower", 30f, false),
                ("MeditationFocusGain", 30f, false),
                ("PsychicSensitivity", 30f, false));
            AddStatGroup("Crafting", 1,
                ("WorkSpeedGlobal", 30f, false),
                ("MiningSpeed", 30f, false),
                ("DeepDrillingSpeed", 30f, false),
                ("SmoothingSpeed", 30f, false),
                ("ConstructionSpeed", 30f, false),
                ("ConstructSuccessChance", 30f, false),
                ("SmithingSpeed", 30f, false),
                ("TailoringSpeed", 30f, false),
                ("DrugSynthesisSpeed", 30f, false),
                ("CleaningSpeed", 30f, false));
            AddStatGroup("Nature", 2,
                ("CookSpeed", 30f, false),
                ("DrugCookingSpeed", 30f, false),
                ("FoodPoisonChance", -30f, false),
                ("ButcheryFleshSpeed", 30f, false),
                ("ButcheryFleshEfficiency", 30f, false),
                ("ButcheryMechanoidSpeed", 30f, false),
                ("ButcheryMechanoidEfficiency", 30f, false),
                ("PlantWorkSpeed", 30f, false),
                ("PlantHarvestYield", 30f, false),
                ("DrugHarvestYield", 30f, false),
                ("HuntingStealth", 30f, false));
            AddStatGroup("Knowledge", 2,
                ("AnimalGatherSpeed", 30f, false),
                ("AnimalGatherYield", 30f, false),
                ("TameAnimalChance", 30f, false),
                ("TrainAnimalChance", 30f, false),
                ("MedicalTendSpeed", 30f, false),
                ("MedicalTendQuality", 30f, false),
                ("MedicalOperationSpeed", 30f, false),
                ("MedicalSurgerySuccessChance", 30f, false),
                ("ReadingSpeed", 30f, false),
                ("ResearchSpeed", 30f, false),
                ("HackingSpeed", 30f, false));

            return _statDisplayGroups;
        }

        /// <summary>
        /// Returns null instead of logging an error when the stat is not loaded.
        /// </summary>
        internal static StatDef StatByName(string defName)
            => DefDatabase<StatDef>.GetNamedSilentFail(defName);

        /// <summary>
        /// Unresolved stats are skipped, and a group that resolves none is not added at all.
        /// </summary>
        private void AddStatGroup(string name, int column, params (string defName, float weight, bool fromStatBases)[] entries)
        {
            var group = new StatDisplayGroup { Name = name, ColumnHint = column };
            foreach (var (defName, weight, fromStatBases) in entries)
            {
                StatDef stat = StatByName(defName);
                if (stat != null)
                    group.Stats.Add((stat, weight, fromStatBases));
            }
            if (group.Stats.Count > 0)
                _statDisplayGroups.Add(group);
        }

        private void DrawEmptyMessage(Rect rect)
        {
            var selectedGroup = ArmorEvaluator.Groups.FirstOrDefault(g => g.Enabled);
            string groupLabel = selectedGroup?.Label ?? "this category";
            string message;
            // The wording depends on the tab type and on whether show-unavailable is already on,
            // so it suggests enabling that toggle only when it is off.
            if (selectedGroup == null || selectedGroup.IsArmorGroup)
            {
                message = showUnavailable
                    ? "No craftable armor definitions found."
                    : "No armor can be crafted right now.\nBuild crafting benches and complete research,\nor enable \"Show unavailable\" to see what's missing.";
            }
            else
            {
                message = showUnavailable
                    ? "No items found with " + groupLabel + " stats."
                    : "No craftable items with " + groupLabel + " stats.\nEnable \"Show unavailable\" to see items you haven't unlocked yet.";
            }
            Text.Anchor = TextAnchor.MiddleCenter;
            Lbl(rect, message);
            Text.Anchor = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// Utility stats appear only for an enabled non-armor group and only when non-zero. The
        /// Missing lines come from the three availability flags, and TrimEnd drops the trailing
        /// blank line.
        /// </summary>
        private static string BuildTooltip(ArmorRecommendation rec)
        {
            var sb = new StringBuilder();
            sb.AppendLine(rec.ArmorDef.LabelCap);
            if (!rec.ArmorDef.description.NullOrEmpty())
            {
                sb.AppendLine(rec.ArmorDef.description);
                sb.AppendLine();
            }

            sb.AppendLine("Crafting cost:");
            if (rec.ArmorDef.MadeFromStuff)
            {
                string stuffLabel = rec.StuffDef != null ? rec.StuffDef.LabelCap.RawText : "any material";
                sb.AppendLine($"  {stuffLabel} x{rec.ArmorDef.costStuffCount}");
            }
            if (rec.ArmorDef.costList != null)
            {
                foreach (var cost in rec.ArmorDef.costList)
                    sb.AppendLine($"  {cost.thingDef.LabelCap} x{cost.count}");
            }

            bool utilityHeader = false;
            foreach (var group in ArmorEvaluator.Groups)
            {
                if (group.IsArmorGroup || !group.Enabled) continue;
                foreach (var (stat, _) in group.ResolvedStats)
                {
                    if (!rec.UtilStatValues.TryGetValue(stat, out float value) || value == 0f) continue;
                    if (!utilityHeader)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Utility stats:");
                        utilityHeader = true;
                    }
                    string statLabel = stat.label.NullOrEmpty() ? stat.defName : stat.label.CapitalizeFirst();
                    sb.AppendLine("  " + statLabel + ": " + value.ToStringByStyle(stat.toStringStyle, ToStringNumberSense.Offset));
                }
            }

            sb.AppendLine();
            if (!rec.ResearchDone) sb.AppendLine("Missing: research not completed");
            if (!rec.BenchAvailable) sb.AppendLine("Missing: required crafting bench not built");
            if (!rec.MaterialsAvailable) sb.AppendLine("Missing: not enough materials in stockpiles");
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Name is the column heading, ColumnHint picks the summary column, and each stat entry
        /// carries its weight and where its value is read from.
        /// </summary>
        private class StatDisplayGroup
        {
            public string Name;
            public int ColumnHint;
            public List<(StatDef stat, float weight, bool fromStatBases)> Stats = new List<(StatDef stat, float weight, bool fromStatBases)>();
        }
    }
}
