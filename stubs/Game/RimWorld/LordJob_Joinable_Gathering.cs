// Stand-in for the host game's LordJob_Joinable_Gathering: a voluntary gathering held around a spot.
using Verse;
using Verse.AI.Group;

namespace RimWorld
{
    public abstract partial class LordJob_Joinable_Gathering : LordJob
    {
        protected IntVec3 spot;
        public IntVec3 Spot => spot;
    }
}
