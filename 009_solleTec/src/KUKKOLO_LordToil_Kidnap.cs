/*
 * Each duty update gives every non-null pawn owned by the lord the KUKKOLO_Kidnap duty, replacing
 * any duty it had.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI.Group;
using Verse.AI;

namespace solleTec
{
    public class KUKKOLO_LordToil_Kidnap : LordToil
    {
        public override void UpdateAllDuties()
        {
            var raiders = new List<Pawn>(lord.ownedPawns.Where((Pawn x) => x != null));
            for (int i = 0; i < raiders.Count(); i++)
            {
                raiders[i].mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_Kidnap);
            }
        }
    }
}
