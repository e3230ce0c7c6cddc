/*
 * Draws Better Workbench Management's copy and paste-settings buttons on a production bill's row,
 * going right to left from the delete button's x. The offset, passed in or computed by
 * GetExistingButtonWidth, says how much of the row to the left of that x is already taken. Each
 * drawn button moves it by one button width plus a 4-pixel gap, and the new offset is returned for
 * the next caller. The buttons call into BetterWorkbenchesIntegration, and a failure while drawing
 * disables them for the session.
 */
using System;
using BelriRen;
using UnityEngine;
using Verse;
using RimWorld;

namespace BelriRenExpansion.BelriRen
{
    internal static class BetterWorkbenchesBillButtons
    {
        private const float ButtonGap = 4f;

        private static bool disabledAfterError;
        private static string copyBillTip;
        private static string pasteBillSettingsTip;

        public static bool Available => !disabledAfterError && global::BelriRen.ModIntegration.BetterWorkbenchesActive;

        public static float Draw(Bill_Production bill, float deleteButtonX, float y, float buttonSize, Color baseColor)
        {
            float offset = GetExistingButtonWidth(bill, buttonSize);
            return Draw(bill, deleteButtonX, y, buttonSize, baseColor, offset);
        }

        public static float Draw(Bill_Production bill, float deleteButtonX, float y, float buttonSize, Color baseColor, float offset)
        {
            if (!CanDraw(bill))
            {
                return offset;
            }

            try
            {
                return DrawInternal(bill, deleteButtonX, y, buttonSize, baseColor, offset);
            }
            catch (Exception e)
            {
                // If DrawInternal throws, the caller's original offset is returned, so any button
                // drawn before the throw does not count toward the width.
                disabledAfterError = true;
                Log.ErrorOnce(
                    "[BelriRen - Expansion] Better Workbench Management bill buttons failed and will be disabled for this session.\n" + e,
                    92641032);
            }

            return offset;
        }

        private static float DrawInternal(Bill_Production bill, float deleteButtonX, float y, float buttonSize, Color baseColor, float offset)
        {
            // Paste is offered only when the integration accepts a paste into this bill, while
            // copy is drawn every time, to the left of paste.
            if (global::BelriRen.BetterWorkbenchesIntegration.CanPasteInto(bill))
            {
                Rect pasteSettingsRect = GetButtonRect(deleteButtonX, y, buttonSize, offset);
                if (Widgets.ButtonImage(pasteSettingsRect, TexButton.Paste, baseColor))
                {
                    global::BelriRen.BetterWorkbenchesIntegration.DoPasteInto(bill);
                }
                TooltipHandler.TipRegion(pasteSettingsRect, PasteBillSettingsTip);
                offset += buttonSize + ButtonGap;
            }

            Rect copyBillRect = GetButtonRect(deleteButtonX, y, buttonSize, offset);
            if (Widgets.ButtonImage(copyBillRect, TexButton.Copy, baseColor))
            {
                global::BelriRen.BetterWorkbenchesIntegration.DoCopy(bill);
            }
            TooltipHandler.TipRegion(copyBillRect, CopyBillTip);

            return offset + buttonSize + ButtonGap;
        }

        private static string CopyBillTip => copyBillTip ?? (copyBillTip = "IW.CopyJustBillsTip".Translate());

        private static string PasteBillSettingsTip => pasteBillSettingsTip ?? (pasteBillSettingsTip = "IW.PasteBillSettings".Translate());

        private static bool CanDraw(Bill_Production bill)
        {
            return bill != null && Available;
        }

        public static float GetExistingButtonWidth(Bill_Production bill, float buttonSize)
        {
            // Two button slots are always reserved. One more is added for a linked bill when
            // Better Workbenches is active, and one more when the classic suspend button is on.
            // With buttonSize 24 this gives 56, rising to 112 with both extras.
            float offset = buttonSize + ButtonGap;
            offset += buttonSize + ButtonGap;

            if (global::BelriRen.ModIntegration.BetterWorkbenchesActive && bill != null &&
                global::BelriRen.BetterWorkbenchesIntegration.IsLinkedBill(bill))
            {
                offset += buttonSize + ButtonGap;
            }

            if (global::BelriRen.Settings.EnableClassicSuspendButton)
            {
                offset += buttonSize + ButtonGap;
            }

            return offset;
        }

        private static Rect GetButtonRect(float deleteButtonX, float y, float buttonSize, float offset)
        {
            return new Rect(deleteButtonX - offset, y, buttonSize, buttonSize);
        }
    }
}
