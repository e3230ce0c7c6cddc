// Stand-in for the BestMix mod's bill helper (BestMix.BMBillUtility): an ingredient-choice mode per bill, shown as an icon.
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace BestMix
{
    public static class BMBillUtility
    {
        public static readonly string[] Modes = { "DIS", "DTR", "HPT" };
        private static readonly Dictionary<Bill, int> modes = new Dictionary<Bill, int>();

        public static string GetMode(Bill bill) => Modes[modes.TryGetValue(bill, out int m) ? m : 0];

        public static Texture2D GetBillBmTex(Thing billGiver, Bill bill) => ContentFinder<Texture2D>.Get("BestMix/" + GetMode(bill));

        /// <summary>Moves the bill to the next mode.</summary>
        public static void SetBillBmVal(Thing billGiver, Bill bill)
        {
            modes.TryGetValue(bill, out int m);
            modes[bill] = (m + 1) % Modes.Length;
        }
    }
}
