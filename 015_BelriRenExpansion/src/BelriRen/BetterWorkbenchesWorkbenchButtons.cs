/*
 * Draws Better Workbench Management's workbench-level buttons in a row going right from x:
 * paste-link, copy all bills and paste settings, with the two paste buttons shown only when the
 * integration allows pasting into this work table. DrawIfActive reports through its return value
 * whether the integration is active at all, and through nextX where the next element may start. An
 * exception while drawing disables the buttons for the session.
 */
using System;
using BelriRen;
using UnityEngine;
using Verse;
using RimWorld;

namespace BelriRenExpansion.BelriRen
{
    internal static class BetterWorkbenchesWorkbenchButtons
    {
        private const int ErrorId = 92641041;
        private const float ButtonSize = 18f;
        private const float ButtonSpacing = 20f;

        private static bool disabledAfterError;
        private static string copyAllBillsTip;
        private static string pasteLinkTip;

        /// <summary>
        /// Returns true whenever the integration is active, even if nothing was drawn because the
        /// table is null or an earlier error occurred, and nextX then equals x. It returns false
        /// only when the integration is inactive.
        /// </summary>
        public static bool DrawIfActive(Building_WorkTable workTable, float x, float y, out float nextX)
        {
            nextX = x;

            if (!global::BelriRen.ModIntegration.BetterWorkbenchesActive)
            {
                return false;
            }

            if (disabledAfterError || workTable == null)
            {
                return true;
            }

            try
            {
                nextX = DrawInternal(workTable, x, y);
            }
            catch (Exception e)
            {
                disabledAfterError = true;
                Log.ErrorOnce(
                    "[BelriRen - Expansion] Better Workbench Management workbench buttons failed and will be disabled for this session.\n" + e,
                    ErrorId);
            }

            return true;
        }

        /// <summary>
        /// Each button takes 20 pixels of x for an 18-pixel icon. Starting at x 100 with pasting
        /// allowed, the buttons sit at 100, 120 and 140, and 160 is returned. Without pasting, only
        /// copy is drawn at 100 and 120 is returned.
        /// </summary>
        private static float DrawInternal(Building_WorkTable workTable, float x, float y)
        {
            if (global::BelriRen.BetterWorkbenchesIntegration.CanPasteInto(workTable))
            {
                Rect pasteLinkRect = GetButtonRect(x, y);
                if (Widgets.ButtonImage(pasteLinkRect, global::BelriRen.BetterWorkbenchesIntegration.IconLink))
                {
                    global::BelriRen.BetterWorkbenchesIntegration.DoPasteInto(workTable, true);
                }
                TooltipHandler.TipRegion(pasteLinkRect, PasteLinkTip);
                x += ButtonSpacing;
            }

            Rect copyAllBillsRect = GetButtonRect(x, y);
            if (Widgets.ButtonImage(copyAllBillsRect, TexButton.Copy))
            {
                global::BelriRen.BetterWorkbenchesIntegration.DoCopy(workTable);
            }
            TooltipHandler.TipRegion(copyAllBillsRect, CopyAllBillsTip);
            x += ButtonSpacing;

            if (global::BelriRen.BetterWorkbenchesIntegration.CanPasteInto(workTable))
            {
                Rect pasteSettingsRect = GetButtonRect(x, y);
                if (Widgets.ButtonImage(pasteSettingsRect, TexButton.Paste))
                {
                    global::BelriRen.BetterWorkbenchesIntegration.DoPasteInto(workTable, false);
                }
                x += ButtonSpacing;
            }

            return x;
        }

        private static string CopyAllBillsTip => copyAllBillsTip ?? (copyAllBillsTip = "BelriRenExpansion_CopyAllBillsTip".Translate());

        private static string PasteLinkTip => pasteLinkTip ?? (pasteLinkTip = "IW.PasteLinkTip".Translate());

        private static Rect GetButtonRect(float x, float y)
        {
            return new Rect(x, y - 1f, ButtonSize, ButtonSize);
        }
    }
}
