/*
 * Reads personality trait values from an external personality component through reflection and
 * turns them into a conversation multiplier and baseline bonuses for a pair of pawns. The
 * component types and the cached-component getter are resolved by name once, when the class is
 * first used. If they are absent, every public method returns its neutral value: 1 for the factor
 * and 0 for the bonuses. Each trait read goes from pawn to component (GetComp), then to
 * personality tracker, then to the tracker's GetPersonality(string), and 50 is used at any step
 * that fails. The bonuses subtract an offset so that traits all at 50 give exactly 0, then scale
 * and clamp the result.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;
using Verse;

namespace RimRelations
{
    public static class RimPsycheCompatUtility
    {
        private static readonly Type CompPsycheType = AccessTools.TypeByName("Maux36.RimPsyche.CompPsyche");
        private static readonly Type CacheManagerType = AccessTools.TypeByName("Maux36.RimPsyche.PsycheCacheManager");
        /// <summary>
        /// Null when the cache manager type is missing or lacks GetCompPsycheCached. GetComp then
        /// returns null for every pawn, so every public method falls back to its neutral value.
        /// </summary>
        private static readonly MethodInfo GetCompMethod = CacheManagerType == null
            ? null
            : AccessTools.Method(CacheManagerType, "GetCompPsycheCached");

        /// <summary>
        /// A missing component on either pawn gives exactly 1. A non-negative opinionSum averages
        /// three warm traits and a negative one averages two abrasive traits. Example for the
        /// positive branch, with pair-averaged trust 80, cooperation 70 and compassion 60: 210 /
        /// 300 * 0.25 = 0.175, giving 1.075. With all traits at 50 the result is 1.025.
        /// </summary>
        public static float PersonalityFactor(Pawn first, Pawn second, float opinionSum)
        {
            var firstComp = GetComp(first);
            var secondComp = GetComp(second);
            if (firstComp == null || secondComp == null)
            {
                return 1f;
            }

            // A sum of exactly zero takes this positive branch.
            if (opinionSum >= 0f)
            {
                var trust = AveragePersonality(firstComp, secondComp, "Rimpsyche_Trust");
                var cooperation = AveragePersonality(firstComp, secondComp, "Rimpsyche_Cooperation");
                var compassion = AveragePersonality(firstComp, secondComp, "Rimpsyche_Compassion");
                return 0.9f + ((trust + cooperation + compassion) / 300f * 0.25f);
            }

            // With tension 70 and competitiveness 90: 160 / 200 * 0.25 = 0.2, giving 1.1.
            var tension = AveragePersonality(firstComp, secondComp, "Rimpsyche_Tension");
            var competitiveness = AveragePersonality(firstComp, secondComp, "Rimpsyche_Competitiveness");
            return 0.9f + ((tension + competitiveness) / 200f * 0.25f);
        }

        /// <summary>
        /// Example with pair-averaged trust 80, cooperation 70, loyalty 60 and tension 30: (210 -
        /// 30 - 100) * 0.08 = 6.4, which is under the cap of 7. All traits at 50 cancel to 0.
        /// </summary>
        public static float TrustBaselineBonus(Pawn first, Pawn second)
        {
            if (!HasPersonality(first, second))
            {
                return 0f;
            }

            // Each AveragePersonality call here looks up both components again through GetComp
            // instead of reusing the ones HasPersonality found.
            var trust = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Trust");
            var cooperation = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Cooperation");
            var loyalty = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Loyalty");
            var tension = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Tension");
            return Mathf.Clamp((trust + cooperation + loyalty - tension - 100f) * 0.08f, -5f, 7f);
        }

        /// <summary>
        /// The offset of 150 is three times the neutral 50, so a pair at 50 scores 0. Discipline,
        /// diligence and ambition at 90 give 120 * 0.06 = 7.2, which is clamped to 6.
        /// </summary>
        public static float RespectBaselineBonus(Pawn first, Pawn second)
        {
            if (!HasPersonality(first, second))
            {
                return 0f;
            }

            var discipline = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Discipline");
            var diligence = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Diligence");
            var ambition = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Ambition");
            return Mathf.Clamp((discipline + diligence + ambition - 150f) * 0.06f, -4f, 6f);
        }

        /// <summary>
        /// Stability counts against rivalry. All traits at 50 give 50 + 50 - 50 - 50 = 0.
        /// </summary>
        public static float RivalryBaselineBonus(Pawn first, Pawn second)
        {
            if (!HasPersonality(first, second))
            {
                return 0f;
            }

            var competitiveness = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Competitiveness");
            var tension = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Tension");
            var stability = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Stability");
            return Mathf.Clamp((competitiveness + tension - stability - 50f) * 0.07f, -3f, 7f);
        }

        /// <summary>
        /// Trust lowers resentment. Tension 80, self-interest 70 and trust 20 give (80 + 70 - 20 -
        /// 50) * 0.06 = 4.8.
        /// </summary>
        public static float ResentmentBaselineBonus(Pawn first, Pawn second)
        {
            if (!HasPersonality(first, second))
            {
                return 0f;
            }

            var tension = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Tension");
            var selfInterest = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_SelfInterest");
            var trust = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Trust");
            return Mathf.Clamp((tension + selfInterest - trust - 50f) * 0.06f, -3f, 6f);
        }

        /// <summary>
        /// The clamp holds the floor at -3, even though three traits at 0 would compute (0 - 150) *
        /// 0.05 = -7.5.
        /// </summary>
        public static float AdmirationBaselineBonus(Pawn first, Pawn second)
        {
            if (!HasPersonality(first, second))
            {
                return 0f;
            }

            var compassion = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Compassion");
            var confidence = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Confidence");
            var loyalty = AveragePersonality(GetComp(first), GetComp(second), "Rimpsyche_Loyalty");
            return Mathf.Clamp((compassion + confidence + loyalty - 150f) * 0.05f, -3f, 5f);
        }

        /// <summary>
        /// This bonus is directional. Both pawns must have a component, but only the protector's
        /// own traits are read, without averaging, so swapping the arguments can change the result.
        /// </summary>
        public static float ProtectionBaselineBonus(Pawn protector, Pawn dependent)
        {
            if (!HasPersonality(protector, dependent))
            {
                return 0f;
            }

            var compassion = GetPersonality(GetComp(protector), "Rimpsyche_Compassion");
            var loyalty = GetPersonality(GetComp(protector), "Rimpsyche_Loyalty");
            var bravery = GetPersonality(GetComp(protector), "Rimpsyche_Bravery");
            return Mathf.Clamp((compassion + loyalty + bravery - 150f) * 0.08f, -4f, 8f);
        }

        private static bool HasPersonality(Pawn first, Pawn second)
        {
            return GetComp(first) != null && GetComp(second) != null;
        }

        /// <summary>
        /// Calls the static getter with the pawn as its only argument. It returns null for a null
        /// pawn, for a missing getter, or for any exception from the reflective call, including one
        /// thrown inside the getter.
        /// </summary>
        private static object GetComp(Pawn pawn)
        {
            if (pawn == null || GetCompMethod == null)
            {
                return null;
            }

            try
            {
                return GetCompMethod.Invoke(null, new object[] { pawn });
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This is a plain mean, and an unreadable pawn counts as 50. For example, 90 and an
        /// unreadable value average to 70.
        /// </summary>
        private static float AveragePersonality(object firstComp, object secondComp, string personalityDefName)
        {
            return (GetPersonality(firstComp, personalityDefName) + GetPersonality(secondComp, personalityDefName)) * 0.5f;
        }

        /// <summary>
        /// Returns the neutral 50 when the component or tracker is missing, when the tracker has no
        /// GetPersonality(string), when the call throws, or when the result is not a boxed float.
        /// </summary>
        private static float GetPersonality(object comp, string personalityDefName)
        {
            if (comp == null)
            {
                return 50f;
            }

            var tracker = GetPersonalityTracker(comp);
            if (tracker == null)
            {
                return 50f;
            }

            try
            {
                // The method is looked up on the tracker's runtime type on every call.
                var method = AccessTools.Method(tracker.GetType(), "GetPersonality", new[] { typeof(string) });
                if (method == null)
                {
                    return 50f;
                }

                var value = method.Invoke(tracker, new object[] { personalityDefName });
                return value is float ? (float)value : 50f;
            }
            catch
            {
                return 50f;
            }
        }

        /// <summary>
        /// Prefers a non-null field named personality. When that field is absent or null, it calls
        /// the Personality property getter by its compiled name. Any reflection exception yields
        /// null.
        /// </summary>
        private static object GetPersonalityTracker(object comp)
        {
            try
            {
                var field = AccessTools.Field(comp.GetType(), "personality");
                if (field != null)
                {
                    var value = field.GetValue(comp);
                    if (value != null)
                    {
                        return value;
                    }
                }

                var property = AccessTools.Method(comp.GetType(), "get_Personality");
                return property == null ? null : property.Invoke(comp, null);
            }
            catch
            {
                return null;
            }
        }
    }
}
