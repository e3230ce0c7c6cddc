// Stand-in for the host game's PawnPath: the cells of a found path and its cost.
using System.Collections.Generic;

namespace Verse.AI
{
    public partial class PawnPath
    {
        private List<IntVec3> nodes = new List<IntVec3>(128);
        private float totalCostInt;
        private int curNodeIndex;
        public bool inUse;
        public bool Found => totalCostInt >= 0f && nodes.Count > 0;
        public float TotalCost => totalCostInt;
        public int NodesLeftCount => curNodeIndex + 1;
        public List<IntVec3> NodesReversed => nodes;
        public IntVec3 FirstNode => nodes[nodes.Count - 1];
        public IntVec3 LastNode => nodes[0];
        public static PawnPath NotFound => new PawnPath { totalCostInt = -1f };
        public void AddNode(IntVec3 nodePosition) => nodes.Add(nodePosition);
        public void SetupFound(float totalCost, bool usedRegionHeuristics) { totalCostInt = totalCost; curNodeIndex = nodes.Count - 1; }
        /// <summary>
        /// Only clears inUse here, while the game's path also clears its nodes and cost. A path
        /// handed out again by the pool keeps its old nodes, and AddNode appends to them.
        /// </summary>
        public void ReleaseToPool() { inUse = false; }
        public void Dispose() => ReleaseToPool();
    }

    public partial class PawnPathPool
    {
        private Map map;
        private List<PawnPath> paths = new List<PawnPath>(64);
        public PawnPathPool(Map map) { this.map = map; }
        public PawnPath GetEmptyPawnPath()
        {
            foreach (PawnPath p in paths) if (!p.inUse) { p.inUse = true; return p; }
            PawnPath path = new PawnPath { inUse = true };
            paths.Add(path);
            return path;
        }
    }

    public partial class PathFinder
    {
        private Map map;
        public PathFinder(Map map) { this.map = map; }
        /// <summary>A straight line of cells from start to dest (the stand-in knows no walls).</summary>
        public PawnPath FindPath(IntVec3 start, LocalTargetInfo dest, TraverseParms traverseParms, PathEndMode peMode = PathEndMode.OnCell, PathFinderCostTuning tuning = null)
        {
            PawnPath path = map.pawnPathPool.GetEmptyPawnPath();
            IntVec3 c = dest.Cell;
            List<IntVec3> cells = new List<IntVec3>();
            IntVec3 cur = start;
            cells.Add(cur);
            while (cur != c)
            {
                cur = new IntVec3(cur.x + System.Math.Sign(c.x - cur.x), 0, cur.z + System.Math.Sign(c.z - cur.z));
                cells.Add(cur);
            }
            for (int i = cells.Count - 1; i >= 0; i--) path.AddNode(cells[i]);
            // The cost is the number of steps, with a diagonal step counting as one. For example,
            // start (0,0,0) and dest (2,0,1) give cells (0,0,0), (1,0,1) and (2,0,1), so the cost
            // is 2.
            path.SetupFound(cells.Count - 1, false);
            return path;
        }
        public PawnPath FindPath(IntVec3 start, LocalTargetInfo dest, Pawn pawn, PathEndMode peMode = PathEndMode.OnCell, PathFinderCostTuning tuning = null) =>
            FindPath(start, dest, TraverseParms.For(pawn), peMode, tuning);
    }

    public partial class PathFinderCostTuning { }
}
