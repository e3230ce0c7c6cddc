/*
 * Implements a RimWorld hediff that turns its severity into tiers. The tier sets the label, the
 * description and the label color, and the label also shows 1 − severity as a percentage rounded
 * up. The setter first makes sure the pawn has an entry in LoserCatalog. It then picks the upper
 * clamp from two checks: whether the pawn accepted an ongoing duress quest, and whether its
 * catalog entry is flagged readyRecapture.
 */
using HarmonyLib;
using RimWorld;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace solleTec
{
    public class KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal : HediffWithComps
    {
        public override string LabelBase
        {
            get
            {
                if (severityInt >= 0.6f)
                {
                    // Worked example: severity 0.75 gives 1 − 0.75 = 0.25, shown as "(25%)". Max
                    // with 0 keeps the figure from going negative once severity passes 1.
                    return "KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal_major_LabelBase".Translate() + $"({Mathf.Ceil(Mathf.Max(1 - severityInt, 0) * 100)}%)";
                }
                else if (severityInt >= 0.2f)
                {
                    // Severities from 0.2 up to just under 0.6 use this key. Below 0.2 the def's
                    // own label is used, still with the percentage.
                    return "KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal_flawless_LabelBase".Translate() + $"({Mathf.Ceil(Mathf.Max(1 - severityInt, 0) * 100)}%)";
                }
                return base.LabelBase + $"({Mathf.Ceil(Mathf.Max(1 - severityInt, 0) * 100)}%)";
            }
        }

        public override string Description
        {
            get
            {
                if (severityInt >= 0.8f)
                {
                    // Each tier translates its key with pronoun arguments only when the pawn has a
                    // non-empty short name. Otherwise it falls back to the def's plain
                    // description. The major and moderate tiers pass two pronoun forms and the
                    // rest pass one.
                    if (pawn != null && pawn.Name != null && !pawn.Name.ToStringShort.NullOrEmpty())
                    {
                        return "KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal_extreme_description".Translate(Tool.GetpPersonalPronoun(pawn, 0, true));
                    }
                    return base.def.description;
                }
                else if (severityInt >= 0.6f)
                {
                    if (pawn != null && pawn.Name != null && !pawn.Name.ToStringShort.NullOrEmpty())
                    {
                        return "KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal_major_description".Translate(Tool.GetpPersonalPronoun(pawn, 0, true), Tool.GetpPersonalPronoun(pawn, 2, false));
                    }
                    return base.def.description;
                }
                else if (severityInt >= 0.4f)
                {
                    if (pawn != null && pawn.Name != null && !pawn.Name.ToStringShort.NullOrEmpty())
                    {
                        return "KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal_moderate_description".Translate(Tool.GetpPersonalPronoun(pawn, 0, true), Tool.GetpPersonalPronoun(pawn, 2, false));
                    }
                    return base.def.description;
                }
                else if (severityInt >= 0.2f)
                {
                    if (pawn != null && pawn.Name != null && !pawn.Name.ToStringShort.NullOrEmpty())
                    {
                        return "KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal_minor_description".Translate(Tool.GetpPersonalPronoun(pawn, 0, true));
                    }
                    return base.def.description;
                }
                else
                {
                    if (pawn != null && pawn.Name != null && !pawn.Name.ToStringShort.NullOrEmpty())
                    {
                        return "KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal_flawless_description".Translate(Tool.GetpPersonalPronoun(pawn, 0, true));
                    }
                    return base.def.description;
                }
            }
        }

        public override Color LabelColor
        {
            get
            {
                // The colors run from red (0.8 and up) through orange, green and pale yellow to
                // white below 0.2. The bands match the description tiers.
                if (severityInt >= 0.8f)
                {
                    return new Color(1f, 0f, 0f, 1f);
                }
                else if (severityInt >= 0.6f)
                {
                    return new Color(1f, 0.5f, 0f, 1f);
                }
                else if (severityInt >= 0.4f)
                {
                    return new Color(0f, 1f, 0f, 1f);
                }
                else if (severityInt >= 0.2f)
                {
                    return new Color(1f, 1f, 0.75f, 1f);
                }
                return new Color(1f, 1f, 1f, 1f);
            }
        }

        public override float Severity
        {
            get
            {
                return severityInt;
            }
            set
            {
                if (!LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber))
                {
                    Tool.Register(pawn);
                }
                bool acceptedDuress = false;
                // Every quest is scanned on each set. Only ongoing ones rooted in
                // "KUKKOLO_DuressRequest" are considered, and the loop stops at the first one this
                // pawn accepted.
                foreach (Quest quest in Find.QuestManager.QuestsListForReading.Where(x => x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing))
                {
                    if (quest != null && quest.AccepterPawn != null && quest.AccepterPawn == pawn)
                    {
                        acceptedDuress = true;
                        break;
                    }
                }
                if (acceptedDuress || LoserCatalog.loserDictionary[pawn.thingIDNumber].readyRecapture)
                {
                    // The raised ceiling never lowers the def's maximum. For example, a def max of
                    // 0.5 becomes 0.99, while a def max of 1.2 stays 1.2.
                    severityInt = Mathf.Clamp(value, base.def.minSeverity, Mathf.Max(base.def.maxSeverity, 0.99f));
                }
                else
                {
                    // Without the duress quest or the recapture flag, severity stays within the
                    // def's own bounds.
                    severityInt = Mathf.Clamp(value, base.def.minSeverity, base.def.maxSeverity);
                }
            }
        }
    }
}
