// Stand-in for the host game's Command_Psycast: a psycast's button, showing the psyfocus cost.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class Command_Psycast : Command_Ability
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Command_Psycast(Psycast ability, Pawn pawn) : base(ability, pawn) { }

        public override string TopRightLabel { [MethodImpl(MethodImplOptions.NoInlining)] get => ability.def.PsyfocusCostPercent; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DisabledCheck() => base.DisabledCheck();
    }
}
