// Stand-in for the psycasts mod's psycast button (VanillaPsycastsExpanded.Command_Ability_Psycast): shows the psyfocus cost top right.
using System.Runtime.CompilerServices;
using Verse;
using VEF.Abilities;

namespace VanillaPsycastsExpanded
{
    public partial class Command_Ability_Psycast : Command_Ability
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Command_Ability_Psycast(Pawn pawn, Ability ability) : base(pawn, ability) { }

        public override string TopRightLabel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ability.def.GetModExtension<AbilityExtension_Psycast>()?.GetPsyfocusUsedByPawn(ability.pawn).ToStringPercent();
        }
    }
}
