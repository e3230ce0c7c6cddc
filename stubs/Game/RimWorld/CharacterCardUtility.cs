// Stand-in for the host game's CharacterCardUtility: the character tab's card.
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public static partial class CharacterCardUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DoLeftSection(Rect rect, Rect leftRect, Pawn pawn) { Widgets.Label(leftRect, pawn.LabelShort); }
    }
}
