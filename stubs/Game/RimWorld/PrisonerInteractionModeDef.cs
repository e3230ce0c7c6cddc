// Stand-in for the host game's PrisonerInteractionModeDef: what the warden does with a prisoner.
using Verse;

namespace RimWorld
{
    public partial class PrisonerInteractionModeDef : Def { }
}
