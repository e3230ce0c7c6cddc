// Stand-in for the host game's think tree job givers (ThinkNode, ThinkNode_JobGiver, ThinkResult).
using System.Collections.Generic;

namespace Verse.AI
{
    public abstract partial class ThinkNode
    {
        public List<ThinkNode> subNodes = new List<ThinkNode>();
        /// <summary>
        /// Copies only the list here, so the copy shares its child nodes. The game's DeepCopy
        /// copies each child node as well.
        /// </summary>
        public virtual ThinkNode DeepCopy(bool resolve = true) { ThinkNode n = (ThinkNode)MemberwiseClone(); n.subNodes = new List<ThinkNode>(subNodes); return n; }
        public abstract ThinkResult TryIssueJobPackage(Pawn pawn, JobIssueParams jobParams);
    }

    public struct JobIssueParams { }

    public struct ThinkResult
    {
        private Job jobInt;
        private ThinkNode sourceNodeInt;
        public ThinkResult(Job job, ThinkNode sourceNode, JobTag? tag = null, bool fromQueue = false) { jobInt = job; sourceNodeInt = sourceNode; }
        public Job Job => jobInt;
        public ThinkNode SourceNode => sourceNodeInt;
        public bool IsValid => jobInt != null;
        public static ThinkResult NoJob => new ThinkResult(null, null);
    }

    public enum JobTag : byte { NoTag, Misc }

    public abstract partial class ThinkNode_JobGiver : ThinkNode
    {
        protected abstract Job TryGiveJob(Pawn pawn);
        public override ThinkResult TryIssueJobPackage(Pawn pawn, JobIssueParams jobParams)
        {
            Job job = TryGiveJob(pawn);
            return job == null ? ThinkResult.NoJob : new ThinkResult(job, this);
        }
    }
}
