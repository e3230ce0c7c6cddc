// Stand-in for the host game's Lord: a group of pawns on one map following one lord job.
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse.AI.Group
{
    public partial class Lord
    {
        public int ticksInToil;
        public string inSignalLeave;
        public LordToil CurLordToil => curLordToil;
        public LordToil curLordToil;
        public void ReceiveMemo(string memo) => CheckTransitionOnSignal(TriggerSignal.ForMemo(memo));
        public void Notify_ReachedDutyLocation(Pawn pawn) { }
        public LordManager lordManager;
        public Faction faction;
        public List<Pawn> ownedPawns = new List<Pawn>();
        private LordJob curJob;
        public LordJob LordJob => curJob;
        public Map Map => lordManager?.map;
        public StateGraph graph;
        /// <summary>Sets the job, builds its graph and enters the starting toil.</summary>
        public void SetJob(LordJob lordJob)
        {
            curJob = lordJob;
            lordJob.lord = this;
            graph = lordJob.CreateGraph();
            foreach (LordToil t in graph.lordToils) t.lord = this;
            if (graph.StartingToil != null) GotoToil(graph.StartingToil);
        }
        public void GotoToil(LordToil newToil)
        {
            curLordToil?.Cleanup();
            curLordToil = newToil;
            ticksInToil = 0;
            newToil.lord = this;
            newToil.Init();
            newToil.UpdateAllDuties();
        }
        /// <summary>The host's lord tick: the toil ticks, then a transition from it whose trigger fires is taken.</summary>
        public void LordTick()
        {
            ticksInToil++;
            curLordToil?.LordToilTick();
            CheckTransitionOnSignal(TriggerSignal.ForTick);
        }
        private bool CheckTransitionOnSignal(TriggerSignal signal)
        {
            if (graph == null) return false;
            foreach (Transition t in graph.transitions.ToList())
            {
                if (!t.sources.Contains(curLordToil) || !t.triggers.Any(tr => tr.ActivateOn(this, signal))) continue;
                foreach (TransitionAction a in t.preActions) a.DoAction(t);
                if (t.target != null) GotoToil(t.target);
                return true;
            }
            return false;
        }
        public void AddPawn(Pawn p) { if (!ownedPawns.Contains(p)) ownedPawns.Add(p); curLordToil?.UpdateAllDuties(); }
        /// <summary>
        /// This stub only drops the pawn from the list. The host game's RemovePawn also clears the
        /// pawn's duty.
        /// </summary>
        public void RemovePawn(Pawn p) => ownedPawns.Remove(p);
    }
}
