// Stand-in for the host game's TraverseMode: what a path may pass through.
namespace Verse
{
    public enum TraverseMode { ByPawn, PassDoors, NoPassClosedDoors, PassAllDestroyableThings, NoPassClosedDoorsOrWater, PassAllDestroyableThingsNotWater }
}
