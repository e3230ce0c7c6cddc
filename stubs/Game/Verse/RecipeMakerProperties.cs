// Stand-in for the host game's recipe maker properties (RecipeMakerProperties): the research a def's made recipe needs.
using System.Collections.Generic;
using RimWorld;

namespace Verse
{
    public partial class RecipeMakerProperties
    {
        public ResearchProjectDef researchPrerequisite;
        public List<ResearchProjectDef> researchPrerequisites;
    }
}
