/*
 * Defines a mental state that treats as hostile any pawn currently running the prisoner education
 * job, turns off random social interactions, and on start hands its stored enemyTarget to the
 * pawn's mind state. SquareWave holds a value, the game tick when it was created and a coin-flip
 * boolean.
 */
using RimWorld;
using System;
using Verse;
using Verse.AI;

namespace solleTec
{
    internal class SquareWave
    {
        internal SquareWave(int value)
        {
            keep = value;
            tick = Find.TickManager.TicksGame;
            flag = UnityEngine.Random.value < 0.5f;
        }
        internal int keep;
        internal int tick;
        internal bool flag;
    }

    internal class KUKKOLO_MentalState_Resistance :MentalState
    {
        internal Pawn enemyTarget;
        /// <summary>
        /// Hostility depends only on the other pawn's current job def name, so it follows that
        /// pawn's job as it changes. Non-pawn things are never forced hostile.
        /// </summary>
        public override bool ForceHostileTo(Thing t)
        {
            if (t is Pawn)
            {
                Pawn pawn = (Pawn)t;
                if (pawn.CurJob != null && pawn.CurJob.def != null && pawn.CurJob.def.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName)
                {
                    return true;
                }
            }
            return false;
        }
        public override RandomSocialMode SocialModeMax()
        {
            return RandomSocialMode.Off;
        }
        public override void PostStart(string reason)
        {
            // The enemyTarget field is copied once, before the base start logic runs. Changing the
            // field later does not reach the mind state.
            if(this.pawn != null && this.pawn.mindState != null)
            {
                this.pawn.mindState.enemyTarget = this.enemyTarget;
            }
            base.PostStart(reason);
        }
    }
}
