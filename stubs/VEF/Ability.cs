// Stand-in for the framework mod's ability (VEF.Abilities.Ability): a pawn's ability with a cooldown tick; its action starts targeting with its verb.
using Verse;
using RimWorld;

namespace VEF.Abilities
{
    public partial class Ability
    {
        public Pawn pawn;
        public AbilityDef def;
        /// <summary>The game tick at which the ability is ready again.</summary>
        public int cooldown;
        private Verb verb;

        public Ability(Pawn pawn, AbilityDef def) { this.pawn = pawn; this.def = def; }

        public Verb GetVerb => verb ??= new Verb { caster = pawn, verbProps = new VerbProperties() };

        public virtual bool IsEnabledForPawn(out string reason)
        {
            reason = cooldown > GenTicks.TicksGame ? "AbilityOnCooldown".Translate((cooldown - GenTicks.TicksGame).ToStringTicksToPeriod()).RawText : null;
            return reason == null;
        }

        public virtual void DoAction() => Find.Targeter.BeginTargeting(GetVerb);
    }
}
