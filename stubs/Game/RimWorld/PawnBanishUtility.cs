// Stand-in for the host game's PawnBanishUtility: banishing a pawn after a confirmation.
using System;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public static partial class PawnBanishUtility
    {
        public static string GetBanishPawnDialogText(Pawn banishedPawn) => "ConfirmBanishPawnDialog";
        public static bool WouldBeLeftToDie(Pawn p, int tile) => p.Downed;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowBanishPawnConfirmationDialog(Pawn pawn, Action onConfirm = null)
        {
            Find.WindowStack.Add(Dialog_MessageBox.CreateConfirmation("ConfirmBanishPawnDialog", delegate { Banish(pawn); onConfirm?.Invoke(); }));
        }
        /// <summary>
        /// Only the faction is cleared, and tile and giveThoughts are ignored; the game also gives
        /// thoughts and handles the pawn's tile.
        /// </summary>
        public static void Banish(Pawn pawn, int tile = -1, bool giveThoughts = true) { pawn.SetFaction(null); }
    }
}
