// Stand-in for the ImprovedWorkbenches mod (Resources, Main, ExtendedBillDataStorage, BillCopyPaste): copying, pasting and linking bills.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace ImprovedWorkbenches
{
    [StaticConstructorOnStartup]
    public static class Resources
    {
        public static Texture2D BestStockpile = ContentFinder<Texture2D>.Get("ImprovedWorkbenches/BestStockpile");
        public static Texture2D DropOnFloor = ContentFinder<Texture2D>.Get("ImprovedWorkbenches/DropOnFloor");
        public static Texture2D BreakLink = ContentFinder<Texture2D>.Get("ImprovedWorkbenches/BreakLink");
        public static Texture2D Link = ContentFinder<Texture2D>.Get("ImprovedWorkbenches/Link");
    }

    public class Main
    {
        internal static Main Instance { get; } = new Main();
        public BillCopyPaste BillCopyPasteHandler = new BillCopyPaste();
        private readonly ExtendedBillDataStorage storage = new ExtendedBillDataStorage();
        public ExtendedBillDataStorage GetExtendedBillDataStorage() => storage;
    }

    /// <summary>Sets of linked bills: a change to one applies to the others.</summary>
    public class ExtendedBillDataStorage
    {
        private readonly List<HashSet<Bill_Production>> linkSets = new List<HashSet<Bill_Production>>();
        public bool IsLinkedBill(Bill_Production bill) => linkSets.Any(s => s.Contains(bill));
        public void RemoveBillFromLinkSets(Bill_Production bill)
        {
            foreach (HashSet<Bill_Production> set in linkSets) set.Remove(bill);
            linkSets.RemoveAll(s => s.Count < 2);
        }
        public void LinkBills(Bill_Production source, Bill_Production target)
        {
            HashSet<Bill_Production> set = linkSets.FirstOrDefault(s => s.Contains(source));
            if (set == null) linkSets.Add(set = new HashSet<Bill_Production> { source });
            set.Add(target);
        }
    }

    /// <summary>The clipboard: bills copied from a bill row or a whole bench, pasted as new bills or as settings.</summary>
    public class BillCopyPaste
    {
        private List<Bill_Production> _copiedBills = new List<Bill_Production>();

        public void DoCopy(Bill_Production bill) => _copiedBills = new List<Bill_Production> { bill };
        public void DoCopy(Building_WorkTable workTable) => _copiedBills = workTable.billStack.Bills.OfType<Bill_Production>().ToList();
        public bool CanPasteInto(Building_WorkTable workTable) => _copiedBills.Any(b => workTable.def.AllRecipes.Contains(b.recipe));
        public bool CanPasteInto(Bill_Production bill) => _copiedBills.Count == 1 && _copiedBills[0] != bill && _copiedBills[0].recipe == bill.recipe;

        public void DoPasteInto(Building_WorkTable workTable, bool link)
        {
            foreach (Bill_Production source in _copiedBills.Where(b => workTable.def.AllRecipes.Contains(b.recipe)).ToList())
            {
                Bill_Production bill = (Bill_Production)source.recipe.MakeNewBill(source.precept);
                CopySettings(source, bill);
                workTable.billStack.AddBill(bill);
                if (link) Main.Instance.GetExtendedBillDataStorage().LinkBills(source, bill);
            }
        }

        public void DoPasteInto(Bill_Production bill) => CopySettings(_copiedBills[0], bill);

        private static void CopySettings(Bill_Production from, Bill_Production to)
        {
            to.repeatMode = from.repeatMode;
            to.repeatCount = from.repeatCount;
            to.targetCount = from.targetCount;
            to.suspended = from.suspended;
        }
    }
}
