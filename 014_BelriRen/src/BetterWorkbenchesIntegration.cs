/*
 * Loads the external workbench assembly by reflection and exposes its bill-linking and copy-paste
 * features through plain static wrappers. PostPatch runs first: when the assembly is missing it
 * clears ModIntegration.BetterWorkbenchesActive and returns, otherwise it caches four icon
 * textures, the Main singleton and two MethodInfo objects in static fields. Each wrapper then
 * fetches the storage object or the BillCopyPasteHandler from the cached Main instance on every
 * call, so it sees the handler's current state. Wrappers that change bills (unlinking and pasting)
 * set TabBillsDrawer.shouldRefreshFilter so the bills tab rebuilds its filtered list.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Verse;
using RimWorld;
using UnityEngine.SocialPlatforms;


namespace BelriRen {
    /// <summary>
    /// Static fields hold reflection results looked up once by PostPatch and reused by every
    /// wrapper; all of them stay unset when the assembly is not found, so the wrappers depend on
    /// PostPatch having succeeded.
    /// </summary>
    [StaticConstructorOnStartup]
    public class BetterWorkbenchesIntegration
    {
        /// <summary>
        /// Stays null until PostPatch finds the assembly; also passed to Utils as the assembly to
        /// search on each wrapper call.
        /// </summary>
        public static Assembly? BWAssembly = null;
        /// <summary>
        /// Each icon ends up as either the texture read from the assembly's Resources type or
        /// BaseContent.BadTex, never null after a successful PostPatch.
        /// </summary>
        public static Texture2D IconBestStockpile;
        public static Texture2D IconDropOnFloor;
        public static Texture2D IconBreakLink;
        public static Texture2D IconLink;
        /// <summary>
        /// Target object for GetExtendedBillDataStorageMI and the owner of the BillCopyPasteHandler
        /// member read by the copy-paste wrappers.
        /// </summary>
        public static object? MainInstance;
        public static MethodInfo? GetExtendedBillDataStorageMI;
        public static MethodInfo? IsLinkedBillMI;

        public static void PostPatch()
        {
            BWAssembly = ModIntegration.TryGetExternalAssembly("falconne.bwm", "ImprovedWorkbenches");
            // On a missing assembly the flag is cleared and every later field is left unassigned.
            if(BWAssembly == null){
                ModIntegration.BetterWorkbenchesActive = false;
                return;
            }

            var ResourcesClass = "ImprovedWorkbenches.Resources";
            // The ?. makes a missing field yield null instead of throwing; these are static
            // fields, so GetValue takes null as its target, and ?? swaps a null result for BadTex.
            IconBestStockpile = (Texture2D)Utils.ReflectField(BWAssembly, ResourcesClass, "BestStockpile", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? Verse.BaseContent.BadTex;
            IconDropOnFloor = (Texture2D)Utils.ReflectField(BWAssembly, ResourcesClass, "DropOnFloor", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? Verse.BaseContent.BadTex;
            IconBreakLink = (Texture2D)Utils.ReflectField(BWAssembly, ResourcesClass, "BreakLink", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? Verse.BaseContent.BadTex;
            IconLink = (Texture2D)Utils.ReflectField(BWAssembly, ResourcesClass, "Link", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? Verse.BaseContent.BadTex;

            var MainClass = "ImprovedWorkbenches.Main"; 
            // Instance is a static non-public property; its value is captured here once and reused
            // by every wrapper below.
            MainInstance = Utils.ReflectPropertyValue<object>(BWAssembly, MainClass, "Instance", BindingFlags.Static | BindingFlags.NonPublic);
            GetExtendedBillDataStorageMI = Utils.ReflectMethod(BWAssembly, MainClass, "GetExtendedBillDataStorage", null, BindingFlags.Public | BindingFlags.Instance);

            var ExtendedBillDataStorageClass = "ImprovedWorkbenches.ExtendedBillDataStorage";
            IsLinkedBillMI = Utils.ReflectMethod(BWAssembly, ExtendedBillDataStorageClass, "IsLinkedBill", null, BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// Fetches the storage object on each call; a null storage counts as not linked, otherwise
        /// the boxed bool from IsLinkedBill is unboxed.
        /// </summary>
        public static bool IsLinkedBill(Bill_Production bill)
        {
            var storage = GetExtendedBillDataStorageMI.Invoke(MainInstance, null);
            return storage != null && (bool)IsLinkedBillMI.Invoke(storage, new object[] {bill});
        }
        
        /// <summary>
        /// Does nothing, not even the refresh flag, when the storage object is null.
        /// </summary>
        public static void RemoveBillFromLinkSets(Bill_Production bill)
        {
            var bwStorge = GetExtendedBillDataStorageMI.Invoke(MainInstance, null);
            if (bwStorge != null){
                Utils.InvokeMethod(BWAssembly, "ImprovedWorkbenches.ExtendedBillDataStorage", "RemoveBillFromLinkSets", bwStorge, new object[] {bill}, BindingFlags.Public | BindingFlags.Instance);
                TabBillsDrawer.shouldRefreshFilter = true;
            }
        }

        /// <summary>
        /// A missing copy-paste handler means nothing can be pasted, so it returns false rather
        /// than throwing.
        /// </summary>
        public static bool CanPasteInto(Bill_Production bill)
        {
            var _BillCopyPasteHandler = Utils.ReflectValue<object>(BWAssembly, "ImprovedWorkbenches.Main", "BillCopyPasteHandler", MainInstance, BindingFlags.Public | BindingFlags.Instance);
            if (_BillCopyPasteHandler == null){return false;}
            return (bool)Utils.InvokeMethod(BWAssembly, "ImprovedWorkbenches.BillCopyPaste", "CanPasteInto", _BillCopyPasteHandler, new object[] {bill}, BindingFlags.Public | BindingFlags.Instance);
        }

        public static bool CanPasteInto(Building_WorkTable workTable)
        {
            var _BillCopyPasteHandler = Utils.ReflectValue<object>(BWAssembly, "ImprovedWorkbenches.Main", "BillCopyPasteHandler", MainInstance, BindingFlags.Public | BindingFlags.Instance);
            if (_BillCopyPasteHandler == null){return false;}
            return (bool)Utils.InvokeMethod(BWAssembly, "ImprovedWorkbenches.BillCopyPaste", "CanPasteInto", _BillCopyPasteHandler, new object[] {workTable}, BindingFlags.Public | BindingFlags.Instance);
        }
        
        /// <summary>
        /// Reads the private _copiedBills list; NullOrEmpty treats a null list as empty, so both a
        /// null handler and a null list give false.
        /// </summary>
        public static bool IsClipboardNonEmpty()
        {
            var _BillCopyPasteHandler = Utils.ReflectValue<object>(BWAssembly, "ImprovedWorkbenches.Main", "BillCopyPasteHandler", MainInstance, BindingFlags.Public | BindingFlags.Instance);
            if (_BillCopyPasteHandler == null){return false;}
            return !((List<Bill_Production>?)Utils.ReflectValue<List<Bill_Production>?>(BWAssembly, "ImprovedWorkbenches.BillCopyPaste", "_copiedBills", _BillCopyPasteHandler, BindingFlags.NonPublic | BindingFlags.Instance)).NullOrEmpty();
        }
        
        /// <summary>
        /// The link flag is passed straight through to the handler's DoPasteInto alongside the work
        /// table.
        /// </summary>
        public static void DoPasteInto(Building_WorkTable workTable, bool link)
        {
            var _BillCopyPasteHandler = Utils.ReflectValue<object>(BWAssembly, "ImprovedWorkbenches.Main", "BillCopyPasteHandler", MainInstance, BindingFlags.Public | BindingFlags.Instance);
            if (_BillCopyPasteHandler != null){
                Utils.InvokeMethod(BWAssembly, "ImprovedWorkbenches.BillCopyPaste", "DoPasteInto", _BillCopyPasteHandler, new object[] {workTable, link}, BindingFlags.Public | BindingFlags.Instance);
                TabBillsDrawer.shouldRefreshFilter = true;
            }
        }

        public static void DoPasteInto(Bill_Production bill)
        {
            var _BillCopyPasteHandler = Utils.ReflectValue<object>(BWAssembly, "ImprovedWorkbenches.Main", "BillCopyPasteHandler", MainInstance, BindingFlags.Public | BindingFlags.Instance);
            if (_BillCopyPasteHandler != null){
                Utils.InvokeMethod(BWAssembly, "ImprovedWorkbenches.BillCopyPaste", "DoPasteInto", _BillCopyPasteHandler, new object[] {bill}, BindingFlags.Public | BindingFlags.Instance);
                TabBillsDrawer.shouldRefreshFilter = true;
            }
        }

        /// <summary>
        /// Unlike the paste and unlink wrappers, copying leaves shouldRefreshFilter untouched.
        /// </summary>
        public static void DoCopy(Bill_Production bill)
        {
            var _BillCopyPasteHandler = Utils.ReflectValue<object>(BWAssembly, "ImprovedWorkbenches.Main", "BillCopyPasteHandler", MainInstance, BindingFlags.Public | BindingFlags.Instance);
            if (_BillCopyPasteHandler != null){
                Utils.InvokeMethod(BWAssembly, "ImprovedWorkbenches.BillCopyPaste", "DoCopy", _BillCopyPasteHandler, new object[] {bill}, BindingFlags.Public | BindingFlags.Instance);
            }
        }

        public static void DoCopy(Building_WorkTable workTable)
        {
            var _BillCopyPasteHandler = Utils.ReflectValue<object>(BWAssembly, "ImprovedWorkbenches.Main", "BillCopyPasteHandler", MainInstance, BindingFlags.Public | BindingFlags.Instance);
            if (_BillCopyPasteHandler != null){
                Utils.InvokeMethod(BWAssembly, "ImprovedWorkbenches.BillCopyPaste", "DoCopy", _BillCopyPasteHandler, new object[] {workTable}, BindingFlags.Public | BindingFlags.Instance);
            }
        }


    }
}
