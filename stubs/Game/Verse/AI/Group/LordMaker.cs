// Stand-in for the host game's LordMaker: makes a lord for a faction's pawns on a map.
using System.Collections.Generic;
using RimWorld;

namespace Verse.AI.Group
{
    public static partial class LordMaker
    {
        public static Lord MakeNewLord(Faction faction, LordJob lordJob, Map map, IEnumerable<Pawn> startingPawns = null)
        {
            Lord lord = new Lord { faction = faction };
            map.lordManager.AddLord(lord);
            lord.SetJob(lordJob);
            if (startingPawns != null) foreach (Pawn p in startingPawns) lord.AddPawn(p);
            return lord;
        }
    }
}
