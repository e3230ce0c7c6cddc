// Stand-in for the host game's JobMaker: makes a job of a def with its targets.
namespace Verse.AI
{
    public static partial class JobMaker
    {
        /// <summary>
        /// Makes plain new jobs, without RimWorld's pooling and unique load ID.
        /// </summary>
        public static Job MakeJob() => new Job();
        public static Job MakeJob(JobDef def) => new Job(def);
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job(def, targetA);
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB) => new Job(def, targetA, targetB);
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB, LocalTargetInfo targetC) => new Job(def, targetA, targetB, targetC);
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA, int expiryInterval, bool checkOverrideOnExpiry = false) { Job j = new Job(def, targetA); j.expiryInterval = expiryInterval; return j; }
    }
}
