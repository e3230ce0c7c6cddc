// Stand-in for the host game's target info (GlobalTargetInfo): a thing target.
using Verse;

namespace RimWorld
{
    public partial struct GlobalTargetInfo
    {
        public Thing Thing;
        public GlobalTargetInfo(Thing thing) { Thing = thing; }
        public static implicit operator GlobalTargetInfo(Thing t) => new GlobalTargetInfo(t);
    }
}
