/*
 * A Harmony transpiler adds a call to GizmoGridDrawer.DrawGizmoGrid just before the static
 * firstGizmos list is cleared, and passes it the drawer's gizmoGroups. While more than one pawn is
 * selected, the callback splits each group into ability commands and verb-owner commands. It uses
 * two reused scratch lists for this and hands each non-empty split to its helper, together with
 * one real-time timestamp.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
namespace Brarevel.CleanCommandBar
{
    [HarmonyPatch]
    internal static class Patch_GizmoGridDrawer_Transpiler
    {
        /// <summary>
        /// This is the exact parameter list of the DrawGizmoGrid overload being patched; the Gizmo
        /// parameter needs MakeByRefType. If the list does not match, AccessTools.Method finds no
        /// method and TargetMethod returns null.
        /// </summary>
        private static readonly System.Type[] DrawGizmoGridSig = new[]
        {
            typeof(IEnumerable<Gizmo>),
            typeof(float),
            typeof(Gizmo).MakeByRefType(),
            typeof(System.Func<Gizmo, bool>),
            typeof(System.Func<Gizmo, bool>),
            typeof(System.Func<Gizmo, bool>),
            typeof(bool)
        };
        [HarmonyTargetMethod]
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(GizmoGridDrawer), "DrawGizmoGrid", DrawGizmoGridSig);
        }
        /// <summary>
        /// These lists are shared by all groups and cleared before each group is split, so their
        /// contents are overwritten by the next group; 64 is only the starting capacity.
        /// </summary>
        private static readonly List<Command_Ability> ScratchAbility = new List<Command_Ability>(64);
        private static readonly List<Command_VerbOwner> ScratchVerbOwner = new List<Command_VerbOwner>(64);
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var fiFirst = AccessTools.Field(typeof(GizmoGridDrawer), "firstGizmos");
            var fiGroups = AccessTools.Field(typeof(GizmoGridDrawer), "gizmoGroups");
            var miClear = AccessTools.Method(typeof(List<Gizmo>), nameof(List<Gizmo>.Clear));
            var miCallback = AccessTools.Method(typeof(Patch_GizmoGridDrawer_Transpiler), nameof(OnVanillaGroupsBuilt_Core));
            var matcher = new CodeMatcher(instructions);
            // The matcher looks for the pair that loads firstGizmos and calls List<Gizmo>.Clear on
            // it, and stops on the ldsfld at the start of the match.
            matcher.MatchStartForward(
                new CodeMatch(OpCodes.Ldsfld, fiFirst),
                new CodeMatch(OpCodes.Callvirt, miClear)
            );
            // If the pattern is absent, the method body is returned unchanged and only a warning
            // is logged.
            if (!matcher.IsValid)
            {
                Log.Warning("[CleanCommandBar/Core] DrawGizmoGrid transpiler injection point not found.");
                return instructions;
            }
            // Insert puts the two instructions before the matched ldsfld, so the callback consumes
            // the loaded gizmoGroups and runs before firstGizmos is cleared. It returns void, so
            // the stack stays balanced.
            matcher.Insert(
                new CodeInstruction(OpCodes.Ldsfld, fiGroups),
                new CodeInstruction(OpCodes.Call, miCallback)
            );
            return matcher.InstructionEnumeration();
        }
        private static void OnVanillaGroupsBuilt_Core(List<List<Gizmo>> groups)
        {
            if (groups == null || groups.Count == 0) return;
            // Grouping work happens only when several pawns are selected; the selection answer
            // itself is refreshed at most every half second.
            if (!TimeThrottle.IsMultiSelectionActive(0.500f)) return;
            // The time is read once, so every group in this pass gets the same timestamp.
            float sec = Time.realtimeSinceStartup;
            int gCount = groups.Count;
            for (int gi = 0; gi < gCount; gi++)
            {
                var group = groups[gi];
                // A null group counts as size zero and is skipped.
                int gSize = group != null ? group.Count : 0;
                if (gSize <= 0) continue;
                ScratchAbility.Clear();
                ScratchVerbOwner.Clear();
                for (int k = 0; k < gSize; k++)
                {
                    var g = group[k];
                    // The continue makes sure an ability command is never also tested as a
                    // verb-owner command.
                    if (g is Command_Ability ca)
                    {
                        ScratchAbility.Add(ca);
                        continue;
                    }
                    if (g is Command_VerbOwner cv)
                        ScratchVerbOwner.Add(cv);
                }
                if (ScratchAbility.Count > 0)
                    AbilityCommandHelper.PrepareGroupUiState(ScratchAbility, sec);
                if (ScratchVerbOwner.Count > 0)
                    VerbOwnerCommandHelper.PrepareGroupUiState(ScratchVerbOwner, sec);
            }
        }
    }
}
