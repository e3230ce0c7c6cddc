/*
 * Draws a work table's bills tab. The left pane has a search field, the workbench buttons, the
 * recipe list in the top half and the bill queue below it. The right pane has one details column
 * per entry in Selections. All state is static and shared between frames: the table last drawn,
 * the sorted recipe list, the open selections, the locked selection and the scroll positions. A
 * click on a recipe row goes through SelectRecipe, and a click on a queue row goes through
 * SelectBill. Both rebuild Selections and put the locked selection back first. Adding a bill
 * targets LastSelTable, which DrawLeftPart sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRen;

/// <summary>
/// Draws the two-pane bills tab: the recipe list and bill queue on the left, one details column per
/// selected recipe on the right.
/// </summary>
public static class TabBillsDrawer
{
    /// <summary>
    /// The list order is the column order from left to right. When a recipe or bill is chosen, the
    /// locked selection, if any, is put back at index 0.
    /// </summary>
    public static List<RecipeSelection> Selections = new List<RecipeSelection>();
    /// <summary>
    /// DrawLeftPart sets this field. When the table changes, the selections are dropped and the
    /// recipes are rebuilt.
    /// </summary>
    public static Building_WorkTable LastSelTable;
    /// <summary>
    /// This selection is kept each time Selections is rebuilt. It is reset when its column is
    /// closed.
    /// </summary>
    public static RecipeSelection LockedSelection;
    /// <summary>
    /// Starts true so that the first draw builds the recipe list. Pasting or deleting bills sets it
    /// again.
    /// </summary>
    public static bool shouldRefreshFilter = true;

    public static float ExtraWideDetailsButtonWidth = 60f;
    public static float IngredientSizeIcon = 28f;
    public static float ButtonMakeWidth = 90f;

    /// <summary>
    /// One representative def per recipe ingredient, in the recipe's order, for the icons of a
    /// recipe row.
    /// </summary>
    public static Dictionary<RecipeDef, List<ThingDef>> SimpleIngredientCache = new Dictionary<RecipeDef, List<ThingDef>>();

    public static readonly float RowHeight = 32f;
    public static readonly float CompactRowHeight = 28f;
    public static readonly float QueueRowHeight = 28f;
    public static readonly float QueueButtonSize = 24f;
    public static readonly float WorkbenchButtonSize = 18f;

    /// <summary>
    /// Null until the first draw. After that it is rebuilt only when shouldRefreshFilter is set or
    /// the table changes.
    /// </summary>
    static List<RecipeHolder> availableRecipes;
    static string searchText = "";
    static float recipeListX;
    /// <summary>
    /// DrawLeftPart sets this to half the space below the search field, before DrawRecipeList reads
    /// it for the list's height.
    /// </summary>
    static float recipeListHeight;
    static Vector2 recipeScroll;
    static Vector2 queueScroll;
    /// <summary>
    /// A one-shot flag: the next DrawBillQueue uses it and then clears it.
    /// </summary>
    static bool scrollQueueToEnd;

    public static void DoAnimations()
    {
        // Each column's description height eases towards the measured height of its text at the
        // right pane's width minus 16, or towards 0 when there is no description.
        foreach (var sel in Selections)
            Assets.Animate(ref sel.AnimationDescrHeight, sel.SelectedRecipe?.description.NullOrEmpty() == false ? Text.CalcHeight(sel.SelectedRecipe.description, ITab_Bills_Constructor_Patch.rightPartWidth - 16f) : 0f);
    }

    public static void DrawLeftPart(Rect rect, Building_WorkTable table)
    {
        Rect searchRect = rect.TopPartPixels(24f);

        // A different table makes the old selections meaningless, so they are dropped and the
        // recipe list is rebuilt.
        if (LastSelTable != table)
        {
            LastSelTable = table;
            Selections.Clear();
            shouldRefreshFilter = true;
        }

        // The rebuild order matters: fetch and sort the recipes, clear and refill the category
        // cache from them, then refresh the category tree.
        if (shouldRefreshFilter || availableRecipes == null)
        {
            availableRecipes = Utils.GetAvailableRecipes(table);
            availableRecipes.Sort(CompareRecipes);
            CategoryUtils.ClearCache();
            CategoryUtils.CacheAllUniqueCategories(availableRecipes.Select(x => x.recipe).ToList());
            CategoryTreeBuilder.RefreshTree();
            shouldRefreshFilter = false;
        }

        // The toggle and the DEV button sit over the left pane while nothing is selected.
        if (Selections.Count == 0)
        {
            // The toggle and DEV button need 110 px of space.
            searchRect.width -= 110f;
        }

        var fieldRect = searchRect;
        // 24 px are kept for the "?" help label, even when that label is not shown.
        fieldRect.width -= 24f;
        searchText = Widgets.TextField(fieldRect, searchText);
        if (Settings.UseSpecialSymbolToFilterByCategory)
        {
            var helpRect = new Rect(fieldRect.xMax, searchRect.y, 24f, 24f);
            Widgets.Label(helpRect, "?");
            TooltipHandler.TipRegion(helpRect, FilterMappingHelper.HelpFilterString());
        }

        // The workbench buttons start 4 px right of the search field and 3 px down, which centres
        // 18 px buttons in the 24 px row.
        DrawWorkbenchButtons(table, searchRect.xMax + 4f, searchRect.y + 3f);

        var rest = new Rect(rect.x, searchRect.yMax + 4f, rect.width, rect.height - searchRect.height - 4f);
        recipeListX = rest.x;
        // The recipe list gets half the remaining height minus 4. The queue starts 8 px below it
        // and takes the rest. With 400 px left, the list is 196 px, and the queue starts at 204 px
        // and is 196 px tall.
        recipeListHeight = rest.height * 0.5f - 4f;
        // The filter runs on every frame against the cached list. An empty search passes the same
        // list through unchanged.
        DrawRecipeList(FilterRecipes(availableRecipes, searchText), rest.x, rest.y, rest.width);

        var queueRect = new Rect(rest.x, rest.y + recipeListHeight + 8f, rest.width, rest.height - recipeListHeight - 8f);
        DrawBillQueue(queueRect, table);
    }

    /// <summary>
    /// No product last, then by the label of the first category's parent (or the category itself),
    /// then by the product label.
    /// </summary>
    static int CompareRecipes(RecipeHolder a, RecipeHolder b)
    {
        // Recipes without a product come last, because false sorts before true. Two recipes
        // without a product compare equal.
        var pa = a.recipe.ProducedThingDef;
        var pb = b.recipe.ProducedThingDef;
        if (pa == null || pb == null)
            return (pa == null).CompareTo(pb == null);
        // Groups by the parent of the product's first category, or the category itself when it has
        // no parent. A missing category gives null, which string.Compare puts first.
        var ca = pa.thingCategories.NullOrEmpty() ? null : pa.thingCategories[0].parent ?? pa.thingCategories[0];
        var cb = pb.thingCategories.NullOrEmpty() ? null : pb.thingCategories[0].parent ?? pb.thingCategories[0];
        int c = string.Compare(ca?.label, cb?.label);
        // Products in the same group are ordered by label.
        return c != 0 ? c : string.Compare(pa.label, pb.label);
    }

    /// <summary>
    /// Plain words match the label; @category, %apparel layer and #mod match the product's tags.
    /// </summary>
    public static List<RecipeHolder> FilterRecipes(List<RecipeHolder> recipes, string filter)
    {
        // An empty filter returns the caller's list itself, not a copy.
        if (filter.NullOrEmpty())
            return recipes;
        var result = new List<RecipeHolder>();
        foreach (var holder in recipes)
        {
            var product = holder.recipe.ProducedThingDef;
            bool ok = true;
            // The filter is lowercased and split on spaces, and every word must match, so "steel
            // sword" needs both words in the label. A word starting with one of the three symbols
            // matches on what follows the symbol: the category prefix, the mapped apparel layer
            // prefix, or part of the mapped mod name. With the setting off, symbol words are
            // matched against the label like any other word.
            foreach (var word in filter.ToLower().Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (Settings.UseSpecialSymbolToFilterByCategory && word.StartsWith(FilterMappingHelper.CategorySymbol))
                    ok &= CategoryUtils.GetItemCategoryUni(product).Any(x => x.StartsWith(word.Substring(1)));
                else if (Settings.UseSpecialSymbolToFilterByCategory && word.StartsWith(FilterMappingHelper.ApparelSymbol))
                    ok &= product?.apparel != null && product.apparel.layers.Any(x => FilterMappingHelper.MapApparelLayer(x.LabelCap).StartsWith(word.Substring(1)));
                else if (Settings.UseSpecialSymbolToFilterByCategory && word.StartsWith(FilterMappingHelper.ModSymbol))
                    ok &= FilterMappingHelper.MapModName(holder.recipe.modContentPack).Contains(word.Substring(1));
                else
                    ok &= holder.label.ToLower().Contains(word);
            }
            // A recipe is kept only if no word failed.
            if (ok)
                result.Add(holder);
        }
        return result;
    }

    public static void DrawWorkbenchButtons(Building_WorkTable table, float x, float y)
    {
        // With Better Workbenches there is always a copy button. Link-paste and paste appear only
        // when the table can take the paste, and the buttons sit 20 px apart.
        if (ModIntegration.BetterWorkbenchesActive)
        {
            var copyRect = new Rect(x, y, WorkbenchButtonSize, WorkbenchButtonSize);
            if (Widgets.ButtonImage(copyRect, TexButton.Copy))
                BetterWorkbenchesIntegration.DoCopy(table);
            TooltipHandler.TipRegion(copyRect, "IW.CopyJustBillsTip".Translate());
            if (BetterWorkbenchesIntegration.CanPasteInto(table))
            {
                var linkRect = new Rect(x + 20f, y, WorkbenchButtonSize, WorkbenchButtonSize);
                if (Widgets.ButtonImage(linkRect, BetterWorkbenchesIntegration.IconLink))
                    BetterWorkbenchesIntegration.DoPasteInto(table, true);
                var pasteRect = new Rect(x + 40f, y, WorkbenchButtonSize, WorkbenchButtonSize);
                if (Widgets.ButtonImage(pasteRect, TexButton.Paste))
                    BetterWorkbenchesIntegration.DoPasteInto(table, false);
            }
        }
        else if (BillUtility.Clipboard != null)
        {
            // Without that integration, a lone paste button appears whenever the clipboard holds
            // bills.
            var pasteRect = new Rect(x, y, WorkbenchButtonSize, WorkbenchButtonSize);
            if (Widgets.ButtonImage(pasteRect, TexButton.Paste))
            {
                // Each pasted bill is made new from the copied bill's recipe and style, and is
                // added to the end of the stack.
                foreach (var bill in BillUtility.Clipboard)
                    table.billStack.AddBill(bill.recipe.MakeNewBill(bill.precept));
                // Marks the recipe list for a rebuild after the paste.
                shouldRefreshFilter = true;
            }
        }
    }

    public static void DrawRecipeList(List<RecipeHolder> recipes, float x, float y, float width)
    {
        var outRect = new Rect(x, y, width, recipeListHeight);
        var rows = new List<(RecipeHolder, CategoryTreeNode, int)>();
        // Mode 2 lists a category tree, mode 1 compact rows, and any other value full rows.
        if (Settings.RecipeListMode == 2)
            CollectTreeRows(CategoryTreeBuilder.GetCategoryTree(recipes), 0, rows);
        else
            rows.AddRange(recipes.Select(r => (r, (CategoryTreeNode)null, 0)));

        // Only mode 1 uses the shorter rows; the tree uses full-height rows.
        float rowHeight = Settings.RecipeListMode == 1 ? CompactRowHeight : RowHeight;
        // The content is one row height per row, and 16 px narrower than the pane.
        var viewRect = new Rect(0f, 0f, width - 16f, rows.Count * rowHeight);
        Widgets.BeginScrollView(outRect, ref recipeScroll, viewRect);
        float curY = 0f;
        foreach (var (holder, node, depth) in rows)
        {
            // Each level of depth indents the row by 12 px.
            var rowRect = new Rect(depth * 12f, curY, viewRect.width - depth * 12f, rowHeight);
            if (node != null)
            {
                // A category row shows "+" when collapsed and "-" when expanded. Clicking it flips
                // the state, and the rows are gathered again on the next frame.
                Widgets.Label(rowRect, (node.Expanded ? "- " : "+ ") + node.categoryDef.LabelCap);
                if (Widgets.ButtonInvisible(rowRect))
                    node.Expanded = !node.Expanded;
            }
            else
            {
                // A row is highlighted when some selection shows exactly this recipe with this
                // same style.
                bool selected = Selections.Any(s => s.SelectedExaclyRecipe && s.SelectedRecipe == holder.recipe && s.style == holder.style);
                if (Settings.RecipeListMode == 1)
                    DrawRecipePreviewCompact(rowRect, holder, selected);
                else
                    DrawRecipePreview(rowRect, holder, selected);
            }
            curY += rowHeight;
        }
        Widgets.EndScrollView();
    }

    static void CollectTreeRows(CategoryTreeNode node, int depth, List<(RecipeHolder, CategoryTreeNode, int)> rows)
    {
        // Child categories come first, ordered by label. A collapsed child adds only its own
        // header row.
        foreach (var child in node.Children.Values.OrderBy(c => c.categoryDef.label))
        {
            rows.Add((null, child, depth));
            if (child.Expanded)
                CollectTreeRows(child, depth + 1, rows);
        }
        // The recipes directly under a node follow its child categories, at the same depth.
        foreach (var recipe in node.Recipes)
            rows.Add((recipe, null, depth));
    }

    public static void DrawRecipePreview(Rect recipePreviewRect, RecipeHolder data, bool selected)
    {
        if (selected)
            Widgets.DrawHighlightSelected(recipePreviewRect);
        else
            Widgets.DrawHighlightIfMouseover(recipePreviewRect);
        // The icon is a square inset 4 px inside the row.
        var iconRect = new Rect(recipePreviewRect.x + 4f, recipePreviewRect.y + 4f, recipePreviewRect.height - 8f, recipePreviewRect.height - 8f);
        DrawRecipeIcon(iconRect, data);
        var labelRect = new Rect(iconRect.xMax + 8f, recipePreviewRect.y, recipePreviewRect.xMax - iconRect.xMax - 8f, recipePreviewRect.height);
        // The anchor is set back to UpperLeft so that later labels are not vertically centred.
        Text.Anchor = TextAnchor.MiddleLeft;
        Widgets.Label(labelRect, data.label);
        Text.Anchor = TextAnchor.UpperLeft;
        if (!data.recipe.description.NullOrEmpty())
            TooltipHandler.TipRegion(recipePreviewRect, data.recipe.description);
        // The whole row is one invisible button, so a click anywhere selects the recipe.
        if (Widgets.ButtonInvisible(recipePreviewRect))
            ClickRecipe(data);
    }

    /// <summary>
    /// The compact row: icon, label and, with the preview on, the ingredient icons right to left
    /// along the label's bottom edge.
    /// </summary>
    public static void DrawRecipePreviewCompact(Rect recipePreviewRect, RecipeHolder data, bool selected)
    {
        if (selected)
            Widgets.DrawHighlightSelected(recipePreviewRect);
        else
            Widgets.DrawHighlightIfMouseover(recipePreviewRect);
        // The label starts after the 24 px icon and an 8 px gap, and is then inset 4 px on every
        // side.
        var infoRect = recipePreviewRect.ContractedBy(4f);
        var labelRect = recipePreviewRect;
        labelRect.xMin = infoRect.xMin + 24f + 8f;
        labelRect = labelRect.ContractedBy(4f);
        Text.Font = GameFont.Small;
        var labelHeight = Text.CalcHeight(data.label, labelRect.width) + 2f;
        // The info area is at least 28 px tall, or taller when the label wraps.
        infoRect.height = Mathf.Max(labelHeight + 4f, 28f);
        labelRect.yMax = infoRect.yMax - 4f;
        DrawRecipeIcon(new Rect(infoRect.x, infoRect.y, 24f, 24f), data);
        Widgets.Label(labelRect, data.label);

        if (Settings.PreviewRecipeIngredients)
        {
            // Representative ingredient defs are worked out once per recipe and reused on later
            // frames.
            if (!SimpleIngredientCache.TryGetValue(data.recipe, out var icons))
            {
                // A fixed ingredient shows its own def. Any other ingredient shows the first def
                // its filter allows, or null.
                icons = data.recipe.ingredients.Select(i => i.IsFixedIngredient ? i.FixedIngredient : i.filter.AllowedThingDefs.FirstOrDefault()).ToList();
                SimpleIngredientCache[data.recipe] = icons;
            }
            // Icons are placed right to left from the label's right edge, 22 px apart. The first
            // sits at right - 24, the second at right - 46.
            float right = labelRect.xMax;
            float xOffset = 20f + 4f;
            for (int i = 0; i < icons.Count; i++)
            {
                var iconRect = new Rect(right - xOffset, labelRect.yMax - 20f - 4f, 20f, 20f);
                // A null entry draws nothing but still takes up its slot.
                if (icons[i] != null)
                    Widgets.ThingIcon(iconRect, icons[i]);
                xOffset += 20f + 2f;
            }
        }
        if (Widgets.ButtonInvisible(recipePreviewRect))
            ClickRecipe(data);
    }

    /// <summary>
    /// A recipe without a product gets a stock icon.
    /// </summary>
    static void DrawRecipeIcon(Rect rect, RecipeHolder data)
    {
        var product = data.recipe.ProducedThingDef;
        if (product != null)
            Widgets.ThingIcon(rect, product);
        else
            GUI.DrawTexture(rect, Assets.NoIconRecipe);
    }

    static void ClickRecipe(RecipeHolder data)
    {
        SelectRecipe(data.recipe, data.style);
        SoundDefOf.Click.PlayOneShotOnCamera();
    }

    /// <summary>
    /// Replaces the unlocked selection with the recipe; the locked one stays first. With
    /// compareWithPrevious the recipe is shown once more with the previous material, beside the
    /// current selection, so both can be compared.
    /// </summary>
    public static RecipeSelection SelectRecipe(RecipeDef recipe, Precept_ThingStyle style, bool compareWithPrevious = false, ThingDef prevMaterial = null)
    {
        // The new selection is tied to the table last drawn.
        var selection = new RecipeSelection { SelectedRecipe = recipe, style = style, workTable = LastSelTable };
        if (compareWithPrevious)
        {
            // The current last column is kept, so the comparison shows the recipe with the
            // previous material beside it.
            var current = Selections.LastOrDefault();
            selection.DoCache(prevMaterial);
            // In this mode the list holds only the new selection and the previous last one. A
            // locked selection stays only if it was that last one.
            Selections.Clear();
            Selections.Add(selection);
            if (current != null)
                Selections.Add(current);
            return selection;
        }
        // A plain selection starts with no material.
        selection.DoCache(null);
        // The idea button glows once when the recipe has a product and at least one ingredient
        // that can vary. DrawSelection then clears the flag.
        selection.ShouldShowGlowIdea = recipe.ProducedThingDef != null && recipe.ingredients.Any(x => !x.IsFixedIngredient);
        Selections.Clear();
        // The locked selection goes back in first, so it stays the left-hand column.
        if (LockedSelection != null)
            Selections.Add(LockedSelection);
        Selections.Add(selection);
        return selection;
    }

    /// <summary>
    /// Shows the bill's recipe with the bill's material; null clears the selection.
    /// </summary>
    public static void SelectBill(Bill bill, bool playSound = false)
    {
        Selections.Clear();
        if (LockedSelection != null)
            Selections.Add(LockedSelection);
        // A null bill leaves only the locked selection.
        if (bill == null)
            return;
        var selection = new RecipeSelection { SelectedRecipe = bill.recipe, SelectedBill = bill, style = bill.precept, workTable = LastSelTable };
        // The stats are built for the material the bill is already limited to, if any.
        selection.DoCache(GetMaterialFromBill(bill));
        Selections.Add(selection);
        if (playSound)
            SoundDefOf.Click.PlayOneShotOnCamera();
    }

    /// <summary>
    /// The material the bill is limited to: the one def of its free ingredients that it still
    /// allows, or null.
    /// </summary>
    public static ThingDef GetMaterialFromBill(Bill bill)
    {
        if (bill?.ingredientFilter == null)
            return null;
        // Gathers the distinct defs that the recipe's variable ingredients allow and that the
        // bill's own filter still allows.
        var allowed = bill.recipe.ingredients.Where(i => !i.IsFixedIngredient).SelectMany(i => i.filter.AllowedThingDefs).Distinct().Where(bill.ingredientFilter.Allows).ToList();
        // Exactly one def counts as the bill's material. If a recipe allows steel and plasteel and
        // the bill allows only steel, the result is steel. None or several gives null.
        return allowed.Count == 1 ? allowed[0] : null;
    }

    public static void SetMaterialToBill(RecipeSelection selection, RecipeDef recipe, Bill bill)
    {
        if (bill?.ingredientFilter == null)
            return;
        // Each def named by the recipe's variable ingredients is allowed if it is the selection's
        // material, or allowed for all when there is no material. Defs outside those filters are
        // left alone.
        foreach (var ing in recipe.ingredients.Where(i => !i.IsFixedIngredient))
            foreach (var def in ing.filter.AllowedThingDefs)
                bill.ingredientFilter.SetAllow(def, selection.material == null || def == selection.material);
    }

    /// <summary>
    /// Adds a bill of the selection to the table last drawn, limited to the selection's material.
    /// </summary>
    public static bool TryAddBillToQueue(RecipeSelection selection)
    {
        // There is nothing to add without a drawn table or a selected recipe.
        if (LastSelTable == null || selection?.SelectedRecipe == null)
            return false;
        int before = LastSelTable.billStack.Count;
        // The bill is sized by the first product's count, or 1 when the recipe has no products.
        Utils.TryAddBillToQueue(LastSelTable, selection.SelectedRecipe, selection.SelectedRecipe.products.Count > 0 ? selection.SelectedRecipe.products[0].count : 1, LastSelTable.Map);
        // Success is read from a change in the bill count rather than from the call itself.
        if (LastSelTable.billStack.Count == before)
            return false;
        // The last bill in the stack is taken to be the one just added.
        var bill = LastSelTable.billStack.Bills.Last();
        bill.precept = selection.style;
        // Without a material the new bill keeps the ingredient filter it was created with.
        if (selection.material != null)
            SetMaterialToBill(selection, selection.SelectedRecipe, bill);
        return true;
    }

    public static void DoAutomaticScrollDecision(bool billAdded)
    {
        // Only sets the flag. The next DrawBillQueue does the scrolling.
        if (billAdded && Settings.EnableScrollUpWhenBillAdded)
            scrollQueueToEnd = true;
    }

    static void DrawBillQueue(Rect rect, Building_WorkTable table)
    {
        var bills = table.billStack.Bills;
        // The content is one 28 px row per bill.
        var viewRect = new Rect(0f, 0f, rect.width - 16f, bills.Count * QueueRowHeight);
        if (scrollQueueToEnd)
        {
            // Scrolls so the last row is at the bottom. With 10 bills (280 px) and a 196 px view
            // the offset is 84. A short queue stays at 0.
            queueScroll.y = Mathf.Max(0f, viewRect.height - rect.height);
            scrollQueueToEnd = false;
        }
        Widgets.BeginScrollView(rect, ref queueScroll, viewRect);
        for (int i = 0; i < bills.Count; i++)
        {
            // Drawing stops after a deletion, because the bill list has just changed.
            if (DrawQueuedBill(new Rect(0f, i * QueueRowHeight, viewRect.width, QueueRowHeight), bills[i], table))
                break;
        }
        Widgets.EndScrollView();
    }

    /// <summary>
    /// One queue row; returns true when the bill was deleted, so the caller stops drawing the
    /// changed list.
    /// </summary>
    static bool DrawQueuedBill(Rect row, Bill bill, Building_WorkTable table)
    {
        // A row is highlighted when any column shows this bill.
        bool selected = Selections.Any(s => s.SelectedBill == bill);
        if (selected)
            Widgets.DrawHighlightSelected(row);
        // Only set when the mouse is over a row. Nothing here clears it.
        if (Mouse.IsOver(row))
            ITab_Bills_FillTab_Patch.HoveredBill = bill;

        float size = QueueButtonSize;
        // A suspended bill's label and buttons are drawn grey.
        var baseColor = bill.suspended ? Color.gray : Color.white;
        float x = row.x;
        if (Settings.ExtraWideQueue)
        {
            // The extra wide layout adds a details button on the left. It opens the config dialog
            // only for production bills.
            if (Widgets.ButtonText(new Rect(x, row.y + 2f, ExtraWideDetailsButtonWidth, size), "Details".Translate()) && bill is Bill_Production detailsBill)
                Find.WindowStack.Add(new Dialog_BillConfig(detailsBill, table.Position));
            x += ExtraWideDetailsButtonWidth + 4f;
        }

        var material = GetMaterialFromBill(bill);
        // With auto naming, a bill limited to one material gets that material in brackets, and
        // production bills also get their repeat info, e.g. "Make longsword (Steel) 3x".
        string label = Settings.EnableAutoNaming && material != null ? $"{bill.LabelCap} ({material.LabelCap})" : bill.LabelCap;
        if (bill is Bill_Production prod)
            label += " " + RepeatInfo(prod);
        // The delete button sits at the right edge. The settings button is one slot to its left,
        // and the extra buttons are further left still.
        float deleteX = row.xMax - size;
        var labelRect = new Rect(x, row.y, deleteX - x, row.height);
        GUI.color = baseColor;
        Widgets.Label(labelRect, label);
        GUI.color = Color.white;

        // When no one can run the bill, the tooltip names the missing things by label.
        var (canRun, missing) = BillValidator.CanAnyOneExecuteBill(bill, table.Map);
        if (!canRun)
            TooltipHandler.TipRegion(labelRect, "BillCannotRun".Translate() + (missing.NullOrEmpty() ? "" : ": " + string.Join(", ", missing.Select(m => m.label))));

        if (Widgets.ButtonText(new Rect(deleteX, row.y + 2f, size, size), "X"))
        {
            // Deleting drops the bill from any column showing it, marks the recipe list for a
            // rebuild, and makes the caller stop drawing.
            table.billStack.Delete(bill);
            if (selected)
                SelectBill(null);
            shouldRefreshFilter = true;
            return true;
        }
        // The settings button opens the config dialog only for production bills.
        if (Widgets.ButtonImage(new Rect(deleteX - (size + 4f), row.y + 2f, size, size), Assets.ButtonSettings, baseColor) && bill is Bill_Production configBill)
            Find.WindowStack.Add(new Dialog_BillConfig(configBill, table.Position));
        if (bill is Bill_Production production)
            DoExtraQueuedBillButtons(production, deleteX, row.y + 2f, size, baseColor);

        // The label's button comes after the other buttons, and selecting a bill this way plays
        // the click sound.
        if (Widgets.ButtonInvisible(labelRect))
            SelectBill(bill, true);
        return false;
    }

    static string RepeatInfo(Bill_Production bill)
    {
        // A repeat count shows as "5x".
        if (bill.repeatMode == BillRepeatModeDefOf.RepeatCount)
            return bill.repeatCount + "x";
        // A target count shows the map's current count against the target, e.g. "12/20". A recipe
        // with no product shows nothing.
        if (bill.repeatMode == BillRepeatModeDefOf.TargetCount)
            return bill.recipe.ProducedThingDef == null ? "" : $"{bill.Map?.resourceCounter?.GetCount(bill.recipe.ProducedThingDef) ?? 0}/{bill.targetCount}";
        // Any other mode shows "∞" or the translated word, depending on the setting.
        return Settings.ReplaceInfinityTextToSymbol ? "∞" : "Forever".Translate();
    }

    /// <summary>
    /// The buttons of a production bill's row left of the delete and settings buttons: the broken
    /// link of a linked bill, then the classic suspend button.
    /// </summary>
    public static void DoExtraQueuedBillButtons(Bill_Production billprod, float xMax, float y, float size, Color baseColor)
    {
        // Starts two slots (size + 4 each) left of the delete button, just past the settings
        // button. With size 24, the first extra button is at xMax - 56.
        float offset = 2f * (size + 4f);
        if (ModIntegration.BetterWorkbenchesActive && BetterWorkbenchesIntegration.IsLinkedBill(billprod))
        {
            if (Widgets.ButtonImage(new Rect(xMax - offset, y, size, size), BetterWorkbenchesIntegration.IconBreakLink, baseColor))
                BetterWorkbenchesIntegration.RemoveBillFromLinkSets(billprod);
            // A shown break-link button pushes the suspend button one more slot to the left.
            offset += size + 4f;
        }
        if (Settings.EnableClassicSuspendButton)
        {
            // The icon shows the action the click will take: play when suspended, pause otherwise.
            // Clicking flips the bill's suspended flag directly.
            if (Widgets.ButtonImage(new Rect(xMax - offset, y, size, size), billprod.suspended ? Assets.ButtonPlay : Assets.ButtonPause, baseColor))
                billprod.suspended = !billprod.suspended;
        }
    }

    public static void DrawRightPart(Rect rect, Building_WorkTable table)
    {
        // Columns are rightPartWidth apart and start 24 px down. Drawing stops once a column is
        // closed, since Selections has changed.
        for (int i = 0; i < Selections.Count; i++)
        {
            // The columns start below the tab's own top-right buttons (toggle, settings).
            var column = new Rect(rect.x + 8f + i * ITab_Bills_Constructor_Patch.rightPartWidth, rect.y + 24f, ITab_Bills_Constructor_Patch.rightPartWidth - 8f, rect.height - 24f);
            if (DrawSelection(column, Selections[i]))
                break;
        }
    }

    /// <summary>
    /// One details column; returns true when the selection was closed.
    /// </summary>
    static bool DrawSelection(Rect rect, RecipeSelection selection)
    {
        // The stat rows are rebuilt lazily, for the selection's current material, on the first
        // draw after a change.
        if (selection.NeedRefresh)
        {
            selection.RefreshStatCache(selection.material);
            selection.NeedRefresh = false;
        }
        Widgets.DrawMenuSection(rect);
        var inner = rect.ContractedBy(4f);

        var header = new Rect(inner.x, inner.y, inner.width, 28f);
        var product = selection.SelectedRecipe.ProducedThingDef;
        if (product != null)
            Widgets.ThingIcon(new Rect(header.x, header.y, 28f, 28f), product, selection.GetMaterialForIcon());
        // The title prefers the bill's label and leaves room on the right for three 28 px buttons.
        Widgets.Label(new Rect(header.x + 32f, header.y, header.width - 32f - 3 * 28f, 28f), selection.SelectedBill?.LabelCap ?? selection.SelectedRecipe.LabelCap);

        var closeRect = new Rect(header.xMax - 24f, header.y, 24f, 24f);
        if (Widgets.ButtonText(closeRect, "X"))
        {
            // Closing the locked column also clears the lock.
            Selections.Remove(selection);
            if (LockedSelection == selection)
                LockedSelection = null;
            return true;
        }
        var lockRect = new Rect(closeRect.x - 28f, header.y, 24f, 24f);
        if (Widgets.ButtonImage(lockRect, LockedSelection == selection ? Assets.LockedTex : Assets.UnlockedTex))
        {
            // Clicking toggles the lock on this column. Locking it replaces any other locked
            // column.
            LockedSelection = LockedSelection == selection ? null : selection;
            SoundDefOf.Tick_High.PlayOneShotOnCamera();
        }
        if (product != null)
        {
            var ideaRect = new Rect(lockRect.x - 28f, header.y, 24f, 24f);
            // The glow plays only once per selection, because the flag is cleared right after.
            if (selection.ShouldShowGlowIdea)
            {
                GlowDrawer.PlayAt(GUIUtility.GUIToScreenPoint(ideaRect.center));
                selection.ShouldShowGlowIdea = false;
            }
            if (Widgets.ButtonImage(ideaRect, Assets.Idea))
                selection.OpenIdeaMenu();
        }

        float y = header.yMax + 4f;
        // The description is shown only once its animated height is above 1 px, so it slides open
        // from nothing.
        if (selection.AnimationDescrHeight > 1f)
        {
            Widgets.Label(new Rect(inner.x, y, inner.width, selection.AnimationDescrHeight), selection.SelectedRecipe.description);
            y += selection.AnimationDescrHeight + 4f;
        }

        // The ingredients area is two icon rows tall plus 8 px.
        var ingredientsRect = new Rect(inner.x, y, inner.width, 2f * IngredientSizeIcon + 8f);
        DrawIngredients(ingredientsRect, selection);
        y = ingredientsRect.yMax + 4f;
        Widgets.Label(new Rect(inner.x, y, inner.width, 22f), "IngredientsCost".Translate(Assets.PrettyFormatValue(selection.IngredientsSummaryCost)));
        y += 26f;

        if (selection.statCache != null)
        {
            // statY starts at 0 inside the stats area, and each row's Draw adds its own height.
            float statY = 0f;
            var statsRect = new Rect(inner.x, y, inner.width, inner.yMax - y);
            foreach (var stat in selection.statCache.AllStats)
                stat.Draw(selection, statsRect, ref statY);
        }
        return false;
    }

    /// <summary>
    /// The ingredient icons with their counts after an "Ingredients:" label, wrapping before the
    /// make button; an ingredient with several options cycles through them.
    /// </summary>
    public static void DrawIngredients(Rect initialRect, RecipeSelection selection)
    {
        var mainRect = initialRect.ContractedBy(4f);
        string label = "Ingredients".Translate() + ":";
        var labelSize = Text.CalcSize(label);
        Widgets.Label(new Rect(mainRect.x, mainRect.y, labelSize.x, labelSize.y), label);

        // The make button appears for an exact recipe (add a bill) and for a production bill (copy
        // it).
        bool showMake = selection.SelectedExaclyRecipe || selection.SelectedBill is Bill_Production;
        float rightEdge = showMake ? mainRect.xMax - ButtonMakeWidth : mainRect.xMax;
        // x of the first icon's centre: after the label, a 10 px gap and half an icon.
        float firstX = mainRect.x + labelSize.x + 10f + IngredientSizeIcon / 2f;
        float currentX = firstX;
        float rowOffset = 0f;
        foreach (var bake in selection.IngredientsCache)
        {
            // Ingredients with no options are skipped.
            if (bake?.Batch == null || bake.Batch.Count == 0)
                continue;
            // Ingredients with several options cycle to the next option every 100 frames. At frame
            // 260, round(2.6) = 3, and with two options that shows option 1.
            var (count, tc, def) = bake.Batch[Mathf.RoundToInt(Time.frameCount / 100f) % bake.Batch.Count];
            float countLabelWidth = Text.CalcSize($"x{count}").x + 5f;
            // When the icon and its count would cross the right edge minus 4, the next icon wraps
            // back to the first x, one icon height lower.
            if (currentX + IngredientSizeIcon / 2f + 4f + countLabelWidth >= rightEdge - 4f)
            {
                currentX = firstX;
                rowOffset += IngredientSizeIcon;
            }
            var iconRect = Assets.RectCentered(currentX, mainRect.y + labelSize.y / 2f + rowOffset, IngredientSizeIcon);
            GUI.color = tc.Color;
            GUI.DrawTexture(iconRect, tc.Texture);
            GUI.color = Color.white;
            if (!bake.tip.NullOrEmpty())
                TooltipHandler.TipRegion(iconRect, bake.tip);
            if (Widgets.ButtonInvisible(iconRect))
                selection.OpenIngredientMenu(def, count, false);
            var countRect = new Rect(iconRect.xMax + 4f, mainRect.y + rowOffset, countLabelWidth, mainRect.height);
            Widgets.Label(countRect, $"x{count}");
            // Moves on by the width from the icon's left edge to the count's right edge.
            currentX += countRect.xMax - iconRect.xMin;
        }

        if (showMake)
        {
            var makeRect = new Rect(mainRect.xMax - ButtonMakeWidth, mainRect.y, ButtonMakeWidth, 30f);
            if (selection.SelectedExaclyRecipe)
            {
                // The sound plays only when a bill was actually added.
                if (Widgets.ButtonText(makeRect, "AddBill".Translate()) && TryAddBillToQueue(selection))
                    SoundDefOf.Tick_High.PlayOneShotOnCamera();
            }
            else if (Widgets.ButtonText(makeRect, "CopyBill".Translate()))
            {
                var table = LastSelTable;
                // index + 1 aims at the slot just after the copied bill. If the bill is no longer
                // in the stack, IndexOf gives -1 and the position passed is 0.
                int index = table.billStack.Bills.IndexOf(selection.SelectedBill);
                // The add is passed in as a callback, together with that position.
                Utils.InsertBillBizarre(table, () => TryAddBillToQueue(selection), index + 1);
                SoundDefOf.Tick_High.PlayOneShotOnCamera();
            }
        }
    }

    /// <summary>
    /// One ingredient of a selection: each option with its count, icon and def.
    /// </summary>
    public class IngredientBake
    {
        /// <summary>
        /// Each entry is one option: its count, its icon with tint, and its def. DrawIngredients
        /// shows one option at a time.
        /// </summary>
        public List<(int, TextureAndColor, ThingDef)> Batch = new List<(int, TextureAndColor, ThingDef)>();
        public string tip;

        public IngredientBake() { }

        /// <summary>
        /// Starts with one option and uses the summary as the icon's tooltip.
        /// </summary>
        public IngredientBake(int count, string summary, TextureAndColor tc, ThingDef def)
        {
            Add(count, tc, def);
            tip = summary;
        }

        public void Add(int count, TextureAndColor tc, ThingDef def)
        {
            Batch.Add((count, tc, def));
        }
    }
}
