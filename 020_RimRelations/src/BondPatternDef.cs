/*
 * Describes a bond pattern as inclusive lower and upper bounds on each of the seven scores of a
 * BondProfile, and tests whether a profile falls inside all of them. Matches is a single chain of
 * conjunctions, so one score outside its range rejects the whole pattern.
 */
using RimWorld;
using Verse;

namespace RimRelations
{
    public class BondPatternDef : Def
    {
        public int priority = 0;

        /// <summary>
        /// Bounds default to the extremes of float, so a bound left unset places no limit on that
        /// score.
        /// </summary>
        public float personalOpinionMin = float.MinValue;
        public float personalOpinionMax = float.MaxValue;
        public float professionalRespectMin = float.MinValue;
        public float professionalRespectMax = float.MaxValue;
        public float trustMin = float.MinValue;
        public float trustMax = float.MaxValue;
        public float rivalryMin = float.MinValue;
        public float rivalryMax = float.MaxValue;
        public float hiddenResentmentMin = float.MinValue;
        public float hiddenResentmentMax = float.MaxValue;
        public float secretAdmirationMin = float.MinValue;
        public float secretAdmirationMax = float.MaxValue;
        public float protectionMin = float.MinValue;
        public float protectionMax = float.MaxValue;

        public bool Matches(BondProfile profile)
        {
            // Both ends are inclusive: with trustMin 20 and trustMax 50, a trust of exactly 50
            // still matches.
            return profile.PersonalOpinion >= this.personalOpinionMin && profile.PersonalOpinion <= this.personalOpinionMax
                && profile.ProfessionalRespect >= this.professionalRespectMin && profile.ProfessionalRespect <= this.professionalRespectMax
                && profile.Trust >= this.trustMin && profile.Trust <= this.trustMax
                && profile.Rivalry >= this.rivalryMin && profile.Rivalry <= this.rivalryMax
                && profile.HiddenResentment >= this.hiddenResentmentMin && profile.HiddenResentment <= this.hiddenResentmentMax
                && profile.SecretAdmiration >= this.secretAdmirationMin && profile.SecretAdmiration <= this.secretAdmirationMax
                && profile.Protection >= this.protectionMin && profile.Protection <= this.protectionMax;
        }
    }
}
