/*
 * Adds an optional button to a production bill's row that calls into the BestMix mod, found by
 * type name at run time rather than referenced directly. TryResolve looks up two static methods
 * once and binds them to delegates: one returns the icon for the bill, and the other is called
 * when the button is clicked. Draw places the button to the left of the given x and returns the
 * widened offset, so callers can chain further buttons. An exception while drawing turns the
 * feature off for the rest of the session.
 */
using System;
using Verse;
using HarmonyLib;
using RimWorld;
using Verse.Sound;
using UnityEngine;

namespace BelriRenExpansion.BelriRen
{
    internal static class BestMixBillButton
    {
        private const float ButtonGap = 4f;
        private const int ErrorId = 92641042;
        /// <summary>
        /// Set on the first resolve attempt, before the lookup runs, so a failed lookup is not
        /// retried on later frames.
        /// </summary>
        private static bool triedResolve;
        private static bool disabledAfterError;
        private static GetBillTextureDelegate getBillTexture;
        private static SetBillValueDelegate setBillValue;
        private static string selectModeTip;

        public static bool Available => !disabledAfterError && TryResolve();
        /// <summary>
        /// The button's left edge is deleteButtonX minus offset, so buttons stack leftwards. For
        /// example, deleteButtonX 300, buttonSize 24 and offset 56 give a rect at x 244 and a
        /// return value of 84. When nothing is drawn, offset comes back unchanged.
        /// </summary>
        public static float Draw(Bill_Production bill, float deleteButtonX, float y, float buttonSize, Color baseColor, float offset)
        {
            if (disabledAfterError || !CanDraw(bill, out Thing billGiver))
            {
                return offset;
            }

            try
            {
                Texture2D iconTex = getBillTexture(billGiver, bill);
                // A null icon means no button for this bill, and the offset is left as it is so no
                // gap is reserved.
                if (iconTex == null)
                {
                    return offset;
                }

                Rect rect = new Rect(deleteButtonX - offset, y, buttonSize, buttonSize);
                TooltipHandler.TipRegion(rect, SelectModeTip);
                if (Widgets.ButtonImage(rect, iconTex, baseColor, baseColor * GenUI.SubtleMouseoverColor))
                {
                    setBillValue(billGiver, bill);
                    SoundDefOf.Click.PlayOneShotOnCamera();
                }

                return offset + buttonSize + ButtonGap;
            }
            catch (Exception e)
            {
                disabledAfterError = true;
                Log.ErrorOnce(
                    "[BelriRen - Expansion] BestMix bill button failed and will be disabled for this session.\n" + e,
                    ErrorId);
                return offset;
            }
        }

        private static bool CanDraw(Bill_Production bill, out Thing billGiver)
        {
            // Surgery bills never get the button, and the bill's stack must have a giver that is a
            // Thing, because both BestMix calls take one.
            if (bill?.recipe == null || bill.recipe.IsSurgery || !TryResolve())
            {
                billGiver = null;
                return false;
            }

            billGiver = bill.billStack?.billGiver as Thing;
            return billGiver != null;
        }

        private static string SelectModeTip => selectModeTip ?? (selectModeTip = "BestMix.SelectModeDesc".Translate());

        private static bool TryResolve()
        {
            if (triedResolve)
            {
                return getBillTexture != null && setBillValue != null;
            }

            triedResolve = true;

            try
            {
                Type utilityType = AccessTools.TypeByName("BestMix.BMBillUtility");
                if (utilityType == null)
                {
                    return false;
                }

                getBillTexture = AccessTools.MethodDelegate<GetBillTextureDelegate>(
                    AccessTools.Method(utilityType, "GetBillBmTex", new[] { typeof(Thing), typeof(Bill) }));
                setBillValue = AccessTools.MethodDelegate<SetBillValueDelegate>(
                    AccessTools.Method(utilityType, "SetBillBmVal", new[] { typeof(Thing), typeof(Bill) }));

                return getBillTexture != null && setBillValue != null;
            }
            catch (Exception e)
            {
                Log.Warning("[BelriRen - Expansion] Could not initialize BestMix integration; BestMix bill buttons will be skipped.\n" + e);
                return false;
            }
        }

        private delegate Texture2D GetBillTextureDelegate(Thing thing, Bill bill);
        private delegate void SetBillValueDelegate(Thing thing, Bill bill);
    }
}
