/*
 * Adds the piano effecter to the sit-facing play toil on top of the base changes, placing it at
 * the building cell nearest the pawn.
 */
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace ZaltaBex
{
	internal class JobDriver_PlayPiano : JobDriver_SitFacingBuilding
	{
		protected override void ModifyPlayToil(Toil toil)
		{
			base.ModifyPlayToil(toil);
			toil.WithEffect(() => EffecterDefOf.Joy_PlayPiano,
				() => TargetA.Thing.OccupiedRect().ClosestCellTo(pawn.Position));
		}
	}
}
