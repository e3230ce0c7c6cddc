/*
 * At startup, creates one Harmony instance and installs every patch through
 * BelriRenPatchInstaller. The bench save postfix always goes in first. The BelriRen patches follow
 * only if all six BelriRen types resolve by name; otherwise a single warning is logged and they
 * are skipped. Each target method is looked up with AccessTools and applied through PatchIfFound,
 * which skips a method that cannot be found, so a missing member loses only its own patch. The
 * patch classes named here supply the prefix, postfix and transpiler bodies.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using BelriRenExpansion.BelriRen;
using BelriRenExpansion.Storage;

namespace BelriRenExpansion.Patches;

[StaticConstructorOnStartup]
internal static class BelriRenExpansionHarmony
{
    /// <summary>
    /// Harmony groups patches by this id, so it must stay unique among the loaded mods.
    /// </summary>
    private const string HarmonyId = "Telletix.BelriRenExpansion";

    static BelriRenExpansionHarmony()
    {
        // Runs once, when RimWorld calls the static constructors marked
        // StaticConstructorOnStartup.
        BelriRenPatchInstaller.Install(new Harmony(HarmonyId));
    }
}

internal static class BelriRenPatchInstaller
{
    /// <summary>
    /// Key for Log.WarningOnce, so the missing-types warning is logged only once for this key.
    /// </summary>
    private const int MissingBelriRenWarningId = 92641034;

    public static void Install(Harmony harmony)
    {
        // The core save patch is applied before the BelriRen check. Per-bench hidden state
        // keeps saving even when that mod is absent.
        PatchCoreGame(harmony);

        if (!BelriRenTargets.TryResolve(out BelriRenTargets targets))
        {
            Log.WarningOnce(
                "[BelriRen - Expansion] BelriRen types were not available during startup; BelriRen integration patches were skipped.",
                MissingBelriRenWarningId);
            return;
        }

        PatchBelriRen(harmony, targets);
    }

    /// <summary>
    /// Hooks Building_WorkTable.ExposeData with a postfix, so each bench saves and loads its own
    /// hidden list alongside its other data.
    /// </summary>
    private static void PatchCoreGame(Harmony harmony)
    {
        PatchIfFound(
            harmony,
            AccessTools.Method(typeof(Building_WorkTable), "ExposeData"),
            postfix: AccessTools.Method(typeof(WorkTableExposeDataPatch), nameof(WorkTableExposeDataPatch.Postfix)));
    }

    private static void PatchBelriRen(Harmony harmony, BelriRenTargets targets)
    {
        PatchBillTabLifecycle(harmony, targets);
        PatchWorkbenchButtons(harmony, targets);
        PatchRecipeList(harmony, targets);
        PatchRecipeRows(harmony, targets);
        PatchRecipeDetails(harmony, targets);
    }

    private static void PatchBillTabLifecycle(Harmony harmony, BelriRenTargets targets)
    {
        // Patches BelriRen's own Harmony prefix methods. These postfixes therefore run right
        // after that mod's patch logic, not after the game method.
        PatchIfFound(
            harmony,
            AccessTools.Method(targets.ITabBillsConstructorPatch, "Prefix"),
            postfix: AccessTools.Method(typeof(BelriRenConstructorPatch), nameof(BelriRenConstructorPatch.Postfix)));

        // Gets both a prefix and a postfix, so this mod's code runs before and after BelriRen's
        // FillTab prefix logic.
        PatchIfFound(
            harmony,
            AccessTools.Method(targets.ITabBillsFillTabPatch, "Prefix"),
            postfix: AccessTools.Method(typeof(BelriRenFillTabPatch), nameof(BelriRenFillTabPatch.Postfix)),
            prefix: AccessTools.Method(typeof(BelriRenFillTabPatch), nameof(BelriRenFillTabPatch.Prefix)));
    }

    private static void PatchWorkbenchButtons(Harmony harmony, BelriRenTargets targets)
    {
        // The parameter types select the DoExtraQueuedBillButtons overload that takes a bill,
        // three floats and a colour. If no overload matches, the lookup returns null and the patch
        // is skipped.
        PatchIfFound(
            harmony,
            AccessTools.Method(
                targets.TabBillsDrawer,
                "DoExtraQueuedBillButtons",
                new[] { typeof(Bill_Production), typeof(float), typeof(float), typeof(float), typeof(UnityEngine.Color) }),
            postfix: AccessTools.Method(typeof(BetterWorkbenchesBillButtonsPatch), nameof(BetterWorkbenchesBillButtonsPatch.Postfix)));

        // Gets a transpiler, which rewrites the method's body, and also a postfix that runs after
        // the method returns.
        PatchIfFound(
            harmony,
            AccessTools.Method(targets.TabBillsDrawer, "DrawWorkbenchButtons"),
            postfix: AccessTools.Method(typeof(WorkbenchCopyAllTooltipPatch), nameof(WorkbenchCopyAllTooltipPatch.Postfix)),
            transpiler: AccessTools.Method(typeof(WorkbenchCopyAllTooltipPatch), nameof(WorkbenchCopyAllTooltipPatch.Transpiler)));
    }

    private static void PatchRecipeList(Harmony harmony, BelriRenTargets targets)
    {
        // BuildCategoryTree gets a prefix that runs before the tree is built, while RefreshTree
        // gets a postfix that runs after the refresh.
        PatchIfFound(
            harmony,
            AccessTools.Method(targets.CategoryTreeBuilder, "BuildCategoryTree"),
            prefix: AccessTools.Method(typeof(CategoryTreeBuilderBuildCategoryTreePatch), nameof(CategoryTreeBuilderBuildCategoryTreePatch.Prefix)));

        PatchIfFound(
            harmony,
            AccessTools.Method(targets.CategoryTreeBuilder, "RefreshTree"),
            postfix: AccessTools.Method(typeof(CategoryTreeBuilderRefreshTreePatch), nameof(CategoryTreeBuilderRefreshTreePatch.Postfix)));

        // The list parameter type is built at runtime in BelriRenTargets, because RecipeHolder is
        // known here only by name.
        PatchIfFound(
            harmony,
            AccessTools.Method(
                targets.TabBillsDrawer,
                "DrawRecipeList",
                new[] { targets.RecipeHolderList, typeof(float), typeof(float), typeof(float) }),
            prefix: AccessTools.Method(typeof(RecipeFilteringPatch), nameof(RecipeFilteringPatch.Prefix)));

        // DrawLeftPart is patched twice, each time with a different transpiler, and both end up
        // applied to the same method.
        PatchIfFound(
            harmony,
            AccessTools.Method(
                targets.TabBillsDrawer,
                "DrawLeftPart",
                new[] { typeof(UnityEngine.Rect), typeof(Building_WorkTable) }),
            transpiler: AccessTools.Method(typeof(TabBillsDrawerDrawLeftPartSortPatch), nameof(TabBillsDrawerDrawLeftPartSortPatch.Transpiler)));

        PatchIfFound(
            harmony,
            AccessTools.Method(
                targets.TabBillsDrawer,
                "DrawLeftPart",
                new[] { typeof(UnityEngine.Rect), typeof(Building_WorkTable) }),
            transpiler: AccessTools.Method(typeof(TabBillsDrawerTopBarPatch), nameof(TabBillsDrawerTopBarPatch.Transpiler)));
    }

    private static void PatchRecipeRows(Harmony harmony, BelriRenTargets targets)
    {
        // The full and compact preview methods take the same parameters, and each gets its own
        // prefix and postfix from a separate patch class.
        PatchIfFound(
            harmony,
            AccessTools.Method(
                targets.TabBillsDrawer,
                "DrawRecipePreview",
                new[] { typeof(UnityEngine.Rect), targets.RecipeHolder, typeof(bool) }),
            prefix: AccessTools.Method(typeof(DrawRecipePreviewPatch), nameof(DrawRecipePreviewPatch.Prefix)),
            postfix: AccessTools.Method(typeof(DrawRecipePreviewPatch), nameof(DrawRecipePreviewPatch.Postfix)));

        PatchIfFound(
            harmony,
            AccessTools.Method(
                targets.TabBillsDrawer,
                "DrawRecipePreviewCompact",
                new[] { typeof(UnityEngine.Rect), targets.RecipeHolder, typeof(bool) }),
            prefix: AccessTools.Method(typeof(DrawRecipePreviewCompactPatch), nameof(DrawRecipePreviewCompactPatch.Prefix)),
            postfix: AccessTools.Method(typeof(DrawRecipePreviewCompactPatch), nameof(DrawRecipePreviewCompactPatch.Postfix)),
            transpiler: AccessTools.Method(typeof(DrawRecipePreviewCompactPatch), nameof(DrawRecipePreviewCompactPatch.Transpiler)));
    }

    private static void PatchRecipeDetails(Harmony harmony, BelriRenTargets targets)
    {
        // A postfix only, so it runs after BelriRen's own DrawIngredients has finished.
        PatchIfFound(
            harmony,
            AccessTools.Method(
                targets.TabBillsDrawer,
                "DrawIngredients",
                new[] { typeof(UnityEngine.Rect), targets.RecipeSelection }),
            postfix: AccessTools.Method(typeof(DrawIngredientsMissingSlashesPatch), nameof(DrawIngredientsMissingSlashesPatch.Postfix)));
    }

    /// <summary>
    /// Applies whichever of prefix, postfix and transpiler were given. A null original returns
    /// silently, and each null patch method is passed on as null, so Harmony leaves that kind of
    /// patch out.
    /// </summary>
    private static void PatchIfFound(
        Harmony harmony,
        MethodBase original,
        MethodInfo prefix = null,
        MethodInfo postfix = null,
        MethodInfo transpiler = null)
    {
        if (original == null)
        {
            return;
        }

        harmony.Patch(
            original,
            prefix: prefix == null ? null : new HarmonyMethod(prefix),
            postfix: postfix == null ? null : new HarmonyMethod(postfix),
            transpiler: transpiler == null ? null : new HarmonyMethod(transpiler));
    }

    /// <summary>
    /// Holds the BelriRen types found by name at startup, so the installer can look up their
    /// methods by reflection.
    /// </summary>
    private sealed class BelriRenTargets
    {
        private BelriRenTargets(
            Type tabBillsDrawer,
            Type recipeHolder,
            Type recipeSelection,
            Type constructorPatch,
            Type fillTabPatch,
            Type categoryTreeBuilder)
        {
            TabBillsDrawer = tabBillsDrawer;
            RecipeHolder = recipeHolder;
            RecipeSelection = recipeSelection;
            ITabBillsConstructorPatch = constructorPatch;
            ITabBillsFillTabPatch = fillTabPatch;
            CategoryTreeBuilder = categoryTreeBuilder;
            // Builds List<RecipeHolder> so the DrawRecipeList overload can be matched by its exact
            // parameter types.
            RecipeHolderList = typeof(System.Collections.Generic.List<>).MakeGenericType(recipeHolder);
        }

        public Type TabBillsDrawer { get; }
        public Type RecipeHolder { get; }
        public Type RecipeSelection { get; }
        public Type RecipeHolderList { get; }
        public Type ITabBillsConstructorPatch { get; }
        public Type ITabBillsFillTabPatch { get; }
        public Type CategoryTreeBuilder { get; }

        /// <summary>
        /// All-or-nothing: if any of the six names fails to resolve, targets is null and the result
        /// is false, so no BelriRen patch is attempted with a partial set of types.
        /// </summary>
        public static bool TryResolve(out BelriRenTargets targets)
        {
            Type tabBillsDrawer = AccessTools.TypeByName("BelriRen.TabBillsDrawer");
            Type recipeHolder = AccessTools.TypeByName("BelriRen.RecipeHolder");
            Type recipeSelection = AccessTools.TypeByName("BelriRen.RecipeSelection");
            Type constructorPatch = AccessTools.TypeByName("BelriRen.ITab_Bills_Constructor_Patch");
            Type fillTabPatch = AccessTools.TypeByName("BelriRen.ITab_Bills_FillTab_Patch");
            Type categoryTreeBuilder = AccessTools.TypeByName("BelriRen.CategoryTreeBuilder");

            if (tabBillsDrawer == null
                || recipeHolder == null
                || recipeSelection == null
                || constructorPatch == null
                || fillTabPatch == null
                || categoryTreeBuilder == null)
            {
                targets = null;
                return false;
            }

            targets = new BelriRenTargets(
                tabBillsDrawer,
                recipeHolder,
                recipeSelection,
                constructorPatch,
                fillTabPatch,
                categoryTreeBuilder);
            return true;
        }
    }
}

internal static class WorkTableExposeDataPatch
{
    /// <summary>
    /// Runs after every call to a bench's ExposeData, in every scribe mode;
    /// HiddenRecipeStore.ExposeData checks the mode itself.
    /// </summary>
    public static void Postfix(Building_WorkTable __instance)
    {
        HiddenRecipeStore.ExposeData(__instance);
    }
}
