// Stand-in for the host game's CompEquippable: the verbs a weapon gives its holder.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class CompEquippable : ThingComp
    {
        private Verb primaryVerb;
        public Verb PrimaryVerb => primaryVerb ??= new Verb { caster = (parent?.holdingOwner as Pawn_EquipmentTracker)?.pawn, verbProps = new VerbProperties() };
        public List<Verb> AllVerbs => new List<Verb> { PrimaryVerb };
    }
}
