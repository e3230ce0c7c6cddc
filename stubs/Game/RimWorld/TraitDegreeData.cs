// Stand-in for the host game's TraitDegreeData: one degree of a trait.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class TraitDegreeData
    {
        public string label;
        public string description;
        public int degree;
        public float commonality = 1f;
        public List<StatModifier> statOffsets;
        public List<StatModifier> statFactors;
        public List<MentalStateDef> theOnlyAllowedMentalBreaks;
        public List<InspirationDef> mentalBreakInspirationGainSet;
        public List<MeditationFocusDef> allowedMeditationFocusTypes;
        public List<SkillGain> skillGains;
        public float socialFightChanceFactor = 1f;
        public float marketValueFactorOffset;
        public float randomDiseaseMtbDays;
        public float hungerRateFactor = 1f;
        public string LabelCap => label.CapitalizeFirst();
    }

    public partial class SkillGain
    {
        public SkillDef skill;
        public int amount;
    }
}
