// Stand-in for the host game's skills (SkillDef).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class SkillDef : Def
    {
        public bool IsDisabled(WorkTags combinedDisabledWorkTags, IEnumerable<WorkTypeDef> disabledWorkTypes) => false;
    }
}
