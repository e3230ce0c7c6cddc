/*
 * Runs a raid group sent after one pawn, rescueTarget. CreateGraph starts the group in
 * KUKKOLO_LordToil_OperationRecapture, which is built with that target. The group then moves to
 * KUKKOLO_LordToil_Kidnap either when the lord receives the memo "transitionToExitMap" or after a
 * random 33000–38000 ticks, and the timed route also posts a give-up message. The toil reads
 * unleasherdTick through its lord's job, so the two classes share that field.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI.Group;

namespace solleTec
{
    public class KUKKOLO_LordJob_OperationRecapture : LordJob_AssaultColony
    {
        private static readonly IntRange AssaultTimeBeforeGiveUp = new IntRange(26000, 38000);

        private static readonly IntRange SapTimeBeforeGiveUp = new IntRange(33000, 38000);

        /// <summary>
        /// This range sets the tick count of the timed give-up transition in CreateGraph.
        /// </summary>
        private static readonly IntRange BreachTimeBeforeGiveUp = new IntRange(33000, 38000);

        public Pawn rescueTarget;

        private Faction assaulterFaction;

        private bool sappers;

        private bool useAvoidGridSmart = false;

        bool breachers = false;

        private bool canKidnap = true;

        private bool canTimeoutOrFlee = true;

        private bool canSteal = true;
        private bool canPickUpOpportunisticWeapons = false;

        /// <summary>
        /// A value of -1 means unset. The toil acts on this field only when it is above 0: it then
        /// stops its carrier search at one pawn while the game tick is at most one past this value.
        /// </summary>
        public int unleasherdTick = -1;

        public KUKKOLO_LordJob_OperationRecapture()
        {
        }
        public KUKKOLO_LordJob_OperationRecapture(Faction assaulterFaction, bool canKidnap = true, bool canTimeoutOrFlee = true, bool sappers = false, bool useAvoidGridSmart = false, bool canSteal = true, bool breachers = false, bool canPickUpOpportunisticWeapons = false, Pawn rescueTarget = null)
        {
            this.assaulterFaction = assaulterFaction;
            this.canKidnap = true;
            this.canTimeoutOrFlee = canTimeoutOrFlee;
            this.sappers = false;
            this.useAvoidGridSmart = useAvoidGridSmart;
            this.canSteal = canSteal;
            this.breachers = true;
            this.canPickUpOpportunisticWeapons = canPickUpOpportunisticWeapons;
            this.rescueTarget = rescueTarget;
        }
        public override StateGraph CreateGraph()
        {
            StateGraph stateGraph = new StateGraph();
            List<LordToil> assaultToil = new List<LordToil>();
            LordToil startingToil = new KUKKOLO_LordToil_OperationRecapture(rescueTarget);
            // The flag is copied only when true, so false leaves whatever value the toil starts
            // with.
            if (useAvoidGridSmart)
            {
                startingToil.useAvoidGrid = useAvoidGridSmart;
            }
            stateGraph.AddToil(startingToil);
            assaultToil.Add(startingToil);

            KUKKOLO_LordToil_Kidnap kidnap = new KUKKOLO_LordToil_Kidnap();
            kidnap.useAvoidGrid = true;
            stateGraph.AddToil(kidnap);
            Transition transition = new Transition(startingToil, kidnap);
            transition.AddTrigger(new Trigger_Memo("transitionToExitMap"));
            stateGraph.AddTransition(transition);
            Transition transition2 = new Transition(startingToil, kidnap);

            IntRange intRange = BreachTimeBeforeGiveUp;
            // RandomInRange is drawn once, when the graph is built, so each graph keeps one fixed
            // timeout, for example 35000 ticks.
            transition2.AddTrigger(new Trigger_TicksPassed(intRange.RandomInRange));
            // This needs a non-null assaulterFaction with a def. The message is filled with the
            // faction's capitalized plural pawn name and its name.
            transition2.AddPreAction(new TransitionAction_Message("MessageRaidersGivenUpLeaving".Translate(assaulterFaction.def.pawnsPlural.CapitalizeFirst(), assaulterFaction.Name)));
            stateGraph.AddTransition(transition2);

            return stateGraph;
        }

        public override bool AddFleeToil => false;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_References.Look(ref rescueTarget, "rescueTarget");
            // A save without this key loads 0, which the toil treats like -1 because it only acts
            // on values above 0.
            Scribe_Values.Look(ref unleasherdTick, "unleasherdTick", 0, false);

            Scribe_References.Look(ref assaulterFaction, "assaulterFaction2");
            Scribe_Values.Look(ref useAvoidGridSmart, "useAvoidGridSmart2");
        }
    }
}
