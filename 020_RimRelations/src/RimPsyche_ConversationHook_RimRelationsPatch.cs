/*
 * Hooks an external conversation step so that each conversation is also recorded as a relationship
 * event. TryPatch attaches Postfix with Harmony only when the target type and method resolve by
 * name, and does nothing otherwise.
 */
using HarmonyLib;
using Verse;

namespace RimRelations
{
    public static class RimPsyche_ConversationHook_RimRelationsPatch
    {
        public static void TryPatch(Harmony harmony)
        {
            var workerType = AccessTools.TypeByName("Maux36.RimPsyche.InteractionWorker_StartConversation");
            if (workerType == null)
            {
                return;
            }

            var original = AccessTools.Method(workerType, "InteractionHook");
            var postfix = AccessTools.Method(typeof(RimPsyche_ConversationHook_RimRelationsPatch), nameof(Postfix));
            if (original == null || postfix == null)
            {
                return;
            }

            harmony.Patch(original, postfix: new HarmonyMethod(postfix));
        }

        /// <summary>
        /// Harmony binds these parameters by name, so they must keep matching the patched method's
        /// parameter names. The summed offsets choose the PersonalityFactor branch. This path skips
        /// RimRelationsApi.CanRecord.
        /// </summary>
        public static void Postfix(Pawn initiator, Pawn recipient, float alignment, float initOpinionOffset, float reciOpinionOffset)
        {
            var personalityFactor = RimPsycheCompatUtility.PersonalityFactor(initiator, recipient, initOpinionOffset + reciOpinionOffset);
            RimRelationsUtility.RecordPersonalityConversationEvent(initiator, recipient, alignment, initOpinionOffset, reciOpinionOffset, personalityFactor);
        }
    }
}
