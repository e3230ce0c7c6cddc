/*
 * Applies each optional mod compatibility hook in its own try/catch, so a failure in one is logged
 * as a warning and the remaining hooks still run.
 */
using HarmonyLib;
using Verse;

namespace RimRelations
{
    public static class RimRelationsOptionalCompat
    {
        public static void PatchOptional(Harmony harmony)
        {
            TryPatch("Intimacy", () => Intimacy_ApplyLovinThoughts_RimRelationsPatch.TryPatch(harmony));
            TryPatch("RimPsyche", () => RimPsyche_ConversationHook_RimRelationsPatch.TryPatch(harmony));
            TryPatch("RimTalk", RimRelationsSpeechBridge.TryRegisterRimTalkHooks);
        }

        private static void TryPatch(string modName, System.Action patchAction)
        {
            try
            {
                patchAction();
            }
            catch (System.Exception exception)
            {
                Log.Warning($"[RimRelations] Could not apply optional {modName} compatibility patch: {exception.Message}");
            }
        }
    }
}
