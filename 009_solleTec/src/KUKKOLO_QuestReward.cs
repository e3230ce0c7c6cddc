/*
 * Goodwill reward shown with the faction's label, its tinted icon, a tooltip and an info card on
 * click. Every text reads faction.def.label, so the faction and its def must be set.
 */
using RimWorld;
using System.Collections.Generic;
using static Verse.GenUI;
using Verse;
using UnityEngine;

namespace solleTec;

public class KUKKOLO_QuestReward : Reward_Goodwill
{
    public override string GetDescription(RewardsGeneratorParams parms)
    {
        return "KUKKOLO_DuressRequestReward_Description".Translate(this.faction.def.label);
    }

    public override IEnumerable<AnonymousStackElement> StackElements
    {
        get
        {
            yield return QuestPartUtility.GetStandardRewardStackElement("KUKKOLO_DuressRequestReward_label".Translate(faction.def.label), delegate (Rect r)
            {
                GUI.color = faction.Color;
                GUI.DrawTexture(r, faction.def.FactionIcon);
                // The GUI color is reset so later drawing is not tinted.
                GUI.color = Color.white;
            }, () => "KUKKOLO_DuressRequestReward_Tip".Translate(this.faction.def.label), () => Find.WindowStack.Add(new Dialog_InfoCard(faction)));
        }
    }

}
