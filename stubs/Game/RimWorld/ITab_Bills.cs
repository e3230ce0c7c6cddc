// Stand-in for the host game's bills tab (ITab_Bills): the classic list of the selected work table's bills.
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class ITab_Bills : ITab
    {
        private static Vector2 WinSize = new Vector2(420f, 480f);
        protected Bill mouseoverBill;
        protected Building_WorkTable SelTable => (Building_WorkTable)SelThing;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITab_Bills()
        {
            size = WinSize;
            labelKey = "TabBills";
        }

        /// <summary>
        /// Only lists bill labels; RimWorld's tab also offers adding bills and editing each bill.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void FillTab()
        {
            Rect rect = new Rect(0f, 0f, WinSize.x, WinSize.y).ContractedBy(10f);
            float y = rect.y;
            foreach (Bill bill in SelTable.billStack)
            {
                Widgets.Label(new Rect(rect.x, y, rect.width, 24f), bill.LabelCap);
                y += 24f;
            }
        }
    }
}
