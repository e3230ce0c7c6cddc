/*
 * Suppresses a single transport-pod or shuttle "contents lost" message after the traveling-pods
 * patch sets messageSkipFlag for an arriving quest prisoner.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Reflection.Emit;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;

namespace solleTec
{
    [HarmonyPatch(typeof(Messages))]
    class Patch_Messages
    {
        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(Messages), "Message", new Type[] {typeof(string), typeof(LookTargets), typeof(MessageTypeDef), typeof(bool) })]
        static bool Message_Prefix(string text)
    {
        try
        {
            if (Patch_TravelingTransportPods.messageSkipFlag)
            {
                // Matches the exact translated text; other messages leave the flag set until a
                // matching one appears.
                if (text == "MessageTransportPodsArrivedAndLost".Translate() ||
                    text == "MessageShuttleArrivedContentsLost".Translate())
                {
                    // Cleared here so only one message is swallowed per flag set.
                    Patch_TravelingTransportPods.messageSkipFlag = false;
                    return false;
                }

            }
            return true;

        }
        catch (Exception ex)
        {
            Log.Warning(" threw exception in Patch_Messages.Message_Prefix " + ex.ToString());
            return true;
        }
    }


}
}
