/*
 * Spawns one flintlock smoke mote with random scale, spin and velocity. It is skipped where motes
 * should not spawn or when the map's low-priority mote budget is saturated. RimWorld's DefOf
 * binding fills the def field.
 */
using UnityEngine;
using Verse;

namespace SmokingGun
{
	public static class MoteMaker2
	{
		public static void ThrowFlintLockSmoke(Vector3 loc, Map map, float size)
		{
			if (GenView.ShouldSpawnMotesAt(loc, map) && !map.moteCounter.SaturatedLowPriority)
			{
				MoteThrown smoke = (MoteThrown)ThingMaker.MakeThing(GrimworldMoteDefOf.Grimworld_FlintlockSmoke);
				// With a size of 1, the scale lands between 1.5 and 2.5.
				smoke.Scale = Rand.Range(1.5f, 2.5f) * size;
				smoke.rotationRate = Rand.Range(-30f, 30f);
				smoke.exactPosition = loc;
				smoke.SetVelocity(Rand.Range(30, 40), Rand.Range(0.5f, 0.7f));
				GenSpawn.Spawn(smoke, loc.ToIntVec3(), map);
			}
		}
	}
	[RimWorld.DefOf]
	public static class GrimworldMoteDefOf
	{
        public static ThingDef Grimworld_FlintlockSmoke;
    }
}
