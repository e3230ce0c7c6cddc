using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using Verse;

namespace Rimefeller_UnmannedPatch
{
    // Remove the manned checks from CompTick().
    public class RimefellerHarmonyILPatches
    {
        /// <summary>
        /// Removes the MannedConsole check from CompTick so the tick body runs as if a worker were
        /// present.
        /// </summary>
        public static IEnumerable<CodeInstruction> CrudeCrackerPatch(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> instructionList = instructions.ToList();

            // Find the index of the Callvirt instruction
            int callvirtIndex = -1;
            // With no break, the last matching call is kept.
            for (int i = 0; i < instructionList.Count; i++)
            {
                if (instructionList[i].opcode == OpCodes.Callvirt && instructionList[i].operand.ToString() == "Boolean get_MannedConsole()")
                {
                    callvirtIndex = i;
                }
            }

            // Ensure we found the Callvirt instruction and the surrounding check
            if (callvirtIndex > 2 && callvirtIndex + 1 < instructionList.Count &&
                instructionList[callvirtIndex - 2].opcode == OpCodes.Ldarg_0 &&
                instructionList[callvirtIndex + 1].opcode == OpCodes.Brfalse)
            {
                // This removes indices i-2 through i+1. For example, a Callvirt at 10 removes 8,
                // 9, 10 and 11.
                instructionList.RemoveRange(callvirtIndex - 2, 4);  // 2 ops before, the Callvirt and the Brfalse after it
            }

            // If the expected pattern isn't found, the IL is returned untouched and the manned
            // check stays.
            return instructionList.AsEnumerable();
        }

        public static IEnumerable<CodeInstruction> RefineryPatch(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> instructionList = instructions.ToList();

            // Find the index of the Callvirt instruction
            int callvirtIndex = -1;
            for (int i = 0; i < instructionList.Count; i++)
            {
                // Only the first get_Manned call is matched, because of the break below.
                if (instructionList[i].opcode == OpCodes.Callvirt && instructionList[i].operand.ToString() == "Boolean get_Manned()")
                {
                    callvirtIndex = i;
                    break;
                }
            }

            // Ensure we found the Callvirt instruction and the surrounding check
            if (callvirtIndex > 1 && callvirtIndex + 1 < instructionList.Count &&
                instructionList[callvirtIndex - 1].opcode == OpCodes.Ldloc_1 &&
                instructionList[callvirtIndex + 1].opcode == OpCodes.Brfalse_S)
            {
                // For example, a Callvirt at 5 removes 4, 5 and 6.
                instructionList.RemoveRange(callvirtIndex - 1, 3);  // 1 op before, the Callvirt and the Brfalse_S after it
            }

            return instructionList.AsEnumerable();
        }
    }
}
