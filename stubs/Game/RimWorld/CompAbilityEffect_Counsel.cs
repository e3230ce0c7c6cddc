// Stand-in for the host game's ability effects (CompAbilityEffect, CompAbilityEffect_Counsel).
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class CompProperties_AbilityEffect : AbilityCompProperties
    {
        public RimWorld.ThoughtDef failedThoughtRecipient;
    }

    public partial class AbilityCompProperties
    {
        public System.Type compClass;
    }

    public abstract partial class AbilityComp
    {
        public Ability parent;
        public AbilityCompProperties props;
    }

    public partial class CompAbilityEffect : AbilityComp
    {
        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest) { }
    }

    public partial class CompAbilityEffect_Counsel : CompAbilityEffect
    {
        public CompProperties_AbilityEffect Props => (CompProperties_AbilityEffect)props;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest) { base.Apply(target, dest); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float ChanceForPawn(Pawn pawn) => 0.5f;
    }
}
