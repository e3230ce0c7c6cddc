/*
 * Lays out a weapon's Combat Extended ammo types as a grid of diamond buttons in a recipe
 * selection panel, and opens an action menu when one is clicked. The constructor pairs each ammo
 * def with whether its recipe is learned. Draw centers each row, marks the entry equal to
 * selection.ammo and advances the shared Y cursor. Clicking a button opens a float menu whose
 * options can set selection.ammo, show an info card, find the item on the map or queue crafting
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Verse.Sound;
namespace BelriRen;

public class StatRecordCEAmmo : StatCache.StatRecord
{
    public static readonly int AmmoPerRow = 6;
    /// <summary>
    /// Each pair is an ammo def and its recipe-learned flag, captured when the record is built.
    /// </summary>
    public List<(ThingDef, bool)> AmmoDefs = new List<(ThingDef, bool)>();

    /// <summary>
    /// AmmoDefs stays empty when the weapon has no ammo defs, so Draw can read AmmoDefs.Count without
    /// a check.
    /// </summary>
    public StatRecordCEAmmo(ThingDef weapon) 
    {
        List<ThingDef> ammoDefs = CombatExtendedIntegration.GetAmmoDefs(weapon);
        if(ammoDefs != null)
        {
            AmmoDefs = ammoDefs.Select(x=> (x, Utils.IsRecipeLearned(x))).ToList();
        }
    }

    public override void Draw(RecipeSelection selection, Rect initialRect, ref float Y)
    {
        Y += 8f;
        // Ceiling division: 7 ammo at 6 per row gives (7+5)/6 = 2 rows, while 0 ammo gives 0 rows,
        // so nothing is drawn but Y still grows by 8 + 10.
        int AmmosRowNum = (this.AmmoDefs.Count + AmmoPerRow - 1) / AmmoPerRow;
        initialRect.height = AmmosRowNum * 45f;
        initialRect.y += Y;
        float radius = 35f;
        float diamond_size = 46;
        float diamond_size_downshift = 46;
        for (int row = 0; row < AmmosRowNum; row++)
        {
            // in a row, records are drawn here
            int drawCountInRow = Math.Min(AmmoPerRow, this.AmmoDefs.Count - row * AmmoPerRow);
            float rowAlignmentWidth = drawCountInRow * diamond_size;
            // Centers the row: width 400 with 2 buttons gives row width 92 and start x+154+23 =
            // x+177, so centers sit at x+177 and x+223, symmetric about x+200.
            float rowAlignmentXStart = initialRect.x + (initialRect.width - rowAlignmentWidth) / 2f + diamond_size / 2;
            for (int col = 0; col < drawCountInRow; col++)
            {
                int index = row * AmmoPerRow + col;
                if(index >= AmmoDefs.Count) 
                    break;
                
                GUI.color = Assets.ColorBG;
                Vector2 center = new Vector2(rowAlignmentXStart + col * diamond_size, initialRect.y + row * diamond_size_downshift + diamond_size_downshift / 2);
                Rect AmmosBtnRect = Assets.RectCentered(center.x, center.y, 36f);
                Color color = Mouse.IsOver(AmmosBtnRect) ? Assets.ColorBGHighlighted : Assets.ColorBG;
                // The outer diamond is 70 wide (radius*2) and lightens on hover; the selected ammo
                // gets an inner white diamond 52.5 wide.
                Assets.DrawDiamond(center, radius * 2, color);
                if(selection.ammo == AmmoDefs[index].Item1)
                {
                    Assets.DrawDiamond(center, radius * 3f / 4f * 2f, Color.white);
                }

                GUI.color = UnityEngine.Color.white;
                GUI.DrawTexture(AmmosBtnRect, AmmoDefs[index].Item1.uiIcon);
                
                if(AmmoDefs[index].Item2)
                {
                    GUI.color = Color.white;
                }
                else
                {
                    GUI.color = Assets.ColorBG;
                }
                if (Mouse.IsOver(AmmosBtnRect))
                {
                    TooltipHandler.TipRegion(AmmosBtnRect, AmmoDefs[index].Item1.LabelCap + "\n\n" + AmmoDefs[index].Item1.description);
                }
                if (Widgets.ButtonInvisible(AmmosBtnRect)) 
                {
                    // The menu captures this def and the same selection object, so a later choice
                    // edits the panel's shared selection.
                    OpenContextMenu(AmmoDefs[index].Item1, selection);
                }
            }
        }

        // Total Y advance is 8 + rows*45 + 10.
        Y += initialRect.height + 10f;

    }

    public void OpenContextMenu(ThingDef AmmoDef, RecipeSelection selection)
    {
        // start generating the menu
        List<FloatMenuOption> menuOptions = new List<FloatMenuOption>();
        menuOptions.Add(new FloatMenuOption("SelectThisAmmo".Translate(), delegate()
        {
            selection.ammo = AmmoDef;
            // Setting NeedRefresh marks the selection as changed along with the new ammo.
            selection.NeedRefresh = true;
        }, MenuOptionPriority.Default, null, null, 0f, null, null, true, 0));

        // 1: 看物品信息
        menuOptions.Add(new FloatMenuOption("OpenInfoDialog".Translate(), delegate()
        {
            Find.WindowStack.Add(new Dialog_InfoCard(AmmoDef));
        }, MenuOptionPriority.Default, null, null, 0f, null, null, true, 0));


        // 2: 搜索物品
        menuOptions.Add(new FloatMenuOption("FindOnMap".Translate(), delegate()
        {
            // find corresponding thing on map
            Thing closestThing = Utils.FindClosestOnMap(AmmoDef);

            if(closestThing != null)
            {
                CameraJumper.TryJumpAndSelect(closestThing);
            }
            else
            {
                // With no match on the map, the player gets a rejection message and a click sound
                // instead of a camera jump.
                Messages.Message("NoExistOnCurrentMap".Translate(), MessageTypeDefOf.RejectInput, false);
                SoundDefOf.Click.PlayOneShotOnCamera(null);
            }
        }, MenuOptionPriority.Default, null, null, 0f, null, null, true, 0));



        // 4: 合成该物品
        if (StatRequestWorker.ThingCraftableRecipe_any_slow(AmmoDef) == null) 
        {
            // A null action makes RimWorld show this option greyed out, so it stays visible but
            // can't be chosen when no craftable recipe is found.
            menuOptions.Add(new FloatMenuOption("CreateTaskOnAvailableWorkbench".Translate(), null, MenuOptionPriority.Default, null, null, 0f, null, null, true, 0));
        }
        else 
        {
            menuOptions.Add(new FloatMenuOption("CreateTaskOnAvailableWorkbench".Translate(), delegate()
            {
                // create tasks
                Utils.QueryCraft(AmmoDef);
            }, MenuOptionPriority.Default, null, null, 0f, null, null, true, 0));
        }
        // The list already holds four options by this point, so this check always passes.
        if (menuOptions.Any())
        {
            // Open the menu
            Find.WindowStack.Add(new FloatMenu(menuOptions));
        }
    }
    
}
