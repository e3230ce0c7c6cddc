// Stand-in for the host game's Command_Ability: the button of one pawn's ability; a click starts targeting or queues the cast.
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class Command_Ability : Command
    {
        protected Ability ability;
        public Ability Ability => ability;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Command_Ability(Ability ability, Pawn pawn)
        {
            this.ability = ability;
            defaultLabel = ability.def.LabelCap;
        }

        public override string TopRightLabel { [MethodImpl(MethodImplOptions.NoInlining)] get => ability.GizmoExtraLabel; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GroupsWith(Gizmo other) => other is Command_Ability c && c.ability == ability;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DisabledCheck()
        {
            disabled = ability.GizmoDisabled(out string reason);
            disabledReason = reason;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ProcessInput(Event ev)
        {
            base.ProcessInput(ev);
            if (ability.def.targetRequired) Find.Targeter.BeginTargeting(ability.verb);
            else ability.QueueCastingJob(ability.pawn, LocalTargetInfo.Invalid);
        }
    }
}
