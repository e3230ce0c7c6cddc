// Stand-in for the host game's Lord: a group of pawns on one map following one lord job.
using System.Collections.Generic;
using RimWorld;

namespace Verse.AI.Group
{
    public partial class Lord
    {
        public int ticksInToil;
        public string inSignalLeave;
        public LordToil CurLordToil => curLordToil;
        public LordToil curLordToil;
        public void ReceiveMemo(string memo) { }
        public void Notify_ReachedDutyLocation(Pawn pawn) { }
        public LordManager lordManager;
        public Faction faction;
        public List<Pawn> ownedPawns = new List<Pawn>();
        private LordJob curJob;
        public LordJob LordJob => curJob;
        public Map Map => lordManager?.map;
        public void SetJob(LordJob lordJob) { curJob = lordJob; lordJob.lord = this; }
        public void AddPawn(Pawn p) { if (!ownedPawns.Contains(p)) ownedPawns.Add(p); }
        public void RemovePawn(Pawn p) => ownedPawns.Remove(p);
    }
}
