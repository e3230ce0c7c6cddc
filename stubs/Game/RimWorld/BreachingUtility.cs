// Stand-in for the host game's breaching (BreachingUtility, BreachingTargetData, BreachingGrid, LordToilData_AssaultColonyBreaching).
using System.Collections.Generic;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace RimWorld
{
    public static partial class BreachingUtility
    {
        public static Verb FindVerbToUseForBreaching(this Pawn pawn) => pawn.equipment?.PrimaryEq?.PrimaryVerb;
        /// <summary>
        /// Always false in this stub, whereas the game decides by the kind of verb.
        /// </summary>
        public static bool IsSoloAttackVerb(this Verb verb) => false;
        public static void FinalizeTrashJob(Job job) { job.expiryInterval = 1000; job.ignoreDesignations = true; job.killIncappedTarget = true; }
        public static LordToil_AssaultColonyBreaching LordToilOf(Pawn pawn) => pawn.GetLord()?.CurLordToil as LordToil_AssaultColonyBreaching;
        public static bool CanDamageTarget(Verb verb, Thing target) => target != null && target.def.useHitPoints;
        public static bool IsGoodBreacher(this Pawn pawn) => pawn.kindDef?.isGoodBreacher ?? false;
        /// <summary>
        /// Always succeeds with the pawn's current cell in this stub; the game searches for a cell
        /// to shoot from and can fail.
        /// </summary>
        public static bool TryFindCastPosition(Pawn pawn, Verb verb, Thing target, out IntVec3 result) { result = pawn.Position; return true; }
        public static bool ShouldBreachBuilding(Thing thing) => thing is Building;
    }

    public partial class BreachingTargetData : IExposable
    {
        public Thing target;
        public IntVec3 firingPosition;
        public BreachingTargetData() { }
        public BreachingTargetData(Thing target, IntVec3 firingPosition) { this.target = target; this.firingPosition = firingPosition; }
        public void ExposeData() { }
    }

    public partial class LordToilData_AssaultColonyBreaching : LordToilData
    {
        public Thing currentTarget;
        public Pawn soloAttacker;
        public IntVec3 breachStart = IntVec3.Invalid;
        public IntVec3 breachDest = IntVec3.Invalid;
        public float maxRange = 12f;
        public BreachingGrid breachingGrid;
        public LordToilData_AssaultColonyBreaching() { }
        public LordToilData_AssaultColonyBreaching(Lord lord) { breachingGrid = new BreachingGrid(lord?.Map, lord); }
        public void Reset() { currentTarget = null; soloAttacker = null; }
    }
}

namespace Verse.AI
{
    public partial class BreachingGrid
    {
        private static float tweakWallHpCost = 0.01f;
        protected Map map;
        protected Lord perceivingLord;
        private readonly System.Collections.Generic.Dictionary<IntVec3, byte> markers = new System.Collections.Generic.Dictionary<IntVec3, byte>();
        public BreachingGrid() { }
        public BreachingGrid(Map map, Lord perceivingLord) { this.map = map; this.perceivingLord = perceivingLord; }
        public Map Map => map;
        public MarkerGridIndexer MarkerGrid => new MarkerGridIndexer(markers);
        /// <summary>Marks the cells of the path from start to dest as the breach route.</summary>
        public void CreateBreachPath(IntVec3 start, IntVec3 dest, int breachRadius, int walkMargin, bool useAvoidGrid = false)
        {
            PawnPath path = map.pathFinder.FindPath(start, dest, TraverseParms.For(TraverseMode.PassAllDestroyableThings));
            // Only the path cells themselves are marked, each with 180; breachRadius, walkMargin
            // and useAvoidGrid are ignored here, unlike the game, which marks a wider route.
            foreach (IntVec3 c in path.NodesReversed) markers[c] = 180;
            path.ReleaseToPool();
        }
        public void Notify_PawnStateChanged(Pawn pawn) { }

        public struct MarkerGridIndexer
        {
            private readonly System.Collections.Generic.Dictionary<IntVec3, byte> markers;
            public MarkerGridIndexer(System.Collections.Generic.Dictionary<IntVec3, byte> markers) { this.markers = markers; }
            public byte this[IntVec3 c] => markers.TryGetValue(c, out byte b) ? b : (byte)0;
        }
    }
}

namespace Verse.AI.Group
{
    public abstract partial class LordToilData : IExposable
    {
        public virtual void ExposeData() { }
    }
}
