// Stand-in for the host game's research projects (ResearchProjectDef): finished or not.
using Verse;

namespace RimWorld
{
    public partial class ResearchProjectDef : Def
    {
        public bool finished;
        public bool IsFinished => finished;
    }
}
