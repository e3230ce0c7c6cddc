// Stand-in for the host game's SocialCardUtility: the social tab's card.
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public static partial class SocialCardUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawSocialCard(Rect rect, Pawn pawn) { Widgets.Label(rect, pawn.LabelShort); }
    }
}
