/*
 * Draws the colony relations tab. Each frame it collects the spawned colonists sorted by short
 * label and resolves the selected pawn. It asks the shared relations component to index bonds and
 * build social groups, then draws one of two layouts depending on a setting. The pair layout shows
 * a pawn list, a first/second pawn bond panel and a social circles column; the classic layout
 * shows a header, pawn list, group list and detail cards. Selection is kept as pawn id numbers in
 * instance fields: click handlers write them and the next frame reads them back. Icons are painted
 * into small runtime textures and cached in static fields.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimRelations
{
    /// <summary>
    /// Main tab window whose state is just the two selected pawn ids, scroll positions and custom
    /// scrollbar drag state; all bond data is read from RimRelationsUtility.Component on every
    /// draw.
    /// </summary>
    [StaticConstructorOnStartup]
    public class MainTabWindow_RimRelations : MainTabWindow
    {
        /// <summary>
        /// Emotion icon cache, filled together by EnsureEmotionIcons; likeIcon doubles as the
        /// "already built" sentinel.
        /// </summary>
        private static Texture2D likeIcon;
        private static Texture2D trustIcon;
        private static Texture2D respectIcon;
        private static Texture2D angerIcon;
        private static Texture2D protectionIcon;
        /// <summary>
        /// Built on first use by DrawInfoIcon and kept for the rest of the session.
        /// </summary>
        private static Texture2D infoIcon;
        /// <summary>
        /// Badge textures for the "1" and "2" markers, created lazily by DrawSelectionBadge, one
        /// per colour scheme.
        /// </summary>
        private static Texture2D firstPawnBadgeIcon;
        private static Texture2D secondPawnBadgeIcon;
        /// <summary>
        /// Thing id of the first pawn; -1 means none, and ResolveSelectedPawn then falls back to
        /// the first listed pawn.
        /// </summary>
        private int selectedPawnId = -1;
        /// <summary>
        /// Thing id of the comparison pawn in the pair layout; -1 means none, and ResolveSecondPawn
        /// replaces it with the first other pawn.
        /// </summary>
        private int selectedOtherPawnId = -1;
        /// <summary>
        /// Shared by the pair list, the connection list and the classic list, so whichever list is
        /// drawn keeps the same scroll offset.
        /// </summary>
        private Vector2 pawnScroll;
        private Vector2 otherPawnScroll;
        private Vector2 groupScroll;
        private Vector2 detailScroll;
        private Vector2 columnScroll;
        /// <summary>
        /// Drag state for the slim scrollbar beside the pair pawn list; it must persist across
        /// frames because a drag spans many OnGUI events.
        /// </summary>
        private bool draggingPawnScrollbar;
        /// <summary>
        /// Distance from the top of the thumb to the cursor when the drag began, so the thumb
        /// doesn't jump under the mouse.
        /// </summary>
        private float pawnScrollbarDragOffset;

        /// <summary>
        /// One-shot selection request; ResolveSelectedPawn copies it into selectedPawnId and resets
        /// it to -1, so it affects only the next draw.
        /// </summary>
        public static int RequestedPawnId = -1;

        public override Vector2 RequestedTabSize
        {
            // Fixed tab size of 920 by 620; the pair layout's column widths are derived from this
            // canvas.
            get { return new Vector2(920f, 620f); }
        }

        public override void DoWindowContents(Rect inRect)
        {
            // Six-pixel inset on every side; every layout below is positioned relative to this
            // canvas.
            var canvas = inRect.ContractedBy(6f);
            // Sorting by short label gives a stable order, so the fallback selection and list
            // positions don't reorder between frames.
            var pawns = RimRelationsUtility.AllSpawnedColonists().OrderBy(pawn => pawn.LabelShortCap).ToList();
            // With no colonists only a title and message are drawn; returning here also guarantees
            // ResolveSelectedPawn gets a non-empty list.
            if (pawns.Count == 0)
            {
                Text.Font = GameFont.Medium;
                Widgets.Label(canvas, "RR_RimRelations".Translate());
                Text.Font = GameFont.Small;
                Widgets.Label(new Rect(canvas.x, canvas.y + 42f, canvas.width, 32f), "RR_NoSpawnedColonistsFound".Translate());
                return;
            }

            // Resolved before the component check so a pawn is selected even when no relations
            // data exists.
            var selected = ResolveSelectedPawn(pawns);
            var component = RimRelationsUtility.Component;
            var socialGroups = new List<List<Pawn>>();
            // Without a component the groups stay an empty list, so the panels below show their
            // "no circles" state instead of failing on null.
            if (component != null)
            {
                // Indexing runs before SocialGroups so the groups are computed from the current
                // colonist bonds.
                component.EnsureColonistBondsIndexed();
                socialGroups = RimRelationsUtility.SocialGroups();
            }

            // The setting picks the pair layout by default; only when classic is enabled does the
            // code fall through to the four-panel layout.
            if (!RimRelationsSettingsUtility.Settings.UseClassicRelationsTab)
            {
                DrawModernLayout(canvas, pawns, selected, socialGroups);
                return;
            }

            var header = new Rect(canvas.x, canvas.y, canvas.width, 44f);
            // Classic left column is 250 wide below a 54-pixel header band; the pawn list gets at
            // most 330 pixels or 62% of that height, and the groups take the rest.
            var left = new Rect(canvas.x, canvas.y + 54f, 250f, canvas.height - 54f);
            var listRect = new Rect(left.x, left.y, left.width, Mathf.Min(330f, left.height * 0.62f));
            var socialGroupsRect = new Rect(left.x, listRect.yMax + 10f, left.width, left.yMax - listRect.yMax - 10f);
            // Right panel fills the remaining width after the left column and a 12-pixel gap.
            var right = new Rect(left.xMax + 12f, left.y, canvas.width - left.width - 12f, left.height);

            DrawHeader(header, pawns);
            DrawPawnList(listRect, pawns, selected);
            DrawSocialGroups(socialGroupsRect, selected, socialGroups);
            DrawDetails(right, selected, socialGroups);
        }

        /// <summary>
        /// Currently just forwards to the pair layout; kept as the modern layout entry point.
        /// </summary>
        private void DrawModernLayout(Rect canvas, List<Pawn> pawns, Pawn selected, List<List<Pawn>> socialGroups)
        {
            DrawSimplePairLayout(canvas, pawns, selected, socialGroups);
        }

        private void DrawSimplePairLayout(Rect canvas, List<Pawn> pawns, Pawn first, List<List<Pawn>> socialGroups)
        {
            // Dark backdrop over the whole canvas before the three pair panels are drawn on top.
            Widgets.DrawBoxSolid(canvas, new Color(0.06f, 0.07f, 0.08f, 0.92f));

            var content = canvas.ContractedBy(10f);
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(content.x, content.y, content.width, 32f), "RR_OpenRelations".Translate());
            Text.Font = GameFont.Small;

            var pawnRect = new Rect(content.x, content.y + 44f, 112f, content.height - 44f);
            // Social circles column is 28% of content width capped at 226; e.g. with content about
            // 888 wide, 0.28*888 is about 249, so 226 is used.
            var columnWidth = Mathf.Min(226f, content.width * 0.28f);
            var cliqueRect = new Rect(content.xMax - columnWidth, content.y + 44f, columnWidth, content.height - 44f);
            // Detail panel spans the gap between the 112-wide pawn column and the circles column,
            // leaving 14 pixels on the left and 10 on the right.
            var detailRect = new Rect(pawnRect.xMax + 14f, content.y + 44f, cliqueRect.x - pawnRect.xMax - 24f, content.height - 44f);

            DrawPairPawnList(pawnRect, pawns, first);
            DrawPairDetails(detailRect, pawns, first);
            DrawSocialCirclesPanel(cliqueRect, first, socialGroups);
        }

        /// <summary>
        /// Vertical portrait list: left click picks the first pawn, right click picks the second.
        /// The built-in scroll bars are hidden and a slim custom scrollbar is drawn afterwards.
        /// </summary>
        private void DrawPairPawnList(Rect rect, List<Pawn> pawns, Pawn first)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.06f, 0.07f, 0.08f, 0.15f));
            Widgets.Label(new Rect(rect.x + 8f, rect.y + 8f, rect.width - 16f, 22f), "RR_Pawns".Translate());
            // Info icon sits just right of the list title and shows the selection help as a
            // tooltip.
            DrawInfoIcon(new Rect(rect.x + 58f, rect.y + 10f, 16f, 16f), "RR_PawnSelectHelp".Translate());

            var scroll = new Rect(rect.x + 6f, rect.y + 34f, rect.width - 12f, rect.height - 40f);
            // Each row takes 86 pixels (80 tall plus a 6-pixel gap), so view height is pawns.Count
            // * 86; the 8-pixel width reduction leaves room for the slim scrollbar.
            var view = new Rect(0f, 0f, scroll.width - 8f, pawns.Count * 86f);
            // GUIStyle.none for both scrollbars hides Unity's own bars; DrawSlimScrollbar then
            // draws and drives the replacement using the same pawnScroll value.
            pawnScroll = GUI.BeginScrollView(scroll, pawnScroll, view, false, false, GUIStyle.none, GUIStyle.none);
            var y = 0f;
            var index = 0;
            foreach (var pawn in pawns)
            {
                var row = new Rect(0f, y, view.width, 80f);
                var isFirst = pawn == first;
                // A pawn can't be both: if the stored second id equals the first pawn it is shown
                // only as first.
                var isSecond = pawn.thingIDNumber == selectedOtherPawnId && pawn != first;

                if (isFirst)
                    Widgets.DrawBoxSolid(row, new Color(0.42f, 0.36f, 0.22f, 0.82f));
                else if (isSecond)
                    Widgets.DrawBoxSolid(row, new Color(0.20f, 0.30f, 0.42f, 0.82f));
                else
                {
                    DrawFlatBand(row, index);
                    Widgets.DrawHighlightIfMouseover(row);
                }

                // Raw event handling instead of a button so left and right mouse buttons can be
                // told apart; inside the scroll view the mouse position is already in view
                // coordinates, matching row.
                var eventCurrent = Event.current;
                if (row.Contains(eventCurrent.mousePosition) && eventCurrent.type == EventType.MouseDown)
                {
                    if (eventCurrent.button == 0)
                    {
                        // Left click makes this pawn the first one; if it was the second, the
                        // second selection is cleared so the pair never holds the same pawn twice.
                        selectedPawnId = pawn.thingIDNumber;
                        if (selectedOtherPawnId == selectedPawnId)
                            selectedOtherPawnId = -1;
                        // Consuming the event stops later widgets in this frame from reacting to
                        // the same click.
                        eventCurrent.Use();
                    }
                    else if (eventCurrent.button == 1 && pawn != first)
                    {
                        selectedOtherPawnId = pawn.thingIDNumber;
                        eventCurrent.Use();
                    }
                }

                var portraitSize = 42f;
                // Portrait centred horizontally at the top of the 80-pixel row, with the name and
                // status labels stacked beneath it.
                DrawPawnPortrait(new Rect(row.x + (row.width - portraitSize) * 0.5f, row.y + 5f, portraitSize, portraitSize), pawn, false);
                if (isFirst)
                    DrawSelectionBadge(new Rect(row.x + 7f, row.y + 7f, 18f, 18f), "1", true);
                else if (isSecond)
                    DrawSelectionBadge(new Rect(row.x + 7f, row.y + 7f, 18f, 18f), "2", false);
                // Tiny font and centred anchor are set for the two labels and restored right
                // after, since Text.Font and Text.Anchor are global GUI state.
                Text.Font = GameFont.Tiny;
                Text.Anchor = TextAnchor.UpperCenter;
                Widgets.Label(new Rect(row.x + 2f, row.y + 47f, row.width - 4f, 16f), pawn.LabelShortCap.ToString());
                GUI.color = new Color(0.72f, 0.74f, 0.76f, 0.92f);
                Widgets.Label(new Rect(row.x + 2f, row.y + 62f, row.width - 4f, 14f), PawnStatusLabel(pawn));
                GUI.color = Color.white;
                Text.Anchor = TextAnchor.UpperLeft;
                Text.Font = GameFont.Small;
                y += 86f;
                index++;
            }
            GUI.EndScrollView();
            // Drawn after EndScrollView so the scrollbar uses outer window coordinates; it may
            // clamp or change pawnScroll, which the next frame's BeginScrollView uses.
            DrawSlimScrollbar(scroll, view, ref pawnScroll, ref draggingPawnScrollbar, ref pawnScrollbarDragOffset);
        }

        /// <summary>
        /// Draws a round numbered badge; the first and second badges each build their two-ring
        /// texture once and then reuse the cached static.
        /// </summary>
        private void DrawSelectionBadge(Rect rect, string label, bool first)
        {
            var badgeIcon = first ? firstPawnBadgeIcon : secondPawnBadgeIcon;
            if (badgeIcon == null)
            {
                badgeIcon = NewIconTexture();
                // Outer disc of radius 15 in the bright colour, then an inner disc of radius 12 in
                // a darker tone, leaving a 3-pixel rim.
                DrawCirclePixels(badgeIcon, 16, 16, 15, first ? new Color(0.78f, 0.66f, 0.30f, 0.98f) : new Color(0.32f, 0.52f, 0.76f, 0.98f));
                DrawCirclePixels(badgeIcon, 16, 16, 12, first ? new Color(0.50f, 0.42f, 0.20f, 0.98f) : new Color(0.20f, 0.34f, 0.52f, 0.98f));
                // Apply uploads the SetPixel changes to the GPU; without it the texture would
                // still show the cleared pixels.
                badgeIcon.Apply();
                if (first)
                    firstPawnBadgeIcon = badgeIcon;
                else
                    secondPawnBadgeIcon = badgeIcon;
            }

            GUI.DrawTexture(rect, badgeIcon, ScaleMode.ScaleToFit);
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = Color.white;
            // Label is nudged one pixel right and up so the digit sits visually centred on the
            // disc.
            Widgets.Label(new Rect(rect.x + 1f, rect.y - 1f, rect.width, rect.height), label);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
        }

        /// <summary>
        /// Draws a small round help glyph with the given tooltip; the texture is built on first
        /// call and cached in infoIcon.
        /// </summary>
        private void DrawInfoIcon(Rect rect, string tooltip)
        {
            if (infoIcon == null)
            {
                infoIcon = NewIconTexture();
                DrawCirclePixels(infoIcon, 16, 16, 14, new Color(0.18f, 0.20f, 0.22f, 0.92f));
                DrawCirclePixels(infoIcon, 16, 16, 13, new Color(0.24f, 0.27f, 0.30f, 0.95f));
                DrawCirclePixels(infoIcon, 16, 10, 2, new Color(0.86f, 0.88f, 0.90f, 1f));
                DrawRectPixels(infoIcon, 14, 14, 4, 10, new Color(0.86f, 0.88f, 0.90f, 1f));
                infoIcon.Apply();
            }

            GUI.DrawTexture(rect, infoIcon, ScaleMode.ScaleToFit);
            TooltipHandler.TipRegion(rect, tooltip);
        }

        /// <summary>
        /// Custom vertical scrollbar for a scroll view drawn with hidden styles. It clamps the
        /// scroll value, draws track and thumb, and turns mouse down, drag and up events into
        /// scroll changes through the ref parameters.
        /// </summary>
        private void DrawSlimScrollbar(Rect outRect, Rect viewRect, ref Vector2 scroll, ref bool dragging, ref float dragOffset)
        {
            // When everything fits there is nothing to scroll, so any drag is cancelled and the
            // offset reset to the top.
            if (viewRect.height <= outRect.height)
            {
                dragging = false;
                scroll.y = 0f;
                return;
            }

            var maxScroll = viewRect.height - outRect.height;
            // Clamping here keeps the offset valid when the content shrinks, for example after
            // pawns leave.
            scroll.y = Mathf.Clamp(scroll.y, 0f, maxScroll);

            // Track is a 3-pixel strip inside the right edge of the scroll rect, inset 2 pixels
            // top and bottom.
            var track = new Rect(outRect.xMax - 4f, outRect.y + 2f, 3f, outRect.height - 4f);
            // Thumb length is proportional to the visible fraction, at least 32; e.g. outRect 400
            // and view 860 give track 396, so 396*400/860 is about 184.
            var thumbHeight = Mathf.Max(32f, track.height * outRect.height / viewRect.height);
            // With maxScroll 460 and scroll 230 the thumb sits halfway: track.y + (396-184)*0.5,
            // about track.y + 106.
            var thumbY = track.y + (track.height - thumbHeight) * (scroll.y / maxScroll);
            var thumb = new Rect(track.x, thumbY, track.width, thumbHeight);

            Widgets.DrawBoxSolid(track, new Color(0.02f, 0.02f, 0.02f, 0.25f));
            Widgets.DrawBoxSolid(thumb, Mouse.IsOver(thumb) || dragging ? new Color(0.62f, 0.66f, 0.70f, 0.95f) : new Color(0.38f, 0.42f, 0.46f, 0.88f));

            var ev = Event.current;
            // Pressing on the thumb starts a drag and remembers where inside the thumb it was
            // grabbed.
            if (ev.type == EventType.MouseDown && ev.button == 0 && Mouse.IsOver(thumb))
            {
                dragging = true;
                dragOffset = ev.mousePosition.y - thumb.y;
                ev.Use();
            }
            else if (ev.type == EventType.MouseDown && ev.button == 0 && Mouse.IsOver(track))
            {
                dragging = true;
                dragOffset = thumbHeight * 0.5f;
                scroll.y = ScrollbarYFromMouse(track, thumbHeight, maxScroll, ev.mousePosition.y, dragOffset);
                ev.Use();
            }
            else if (ev.type == EventType.MouseDrag && dragging)
            {
                scroll.y = ScrollbarYFromMouse(track, thumbHeight, maxScroll, ev.mousePosition.y, dragOffset);
                ev.Use();
            }
            else if (ev.rawType == EventType.MouseUp)
            {
                dragging = false;
            }
        }

        /// <summary>
        /// Inverse of the thumb placement: converts a cursor y into a scroll offset. usable is kept
        /// at least 1 so a thumb as tall as the track can't divide by zero. E.g. track.y 0, track
        /// height 396, thumb 184, dragOffset 92 and mouse y 198: usable 212, thumbY 106, result
        /// 106/212*maxScroll, i.e. half of maxScroll.
        /// </summary>
        private float ScrollbarYFromMouse(Rect track, float thumbHeight, float maxScroll, float mouseY, float dragOffset)
        {
            var usable = Mathf.Max(1f, track.height - thumbHeight);
            var thumbY = Mathf.Clamp(mouseY - dragOffset, track.y, track.y + usable);
            return ((thumbY - track.y) / usable) * maxScroll;
        }

        /// <summary>
        /// Middle panel of the pair layout: resolves the second pawn, fetches their bond profile
        /// and stacks a header, emotion bars and a history list.
        /// </summary>
        private void DrawPairDetails(Rect rect, List<Pawn> pawns, Pawn first)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.06f, 0.07f, 0.08f, 0.15f));
            var content = rect.ContractedBy(12f);
            // May pick a new second pawn and write its id back when the stored one is missing or
            // equals the first.
            var second = ResolveSecondPawn(pawns, first);
            var infoRect = new Rect(content.x, content.y, content.width, content.height);
            var component = RimRelationsUtility.Component;
            // GetOrCreate is asked only when a component and both pawns exist; otherwise profile
            // stays null and the prompt below is shown.
            var profile = component == null || first == null || second == null
                ? null
                : component.GetOrCreate(first, second);

            if (profile == null || second == null)
            {
                Widgets.Label(infoRect, "RR_SelectTwoPawnsToSeeBond".Translate());
                return;
            }

            DrawPairHeader(new Rect(infoRect.x, infoRect.y, infoRect.width, 74f), first, second);

            // Five bars at 44-pixel spacing take 220 of the 244 pixels; the tag row sits in the
            // remainder.
            var barsRect = new Rect(infoRect.x, infoRect.y + 88f, infoRect.width, 244f);
            DrawEmotionBars(barsRect, first, second, profile);

            // History takes whatever height is left below the bars after a 16-pixel gap.
            var historyRect = new Rect(infoRect.x, barsRect.yMax + 16f, infoRect.width, infoRect.yMax - barsRect.yMax - 16f);
            DrawPairHistory(historyRect, profile, first);
        }

        /// <summary>
        /// Right column listing social circles as clickable cards; clicking a card loads two of its
        /// members as the first and second pawn.
        /// </summary>
        private void DrawSocialCirclesPanel(Rect rect, Pawn selected, List<List<Pawn>> groups)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.06f, 0.07f, 0.08f, 0.15f));
            var content = rect.ContractedBy(8f);
            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(content.x, content.y, content.width, 24f), "RR_SocialCircles".Translate());

            // Only groups of three or more count as circles here, so pairs and solo pawns are not
            // listed.
            var circles = groups == null
                ? new List<List<Pawn>>()
                : groups.Where(group => group.Count >= 3).ToList();

            if (circles.Count == 0)
            {
                GUI.color = Color.gray;
                Widgets.Label(new Rect(content.x, content.y + 34f, content.width, 44f), "RR_NoSocialCircles".Translate());
                GUI.color = Color.white;
                return;
            }

            var scroll = new Rect(content.x, content.y + 30f, content.width, content.height - 30f);
            // Each card is 84 tall with an 8-pixel gap, hence 92 per circle in the view height;
            // this panel uses no visible scrollbar.
            var view = new Rect(0f, 0f, scroll.width - 8f, circles.Count * 92f);
            groupScroll = GUI.BeginScrollView(scroll, groupScroll, view, false, false, GUIStyle.none, GUIStyle.none);
            var component = RimRelationsUtility.Component;
            var y = 0f;
            for (int i = 0; i < circles.Count; i++)
            {
                var circle = circles[i];
                // Cards containing the currently selected first pawn get a green highlight instead
                // of the alternating band.
                var active = selected != null && circle.Any(pawn => pawn == selected);
                var row = new Rect(0f, y, view.width, 84f);
                if (active)
                {
                    Widgets.DrawBoxSolid(row, new Color(0.26f, 0.34f, 0.28f, 0.84f));
                }
                else
                {
                    DrawFlatBand(row, i);
                    Widgets.DrawHighlightIfMouseover(row);
                }

                // Circle numbers come from the position in the filtered list, starting at 1.
                var title = "RR_CircleNumber".Translate((i + 1).Named("NUMBER")).ToString();
                Widgets.Label(new Rect(row.x + 8f, row.y + 6f, row.width - 16f, 20f), "RR_GroupTitleWithCount".Translate(title.Named("TITLE"), circle.Count.Named("COUNT")));
                DrawCircleMemberChips(new Rect(row.x + 8f, row.y + 30f, row.width - 16f, 24f), circle);
                GUI.color = new Color(0.72f, 0.74f, 0.76f, 0.95f);
                Widgets.Label(new Rect(row.x + 8f, row.y + 58f, row.width - 16f, 20f), CircleVibeText(circle, component));
                GUI.color = Color.white;

                if (Widgets.ButtonInvisible(row))
                {
                    // On an active card the current first pawn is kept; otherwise the member with
                    // the lowest short label becomes the first pawn.
                    var preferred = active && selected != null
                        ? selected
                        : circle.OrderBy(pawn => pawn.LabelShortCap).FirstOrDefault();
                    if (preferred != null)
                    {
                        selectedPawnId = preferred.thingIDNumber;
                        // Second pawn is the first member in group order that isn't the first
                        // pawn; if none exists the previous second id is kept.
                        var second = circle.FirstOrDefault(pawn => pawn != preferred);
                        selectedOtherPawnId = second == null ? selectedOtherPawnId : second.thingIDNumber;
                    }
                }
                y += 92f;
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// Builds "name, name, ..." text from at most four members sorted by label, adding the
        /// ellipsis text when the circle has more than four.
        /// </summary>
        private string CircleMembersText(List<Pawn> circle)
        {
            var shown = string.Join("RR_ListSeparator".Translate().ToString(), circle.OrderBy(pawn => pawn.LabelShortCap).Select(pawn => pawn.LabelShortCap.ToString()).Take(4).ToArray());
            if (circle.Count > 4)
                shown += "RR_Ellipsis".Translate().ToString();
            return shown;
        }

        /// <summary>
        /// Draws up to four name chips in label order, stopping early when the next chip would
        /// overflow the row, then a "+N" chip for any further members if it fits.
        /// </summary>
        private void DrawCircleMemberChips(Rect rect, List<Pawn> circle)
        {
            if (circle == null)
                return;

            var x = rect.x;
            foreach (var pawn in circle.OrderBy(pawn => pawn.LabelShortCap).Take(4))
            {
                var name = pawn.LabelShortCap.ToString();
                // Chip width is the text width plus 16, kept between 38 and 72; a long name is
                // squeezed into 72.
                var width = Mathf.Min(72f, Mathf.Max(38f, Text.CalcSize(name).x + 16f));
                if (x + width > rect.xMax)
                    break;

                var chip = new Rect(x, rect.y, width, rect.height);
                Widgets.DrawBoxSolid(chip, new Color(0.16f, 0.19f, 0.20f, 0.92f));
                Widgets.DrawBox(chip, 1);
                Text.Anchor = TextAnchor.MiddleCenter;
                Widgets.Label(chip.ContractedBy(4f, 0f), name);
                Text.Anchor = TextAnchor.UpperLeft;
                x += width + 5f;
            }

            // The "+N" chip shows how many members beyond the first four exist, e.g. a circle of 7
            // shows "+3"; it is skipped when 28 pixels don't remain.
            if (circle.Count > 4 && x + 28f <= rect.xMax)
            {
                var chip = new Rect(x, rect.y, 28f, rect.height);
                Widgets.DrawBoxSolid(chip, new Color(0.16f, 0.19f, 0.20f, 0.92f));
                Widgets.DrawBox(chip, 1);
                Text.Anchor = TextAnchor.MiddleCenter;
                Widgets.Label(chip, "+" + (circle.Count - 4));
                Text.Anchor = TextAnchor.UpperLeft;
            }
        }

        /// <summary>
        /// Picks a one-line mood for a circle from its supportive pairwise bonds. Each unordered
        /// pair is visited once (j starts at i+1), only supportive profiles are counted, their
        /// trust is averaged, and memories with one of two exact labels count as shared jokes.
        /// </summary>
        private string CircleVibeText(List<Pawn> circle, RimRelationsComponent component)
        {
            if (circle == null || component == null)
                return string.Empty;

            var trust = 0f;
            var count = 0;
            var insideJokes = 0;
            for (int i = 0; i < circle.Count; i++)
            {
                for (int j = i + 1; j < circle.Count; j++)
                {
                    var profile = component.TryGet(circle[i], circle[j]);
                    // Pairs with no profile or a non-supportive one are left out of both the trust
                    // total and the joke count.
                    if (profile == null || !RimRelationsUtility.IsSupportiveBond(profile))
                        continue;

                    trust += profile.Trust;
                    count++;
                    // Matching is by exact label, unlike the substring matching used in the
                    // history helpers.
                    if (profile.Memories != null && profile.Memories.Any(memory => memory.Label == "circle talk" || memory.Label == "inside joke"))
                        insideJokes++;
                }
            }
            // count 0 yields average 0, so a circle without supportive pairs lands in the warm
            // wording.
            var average = count == 0 ? 0f : trust / count;
            // A shared joke wins over trust; otherwise the average must reach 28, e.g. supportive
            // trusts 30 and 26 average 28, giving the tight wording, while 30 and 25 (27.5) give
            // warm.
            if (insideJokes > 0)
                return "RR_CircleVibeInsideJokes".Translate().ToString();
            if (average >= 28f)
                return "RR_CircleVibeTight".Translate().ToString();
            return "RR_CircleVibeWarm".Translate().ToString();
        }

        /// <summary>
        /// Returns the pawn matching selectedOtherPawnId if it is listed and not the first pawn;
        /// otherwise takes the first other pawn in list order and stores its id. With a single
        /// colonist it returns null and stores -1.
        /// </summary>
        private Pawn ResolveSecondPawn(List<Pawn> pawns, Pawn first)
        {
            var second = pawns.FirstOrDefault(pawn => pawn.thingIDNumber == selectedOtherPawnId && pawn != first);
            if (second == null)
            {
                second = pawns.FirstOrDefault(pawn => pawn != first);
                selectedOtherPawnId = second == null ? -1 : second.thingIDNumber;
            }
            return second;
        }

        /// <summary>
        /// Horizontal strip of cards for choosing the second pawn; each card is 116 wide with
        /// 122-pixel spacing, and a click stores the pawn's id.
        /// </summary>
        private void DrawSecondPawnSelector(Rect rect, List<Pawn> pawns, Pawn first, Pawn selectedSecond)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.06f, 0.07f, 0.08f, 0.20f));
            Widgets.Label(new Rect(rect.x + 8f, rect.y + 6f, rect.width - 16f, 22f), "RR_SecondPawn".Translate());

            var scroll = new Rect(rect.x + 8f, rect.y + 30f, rect.width - 16f, 42f);
            // View is at least as wide as the strip, so a few pawns don't produce a shrunken
            // scroll area.
            var view = new Rect(0f, 0f, Mathf.Max(scroll.width, pawns.Count(pawn => pawn != first) * 122f), 42f);
            Widgets.BeginScrollView(scroll, ref otherPawnScroll, view);
            var x = 0f;
            var index = 0;
            foreach (var pawn in pawns.Where(pawn => pawn != first))
            {
                var card = new Rect(x, 0f, 116f, 36f);
                if (pawn == selectedSecond)
                {
                    Widgets.DrawBoxSolid(card, new Color(0.42f, 0.36f, 0.22f, 0.82f));
                }
                else
                {
                    DrawFlatBand(card, index);
                    Widgets.DrawHighlightIfMouseover(card);
                }

                DrawPawnPortrait(new Rect(card.x + 4f, card.y + 4f, 28f, 28f), pawn, false);
                Widgets.Label(new Rect(card.x + 38f, card.y + 8f, card.width - 42f, 22f), pawn.LabelShortCap);
                if (Widgets.ButtonInvisible(card))
                    selectedOtherPawnId = pawn.thingIDNumber;
                x += 122f;
                index++;
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Banner with both portraits at the edges, a "first -&gt; second" title and a coloured
        /// relation chip between them.
        /// </summary>
        private void DrawPairHeader(Rect rect, Pawn first, Pawn second)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.09f, 0.10f, 0.11f, 0.72f));
            DrawPawnPortrait(new Rect(rect.x + 10f, rect.y + 10f, 54f, 54f), first, false);
            DrawPawnPortrait(new Rect(rect.x + rect.width - 64f, rect.y + 10f, 54f, 54f), second, false);
            Text.Anchor = TextAnchor.MiddleCenter;
            Widgets.Label(new Rect(rect.x + 76f, rect.y + 12f, rect.width - 152f, 26f), first.LabelShortCap + " -> " + second.LabelShortCap);
            DrawRelationStatusChip(new Rect(rect.x + 76f, rect.y + 40f, rect.width - 152f, 22f), PairRelationLabel(first, second));
            Text.Anchor = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// Slave status is checked before prisoner; any other pawn is labelled a colonist.
        /// </summary>
        private string PawnStatusLabel(Pawn pawn)
        {
            if (pawn == null)
                return string.Empty;
            if (pawn.IsSlaveOfColony)
                return "RR_Slave".Translate().ToString();
            if (pawn.IsPrisonerOfColony)
                return "RR_Prisoner".Translate().ToString();
            return "RR_Colonist".Translate().ToString();
        }

        /// <summary>
        /// Centred chip sized from the label: length*7+20, at least 70 and at most the rect width;
        /// e.g. a 6-letter label gives 62, so 70 is used.
        /// </summary>
        private void DrawRelationStatusChip(Rect rect, string label)
        {
            var width = Mathf.Min(rect.width, Mathf.Max(70f, label.Length * 7f + 20f));
            var chip = new Rect(rect.x + (rect.width - width) * 0.5f, rect.y, width, 22f);
            Widgets.DrawBoxSolid(chip, RelationChipColor(label));
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = Color.white;
            Widgets.Label(chip, label);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// Colour is chosen by comparing the already translated label text: hostile labels red,
        /// friendly ones blue, the neutral label grey, and anything else gold, which includes comma
        /// lists of game relation labels.
        /// </summary>
        private Color RelationChipColor(string label)
        {
            if (label == "RR_Enemy".Translate().ToString() || label == "RR_RivalLabel".Translate().ToString())
                return new Color(0.48f, 0.18f, 0.16f, 0.90f);
            if (label == "RR_Friend".Translate().ToString() || label == "RR_CloseFriend".Translate().ToString())
                return new Color(0.20f, 0.36f, 0.56f, 0.90f);
            if (label != "RR_NeutralLabel".Translate().ToString())
                return new Color(0.50f, 0.42f, 0.20f, 0.90f);
            return new Color(0.22f, 0.24f, 0.26f, 0.90f);
        }

        /// <summary>
        /// Prefers the game's explicit relations between the pawns, named from the first pawn's
        /// side and joined as a comma list; only when there are none does it fall back to an
        /// opinion band.
        /// </summary>
        private string PairRelationLabel(Pawn first, Pawn second)
        {
            if (first == null || second == null)
                return string.Empty;

            var labels = second.GetRelations(first)
                .Select(relation => relation.GetGenderSpecificLabel(first).CapitalizeFirst())
                .Where(label => !label.NullOrEmpty())
                .ToList();
            if (labels.Count > 0)
                return labels.ToCommaList(false);

            // A pawn without relations data counts as opinion 0 and gets the neutral label.
            var opinion = first.relations?.OpinionOf(second) ?? 0;
            // Bands: 40 and up close friend, 20..39 friend, -20..-39 rival, -40 and below enemy;
            // e.g. opinion 25 yields friend and -25 yields rival.
            if (opinion >= 40) return "RR_CloseFriend".Translate().ToString();
            if (opinion >= 20) return "RR_Friend".Translate().ToString();
            if (opinion <= -40) return "RR_Enemy".Translate().ToString();
            if (opinion <= -20) return "RR_RivalLabel".Translate().ToString();
            return "RR_NeutralLabel".Translate().ToString();
        }

        /// <summary>
        /// Builds five metrics, each with its own display range and colour, draws one bar per
        /// metric and a row of tags below.
        /// </summary>
        private void DrawEmotionBars(Rect rect, Pawn first, Pawn second, BondProfile profile)
        {
            // Like comes from the pawns' current in-game opinions averaged both ways, not from a
            // stored profile value.
            var like = LiveOpinion(first, second);
            var tension = GetTension(profile);
            var metrics = new[]
            {
                new EmotionMetric("Like", like, -100f, 100f, new Color(0.25f, 0.62f, 0.42f)),
                new EmotionMetric("Trust", profile.Trust, -80f, 80f, new Color(0.22f, 0.48f, 0.78f)),
                new EmotionMetric("Respect", profile.ProfessionalRespect, 0f, 80f, new Color(0.36f, 0.62f, 0.78f)),
                new EmotionMetric("Anger", profile.HiddenResentment, 0f, 100f, new Color(0.84f, 0.31f, 0.20f)),
                new EmotionMetric("Protection", profile.Protection, 0f, 100f, new Color(0.30f, 0.70f, 0.58f))
            };

            var y = rect.y;
            var i = 0;
            foreach (var metric in metrics)
            {
                // Bars are 34 tall on a 44-pixel pitch; the index drives the alternating band
                // shade.
                DrawEmotionBar(new Rect(rect.x, y, rect.width, 34f), metric, i);
                y += 44f;
                i++;
            }

            DrawEmotionTags(new Rect(rect.x, y + 4f, rect.width, 34f), profile, tension);
        }

        /// <summary>
        /// One metric row: icon with tooltip at the left, translated name, a centre-origin bar in
        /// the middle and the value rounded to a whole number at the right.
        /// </summary>
        private void DrawEmotionBar(Rect rect, EmotionMetric metric, int index)
        {
            DrawFlatBand(rect, index);
            // Icon lookup uses the fixed English metric label; an unknown label returns null and
            // just skips the icon and its tooltip.
            var icon = EmotionIcon(metric.Label);
            var iconRect = new Rect(rect.x + 10f, rect.y + 7f, 18f, 18f);
            if (icon != null)
            {
                GUI.DrawTexture(iconRect, icon, ScaleMode.ScaleToFit);
                TooltipHandler.TipRegion(iconRect, MetricTooltip(metric));
            }
            Widgets.Label(new Rect(rect.x + 38f, rect.y + 1f, 116f, 28f), MetricLabel(metric.Label));
            // Bar starts 150 pixels in and leaves 70 at the right for the number column.
            var bar = new Rect(rect.x + 150f, rect.y + 9f, rect.width - 220f, 10f);
            Widgets.DrawBoxSolid(bar, new Color(0.02f, 0.02f, 0.02f, 0.58f));
            DrawCenteredBarFill(bar, metric);
            Text.Anchor = TextAnchor.UpperRight;
            Widgets.Label(new Rect(rect.x + rect.width - 58f, rect.y + 3f, 50f, 20f), metric.Value.ToString("0"));
            Text.Anchor = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// Maps the fixed internal metric labels to tooltip text; an unknown label gives an empty
        /// tooltip.
        /// </summary>
        private string MetricTooltip(EmotionMetric metric)
        {
            if (metric.Label == "Like")
                return "RR_MetricTooltipLike".Translate().ToString();
            if (metric.Label == "Trust")
                return "RR_MetricTooltipTrust".Translate().ToString();
            if (metric.Label == "Respect")
                return "RR_MetricTooltipRespect".Translate().ToString();
            if (metric.Label == "Anger")
                return "RR_MetricTooltipAnger".Translate().ToString();
            if (metric.Label == "Protection")
                return "RR_MetricTooltipProtection".Translate().ToString();
            return string.Empty;
        }

        /// <summary>
        /// Translates the internal metric label for display; unknown labels are shown as they are.
        /// </summary>
        private string MetricLabel(string label)
        {
            if (label == "Like")
                return "RR_Like".Translate().ToString();
            if (label == "Trust")
                return "RR_Trust".Translate().ToString();
            if (label == "Respect")
                return "RR_Respect".Translate().ToString();
            if (label == "Anger")
                return "RR_Anger".Translate().ToString();
            if (label == "Protection")
                return "RR_Protection".Translate().ToString();
            return label;
        }

        private static readonly Color NegativeMetricColor = new Color(0.72f, 0.25f, 0.22f);

        /// <summary>
        /// Fills from the centre line: positive values grow right with the metric colour, negative
        /// ones grow left in red. The right half is scaled by Max and the left half by -Min, each
        /// at least 1.
        /// </summary>
        private void DrawCenteredBarFill(Rect bar, EmotionMetric metric)
        {
            var center = bar.x + bar.width * 0.5f;
            var half = bar.width * 0.5f;
            // e.g. Like 50 on -100..100 fills half of the right half; Trust -40 on -80..80 fills
            // half of the left half.
            var negativeRange = Mathf.Max(1f, metric.Max);
            // For metrics whose Min is 0, this range becomes 1, but the value is clamped to Min
            // first so the left branch isn't reached.
            var positiveRange = Mathf.Max(1f, -metric.Min);
            var value = Mathf.Clamp(metric.Value, metric.Min, metric.Max);

            if (value > 0f)
            {
                var width = half * Mathf.Clamp01(value / negativeRange);
                Widgets.DrawBoxSolid(new Rect(center, bar.y, width, bar.height), metric.Color);
            }
            else if (value < 0f)
            {
                var width = half * Mathf.Clamp01((-value) / positiveRange);
                Widgets.DrawBoxSolid(new Rect(center - width, bar.y, width, bar.height), NegativeMetricColor);
            }

            // Thin light marker over the zero point, drawn last so it stays visible above any
            // fill.
            Widgets.DrawBoxSolid(new Rect(center - 1f, bar.y - 2f, 2f, bar.height + 4f), new Color(0.78f, 0.78f, 0.78f, 0.88f));
        }

        /// <summary>
        /// Adds tags left to right for protection 10+, admiration 10+ and rivalry 8+; each tag
        /// returns the x where the next one starts.
        /// </summary>
        private void DrawEmotionTags(Rect rect, BondProfile profile, float tension)
        {
            var x = rect.x;
            if (profile.Protection >= 10f)
                x = DrawSmallEmotionTag(x, rect.y, "RR_Protective".Translate().ToString(), new Color(0.30f, 0.70f, 0.58f));
            if (profile.SecretAdmiration >= 10f)
                x = DrawSmallEmotionTag(x, rect.y, "RR_Admired".Translate().ToString(), new Color(0.56f, 0.40f, 0.78f));
            if (profile.Rivalry >= 8f)
                DrawSmallEmotionTag(x, rect.y, "RR_RivalryValue".Translate(profile.Rivalry.ToString("0").Named("VALUE")).ToString(), new Color(0.86f, 0.66f, 0.25f));
        }

        /// <summary>
        /// Draws a filled tag at least 78 wide (label length*7+16 otherwise) and returns its right
        /// edge plus an 8-pixel gap.
        /// </summary>
        private float DrawSmallEmotionTag(float x, float y, string label, Color color)
        {
            var width = Mathf.Max(78f, label.Length * 7f + 16f);
            var rect = new Rect(x, y, width, 24f);
            Widgets.DrawBoxSolid(rect, color);
            GUI.color = Color.white;
            Widgets.Label(new Rect(rect.x + 7f, rect.y + 3f, rect.width - 14f, 20f), label);
            GUI.color = Color.white;
            return rect.xMax + 8f;
        }

        /// <summary>
        /// History list for the pair from the viewer's side. Memories are taken in reverse of
        /// stored order, filtered by visibility, merged into rows with the same label and sign, and
        /// at most four rows are drawn.
        /// </summary>
        private void DrawPairHistory(Rect rect, BondProfile profile, Pawn viewer)
        {
            Widgets.Label(new Rect(rect.x + 10f, rect.y + 8f, rect.width - 20f, 22f), "RR_History".Translate());
            var body = new Rect(rect.x, rect.y + 34f, rect.width, rect.height - 34f);
            // Two separate empty checks: this one for no memories at all, the later one for when
            // every memory is filtered out.
            if (profile.Memories == null || profile.Memories.Count == 0)
            {
                GUI.color = Color.gray;
                Widgets.Label(new Rect(body.x + 10f, body.y, body.width - 20f, 24f), "RR_NoRecentHistory".Translate());
                GUI.color = Color.white;
                return;
            }

            // Take(4) comes after grouping, so four distinct rows are shown even if many memories
            // merge into them.
            var rows = GroupHistoryRows(profile.Memories.AsEnumerable().Reverse().Where(memory => RimRelationsText.ShouldShowMemory(memory, viewer)).ToList(), viewer)
                .Take(4)
                .ToList();
            if (rows.Count == 0)
            {
                GUI.color = Color.gray;
                Widgets.Label(new Rect(body.x + 10f, body.y, body.width - 20f, 24f), "RR_NoRecentHistory".Translate());
                GUI.color = Color.white;
                return;
            }

            var y = body.y;
            // Stops early when the next 28-pixel row would reach within 24 pixels of the body
            // bottom.
            for (int index = 0; index < rows.Count && y < body.yMax - 24f; y += 30f, index++)
            {
                var row = rows[index];
                var memory = row.Source;
                var rowRect = new Rect(body.x, y, body.width, 28f);
                DrawFlatBand(rowRect, index);
                // Translucent green wash for non-negative totals and red for negative ones, over
                // the alternating band.
                Widgets.DrawBoxSolid(rowRect.ContractedBy(1f), row.Weight >= 0f
                    ? new Color(0.12f, 0.24f, 0.16f, 0.18f)
                    : new Color(0.28f, 0.10f, 0.09f, 0.20f));
                DrawHistoryIcon(new Rect(rowRect.x + 8f, rowRect.y + 5f, 18f, 18f), memory);
                Widgets.Label(new Rect(rowRect.x + 32f, rowRect.y + 4f, rowRect.width * 0.40f - 22f, 22f), HistoryDisplayLabel(row).CapitalizeFirst());
                var effect = MemoryEffectText(row);
                // Effect text is green or red by the row's summed weight, not by the weight of the
                // first memory.
                GUI.color = row.Weight >= 0f ? new Color(0.25f, 0.95f, 0.30f) : new Color(0.95f, 0.32f, 0.25f);
                Widgets.Label(new Rect(rowRect.x + rowRect.width * 0.48f, rowRect.y + 4f, rowRect.width * 0.24f, 22f), effect);
                var moodNote = MemoryMoodText(row);
                if (!moodNote.NullOrEmpty())
                {
                    GUI.color = new Color(0.95f, 0.55f, 0.45f);
                    Widgets.Label(new Rect(rowRect.x + rowRect.width * 0.74f, rowRect.y + 4f, rowRect.width * 0.26f - 10f, 22f), moodNote);
                }
                GUI.color = Color.white;
                // Tooltip is built from the row's first memory label with the summed weight.
                TooltipHandler.TipRegion(rowRect, HistoryTooltipText(row));
            }
        }

        /// <summary>
        /// Merges memories into rows keyed by display label plus sign, in first-seen order. The
        /// first memory becomes the row's Source; later matches add their weight and count. E.g.
        /// three "chat" entries weighing 2, 1.5 and -1 give a positive row with weight 3.5, count
        /// 2, and a separate negative row.
        /// </summary>
        private List<HistoryRow> GroupHistoryRows(List<SocialMemoryEntry> memories, Pawn viewer)
        {
            var rows = new List<HistoryRow>();
            foreach (var memory in memories)
            {
                var label = RimRelationsText.MemoryLabel(memory, viewer);
                // A weight of exactly zero counts as positive, consistent with
                // HistoryRow.Positive.
                var positive = memory.Weight >= 0f;
                var existing = rows.FirstOrDefault(item => item.Label == label && item.Positive == positive);
                if (existing == null)
                    rows.Add(new HistoryRow(memory, label));
                else
                {
                    existing.Weight += memory.Weight;
                    existing.Count++;
                }
            }
            return rows;
        }

        /// <summary>
        /// Single rows show the bare label; merged rows use the counted form with the number of
        /// memories.
        /// </summary>
        private string HistoryDisplayLabel(HistoryRow row)
        {
            if (row.Count <= 1)
                return row.Label;
            return "RR_HistoryCount".Translate(row.Label.Named("LABEL"), row.Count.Named("COUNT")).ToString();
        }

        /// <summary>
        /// Immutable description of one bar: internal label, value, display range and fill colour.
        /// </summary>
        private struct EmotionMetric
        {
            public readonly string Label;
            public readonly float Value;
            public readonly float Min;
            public readonly float Max;
            public readonly Color Color;

            public EmotionMetric(string label, float value, float min, float max, Color color)
            {
                Label = label;
                Value = value;
                Min = min;
                Max = max;
                Color = color;
            }
        }

        /// <summary>
        /// Mutable aggregate for one history row; Source and Label are fixed at creation and Weight
        /// and Count grow while grouping.
        /// </summary>
        private class HistoryRow
        {
            public readonly SocialMemoryEntry Source;
            public readonly string Label;
            public readonly bool Positive;
            public float Weight;
            public int Count;

            public HistoryRow(SocialMemoryEntry source, string label)
            {
                Source = source;
                Label = label;
                // Sign is taken from the first memory and decides which later memories may merge
                // into this row.
                Positive = source != null && source.Weight >= 0f;
                Weight = source == null ? 0f : source.Weight;
                Count = 1;
            }
        }

        /// <summary>
        /// Small coloured square with a one-symbol mark. It defaults to "+"/"x" by the memory's
        /// sign; label keywords for talk, romance or care then override both mark and colour,
        /// whatever the sign.
        /// </summary>
        private void DrawHistoryIcon(Rect rect, SocialMemoryEntry memory)
        {
            var positive = memory.Weight >= 0f;
            var label = memory.Label ?? string.Empty;
            var mark = positive ? "+" : "x";
            var color = positive
                ? new Color(0.18f, 0.42f, 0.28f, 0.92f)
                : new Color(0.50f, 0.18f, 0.16f, 0.92f);
            // Keyword groups are tested in order, so a label matching several groups gets the
            // first: talk before romance before care.
            if (label.Contains("talk") || label.Contains("chat") || label.Contains("convert") || label.Contains("peace"))
            {
                mark = "...";
                color = new Color(0.20f, 0.34f, 0.54f, 0.92f);
            }
            else if (label.Contains("romance") || label.Contains("intimacy") || label.Contains("admired") || label.Contains("lover"))
            {
                mark = "*";
                color = new Color(0.42f, 0.28f, 0.56f, 0.92f);
            }
            else if (label.Contains("rescue") || label.Contains("treated") || label.Contains("safe") || label.Contains("fed") || label.Contains("released") || label.Contains("recruit") || label.Contains("care") || label.Contains("helped someone close"))
            {
                mark = "+";
                color = new Color(0.24f, 0.48f, 0.42f, 0.92f);
            }

            Widgets.DrawBoxSolid(rect, color);
            Text.Font = GameFont.Tiny;
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = Color.white;
            Widgets.Label(rect, mark);
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
        }

        /// <summary>
        /// Picks which emotion the row is said to move and shows the absolute summed weight to one
        /// decimal, e.g. -2.46 becomes "2.5".
        /// </summary>
        private string MemoryEffectText(HistoryRow memory)
        {
            var amount = Mathf.Abs(memory.Weight);
            var label = memory.Source?.Label ?? string.Empty;
            // Negative rows with a conflict keyword are shown as raising anger; all other negative
            // rows as lowering trust.
            if (memory.Weight < 0f)
            {
                if (label.Contains("clash") || label.Contains("argument") || label.Contains("angry")
                    || label.Contains("grudge") || label.Contains("insult") || label.Contains("slight")
                    || label.Contains("reject") || label.Contains("broke") || label.Contains("breakup")
                    || label.Contains("divorce") || label.Contains("cheated") || label.Contains("fight")
                    || label.Contains("fought") || label.Contains("enslave") || label.Contains("execute")
                    || label.Contains("arrest"))
                    return "RR_HistoryEffectAngerPos".Translate(amount.ToString("0.#").Named("VALUE")).ToString();

                return "RR_HistoryEffectTrustNeg".Translate(amount.ToString("0.#").Named("VALUE")).ToString();
            }

            // Positive rows: peace, contest, rescue-like, admiration or romance keywords are
            // checked in that order; anything else is shown as raising trust.
            if (label.Contains("peace"))
                return "RR_HistoryEffectAngerNeg".Translate(amount.ToString("0.#").Named("VALUE")).ToString();
            if (label.Contains("contest"))
                return "RR_HistoryEffectRespectPos".Translate(amount.ToString("0.#").Named("VALUE")).ToString();
            if (label.Contains("safe") || label.Contains("rescue") || label.Contains("released"))
                return "RR_HistoryEffectProtectionPos".Translate(amount.ToString("0.#").Named("VALUE")).ToString();
            if (label.Contains("admired") || label.Contains("lover"))
                return "RR_HistoryEffectAdmirePos".Translate(amount.ToString("0.#").Named("VALUE")).ToString();
            if (label.Contains("romance"))
                return "RR_HistoryEffectAdmirePos".Translate(amount.ToString("0.#").Named("VALUE")).ToString();
            return "RR_HistoryEffectTrustPos".Translate(amount.ToString("0.#").Named("VALUE")).ToString();
        }

        /// <summary>
        /// Only negative rows whose first memory has a mood keyword get a mood note; the signed
        /// value then comes out with a leading minus, e.g. -4 becomes "-4".
        /// </summary>
        private string MemoryMoodText(HistoryRow memory)
        {
            if (memory.Weight >= 0f || !MoodRelevantMemory(memory.Source))
                return string.Empty;

            return "RR_HistoryMood".Translate(SignedMemoryValue(memory.Weight).Named("VALUE")).ToString();
        }

        /// <summary>
        /// Tooltip explaining the row: a category sentence picked by the first matching keyword
        /// chain, the effect text, and the mood note when there is one.
        /// </summary>
        private string HistoryTooltipText(HistoryRow memory)
        {
            // Rows without a source or label get the generic text and skip the keyword chain.
            if (memory == null || memory.Source == null || memory.Source.Label == null)
                return "RR_HistoryTooltipGeneric".Translate().ToString();

            var label = memory.Source.Label;
            string meaning;
            // Order matters because labels are matched by substring: "treated" or "care" wins over
            // anything later, and "hurt"/"hit" only count if no earlier group matched.
            if (label.Contains("treated") || label.Contains("care"))
                meaning = "RR_HistoryTooltipCare".Translate().ToString();
            else if (label.Contains("rescue") || label.Contains("safe") || label.Contains("released"))
                meaning = "RR_HistoryTooltipRescue".Translate().ToString();
            else if (label.Contains("fed") || label.Contains("baby"))
                meaning = "RR_HistoryTooltipSupport".Translate().ToString();
            else if (label.Contains("chat") || label.Contains("talk"))
                meaning = "RR_HistoryTooltipTalk".Translate().ToString();
            else if (label.Contains("romance") || label.Contains("lover") || label.Contains("intimacy"))
                meaning = "RR_HistoryTooltipRomance".Translate().ToString();
            else if (label.Contains("recruit") || label.Contains("convert"))
                meaning = "RR_HistoryTooltipPressure".Translate().ToString();
            else if (label.Contains("insult") || label.Contains("slight") || label.Contains("argument"))
                meaning = "RR_HistoryTooltipHostility".Translate().ToString();
            else if (label.Contains("hurt") || label.Contains("hit") || label.Contains("fight") || label.Contains("fought") || label.Contains("execute") || label.Contains("arrest") || label.Contains("enslave"))
                meaning = "RR_HistoryTooltipViolence".Translate().ToString();
            else if (label.Contains("reject") || label.Contains("broke") || label.Contains("breakup") || label.Contains("divorce") || label.Contains("cheated"))
                meaning = "RR_HistoryTooltipRelationshipDamage".Translate().ToString();
            else if (label.Contains("peace"))
                meaning = "RR_HistoryTooltipPeace".Translate().ToString();
            else if (label.Contains("contest") || label.Contains("admired"))
                meaning = "RR_HistoryTooltipRespectAdmire".Translate().ToString();
            else if (label.Contains("clicked") || label.Contains("clash"))
                meaning = "RR_HistoryTooltipPersonality".Translate().ToString();
            else if (label.Contains("grudge") || label.Contains("angry"))
                meaning = "RR_HistoryTooltipResentment".Translate().ToString();
            else
                meaning = "RR_HistoryTooltipEventChange".Translate().ToString();

            string tooltip = meaning + "\n" + "RR_HistoryTooltipMainChange".Translate(MemoryEffectText(memory).Named("VALUE"));
            var moodNote = MemoryMoodText(memory);
            if (!moodNote.NullOrEmpty())
                tooltip += "\n" + "RR_HistoryTooltipMoodNote".Translate(moodNote.Named("VALUE"));
            return tooltip;
        }

        /// <summary>
        /// Substring test over conflict and violence keywords; a null memory or label returns
        /// false.
        /// </summary>
        private bool MoodRelevantMemory(SocialMemoryEntry memory)
        {
            if (memory == null || memory.Label == null)
                return false;
            var label = memory.Label;
            return label.Contains("hit")
                || label.Contains("hurt")
                || label.Contains("insult")
                || label.Contains("slight")
                || label.Contains("reject")
                || label.Contains("broke")
                || label.Contains("breakup")
                || label.Contains("divorce")
                || label.Contains("cheated")
                || label.Contains("fight")
                || label.Contains("fought")
                || label.Contains("enslave")
                || label.Contains("execute")
                || label.Contains("arrest")
                || label.Contains("pressured")
                || label.Contains("clash")
                || label.Contains("argument")
                || label.Contains("angry")
                || label.Contains("grudge");
        }

        /// <summary>
        /// Formats to one optional decimal with an explicit "+" for zero and positive values, e.g.
        /// 3 becomes "+3" and -1.25 becomes "-1.2" or "-1.3" depending on rounding.
        /// </summary>
        private string SignedMemoryValue(float value)
        {
            return value >= 0f ? "+" + value.ToString("0.#") : value.ToString("0.#");
        }

        /// <summary>
        /// Returns the cached texture for one of the five fixed metric labels, building the set
        /// first if needed; other labels give null.
        /// </summary>
        private Texture2D EmotionIcon(string label)
        {
            EnsureEmotionIcons();
            if (label == "Like") return likeIcon;
            if (label == "Trust") return trustIcon;
            if (label == "Respect") return respectIcon;
            if (label == "Anger") return angerIcon;
            if (label == "Protection") return protectionIcon;
            return null;
        }

        /// <summary>
        /// All five icons share one soft grey; they are created together, so checking likeIcon
        /// alone is enough.
        /// </summary>
        private static void EnsureEmotionIcons()
        {
            if (likeIcon != null)
                return;

            var color = new Color(0.72f, 0.74f, 0.76f, 0.95f);
            likeIcon = CreateHeartIcon(color);
            trustIcon = CreateHandshakeIcon(color);
            respectIcon = CreateRespectIcon(color);
            angerIcon = CreateAngerIcon(color);
            protectionIcon = CreateProtectionIcon(color);
        }

        /// <summary>
        /// Blank 32x32 ARGB32 texture without mipmaps, every pixel set to transparent; callers
        /// paint on it and must call Apply.
        /// </summary>
        private static Texture2D NewIconTexture()
        {
            var texture = new Texture2D(32, 32, TextureFormat.ARGB32, false);
            texture.filterMode = FilterMode.Bilinear;
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                    texture.SetPixel(x, y, Color.clear);
            return texture;
        }

        /// <summary>
        /// Fills pixels that satisfy an implicit heart-shaped curve: coordinates are centred near
        /// (15.5, 14) and scaled by 14, and points where the expression is zero or below are
        /// inside.
        /// </summary>
        private static Texture2D CreateHeartIcon(Color color)
        {
            var tex = NewIconTexture();
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    var nx = (x - 15.5f) / 14f;
                    var ny = (y - 14f) / 14f;
                    var a = nx * nx + ny * ny - 0.35f;
                    // The 0.35 constant sets the lobe size; in Unity textures y grows upwards, so
                    // the sign of the ny cubic term decides which way the point faces.
                    var value = a * a * a - nx * nx * ny * ny * ny;
                    if (value <= 0f)
                        tex.SetPixel(x, y, color);
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Paints a filled shield and then cuts a two-stroke tick out of it by drawing with
        /// transparent colour, since SetPixel replaces pixels instead of blending.
        /// </summary>
        private static Texture2D CreateHandshakeIcon(Color color)
        {
            var tex = NewIconTexture();
            DrawFilledShield(tex, color);
            var negative = Color.clear;
            DrawThickLine(tex, 11, 16, 15, 20, negative, 2);
            DrawThickLine(tex, 15, 20, 22, 12, negative, 2);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Ten 2-thick strokes joined end to start, tracing a closed five-pointed star outline that
        /// begins and ends at (16, 4).
        /// </summary>
        private static Texture2D CreateRespectIcon(Color color)
        {
            var tex = NewIconTexture();
            DrawThickLine(tex, 16, 4, 19, 13, color, 2);
            DrawThickLine(tex, 19, 13, 28, 13, color, 2);
            DrawThickLine(tex, 28, 13, 21, 18, color, 2);
            DrawThickLine(tex, 21, 18, 24, 28, color, 2);
            DrawThickLine(tex, 24, 28, 16, 22, color, 2);
            DrawThickLine(tex, 16, 22, 8, 28, color, 2);
            DrawThickLine(tex, 8, 28, 11, 18, color, 2);
            DrawThickLine(tex, 11, 18, 4, 13, color, 2);
            DrawThickLine(tex, 4, 13, 13, 13, color, 2);
            DrawThickLine(tex, 13, 13, 16, 4, color, 2);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Two crossing 3-thick diagonals from corner to corner of the 8..24 square.
        /// </summary>
        private static Texture2D CreateAngerIcon(Color color)
        {
            var tex = NewIconTexture();
            DrawThickLine(tex, 8, 8, 24, 24, color, 3);
            DrawThickLine(tex, 24, 8, 8, 24, color, 3);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Shield with a transparent cross cut from it: a 4x12 vertical bar and a 12x4 horizontal
        /// bar overlapping near the middle.
        /// </summary>
        private static Texture2D CreateProtectionIcon(Color color)
        {
            var tex = NewIconTexture();
            DrawFilledShield(tex, color);
            DrawRectPixels(tex, 14, 11, 4, 12, Color.clear);
            DrawRectPixels(tex, 10, 15, 12, 4, Color.clear);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Scanline fill for rows 5..27. t is 0 on row 27 and 1 on row 5; the half-width goes from
        /// 10 to 8 over the first 55% of t, then narrows to 0. E.g. row 27 spans x 6..26, row 5 is
        /// the single pixel x 16.
        /// </summary>
        private static void DrawFilledShield(Texture2D texture, Color color)
        {
            for (int y = 5; y <= 27; y++)
            {
                var t = (27f - y) / 22f;
                var halfWidth = t < 0.55f ? Mathf.Lerp(10f, 8f, t / 0.55f) : Mathf.Lerp(8f, 0f, (t - 0.55f) / 0.45f);
                var left = Mathf.RoundToInt(16f - halfWidth);
                var right = Mathf.RoundToInt(16f + halfWidth);
                for (int x = left; x <= right; x++)
                    SetIconPixel(texture, x, y, color);
            }
            // Adds a solid block over rows 24..27 and x 8..24, squaring off the wide end of the
            // shield.
            DrawRectPixels(texture, 8, 24, 17, 4, color);
        }

        /// <summary>
        /// Fills a width-by-height block starting at (x, y); clipping is left to SetIconPixel.
        /// </summary>
        private static void DrawRectPixels(Texture2D texture, int x, int y, int width, int height, Color color)
        {
            for (int px = x; px < x + width; px++)
                for (int py = y; py < y + height; py++)
                    SetIconPixel(texture, px, py, color);
        }

        /// <summary>
        /// Filled disc by testing each point of the bounding square against radius squared, so the
        /// edge includes points exactly on the radius.
        /// </summary>
        private static void DrawCirclePixels(Texture2D texture, int cx, int cy, int radius, Color color)
        {
            var radiusSquared = radius * radius;
            for (int x = cx - radius; x <= cx + radius; x++)
            {
                for (int y = cy - radius; y <= cy + radius; y++)
                {
                    var dx = x - cx;
                    var dy = y - cy;
                    if (dx * dx + dy * dy <= radiusSquared)
                        SetIconPixel(texture, x, y, color);
                }
            }
        }

        /// <summary>
        /// Steps along the longer axis, rounds each interpolated point and stamps a disc of radius
        /// thickness there; a zero-length line is a single disc.
        /// </summary>
        private static void DrawThickLine(Texture2D texture, int x0, int y0, int x1, int y1, Color color, int thickness)
        {
            var dx = Mathf.Abs(x1 - x0);
            var dy = Mathf.Abs(y1 - y0);
            // Using the larger delta as the step count means consecutive stamps are at most one
            // pixel apart on either axis, so the stroke has no gaps.
            var steps = Mathf.Max(dx, dy);
            if (steps <= 0)
            {
                DrawCirclePixels(texture, x0, y0, thickness, color);
                return;
            }

            for (int i = 0; i <= steps; i++)
            {
                var t = (float)i / steps;
                var x = Mathf.RoundToInt(Mathf.Lerp(x0, x1, t));
                var y = Mathf.RoundToInt(Mathf.Lerp(y0, y1, t));
                DrawCirclePixels(texture, x, y, thickness, color);
            }
        }

        /// <summary>
        /// Bounds check against the fixed 32x32 icon size; points outside are dropped, so shapes
        /// may extend past the edges.
        /// </summary>
        private static void SetIconPixel(Texture2D texture, int x, int y, Color color)
        {
            if (x < 0 || x >= 32 || y < 0 || y >= 32)
                return;
            texture.SetPixel(x, y, color);
        }

        /// <summary>
        /// Alternates two dark shades by index parity, giving striped rows.
        /// </summary>
        private void DrawFlatBand(Rect rect, int index)
        {
            Widgets.DrawBoxSolid(rect, index % 2 == 0
                ? new Color(0.09f, 0.10f, 0.11f, 0.68f)
                : new Color(0.12f, 0.13f, 0.14f, 0.68f));
        }

        /// <summary>
        /// Connections panel: title with the selected pawn's name, a clickable portrait strip,
        /// decorative tabs, and a pawn list beside a detail list of bonds.
        /// </summary>
        private void DrawConnectionPanel(Rect canvas, List<Pawn> pawns, Pawn selected, List<List<Pawn>> socialGroups)
        {
            Widgets.DrawBoxSolid(canvas, new Color(0.06f, 0.07f, 0.08f, 0.9f));
            DrawSoftBorder(canvas);
            var content = canvas.ContractedBy(10f);

            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(content.x, content.y, content.width * 0.55f, 30f), "RR_ConnectionsTitle".Translate(selected.LabelShortCap.Named("PAWN")));
            Text.Font = GameFont.Small;

            // Strip starts 360 pixels in and is filled from its right edge, so it grows leftwards
            // from the panel's right side.
            DrawPortraitStrip(new Rect(content.x + 360f, content.y - 4f, content.width - 370f, 32f), pawns, selected);
            DrawPanelTabs(new Rect(content.x, content.y + 40f, content.width, 34f));

            var leftRect = new Rect(content.x, content.y + 84f, 220f, content.height - 84f);
            var detailRect = new Rect(leftRect.xMax + 12f, leftRect.y, content.width - leftRect.width - 12f, leftRect.height);
            DrawConnectionPawnList(leftRect, pawns, selected);
            DrawConnectionDetails(detailRect, selected, socialGroups);
        }

        /// <summary>
        /// Places portraits right to left in reverse list order at 34-pixel steps, so the last pawn
        /// is rightmost. The box that crosses the left edge is still drawn before the loop stops.
        /// </summary>
        private void DrawPortraitStrip(Rect rect, List<Pawn> pawns, Pawn selected)
        {
            var x = rect.xMax;
            for (int i = pawns.Count - 1; i >= 0; i--)
            {
                var pawn = pawns[i];
                x -= 34f;
                var box = new Rect(x, rect.y, 28f, 28f);
                Widgets.DrawBoxSolid(box, pawn == selected ? new Color(0.42f, 0.33f, 0.18f, 0.95f) : new Color(0.10f, 0.12f, 0.14f, 0.95f));
                DrawPawnPortrait(box.ContractedBy(2f), pawn);
                DrawSoftBorder(box);
                if (Widgets.ButtonInvisible(box))
                    selectedPawnId = pawn.thingIDNumber;
                if (x < rect.x)
                    break;
            }
        }

        /// <summary>
        /// Five fixed tabs overlapping by 2 pixels, with the connection tab drawn highlighted and
        /// the settings tab pinned to the right edge.
        /// </summary>
        private void DrawPanelTabs(Rect rect)
        {
            var width = 126f;
            DrawPanelTab(new Rect(rect.x, rect.y, width, rect.height), "RR_Colony".Translate().ToString(), false);
            DrawPanelTab(new Rect(rect.x + width - 2f, rect.y, width, rect.height), "RR_Members".Translate().ToString(), false);
            DrawPanelTab(new Rect(rect.x + (width - 2f) * 2f, rect.y, width, rect.height), "RR_Connection".Translate().ToString(), true);
            DrawPanelTab(new Rect(rect.x + (width - 2f) * 3f, rect.y, width, rect.height), "RR_Relationships".Translate().ToString(), false);
            DrawPanelTab(new Rect(rect.xMax - 122f, rect.y, 122f, rect.height), "RR_Settings".Translate().ToString(), false);
        }

        private void DrawPanelTab(Rect rect, string label, bool selected)
        {
            Widgets.DrawBoxSolid(rect, selected
                ? new Color(0.16f, 0.18f, 0.20f, 0.96f)
                : new Color(0.08f, 0.09f, 0.10f, 0.82f));
            DrawSoftBorder(rect);
            Text.Anchor = TextAnchor.MiddleCenter;
            Widgets.Label(rect.ContractedBy(4f), label);
            Text.Anchor = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// Draws a faint one-pixel outline and restores the previous GUI.color, so callers' colour
        /// state survives.
        /// </summary>
        private void DrawSoftBorder(Rect rect)
        {
            var oldColor = GUI.color;
            GUI.color = new Color(0.38f, 0.40f, 0.42f, 0.32f);
            Widgets.DrawBox(rect, 1);
            GUI.color = oldColor;
        }

        /// <summary>
        /// Convenience overload that draws the portrait with background and border.
        /// </summary>
        private void DrawPawnPortrait(Rect rect, Pawn pawn)
        {
            DrawPawnPortrait(rect, pawn, true);
        }

        private void DrawPawnPortrait(Rect rect, Pawn pawn, bool drawBorder)
        {
            if (drawBorder)
                Widgets.DrawBoxSolid(rect, new Color(0.09f, 0.11f, 0.12f, 0.92f));
            if (pawn != null)
            {
                // Portrait is requested at the rect's size, facing south; it is drawn 2 pixels
                // inset and cropped to fill.
                var portrait = PortraitsCache.Get(pawn, rect.size, Rot4.South, default, 1f);
                GUI.DrawTexture(rect.ContractedBy(2f), portrait, ScaleMode.ScaleAndCrop);
            }
            if (drawBorder)
                DrawSoftBorder(rect);
        }

        /// <summary>
        /// Simple vertical list of portrait rows, 38 tall on a 42 pitch; a click stores the pawn as
        /// first selection.
        /// </summary>
        private void DrawConnectionPawnList(Rect rect, List<Pawn> pawns, Pawn selected)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.07f, 0.08f, 0.09f, 0.84f));
            DrawSoftBorder(rect);
            var content = rect.ContractedBy(6f);
            var viewRect = new Rect(0f, 0f, content.width - 16f, pawns.Count * 42f);
            Widgets.BeginScrollView(content, ref pawnScroll, viewRect);
            var y = 0f;
            foreach (var pawn in pawns)
            {
                var row = new Rect(0f, y, viewRect.width, 38f);
                if (pawn == selected)
                    Widgets.DrawBoxSolid(row, new Color(0.42f, 0.36f, 0.22f, 0.86f));
                else
                    Widgets.DrawHighlightIfMouseover(row);
                if (Widgets.ButtonInvisible(row))
                    selectedPawnId = pawn.thingIDNumber;
                DrawPawnPortrait(new Rect(row.x + 6f, row.y + 4f, 30f, 30f), pawn);
                Widgets.Label(new Rect(row.x + 44f, row.y + 8f, row.width - 50f, 22f), pawn.LabelShortCap);
                y += 42f;
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Lists the selected pawn's active bonds as rows, strongest first, below a summary strip,
        /// followed by a recent history box inside the same scroll view.
        /// </summary>
        private void DrawConnectionDetails(Rect rect, Pawn selected, List<List<Pawn>> socialGroups)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.08f, 0.09f, 0.10f, 0.78f));
            DrawSoftBorder(rect);
            var content = rect.ContractedBy(10f);
            var component = RimRelationsUtility.Component;
            if (component == null)
            {
                Widgets.Label(content, "RR_NoRelationshipDataAvailable".Translate());
                return;
            }

            // Strength is |live opinion| + trust + tension; e.g. opinion -50, trust 10, tension 40
            // scores 100 and ranks above opinion 60, trust 20, tension 0 (80).
            var profiles = component.ActiveProfilesFor(selected).OrderByDescending(profile =>
                Mathf.Abs(AverageLiveOpinion(profile)) + profile.Trust + GetTension(profile)).ToList();
            var climate = component.ClimateFor(selected);

            var summaryRect = new Rect(content.x, content.y, content.width, 62f);
            Widgets.DrawBoxSolid(summaryRect, new Color(0.11f, 0.12f, 0.13f, 0.92f));
            DrawSoftBorder(summaryRect);
            DrawPawnPortrait(new Rect(summaryRect.x + summaryRect.width - 58f, summaryRect.y + 7f, 48f, 48f), selected);
            Widgets.Label(new Rect(summaryRect.x + 10f, summaryRect.y + 7f, summaryRect.width - 76f, 22f),
                "RR_SelectedPawnHeader".Translate(selected.LabelShortCap.Named("PAWN"), GroupLabelFor(selected, socialGroups).Named("GROUP")));
            GUI.color = Color.gray;
            Widgets.Label(new Rect(summaryRect.x + 10f, summaryRect.y + 33f, summaryRect.width - 76f, 20f),
                "RR_SelectedPawnStats".Translate(climate.AverageTrust.ToString("0").Named("TRUST"), climate.TenseBonds.Named("TENSE")));
            GUI.color = Color.white;

            var listRect = new Rect(content.x, summaryRect.yMax + 10f, content.width, content.yMax - summaryRect.yMax - 10f);
            // Height reserves 106 per profile plus 76 for the history box (70 tall at a 4-pixel
            // offset), but never less than the visible list.
            var viewRect = new Rect(0f, 0f, listRect.width - 16f, Mathf.Max(listRect.height, profiles.Count * 106f + 76f));
            Widgets.BeginScrollView(listRect, ref detailScroll, viewRect);
            var y = 0f;
            foreach (var profile in profiles)
            {
                var other = RimRelationsUtility.OtherPawn(profile, selected);
                // Profiles whose other pawn can't be resolved are skipped without advancing y, so
                // no blank gap is left.
                if (other == null)
                    continue;
                var row = new Rect(0f, y, viewRect.width, 96f);
                DrawConnectionRow(row, selected, other, profile);
                y += 106f;
            }
            if (profiles.Count == 0)
                Widgets.Label(new Rect(0f, 0f, viewRect.width, 32f), "RR_NoActiveSocialBondsIndexed".Translate());
            // Placed at the y reached after the rows, so it follows directly after the last drawn
            // bond.
            DrawRecentHistory(new Rect(0f, y + 4f, viewRect.width, 70f), profiles);
            Widgets.EndScrollView();
        }

        /// <summary>
        /// One bond row with both portraits at the edges and, between them, a single headline
        /// metric, a like chip and the latest memory summary.
        /// </summary>
        private void DrawConnectionRow(Rect row, Pawn selected, Pawn other, BondProfile profile)
        {
            Widgets.DrawBoxSolid(row, new Color(0.10f, 0.11f, 0.12f, 0.92f));
            DrawSoftBorder(row);
            TooltipHandler.TipRegion(row, GetRelationTooltip(profile) + "\n" + "RR_HistoryLine".Translate(profile.RecentMemorySummary.CapitalizeFirst().Named("HISTORY")));
            var like = LiveOpinion(selected, other);
            var tension = GetTension(profile);

            DrawPawnPortrait(new Rect(row.x + 8f, row.y + 8f, 56f, 56f), other);
            Text.Anchor = TextAnchor.MiddleCenter;
            Widgets.Label(new Rect(row.x + 4f, row.y + 65f, 62f, 22f), other.LabelShortCap);
            Text.Anchor = TextAnchor.UpperLeft;

            DrawPawnPortrait(new Rect(row.x + row.width - 64f, row.y + 8f, 56f, 56f), selected);
            Text.Anchor = TextAnchor.MiddleCenter;
            Widgets.Label(new Rect(row.x + row.width - 72f, row.y + 65f, 70f, 22f), selected.LabelShortCap);
            Text.Anchor = TextAnchor.UpperLeft;

            var detail = new Rect(row.x + 76f, row.y + 9f, row.width - 152f, row.height - 18f);
            // Rivalry is the headline only while total tension stays under 55: rivalry 30 with
            // resentment 10 gives tension 40, so rivalry is shown; with resentment 30 tension is
            // 60 and the tension branch takes over.
            if (profile.Rivalry >= 25f && tension < 55f)
            {
                var rivalLevel = profile.Rivalry.ToString("0");
                DrawPrimaryRelationMetric(detail, "RR_PrimaryRivalry".Translate(other.LabelShortCap.Named("PAWN")).ToString(), "RR_PrimaryRivalryValue".Translate(rivalLevel.Named("VALUE")).ToString(), profile.Rivalry, 0f, 100f, TensionPalette(), new Color(0.85f, 0.72f, 0.36f));
            }
            else if (tension >= 30f)
            {
                var tensionLevel = tension.ToString("0");
                DrawPrimaryRelationMetric(detail, "RR_AngerLevel".Translate().ToString(), "RR_PrimaryHighRisk".Translate(tensionLevel.Named("VALUE")).ToString(), tension, 0f, 100f, TensionPalette(), new Color(0.95f, 0.36f, 0.24f));
            }
            else
            {
                // Calm bonds show trust on a -30..60 scale, narrower than the -80..80 used
                // elsewhere.
                DrawPrimaryRelationMetric(detail, "RR_TrustLevel".Translate().ToString(), "RR_TrustStatus".Translate(TrustLabel(profile.Trust).Named("LEVEL")).ToString(), profile.Trust, -30f, 60f, TrustPalette(), TrustColor(profile.Trust));
            }
            var likeChip = new Rect(detail.x, detail.yMax - 22f, 92f, 20f);
            var likeText = "RR_LikeChip".Translate(like.ToString("0").Named("LIKE")).ToString();
            // Like chip is green for zero or more and red below.
            DrawRelationChip(likeChip, likeText, like >= 0f ? new Color(0.22f, 0.50f, 0.36f) : new Color(0.56f, 0.24f, 0.20f), Color.white, profile);
            GUI.color = Color.gray;
            Widgets.Label(new Rect(likeChip.xMax + 8f, likeChip.y, detail.width - 100f, 20f), "RR_HistoryLine".Translate(profile.RecentMemorySummary.CapitalizeFirst().Named("HISTORY")));
            GUI.color = Color.white;
        }

        /// <summary>
        /// Label on the left 55%, coloured status on the right 45%, and a segmented bar 27 pixels
        /// below.
        /// </summary>
        private void DrawPrimaryRelationMetric(Rect rect, string label, string status, float value, float min, float max, Color[] palette, Color statusColor)
        {
            Widgets.Label(new Rect(rect.x, rect.y, rect.width * 0.55f, 20f), label);
            GUI.color = statusColor;
            Widgets.Label(new Rect(rect.x + rect.width * 0.55f, rect.y, rect.width * 0.45f, 20f), status);
            GUI.color = Color.white;
            DrawSegmentedBar(new Rect(rect.x, rect.y + 27f, rect.width, 24f), value, min, max, palette);
        }

        /// <summary>
        /// Joins up to three memory summaries from the profiles, in the order given, skipping ones
        /// that equal the translated "none" text; shows that text when nothing is left.
        /// </summary>
        private void DrawRecentHistory(Rect rect, List<BondProfile> profiles)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.10f, 0.11f, 0.12f, 0.72f));
            DrawSoftBorder(rect);
            Widgets.Label(new Rect(rect.x + 8f, rect.y + 6f, rect.width - 16f, 20f), "RR_RecentHistory".Translate());
            GUI.color = Color.gray;
            var summaries = profiles.Where(profile => profile.RecentMemorySummary != "RR_None".Translate().ToString()).Select(profile => profile.RecentMemorySummary).Take(3).ToArray();
            var text = string.Join("RR_MemorySeparator".Translate().ToString(), summaries);
            if (text.NullOrEmpty())
                text = "RR_None".Translate().ToString();
            Widgets.Label(new Rect(rect.x + 8f, rect.y + 30f, rect.width - 16f, 42f), text);
            GUI.color = Color.white;
        }

        /// <summary>
        /// Divides the rect into one segment per palette colour with 3-pixel gaps and lights
        /// segment i when i+1 is within the filled count. E.g. trust 15 on -30..60 gives 0.5*7 =
        /// 3.5, lighting the first three of seven segments.
        /// </summary>
        private void DrawSegmentedBar(Rect rect, float value, float min, float max, Color[] palette)
        {
            Widgets.DrawBoxSolid(rect, Color.black);
            var count = palette.Length;
            // InverseLerp already clamps to 0..1, so values outside min..max fill nothing or
            // everything.
            float fill = Mathf.Clamp01(Mathf.InverseLerp(min, max, value)) * count;
            float gap = 3f;
            float width = (rect.width - gap * (count - 1)) / count;
            for (int i = 0; i < count; i++)
            {
                var segment = new Rect(rect.x + i * (width + gap), rect.y + 2f, width, rect.height - 4f);
                var color = i + 1 <= fill ? palette[i] : new Color(0.18f, 0.18f, 0.18f);
                Widgets.DrawBoxSolid(segment, color);
                DrawSoftBorder(segment);
            }
        }

        /// <summary>
        /// Seven colours from blue to green, one per trust segment.
        /// </summary>
        private Color[] TrustPalette()
        {
            return new[]
            {
                new Color(0.22f, 0.38f, 0.74f),
                new Color(0.18f, 0.48f, 0.78f),
                new Color(0.20f, 0.62f, 0.76f),
                new Color(0.26f, 0.66f, 0.66f),
                new Color(0.33f, 0.70f, 0.48f),
                new Color(0.43f, 0.74f, 0.34f),
                new Color(0.33f, 0.62f, 0.28f)
            };
        }

        /// <summary>
        /// Six colours from yellow to dark red, one per tension or rivalry segment.
        /// </summary>
        private Color[] TensionPalette()
        {
            return new[]
            {
                new Color(0.96f, 0.88f, 0.25f),
                new Color(0.94f, 0.72f, 0.22f),
                new Color(0.90f, 0.53f, 0.18f),
                new Color(0.82f, 0.32f, 0.18f),
                new Color(0.65f, 0.18f, 0.17f),
                new Color(0.48f, 0.12f, 0.13f)
            };
        }

        /// <summary>
        /// Bright green from 35 up, olive from 12 up, grey below.
        /// </summary>
        private Color TrustColor(float trust)
        {
            if (trust >= 35f) return new Color(0.45f, 0.85f, 0.45f);
            if (trust >= 12f) return new Color(0.65f, 0.78f, 0.45f);
            return Color.gray;
        }

        /// <summary>
        /// Red from 35 up, orange from 15 up, grey below.
        /// </summary>
        private Color AngerColor(float anger)
        {
            if (anger >= 35f) return new Color(0.95f, 0.35f, 0.25f);
            if (anger >= 15f) return new Color(0.95f, 0.65f, 0.28f);
            return Color.gray;
        }

        /// <summary>
        /// Bands: 45+ very high, 20..44 high, -10 or below low, anything in between mixed; e.g. 15
        /// is mixed and -10 is low.
        /// </summary>
        private string TrustLabel(float trust)
        {
            if (trust >= 45f) return "RR_VeryHigh".Translate().ToString();
            if (trust >= 20f) return "RR_High".Translate().ToString();
            if (trust <= -10f) return "RR_Low".Translate().ToString();
            return "RR_Mixed".Translate().ToString();
        }

        /// <summary>
        /// Horizontally scrolling row of 178-wide pawn columns on a 190-pixel pitch; the view is at
        /// least as wide as the visible area.
        /// </summary>
        private void DrawColumnLayout(Rect rect, List<Pawn> pawns)
        {
            Widgets.DrawMenuSection(rect);
            var content = rect.ContractedBy(8f);
            var viewRect = new Rect(0f, 0f, Mathf.Max(content.width - 16f, pawns.Count * 190f), content.height - 16f);
            Widgets.BeginScrollView(content, ref columnScroll, viewRect);
            var x = 0f;
            foreach (var pawn in pawns)
            {
                var column = new Rect(x, 0f, 178f, viewRect.height);
                DrawPawnColumn(column, pawn);
                x += 190f;
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// One column per pawn: icon and name, then three chip sections for supportive, tense and
        /// remaining bonds stacked top to bottom.
        /// </summary>
        private void DrawPawnColumn(Rect column, Pawn pawn)
        {
            Widgets.DrawBoxSolid(column, new Color(0.10f, 0.11f, 0.12f, 0.72f));
            var title = new Rect(column.x + 8f, column.y + 8f, column.width - 16f, 32f);
            Widgets.ThingIcon(new Rect(title.x, title.y + 1f, 28f, 28f), pawn);
            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(title.x + 36f, title.y + 4f, title.width - 36f, 24f), pawn.LabelShortCap);

            var component = RimRelationsUtility.Component;
            var profiles = component == null ? new List<BondProfile>() : component.ActiveProfilesFor(pawn).ToList();
            // Supportive bonds rank by trust plus averaged live opinion; tense bonds rank by
            // tension.
            var supportive = profiles.Where(profile => IsSupportiveBondForUi(profile, AverageLiveOpinion(profile))).OrderByDescending(profile => profile.Trust + AverageLiveOpinion(profile)).ToList();
            var tense = profiles.Where(profile => IsTenseBondForUi(profile)).OrderByDescending(profile => GetTension(profile)).ToList();
            // Remaining bonds are those in neither list, ranked by |opinion| + trust.
            var other = profiles.Except(supportive).Except(tense).OrderByDescending(profile => Mathf.Abs(AverageLiveOpinion(profile)) + profile.Trust).ToList();

            var y = column.y + 50f;
            y = DrawChipSection(column, pawn, y, "RR_StrongBonds".Translate().ToString(), supportive, new Color(0.28f, 0.67f, 0.48f), new Color(0.23f, 0.55f, 0.76f));
            y = DrawChipSection(column, pawn, y + 6f, "RR_TenseBonds".Translate().ToString(), tense, new Color(0.83f, 0.36f, 0.18f), new Color(0.62f, 0.25f, 0.20f));
            DrawChipSection(column, pawn, y + 6f, "RR_OtherBonds".Translate().ToString(), other, new Color(0.38f, 0.39f, 0.40f), new Color(0.30f, 0.31f, 0.32f));
        }

        /// <summary>
        /// Draws a grey heading and one chip per bond, returning the y below the last chip so
        /// sections can stack. Chips use the secondary colour when tension is 30 or more.
        /// </summary>
        private float DrawChipSection(Rect column, Pawn pawn, float y, string label, List<BondProfile> profiles, Color primary, Color secondary)
        {
            var labelRect = new Rect(column.x + 12f, y, column.width - 24f, 20f);
            GUI.color = Color.gray;
            Widgets.Label(labelRect, label);
            GUI.color = Color.white;
            y += 22f;

            // An empty section still draws a grey "none" chip and reserves 28 pixels for it.
            if (profiles.Count == 0)
            {
                var emptyRect = new Rect(column.x + 12f, y, column.width - 24f, 22f);
                DrawRelationChip(emptyRect, "RR_None".Translate().ToString(), new Color(0.18f, 0.18f, 0.18f), Color.gray, null);
                return y + 28f;
            }

            foreach (var profile in profiles)
            {
                var other = RimRelationsUtility.OtherPawn(profile, pawn);
                if (other == null)
                    continue;

                var like = LiveOpinion(pawn, other);
                var color = GetTension(profile) >= 30f ? secondary : primary;
                var text = "RR_RelationChip".Translate(other.LabelShortCap.Named("PAWN"), like.ToString("0").Named("LIKE"), profile.Trust.ToString("0").Named("TRUST")).ToString();
                var rect = new Rect(column.x + 12f, y, column.width - 24f, 24f);
                DrawRelationChip(rect, text, color, Color.white, profile);
                y += 28f;
                // Stops once the next chip would end within 28 pixels of the column bottom;
                // remaining bonds in the section are not drawn.
                if (y > column.yMax - 28f)
                    break;
            }

            return y;
        }

        /// <summary>
        /// Filled chip with border and label; the relation tooltip and latest history are attached
        /// only when a profile is passed.
        /// </summary>
        private void DrawRelationChip(Rect rect, string label, Color color, Color textColor, BondProfile profile)
        {
            Widgets.DrawBoxSolid(rect, color);
            DrawSoftBorder(rect);
            GUI.color = textColor;
            Widgets.Label(new Rect(rect.x + 7f, rect.y + 2f, rect.width - 14f, rect.height), label);
            GUI.color = Color.white;
            if (profile != null)
                TooltipHandler.TipRegion(rect, GetRelationTooltip(profile) + "\n" + "RR_HistoryLine".Translate(profile.RecentMemorySummary.CapitalizeFirst().Named("HISTORY")));
        }

        /// <summary>
        /// Menu section with a single stat: the number of colonists.
        /// </summary>
        private void DrawTopSummary(Rect rect, List<Pawn> pawns, List<List<Pawn>> groups)
        {
            Widgets.DrawMenuSection(rect);
            DrawSummaryStat(new Rect(rect.x + 12f, rect.y + 9f, 170f, 24f), "RR_Colonists".Translate().ToString(), pawns.Count.ToString());
        }

        /// <summary>
        /// Grey label on the left and the value right-aligned in a fixed 38-pixel slot.
        /// </summary>
        private void DrawSummaryStat(Rect rect, string label, string value)
        {
            GUI.color = Color.gray;
            Widgets.Label(new Rect(rect.x, rect.y, rect.width - 44f, rect.height), label);
            GUI.color = Color.white;
            Widgets.Label(new Rect(rect.x + rect.width - 38f, rect.y, 38f, rect.height), value);
        }

        /// <summary>
        /// Applies a pending RequestedPawnId once, then finds the stored id in the list; if that
        /// pawn is gone it falls back to pawns[0] and stores its id. The caller must pass a
        /// non-empty list.
        /// </summary>
        private Pawn ResolveSelectedPawn(List<Pawn> pawns)
        {
            if (RequestedPawnId >= 0)
            {
                selectedPawnId = RequestedPawnId;
                RequestedPawnId = -1;
            }

            var selected = pawns.FirstOrDefault(pawn => pawn.thingIDNumber == selectedPawnId);
            if (selected == null)
            {
                selected = pawns[0];
                selectedPawnId = selected.thingIDNumber;
            }
            return selected;
        }

        /// <summary>
        /// Classic header: title on the left and, from x+250, counts of colonists, supportive bonds
        /// and tense bonds.
        /// </summary>
        private void DrawHeader(Rect rect, List<Pawn> pawns)
        {
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(rect.x, rect.y, 240f, rect.height), "RR_RimRelations".Translate());
            Text.Font = GameFont.Small;

            int supportive;
            int tense;
            CountBonds(pawns, out supportive, out tense);
            Widgets.Label(new Rect(rect.x + 250f, rect.y + 6f, rect.width - 250f, 28f),
                "RR_HeaderCounts".Translate(pawns.Count.Named("COUNT"), supportive.Named("SUPPORTIVE"), tense.Named("TENSE")));
        }

        /// <summary>
        /// Counts supportive and tense bonds across the given pawns. A profile reached from several
        /// pawns is counted once, keyed by "firstId:secondId"; a bond can add to both counts when
        /// it meets both tests.
        /// </summary>
        private void CountBonds(List<Pawn> pawns, out int supportive, out int tense)
        {
            supportive = 0;
            tense = 0;
            var component = RimRelationsUtility.Component;
            if (component != null)
            {
                var seen = new HashSet<string>();
                foreach (var pawn in pawns)
                {
                    foreach (var profile in component.ActiveProfilesFor(pawn))
                    {
                        // Profiles without a key can't be de-duplicated and are skipped entirely.
                        if (profile.Key == null)
                            continue;

                        var key = profile.Key.FirstPawnId + ":" + profile.Key.SecondPawnId;
                        if (!seen.Add(key))
                            continue;

                        var like = AverageLiveOpinion(profile);
                        if (IsSupportiveBondForUi(profile, like)) supportive++;
                        if (IsTenseBondForUi(profile)) tense++;
                    }
                }
            }
        }

        /// <summary>
        /// Classic pawn list: name plus a grey line with the pawn's climate label and profile
        /// count, which is recomputed per row on every frame.
        /// </summary>
        private void DrawPawnList(Rect rect, List<Pawn> pawns, Pawn selected)
        {
            Widgets.DrawMenuSection(rect);
            var content = rect.ContractedBy(8f);
            var viewRect = new Rect(0f, 0f, content.width - 16f, pawns.Count * 44f);
            Widgets.BeginScrollView(content, ref pawnScroll, viewRect);
            var y = 0f;
            foreach (var pawn in pawns)
            {
                var row = new Rect(0f, y, viewRect.width, 40f);
                if (pawn == selected)
                    Widgets.DrawHighlightSelected(row);
                else
                    Widgets.DrawHighlightIfMouseover(row);
                if (Widgets.ButtonInvisible(row))
                    selectedPawnId = pawn.thingIDNumber;

                var component = RimRelationsUtility.Component;
                // A default report stands in when there is no component, so the subline still
                // renders.
                var climate = component == null ? new SocialClimateReport() : component.ClimateFor(pawn);
                Text.Font = GameFont.Small;
                Widgets.Label(new Rect(row.x + 8f, row.y + 4f, row.width - 16f, 20f), pawn.LabelShortCap);
                GUI.color = Color.gray;
                Widgets.Label(new Rect(row.x + 8f, row.y + 22f, row.width - 16f, 18f), "RR_PawnListSubline".Translate(climate.Label.Named("CLIMATE"), climate.ProfileCount.Named("COUNT")));
                GUI.color = Color.white;
                y += 44f;
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Classic circles list without scrolling: rows are 38 tall on a 42 pitch and drawing stops
        /// once y nears the bottom. Names are taken in group order, up to four, with an ellipsis
        /// beyond.
        /// </summary>
        private void DrawSocialGroups(Rect rect, Pawn selected, List<List<Pawn>> groups)
        {
            Widgets.DrawMenuSection(rect);
            var content = rect.ContractedBy(8f);

            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(content.x, content.y, content.width, 22f), "RR_SocialCircles".Translate());

            // Unlike the other circle panels, a null list leaves just the heading without the
            // empty message.
            if (groups == null) return;
            var visible = groups.Where(group => group.Count >= 3).ToList();
            if (visible.Count == 0)
            {
                GUI.color = Color.gray;
                Widgets.Label(new Rect(content.x, content.y + 28f, content.width, 44f), "RR_NoSocialCircles".Translate());
                GUI.color = Color.white;
                return;
            }
            var y = content.y + 28f;
            for (int i = 0; i < visible.Count && y < content.yMax - 24f; i++, y += 42f)
            {
                var group = visible[i];
                var active = selected != null && group.Any(pawn => pawn == selected);
                var row = new Rect(content.x, y, content.width, 38f);
                if (active)
                    Widgets.DrawHighlightSelected(row);
                else
                    Widgets.DrawHighlightIfMouseover(row);

                var title = "RR_CircleNumber".Translate((i + 1).Named("NUMBER")).ToString();
                var names = string.Join("RR_ListSeparator".Translate().ToString(), group.Select(pawn => pawn.LabelShortCap.ToString()).Take(4).ToArray());
                if (group.Count > 4)
                    names += "RR_Ellipsis".Translate().ToString();
                Widgets.Label(new Rect(row.x + 6f, row.y + 2f, row.width - 12f, 18f), "RR_GroupTitleWithCount".Translate(title.Named("TITLE"), group.Count.Named("COUNT")));
                GUI.color = Color.gray;
                Widgets.Label(new Rect(row.x + 6f, row.y + 19f, row.width - 12f, 18f), names);
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// Scrolling variant listing every member of each circle (three or more members) under a
        /// numbered heading, highlighting the selected pawn.
        /// </summary>
        private void DrawSocialGroupsClean(Rect rect, Pawn selected, List<List<Pawn>> groups)
        {
            Widgets.DrawMenuSection(rect);
            var content = rect.ContractedBy(8f);
            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(content.x, content.y, content.width, 22f), "RR_SocialCircles".Translate());

            var visible = groups == null
                ? new List<List<Pawn>>()
                : groups.Where(group => group.Count >= 3).ToList();
            if (visible.Count == 0)
            {
                GUI.color = Color.gray;
                Widgets.Label(new Rect(content.x, content.y + 28f, content.width, 44f), "RR_NoSocialCircles".Translate());
                GUI.color = Color.white;
                return;
            }

            var scroll = new Rect(content.x, content.y + 28f, content.width, content.height - 28f);
            // Height estimate per group is a 24-pixel heading, 20 per member and 8 spacing; the
            // view is never smaller than the scroll area.
            var height = Mathf.Max(scroll.height, visible.Sum(group => 24f + group.Count * 20f + 8f));
            var view = new Rect(0f, 0f, scroll.width - 16f, height);
            Widgets.BeginScrollView(scroll, ref groupScroll, view);
            var y = 0f;
            var number = 1;
            foreach (var group in visible)
            {
                Widgets.Label(new Rect(0f, y, view.width, 22f), "RR_CircleNumber".Translate(number.Named("NUMBER")));
                y += 22f;
                foreach (var pawn in group.OrderBy(pawn => pawn.LabelShortCap))
                {
                    var row = new Rect(6f, y, view.width - 6f, 20f);
                    if (pawn == selected)
                        Widgets.DrawHighlightSelected(row);
                    GUI.color = Color.gray;
                    Widgets.Label(row, "- " + pawn.LabelShortCap);
                    GUI.color = Color.white;
                    y += 20f;
                }
                y += 8f;
                number++;
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Classic detail variant: pawn name, a 3x2 summary grid, then compact bond cards sorted by
        /// resentment + admiration + rivalry.
        /// </summary>
        private void DrawDetailsClean(Rect rect, Pawn pawn, List<List<Pawn>> groups)
        {
            Widgets.DrawMenuSection(rect);
            var content = rect.ContractedBy(12f);

            var component = RimRelationsUtility.Component;
            if (component == null)
            {
                Widgets.Label(content, "RR_NoRelationshipDataAvailable".Translate());
                return;
            }

            var climate = component.ClimateFor(pawn);
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(content.x, content.y, content.width, 32f), pawn.LabelShortCap);
            Text.Font = GameFont.Small;

            var summary = new Rect(content.x, content.y + 42f, content.width, 76f);
            DrawPawnSummaryBox(summary, pawn, climate, groups);

            var profiles = component.ActiveProfilesFor(pawn)
                .OrderByDescending(profile => profile.HiddenResentment + profile.SecretAdmiration + profile.Rivalry)
                .ToList();
            var viewRect = new Rect(content.x, summary.yMax + 12f, content.width, content.yMax - summary.yMax - 12f);
            // Cards are 104 tall on a 112 pitch, so the view height is profiles.Count * 112 or the
            // visible height.
            var scrollRect = new Rect(0f, 0f, viewRect.width - 16f, Mathf.Max(viewRect.height, profiles.Count * 112f));
            Widgets.BeginScrollView(viewRect, ref detailScroll, scrollRect);
            var y = 0f;
            foreach (var profile in profiles)
            {
                var other = RimRelationsUtility.OtherPawn(profile, pawn);
                if (other == null) continue;

                var card = new Rect(0f, y, scrollRect.width, 104f);
                DrawRelationCardCompact(card, pawn, other, profile);
                y += 112f;
            }
            if (profiles.Count == 0)
                Widgets.Label(new Rect(0f, 0f, scrollRect.width, 32f), "RR_NoActiveSocialBondsIndexed".Translate());
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Two rows of three cells: group, climate and supportive count, then tense count, average
        /// trust and average rivalry.
        /// </summary>
        private void DrawPawnSummaryBox(Rect rect, Pawn pawn, SocialClimateReport climate, List<List<Pawn>> groups)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.12f, 0.13f, 0.14f, 0.55f));
            Widgets.DrawBox(rect, 1);

            float cellWidth = rect.width / 3f;
            DrawInfoCell(new Rect(rect.x + 12f, rect.y + 10f, cellWidth - 18f, 24f), "RR_Group".Translate().ToString(), GroupLabelFor(pawn, groups));
            DrawInfoCell(new Rect(rect.x + cellWidth + 12f, rect.y + 10f, cellWidth - 18f, 24f), "RR_Climate".Translate().ToString(), climate.Label);
            DrawInfoCell(new Rect(rect.x + cellWidth * 2f + 12f, rect.y + 10f, cellWidth - 18f, 24f), "RR_Supportive".Translate().ToString(), climate.SupportiveBonds.ToString());
            DrawInfoCell(new Rect(rect.x + 12f, rect.y + 42f, cellWidth - 18f, 24f), "RR_Tense".Translate().ToString(), climate.TenseBonds.ToString());
            DrawInfoCell(new Rect(rect.x + cellWidth + 12f, rect.y + 42f, cellWidth - 18f, 24f), "RR_AverageTrust".Translate().ToString(), climate.AverageTrust.ToString("0"));
            DrawInfoCell(new Rect(rect.x + cellWidth * 2f + 12f, rect.y + 42f, cellWidth - 18f, 24f), "RR_AverageRivalry".Translate().ToString(), climate.AverageRivalry.ToString("0"));
        }

        /// <summary>
        /// Grey label in the left 62%, value in the right 38%.
        /// </summary>
        private void DrawInfoCell(Rect rect, string label, string value)
        {
            GUI.color = Color.gray;
            Widgets.Label(new Rect(rect.x, rect.y, rect.width * 0.62f, rect.height), label);
            GUI.color = Color.white;
            Widgets.Label(new Rect(rect.x + rect.width * 0.62f, rect.y, rect.width * 0.38f, rect.height), value);
        }

        /// <summary>
        /// Compact card: title with bond label, latest history, three small stat bars and up to
        /// three tags on the right 230 pixels.
        /// </summary>
        private void DrawRelationCardCompact(Rect card, Pawn pawn, Pawn other, BondProfile profile)
        {
            Widgets.DrawBoxSolid(card, new Color(0.12f, 0.13f, 0.14f, 0.55f));
            Widgets.DrawBox(card, 1);
            TooltipHandler.TipRegion(card, GetRelationTooltip(profile));

            var like = LiveOpinion(pawn, other);
            Widgets.Label(new Rect(card.x + 10f, card.y + 6f, card.width - 20f, 22f), "RR_BondCardTitle".Translate(other.LabelShortCap.Named("PAWN"), GetBondLabel(profile, like).Named("BOND")));
            GUI.color = Color.gray;
            Widgets.Label(new Rect(card.x + 10f, card.y + 30f, card.width - 20f, 24f), "RR_HistoryLine".Translate(profile.RecentMemorySummary.CapitalizeFirst().Named("HISTORY")));
            GUI.color = Color.white;

            var statsX = card.x + 10f;
            // Stats get the card width minus 260, split into three with two 14-pixel gaps.
            var statsWidth = card.width - 260f;
            var gap = 14f;
            var statWidth = (statsWidth - gap * 2f) / 3f;
            DrawSmallStat(new Rect(statsX, card.y + 64f, statWidth, 28f), "RR_Like".Translate().ToString(), like, -100f, 100f);
            DrawSmallStat(new Rect(statsX + statWidth + gap, card.y + 64f, statWidth, 28f), "RR_Trust".Translate().ToString(), profile.Trust, -80f, 80f);
            DrawSmallStat(new Rect(statsX + (statWidth + gap) * 2f, card.y + 64f, statWidth, 28f), "RR_Tension".Translate().ToString(), GetTension(profile), 0f, 100f);
            DrawRelationTags(new Rect(card.x + card.width - 230f, card.y + 64f, 220f, 28f), profile);
        }

        /// <summary>
        /// Label with rounded value over a thin bar filled from 0 to max; zero or negative values
        /// leave the bar empty. E.g. trust 40 on max 80 fills half, trust -20 fills nothing.
        /// </summary>
        private void DrawSmallStat(Rect rect, string label, float value, float min, float max)
        {
            Widgets.Label(new Rect(rect.x, rect.y, rect.width, 18f), "RR_MetricValue".Translate(label.Named("LABEL"), value.ToString("0").Named("VALUE")));
            var barRect = new Rect(rect.x, rect.y + 21f, rect.width, 6f);
            Widgets.DrawBoxSolid(barRect, Color.black);
            var fill = value <= 0f ? 0f : Mathf.InverseLerp(0f, max, value);
            Widgets.DrawBoxSolid(new Rect(barRect.x + 1f, barRect.y + 1f, Mathf.Max(0f, (barRect.width - 2f) * fill), barRect.height - 2f), new Color(0.25f, 0.8f, 0.85f));
            Widgets.DrawBox(barRect, 1);
        }

        /// <summary>
        /// Adds protective, admired and respected tags left to right when each value reaches 10,
        /// each using only the width left in the rect.
        /// </summary>
        private void DrawRelationTags(Rect rect, BondProfile profile)
        {
            var x = rect.x;
            if (profile.Protection >= 10f)
                x = DrawTag(new Rect(x, rect.y, rect.width - (x - rect.x), rect.height), "RR_Protective".Translate().ToString());
            if (profile.SecretAdmiration >= 10f)
                x = DrawTag(new Rect(x, rect.y, rect.width - (x - rect.x), rect.height), "RR_Admired".Translate().ToString());
            if (profile.ProfessionalRespect >= 10f)
                DrawTag(new Rect(x, rect.y, rect.width - (x - rect.x), rect.height), "RR_Respected".Translate().ToString());
        }

        /// <summary>
        /// Tag width is label length*7+16, at least 58 but capped by the remaining width; with no
        /// room left it draws nothing and returns the same x.
        /// </summary>
        private float DrawTag(Rect rect, string label)
        {
            float width = Mathf.Min(rect.width, Mathf.Max(58f, label.Length * 7f + 16f));
            if (width <= 0f) return rect.x;
            var tagRect = new Rect(rect.x, rect.y, width, 22f);
            Widgets.DrawBoxSolid(tagRect, new Color(0.18f, 0.20f, 0.20f, 0.9f));
            DrawSoftBorder(tagRect);
            Widgets.Label(new Rect(tagRect.x + 6f, tagRect.y + 2f, tagRect.width - 12f, 18f), label);
            return tagRect.xMax + 6f;
        }

        private float GetTension(BondProfile profile)
        {
            // Tension is rivalry plus hidden resentment, clamped to 0..100; e.g. 70 + 50 gives 100
            // and 10 + 15 gives 25.
            return Mathf.Clamp(profile.Rivalry + profile.HiddenResentment, 0f, 100f);
        }

        /// <summary>
        /// Supportive is tested before tense; a bond meeting neither is unsettled.
        /// </summary>
        private string GetBondLabel(BondProfile profile, float like)
        {
            if (IsSupportiveBondForUi(profile, like)) return "RR_SupportiveBond".Translate().ToString();
            if (IsTenseBondForUi(profile)) return "RR_TenseBond".Translate().ToString();
            return "RR_UnsettledBond".Translate().ToString();
        }

        private bool IsSupportiveBondForUi(BondProfile profile, float like)
        {
            // Supportive needs like 30+, trust 20+ and tension under 25; e.g. like 35, trust 22,
            // rivalry 10, resentment 10 (tension 20) qualifies.
            return profile != null && like >= 30f && profile.Trust >= 20f && GetTension(profile) < 25f;
        }

        private bool IsTenseBondForUi(BondProfile profile)
        {
            // Tense when any one of tension 30+, resentment 25+ or rivalry 25+ holds.
            return profile != null && (GetTension(profile) >= 30f || profile.HiddenResentment >= 25f || profile.Rivalry >= 25f);
        }

        /// <summary>
        /// Looks up both pawns of the profile's key among spawned colonists; if either can't be
        /// found, LiveOpinion returns 0.
        /// </summary>
        private float AverageLiveOpinion(BondProfile profile)
        {
            if (profile == null) return 0f;
            var first = PawnById(profile.Key == null ? -1 : profile.Key.FirstPawnId);
            var second = PawnById(profile.Key == null ? -1 : profile.Key.SecondPawnId);
            return LiveOpinion(first, second);
        }

        private Pawn PawnById(int thingId)
        {
            // Linear search over the current spawned colonists on every call.
            return RimRelationsUtility.AllSpawnedColonists().FirstOrDefault(pawn => pawn.thingIDNumber == thingId);
        }

        /// <summary>
        /// Multi-value tooltip with respect, admiration, protection, rivalry and anger, each
        /// rounded to a whole number.
        /// </summary>
        private string GetRelationTooltip(BondProfile profile)
        {
            return "RR_DetailedRelationValues".Translate(
                profile.ProfessionalRespect.ToString("0").Named("RESPECT"),
                profile.SecretAdmiration.ToString("0").Named("ADMIRE"),
                profile.Protection.ToString("0").Named("PROTECTION"),
                profile.Rivalry.ToString("0").Named("RIVALRY"),
                profile.HiddenResentment.ToString("0").Named("ANGER")).ToString();
        }

        /// <summary>
        /// Classic detail panel: name, a climate line and an averages line, then one 144-tall card
        /// per bond with seven metric bars and the latest history.
        /// </summary>
        private void DrawDetails(Rect rect, Pawn pawn, List<List<Pawn>> groups)
        {
            Widgets.DrawMenuSection(rect);
            var content = rect.ContractedBy(12f);

            var component = RimRelationsUtility.Component;
            if (component == null)
            {
                Widgets.Label(content, "RR_NoRelationshipDataAvailable".Translate());
                return;
            }

            // Strongest hidden feelings first: resentment + admiration + rivalry.
            var profiles = component.ActiveProfilesFor(pawn).OrderByDescending(profile =>
                profile.HiddenResentment + profile.SecretAdmiration + profile.Rivalry).ToList();
            var climate = component.ClimateFor(pawn);

            var summary = new Rect(content.x, content.y, content.width, 74f);
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(summary.x, summary.y, summary.width, 30f), pawn.LabelShortCap);
            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(summary.x, summary.y + 32f, summary.width, 22f),
                "RR_DetailClimateLine".Translate(climate.Label.Named("CLIMATE"), climate.SupportiveBonds.Named("SUPPORTIVE"), climate.TenseBonds.Named("TENSE")));
            Widgets.Label(new Rect(summary.x, summary.y + 54f, summary.width, 22f),
                "RR_DetailAveragesLine".Translate(climate.AverageTrust.ToString("0").Named("TRUST"), climate.AverageRivalry.ToString("0").Named("RIVAL"), GroupLabelFor(pawn, groups).Named("GROUP")));

            var listRect = new Rect(content.x, content.y + 84f, content.width, content.height - 84f);
            var viewRect = new Rect(0f, 0f, listRect.width - 16f, Mathf.Max(listRect.height, profiles.Count * 154f));
            Widgets.BeginScrollView(listRect, ref detailScroll, viewRect);
            var y = 0f;
            foreach (var profile in profiles)
            {
                var other = RimRelationsUtility.OtherPawn(profile, pawn);
                if (other == null) continue;

                var card = new Rect(0f, y, viewRect.width, 144f);
                Widgets.DrawBoxSolid(card, new Color(0.12f, 0.13f, 0.14f, 0.55f));
                Widgets.DrawBox(card, 1);
                Text.Font = GameFont.Small;
                Widgets.Label(new Rect(card.x + 10f, card.y + 8f, card.width - 20f, 22f), "RR_BondCardTitle".Translate(other.LabelShortCap.Named("PAWN"), profile.SummaryLabel.Named("BOND")));
                var row1Y = card.y + 34f;
                var row2Y = card.y + 70f;
                var statsX = card.x + 10f;
                var statsWidth = card.width - 20f;
                var gap = 12f;
                // First row splits the width into four stats with three 12-pixel gaps; the second
                // row into three with two gaps.
                var finalStatWidth = (statsWidth - gap * 3f) / 4f;
                var middleStatWidth = (statsWidth - gap * 2f) / 3f;
                DrawMetric(new Rect(statsX, row1Y, finalStatWidth, 30f), "RR_Like".Translate().ToString(), LiveOpinion(pawn, other), -100f, 100f);
                DrawMetric(new Rect(statsX + finalStatWidth + gap, row1Y, finalStatWidth, 30f), "RR_Respect".Translate().ToString(), profile.ProfessionalRespect, 0f, 80f);
                DrawMetric(new Rect(statsX + (finalStatWidth + gap) * 2f, row1Y, finalStatWidth, 30f), "RR_Trust".Translate().ToString(), profile.Trust, -80f, 80f);
                DrawMetric(new Rect(statsX + (finalStatWidth + gap) * 3f, row1Y, finalStatWidth, 30f), "RR_Rival".Translate().ToString(), profile.Rivalry, 0f, 80f);
                DrawMetric(new Rect(statsX, row2Y, middleStatWidth, 30f), "RR_Anger".Translate().ToString(), profile.HiddenResentment, 0f, 100f);
                DrawMetric(new Rect(statsX + middleStatWidth + gap, row2Y, middleStatWidth, 30f), "RR_Admire".Translate().ToString(), profile.SecretAdmiration, 0f, 100f);
                DrawMetric(new Rect(statsX + (middleStatWidth + gap) * 2f, row2Y, middleStatWidth, 30f), "RR_Protection".Translate().ToString(), profile.Protection, 0f, 100f);
                GUI.color = Color.gray;
                Widgets.Label(new Rect(card.x + 10f, card.y + 124f, card.width - 20f, 18f), "RR_HistoryLine".Translate(profile.RecentMemorySummary.Named("HISTORY")));
                GUI.color = Color.white;
                y += 154f;
            }
            if (profiles.Count == 0)
                Widgets.Label(new Rect(0f, 0f, viewRect.width, 32f), "RR_NoActiveSocialBondsIndexed".Translate());
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Uses the game's fillable bar, filled by value/max from zero up; negative values show an
        /// empty bar.
        /// </summary>
        private void DrawMetric(Rect rect, string label, float value, float min, float max)
        {
            float amount = value <= 0f ? 0f : Mathf.InverseLerp(0f, max, value);
            Widgets.Label(new Rect(rect.x, rect.y, rect.width, 18f), "RR_MetricValue".Translate(label.Named("LABEL"), value.ToString("0").Named("VALUE")));
            var bar = new Rect(rect.x, rect.y + 18f, rect.width, 14f);
            Widgets.FillableBar(bar, amount);
            Widgets.DrawBox(bar, 1);
        }

        /// <summary>
        /// Averages both directions of the game's opinion, e.g. 40 one way and 10 the other give
        /// 25; missing pawns or relations data give 0.
        /// </summary>
        private float LiveOpinion(Pawn pawn, Pawn other)
        {
            if (pawn == null || other == null || pawn.relations == null || other.relations == null) return 0f;
            // The flag is raised only for the two OpinionOf calls and lowered in finally, so it
            // can't stay set if a call throws.
            RimRelationsUtility.SuppressVanillaOpinionBlend = true;
            try
            {
                return (pawn.relations.OpinionOf(other) + other.relations.OpinionOf(pawn)) * 0.5f;
            }
            finally
            {
                RimRelationsUtility.SuppressVanillaOpinionBlend = false;
            }
        }

        /// <summary>
        /// Returns the numbered label of the first group containing the pawn, or the solo label
        /// when there are no groups, the pawn isn't in any, or its group has one member.
        /// </summary>
        private string GroupLabelFor(Pawn pawn, List<List<Pawn>> groups)
        {
            if (groups == null) return "RR_Solo".Translate().ToString();
            for (int i = 0; i < groups.Count; i++)
                if (groups[i].Any(member => member == pawn))
                    return groups[i].Count > 1 ? "RR_GroupNumber".Translate((i + 1).Named("NUMBER")).ToString() : "RR_Solo".Translate().ToString();
            return "RR_Solo".Translate().ToString();
        }
    }
}
