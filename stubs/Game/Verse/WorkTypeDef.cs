// Stand-in for the host game's work types (WorkTypeDef, WorkTags).
using System;
using System.Collections.Generic;
using RimWorld;

namespace Verse
{
    public partial class WorkTypeDef : Def
    {
        public string gerundLabel;
        public List<SkillDef> relevantSkills = new List<SkillDef>();
        public WorkTags workTags;
    }

    [Flags]
    public enum WorkTags { None = 0, ManualDumb = 1, ManualSkilled = 2, Violent = 4, Caring = 8, Social = 16, Intellectual = 32, Animals = 64, Artistic = 128, Crafting = 256, Cooking = 512, Hauling = 1024, Shooting = 2048, Commoner = 4096 }
}
