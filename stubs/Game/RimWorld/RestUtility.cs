// Stand-in for the host game's RestUtility: the bed a pawn lies in.
using System.Linq;
using Verse;

namespace RimWorld
{
    public static partial class RestUtility
    {
        public static bool Awake(this Pawn p) => !(p.jobs?.curDriver?.asleep ?? false);
        /// <summary>The bed on the pawn's cell, or null.</summary>
        public static Building_Bed CurrentBed(this Pawn p) =>
            p.Spawned ? p.Position.GetThingList(p.Map).OfType<Building_Bed>().FirstOrDefault() : null;
    }
}
