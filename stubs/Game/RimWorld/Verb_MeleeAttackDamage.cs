// Stand-in for the host game's melee verbs (Verb_MeleeAttack, Verb_MeleeAttackDamage).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public abstract partial class Verb_MeleeAttack : Verb
    {
    }

    public partial class Verb_MeleeAttackDamage : Verb_MeleeAttack
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<DamageInfo> DamageInfosToApply(LocalTargetInfo target)
        {
            // One fixed blunt hit, not RimWorld's tool-based damage.
            yield return new DamageInfo(DamageDefOf.Blunt, 5f, 0f, -1f, caster);
        }
    }
}
