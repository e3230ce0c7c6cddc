/*
 * Adds a map debug action that, for a clicked player colonist, finds or forces a social circle of
 * at least three and then records a reciprocal pair of social events with the nearest circle
 * member. If no circle exists, it builds one from the pawn and its two nearest eligible colonists
 * and raises every pair in it to supportive bond values.
 */
using System.Collections.Generic;
using System.Linq;
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;

namespace RimRelations
{
    public static class RimRelationsDebugActions
    {
        [DebugAction("RimRelations", "Test circle talk + inside joke", actionType = DebugActionType.ToolMapForPawns)]
        private static void TestCircleTalkAndInsideJoke(Pawn pawn)
        {
            if (pawn == null || !RimRelationsUtility.IsPlayerRelationPawn(pawn))
            {
                Messages.Message("[RimRelations] Pick a player colonist.", MessageTypeDefOf.RejectInput, true);
                return;
            }

            RimRelationsComponent component = RimRelationsUtility.Component;
            if (component == null)
            {
                Messages.Message("[RimRelations] No RimRelations component found.", MessageTypeDefOf.RejectInput, true);
                return;
            }

            // A null result means the pawn has no circle of the requested size, so one is built
            // for testing.
            List<Pawn> circle = RimRelationsUtility.SocialCircleFor(pawn, 3);
            if (circle == null)
            {
                circle = BuildDebugCircleAround(pawn, component);
            }

            // The partner is the closest spawned, non-downed member on the same map; it stays null
            // when no circle could be found or built.
            Pawn other = circle?
                .Where(member => !ReferenceEquals(member, pawn) && member.Map == pawn.Map && member.Spawned && !member.DeadOrDowned)
                .OrderBy(member => member.Position.DistanceTo(pawn.Position))
                .FirstOrDefault();

            if (other == null)
            {
                Messages.Message("[RimRelations] Need at least three spawned player colonists to make/test a circle.", MessageTypeDefOf.RejectInput, true);
                return;
            }

            // Records the event in both directions with identical values, so each pawn's side of
            // the bond is affected the same way.
            RimRelationsUtility.RecordDirectedSocialEvent(pawn, other, "circle talk", 0.7f, 0.6f, 0.1f, -0.2f, 0.35f, -0.15f, 90000);
            RimRelationsUtility.RecordDirectedSocialEvent(other, pawn, "inside joke", 0.7f, 0.6f, 0.1f, -0.2f, 0.35f, -0.15f, 90000);

            Messages.Message(
                "[RimRelations] Added circle talk and inside joke between " + pawn.LabelShortCap + " and " + other.LabelShortCap + ".",
                new TargetInfo(pawn.Position, pawn.Map),
                MessageTypeDefOf.PositiveEvent,
                true);
        }

        /// <summary>
        /// Returns null when fewer than two other eligible colonists exist; otherwise returns the
        /// pawn first, followed by its two nearest neighbours.
        /// </summary>
        private static List<Pawn> BuildDebugCircleAround(Pawn pawn, RimRelationsComponent component)
        {
            var others = RimRelationsUtility.AllSpawnedColonists()
                .Where(other => !ReferenceEquals(other, pawn) && other.Map == pawn.Map && other.Spawned && !other.DeadOrDowned)
                .OrderBy(other => other.Position.DistanceTo(pawn.Position))
                .Take(2)
                .ToList();
            if (others.Count < 2)
            {
                return null;
            }

            others.Insert(0, pawn);
            for (int i = 0; i < others.Count; i++)
            {
                for (int j = i + 1; j < others.Count; j++)
                {
                    MakeDebugSupportiveBond(component.GetOrCreate(others[i], others[j]));
                }
            }

            return others;
        }

        /// <summary>
        /// Max and Min only push values toward a supportive bond, so values that are already
        /// stronger are left unchanged.
        /// </summary>
        private static void MakeDebugSupportiveBond(BondProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            profile.Trust = Mathf.Max(profile.Trust, 24f);
            profile.ProfessionalRespect = Mathf.Max(profile.ProfessionalRespect, 18f);
            profile.SecretAdmiration = Mathf.Max(profile.SecretAdmiration, 10f);
            profile.Protection = Mathf.Max(profile.Protection, 8f);
            profile.Rivalry = Mathf.Min(profile.Rivalry, 4f);
            profile.HiddenResentment = Mathf.Min(profile.HiddenResentment, 2f);
        }
    }
}
