// Stand-in for the host game's mental breaks (MentalBreakDef, MentalBreakIntensity, MentalBreaker).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;

namespace Verse.AI
{
    public enum MentalBreakIntensity : byte { None, Minor, Major, Extreme }

    public partial class MentalBreakDef : Def
    {
        public System.Type workerClass = typeof(MentalBreakWorker);
        private MentalBreakWorker workerInt;
        public MentalBreakWorker Worker { get { if (workerInt == null) { workerInt = (MentalBreakWorker)System.Activator.CreateInstance(workerClass); workerInt.def = this; } return workerInt; } }
        public MentalBreakIntensity intensity;
        public MentalStateDef mentalState;
        public bool anomalyBreak;
    }

    /// <summary>Picks the break intensity a pawn's mood asks for, and the break defs of an intensity.</summary>
    public partial class MentalBreaker : IExposable
    {
        public Pawn pawn;
        /// <summary>
        /// These thresholds are fixed here, while RimWorld derives them from the pawn's mental
        /// break threshold stat.
        /// </summary>
        public float BreakThresholdMinor = 0.35f;
        public float BreakThresholdMajor = 0.2f;
        public float BreakThresholdExtreme = 0.05f;
        public MentalBreaker() { }
        public MentalBreaker(Pawn pawn) { this.pawn = pawn; }
        private float CurMood => pawn.needs?.mood?.CurLevel ?? 0.5f;

        public MentalBreakIntensity CurrentDesiredMoodBreakIntensity =>
            CurMood < BreakThresholdExtreme ? MentalBreakIntensity.Extreme :
            CurMood < BreakThresholdMajor ? MentalBreakIntensity.Major :
            CurMood < BreakThresholdMinor ? MentalBreakIntensity.Minor : MentalBreakIntensity.None;

        public bool ChooseAnomalyBreak => false;

        /// <summary>
        /// Does not ask each break's worker whether the break can occur for this pawn, as RimWorld
        /// does.
        /// </summary>
        public IEnumerable<MentalBreakDef> GetBreaksForIntensity(MentalBreakIntensity intensity, bool anomaly) =>
            DefDatabase<MentalBreakDef>.AllDefs.Where(d => d.intensity == intensity && d.anomalyBreak == anomaly);

        public IEnumerable<MentalBreakDef> CurrentPossibleMoodBreaks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => GetBreaksForIntensity(CurrentDesiredMoodBreakIntensity, ChooseAnomalyBreak);
        }

        public virtual void ExposeData() { }
    }
}
