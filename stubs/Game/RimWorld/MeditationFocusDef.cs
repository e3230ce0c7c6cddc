// Stand-in for the host game's MeditationFocusDef: a kind of meditation focus.
using Verse;

namespace RimWorld
{
    public partial class MeditationFocusDef : Def { }
}
