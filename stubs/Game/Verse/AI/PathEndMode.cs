// Stand-in for the host game's PathEndMode: where a path to a target may end.
namespace Verse.AI
{
    public enum PathEndMode { None, OnCell, Touch, ClosestTouch, InteractionCell }
}
