// Stand-in for the host game's TraitDef.
using Verse.AI;
using System.Linq;
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class TraitDef : Def
    {
        public List<TraitDegreeData> degreeDatas = new List<TraitDegreeData>();
        public List<TraitDef> conflictingTraits = new List<TraitDef>();
        public List<string> exclusionTags = new List<string>();
        public List<SkillDef> forcedPassions;
        public bool allowOnHostileSpawn = true;
        public FactionDef disableHostilityFromFaction;
        /// <summary>
        /// Missing degree: null here; the game logs, returns the first.
        /// </summary>
        public TraitDegreeData DataAtDegree(int degree) => degreeDatas.FirstOrDefault(d => d.degree == degree);
    }
}
