// Stand-in for the host game's CompEquippable: the verbs a weapon gives its holder.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class CompEquippable : ThingComp
    {
        private Verb primaryVerb;
        /// <summary>The verb of the def's first verb properties (a plain verb when it has none), cast by the holder.</summary>
        public Verb PrimaryVerb => primaryVerb ??= MakeVerb(parent?.def?.Verbs.FirstOrDefault() ?? new VerbProperties());
        private Verb MakeVerb(VerbProperties props)
        {
            Verb verb = (Verb)System.Activator.CreateInstance(props.verbClass);
            verb.caster = (parent?.holdingOwner as Pawn_EquipmentTracker)?.pawn;
            verb.verbProps = props;
            return verb;
        }
        public List<Verb> AllVerbs => new List<Verb> { PrimaryVerb };
    }
}
