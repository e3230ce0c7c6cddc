/*
 * Defines a caravan arrival action for a settlement: on arrival, every ongoing
 * KUKKOLO_DuressRequest quest whose pawn is in the caravan and belongs to that settlement's
 * faction is resolved through KUKKOLO_DuressRequest.Surrender. GetFloatMenuOptions offers the
 * action, and only the settlement is saved with it.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld.Planet;
using RimWorld;
using Verse;
using HarmonyLib;

namespace solleTec
{
    public class KUKKOLO_CaravanArrivalAction_RepatriationPrisoner : CaravanArrivalAction
    {
        /// <summary>
        /// Target settlement: a carried pawn must share its faction to be handed over, and it is
        /// the only field ExposeData saves.
        /// </summary>
        private Settlement settlement;
        private Caravan caravan;

        public KUKKOLO_CaravanArrivalAction_RepatriationPrisoner()
        {
        }

        public KUKKOLO_CaravanArrivalAction_RepatriationPrisoner(Settlement settlement)
        {
            this.settlement = settlement;
        }

        public override string Label
        {
            get
            {
                return "KUKKOLO_RepatriationPrisoner_label".Translate();
            }
        }
        public override string ReportString
        {
            get
            {
                return "KUKKOLO_RepatriationPrisoner_reportString".Translate(settlement.Label);
            }
        }

        public static IEnumerable<FloatMenuOption> GetFloatMenuOptions(Caravan caravan, Settlement settlement)
        {
            // The validity check always passes, and each chosen option builds a new action bound
            // to this settlement.
            return CaravanArrivalActionUtility.GetFloatMenuOptions(() => true, () => new KUKKOLO_CaravanArrivalAction_RepatriationPrisoner(settlement), "KUKKOLO_RepatriationPrisoner_label".Translate(), caravan, settlement.Tile, settlement);
        }
        public override void Arrived(Caravan caravan)
        {
            if (caravan != null)
            {
                foreach (var quest in Find.QuestManager.QuestsListForReading.Where(x => x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing))
                {
                    // The quest pawn must belong to a non-player faction, and the caravan must
                    // hold a pawn with the same thingIDNumber whose faction is the settlement's,
                    // e.g. a prisoner carried back to its own faction's base.
                    if (quest != null && quest.AccepterPawn != null && quest.AccepterPawn.Faction != null && quest.AccepterPawn.Faction.IsPlayer == false
                        && caravan.PawnsListForReading.Any(x => x.thingIDNumber == quest.AccepterPawn.thingIDNumber && x.Faction == settlement.Faction))
                    {
                        KUKKOLO_DuressRequest.Surrender(quest);
                        // If the pawn is still in this caravan after Surrender, it is taken out
                        // here.
                        if (caravan.pawns != null && caravan.ContainsPawn(quest.AccepterPawn))
                        {
                            caravan.RemovePawn(quest.AccepterPawn);
                        }
                    }
                }
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_References.Look(ref settlement, "settlement");
        }
    }
}
