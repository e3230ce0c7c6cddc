// Stand-in for the host game's Job: its def and its three targets.
using Verse;
using RimWorld;
using System.Linq;
using System.Collections.Generic;
namespace Verse.AI
{
    public partial class Job
    {
        public bool failIfCantJoinOrCreateCaravan;
        public List<ThingCountClass> placedThings;
        public int count = -1;
        public List<int> countQueue;
        public List<LocalTargetInfo> targetQueueA;
        public List<LocalTargetInfo> targetQueueB;
        public bool checkOverrideOnExpire;
        public float followRadius;
        public bool ignoreDesignations;
        public bool killIncappedTarget;
        public LocomotionUrgency locomotionUrgency = LocomotionUrgency.Jog;
        public int maxNumMeleeAttacks = int.MaxValue;
        public bool playerForced;
        public bool preventFriendlyFire;
        public Verb verbToUse;
        public LocalTargetInfo GetTarget(TargetIndex ind) => ind switch { TargetIndex.A => targetA, TargetIndex.B => targetB, TargetIndex.C => targetC, _ => LocalTargetInfo.Invalid };
        public List<LocalTargetInfo> GetTargetQueue(TargetIndex ind) => ind == TargetIndex.A ? (targetQueueA ??= new List<LocalTargetInfo>()) : (targetQueueB ??= new List<LocalTargetInfo>());
        public void SetTarget(TargetIndex ind, LocalTargetInfo pack) { if (ind == TargetIndex.A) targetA = pack; else if (ind == TargetIndex.B) targetB = pack; else if (ind == TargetIndex.C) targetC = pack; }
        public JobDef def;
        public LocalTargetInfo targetA;
        public int expiryInterval = -1;
        public LocalTargetInfo targetB;
        public LocalTargetInfo targetC;
        public Job() { }
        public Job(JobDef def) { this.def = def; }
        public Job(JobDef def, LocalTargetInfo targetA) : this(def) { this.targetA = targetA; }
        public Job(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB) : this(def, targetA) { this.targetB = targetB; }
        public Job(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB, LocalTargetInfo targetC) : this(def, targetA, targetB) { this.targetC = targetC; }

        /// <summary>Makes the def's driver for this job and pawn, as the host's job tracker does.</summary>
        public JobDriver MakeDriver(Pawn driverPawn)
        {
            JobDriver driver = (JobDriver)System.Activator.CreateInstance(def.driverClass);
            driver.pawn = driverPawn;
            driver.job = this;
            return driver;
        }
        /// <summary>
        /// Gives only the def's name, while RimWorld also lists the job's load ID and its valid
        /// targets.
        /// </summary>
        public override string ToString() => def?.defName ?? "Job";
    }
}
