// Stand-in for the host game's InteractionWorker_RecruitAttempt: a warden recruits a prisoner.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class InteractionWorker_RecruitAttempt : InteractionWorker
    {
        /// <summary>
        /// Ignores both flags and sends no letter, unlike RimWorld's recruitment.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DoRecruit(Pawn recruiter, Pawn recruitee, out string letterLabel, out string letter, bool useAudiovisualEffects = true, bool sendLetter = true)
        {
            letterLabel = "LetterLabelMessageRecruitSuccess";
            letter = "MessageRecruitSuccess";
            recruitee.SetFaction(recruiter.Faction, recruiter);
        }
    }
}
