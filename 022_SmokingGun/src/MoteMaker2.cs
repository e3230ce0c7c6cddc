using UnityEngine;
using Verse;

namespace SmokingGun
{
	public static class MoteMaker2
	{
		public static void ThrowFlintLockSmoke(Vector3 loc, Map map, float size)
		{
			// Skips the smoke when the spot is off screen or low-priority motes are saturated, so
			// nothing spawns then.
			if (GenView.ShouldSpawnMotesAt(loc, map) && !map.moteCounter.SaturatedLowPriority)
			{
				MoteThrown obj = (MoteThrown)ThingMaker.MakeThing(GrimworldMoteDefOf.Grimworld_FlintlockSmoke);
				// A size of 1 gives a scale of 1.5 to 2.5, and a size of 0.5 gives 0.75 to 1.25.
				obj.Scale = Rand.Range(1.5f, 2.5f) * size;
				obj.rotationRate = Rand.Range(-30f, 30f);
				obj.exactPosition = loc;
				obj.SetVelocity(Rand.Range(30, 40), Rand.Range(0.5f, 0.7f));
				GenSpawn.Spawn(obj, loc.ToIntVec3(), map);
			}
		}
	}
	[RimWorld.DefOf]
	public static class GrimworldMoteDefOf
	{
        public static ThingDef Grimworld_FlintlockSmoke;
    }
}
