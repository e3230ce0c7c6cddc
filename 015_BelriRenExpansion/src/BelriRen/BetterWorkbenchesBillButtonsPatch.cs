/*
 * Harmony postfix on Bill_Production.DoInterface that adds the Better Workbenches and BestMix
 * buttons to each bill row after the game has drawn it. Both share one running offset that starts
 * from GetExistingButtonWidth, so the BestMix button lands to the left of any Better Workbenches
 * buttons drawn first.
 */
using HarmonyLib;
using BelriRenExpansion.BelriRen;
using RimWorld;
using UnityEngine;
using Verse;

namespace BelriRenExpansion.BelriRen
{
    [HarmonyPatch(typeof(Bill_Production), nameof(Bill_Production.DoInterface))]
    [HarmonyPatch(new[]
    {
        typeof(float),
        typeof(float),
        typeof(float),
        typeof(float),
        typeof(Color)
    })]
    internal static class BetterWorkbenchesBillButtonsPatch
    {
        public static void Postfix(Bill_Production billprod, float xMax, float y, float size, Color baseColor)
        {
            if (billprod == null)
            {
                return;
            }

            bool hasBetterWorkbenchesButtons = BetterWorkbenchesBillButtons.Available;
            bool hasBestMixButton = BestMixBillButton.Available;
            if (!hasBetterWorkbenchesButtons && !hasBestMixButton)
            {
                return;
            }

            // When only BestMix is available, the offset still starts past the reserved slots.
            float offset = BetterWorkbenchesBillButtons.GetExistingButtonWidth(billprod, size);
            if (hasBetterWorkbenchesButtons)
            {
                offset = BetterWorkbenchesBillButtons.Draw(billprod, xMax, y, size, baseColor, offset);
            }

            if (hasBestMixButton)
            {
                BestMixBillButton.Draw(billprod, xMax, y, size, baseColor, offset);
            }
        }
    }
}
