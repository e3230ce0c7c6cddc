// Stand-in for the host game's fire (Fire, FireUtility, FireWatcher): a fire thing of a size, started in a cell, summed into the map's fire danger.
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class Fire : ThingWithComps
    {
        public float fireSize = 0.1f;
        /// <summary>How many times the fire gave off smoke.</summary>
        public int smokeSpawned;

        /// <summary>The fire's tick gives off smoke; its comps are not ticked here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Tick()
        {
            SpawnSmokeParticles();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SpawnSmokeParticles()
        {
            smokeSpawned++;
        }
    }

    public static partial class FireUtility
    {
        public static bool TryStartFireIn(IntVec3 c, Map map, float fireSize, Thing instigator = null)
        {
            if (!c.InBounds(map) || map.listerThings.AllThings.Any(t => t is Fire && t.Position == c)) return false;
            Fire fire = (Fire)ThingMaker.MakeThing(ThingDefOf.Fire);
            fire.fireSize = fireSize;
            GenSpawn.Spawn(fire, c, map);
            return true;
        }
    }

    /// <summary>The map's fire danger: the summed size of its spawned fires.</summary>
    public partial class FireWatcher
    {
        private readonly Map map;
        public FireWatcher(Map map) { this.map = map; }
        public float FireDanger => map.listerThings.AllThings.OfType<Fire>().Sum(f => f.fireSize);
    }
}
