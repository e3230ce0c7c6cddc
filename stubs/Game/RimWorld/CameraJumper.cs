// Stand-in for the host game's camera jump (CameraJumper): selects the target.
using Verse;

namespace RimWorld
{
    public static partial class CameraJumper
    {
        public enum MovementMode { Pan, Cut }
        public static GlobalTargetInfo GetWorldTarget(GlobalTargetInfo target) => target;
        public static void TryJump(GlobalTargetInfo target) { }
        public static void TryJumpAndSelect(GlobalTargetInfo target, MovementMode mode = MovementMode.Pan) { if (target.Thing != null) { Find.Selector.ClearSelection(); Find.Selector.Select(target.Thing); } }
    }
}
