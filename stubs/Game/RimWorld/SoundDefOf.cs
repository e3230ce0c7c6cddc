// Stand-in for the host game's common sounds (SoundDefOf).
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class SoundDefOf
    {
        public static SoundDef Click;
        public static SoundDef Tick_High;
        public static SoundDef Tick_Low;
        public static SoundDef Tick_Tiny;
        public static SoundDef Pawn_Melee_Punch_Miss;
        public static SoundDef Pawn_Melee_Punch_HitPawn;
    }
}
