// Stand-in for the host game's quality (CompQuality, QualityUtility): a thing's quality and its label.
using Verse;

namespace RimWorld
{
    public partial class CompQuality : ThingComp
    {
        public QualityCategory Quality { get; set; } = QualityCategory.Normal;
        public void SetQuality(QualityCategory q, ArtGenerationContext? source) { Quality = q; }
    }

    public static partial class QualityUtility
    {
        public static QualityCategory GenerateQualityReward() => QualityCategory.Good;
        public static bool TryGetQuality(this Thing t, out QualityCategory qc)
        {
            CompQuality comp = t.TryGetComp<CompQuality>();
            qc = comp?.Quality ?? QualityCategory.Normal;
            return comp != null;
        }
        public static string GetLabel(this QualityCategory cat) => cat.ToString().ToLowerInvariant();
        /// <summary>The quality a pawn makes: one step per 4 levels of the skill, Awful at 0 up to Masterwork.</summary>
        public static QualityCategory GenerateQualityCreatedByPawn(Pawn pawn, SkillDef relevantSkill, bool consumeInspiration)
        {
            int level = pawn?.skills?.GetSkill(relevantSkill)?.Level ?? 0;
            return (QualityCategory)UnityEngine.Mathf.Clamp(level / 4, (int)QualityCategory.Awful, (int)QualityCategory.Masterwork);
        }
    }
}
