// Stand-in for the host game's Need_Joy: recreation.
using Verse;

namespace RimWorld
{
    public partial class Need_Joy : Need
    {
        public Need_Joy(Pawn pawn) : base(pawn) { }
        public void GainJoy(float amount, JoyKindDef joyKind) { CurLevel += amount; }
    }
}
