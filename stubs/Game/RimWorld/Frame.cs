// Stand-in for the host game's construction frames (Frame).
using Verse;

namespace RimWorld
{
    public partial class Frame : Building { }
}
