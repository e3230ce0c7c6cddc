// Stand-in for the Dubs Mint Menus mod's bill listing (DubsMintMenus.Patch_BillStack_DoListing): its tab index, search text and the clone list.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace DubsMintMenus
{
    public static class Patch_BillStack_DoListing
    {
        public static int billtab;
        public static string searchString = "";

        /// <summary>Lists the bills of the other benches of the same kind, which can be cloned to the selected ones.</summary>
        public static void DoClones(Rect rect, HashSet<Building> selectedTables)
        {
            float y = rect.y;
            foreach (Building_WorkTable other in Find.CurrentMap.listerThings.AllThings.OfType<Building_WorkTable>())
            {
                if (selectedTables.Contains(other) || !selectedTables.Any(t => t.def == other.def)) continue;
                foreach (Bill bill in other.billStack)
                {
                    Widgets.Label(new Rect(rect.x, y, rect.width, 24f), "Clone: " + bill.LabelCap);
                    y += 24f;
                }
            }
        }
    }
}
