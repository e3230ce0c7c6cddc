// Stand-in for the host game's hediff comp properties (HediffCompProperties, HediffCompProperties_VerbGiver).
using System.Collections.Generic;

namespace Verse
{
    public partial class HediffCompProperties { }

    public partial class HediffCompProperties_VerbGiver : HediffCompProperties
    {
        public List<VerbProperties> verbs;
        public List<Tool> tools;
    }
}
