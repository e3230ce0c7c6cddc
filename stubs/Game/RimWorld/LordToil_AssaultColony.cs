// Stand-in for the host game's LordToil_AssaultColony: pawns get the assault duty.
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace RimWorld
{
    public partial class LordToil_AssaultColony : LordToil
    {
        public LordToil_AssaultColony(bool attackDownedIfStarving = false, bool canPickUpOpportunisticWeapons = false) { }
        /// <summary>
        /// This is empty here, so pawns get no duty; the game gives the lord's pawns the
        /// assault-colony duty.
        /// </summary>
        public override void UpdateAllDuties() { }
    }

    public partial class LordToil_ExitMap : LordToil
    {
        public override void UpdateAllDuties() { }
    }

    public partial class LordToil_DefendPoint : LordToil
    {
        public LordToil_DefendPoint(IntVec3 defendPoint, float defendRadius = 28f, float? wanderRadius = null) { }
        public override void UpdateAllDuties() { }
    }
}
