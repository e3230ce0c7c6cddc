// Stand-in for the host game's Pawn_SkillTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_SkillTracker : IExposable
    {
        /// <summary>
        /// Adds the xp as given, with no learn-rate factor and no level-up, unlike the game's
        /// Learn.
        /// </summary>
        public void Learn(SkillDef sDef, float xp, bool direct = false, bool ignoreLearnRate = false) { SkillRecord r = GetSkill(sDef); if (r != null) r.xpSinceLastLevel += xp; }
        public Pawn pawn;
        public Pawn_SkillTracker() { }
        public List<SkillRecord> skills = new List<SkillRecord>();
        public Pawn_SkillTracker(Pawn pawn) : this() { this.pawn = pawn; foreach (SkillDef d in DefDatabase<SkillDef>.AllDefs) skills.Add(new SkillRecord(pawn, d)); }
        public SkillRecord GetSkill(SkillDef skillDef) => skills.FirstOrDefault(s => s.def == skillDef);
        public virtual void ExposeData() { }
    }
}
