// Stand-in for the framework mod's ability button (VEF.Abilities.Command_Ability): groups with the same ability of other pawns; a click runs the ability.
using System.Runtime.CompilerServices;
using Verse;

namespace VEF.Abilities
{
    public partial class Command_Ability : Command_Action
    {
        public Ability ability;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Command_Ability(Pawn pawn, Ability ability)
        {
            this.ability = ability;
            defaultLabel = ability.def.LabelCap;
            action = ability.DoAction;
        }

        public override bool GroupsWith(Gizmo other) => other is Command_Ability c && c.ability.def == ability.def;
    }
}
