// Stand-in for the host game's bill settings dialog (Dialog_BillConfig).
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class Dialog_BillConfig : Window
    {
        public Bill_Production bill;
        public IntVec3 billGiverPos;
        public Dialog_BillConfig(Bill_Production bill, IntVec3 billGiverPos) { this.bill = bill; this.billGiverPos = billGiverPos; }
        /// <summary>
        /// Only the bill's label in this stub, unlike RimWorld's full bill settings window.
        /// </summary>
        public override void DoWindowContents(Rect inRect) => Widgets.Label(inRect, bill?.LabelCap);
    }
}
