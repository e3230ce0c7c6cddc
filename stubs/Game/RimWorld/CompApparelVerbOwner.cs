// Stand-in for the host game's CompApparelVerbOwner: worn apparel with a verb and charges, giving its wearer a command.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class CompApparelVerbOwner : ThingComp
    {
        public int remainingCharges = 1;
        public int maxCharges = 1;
        private Verb verb;
        public Pawn Wearer => (parent as Apparel)?.Wearer;
        public Verb PrimaryVerb => verb ??= new Verb { caster = Wearer, verbProps = parent.def.Verbs.FirstOrDefault() ?? new VerbProperties() };
        public string GizmoExtraLabel => $"{remainingCharges} / {maxCharges}";

        public virtual bool CanBeUsed(out string reason)
        {
            reason = remainingCharges > 0 ? null : "CommandNoCharges".Translate(parent.LabelCap).RawText;
            return reason == null;
        }

        /// <summary>The wearer's command for this apparel.</summary>
        public IEnumerable<Gizmo> CompGetWornGizmosExtra()
        {
            yield return new Command_VerbOwner(this) { verb = PrimaryVerb, defaultLabel = parent.LabelCap };
        }
    }
}
