// Stand-in for the refinery mod's crude cracker (Rimefeller.CompCrudeCracker): cracks its stored crude into chemfuel while a console is manned.
using UnityEngine;
using Verse;

namespace Rimefeller
{
    public class CompCrudeCracker : ThingComp
    {
        public const float CrackedPerTick = 1f;
        public const float BatchSize = 10f;
        public float storedCrude = 100f;
        public float progress;
        private MapComponent_Rimefeller Net => parent.Map.GetComponent<MapComponent_Rimefeller>();

        /// <summary>Each tick with a manned console: a little crude is cracked; a full batch leaves chemfuel on the cracker's cell.</summary>
        public override void CompTick()
        {
            if (parent.Spawned && Net.MannedConsole)
            {
                if (storedCrude <= 0f) return;
                float amount = Mathf.Min(storedCrude, CrackedPerTick);
                storedCrude -= amount;
                progress += amount;
                if (progress >= BatchSize)
                {
                    progress -= BatchSize;
                    Thing fuel = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Chemfuel"));
                    fuel.stackCount = (int)BatchSize;
                    GenSpawn.Spawn(fuel, parent.Position, parent.Map);
                }
            }
        }
    }
}
