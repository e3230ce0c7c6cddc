// Stand-in for the host game's apparel rules (ApparelUtility): two pieces clash when they share a layer on a body part group.
using System.Linq;
using Verse;

namespace RimWorld
{
    public static partial class ApparelUtility
    {
        public static bool CanWearTogether(ThingDef A, ThingDef B, BodyDef body)
        {
            ApparelProperties a = A?.apparel, b = B?.apparel;
            if (a == null || b == null) return true;
            return !(a.layers.Any(b.layers.Contains) && a.bodyPartGroups.Any(b.bodyPartGroups.Contains));
        }
    }
}
