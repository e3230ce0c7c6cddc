// Stand-in for the host game's MentalStateDef: the def of a mental state and its state class.
using System;

namespace Verse
{
    public partial class MentalStateDef : Def
    {
        public bool IsAggro => category == AI.MentalStateCategory.Aggro;
        public AI.MentalStateCategory category;
        public Type stateClass = typeof(AI.MentalState);
    }
}

namespace Verse.AI
{
    public enum MentalStateCategory : byte { Undefined, Aggro, Misc }
}
