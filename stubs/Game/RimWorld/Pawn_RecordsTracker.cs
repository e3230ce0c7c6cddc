// Stand-in for the host game's Pawn_RecordsTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_RecordsTracker : IExposable
    {
        private DefMap<RecordDef, float> records = new DefMap<RecordDef, float>();
        public int GetAsInt(RecordDef def) => (int)records[def];
        public float GetValue(RecordDef def) => records[def];
        public void Increment(RecordDef def) { records[def] = records[def] + 1f; }
        public void AddTo(RecordDef def, float value) { records[def] = records[def] + value; }
        public Pawn pawn;
        public Pawn_RecordsTracker() { }
        public Pawn_RecordsTracker(Pawn pawn) : this() { this.pawn = pawn; }
        /// <summary>
        /// Nothing is saved here, so records are lost on save and load, unlike the game.
        /// </summary>
        public virtual void ExposeData() { }
    }
}
