// Stand-in for the host game's quest states and outcomes (QuestState, QuestEndOutcome).
namespace RimWorld
{
    public enum QuestState : byte { NotYetAccepted, Ongoing, EndedUnknownOutcome, EndedSuccess, EndedFailed, EndedOfferExpired, EndedInvalid }
    public enum QuestEndOutcome : byte { Unknown, Success, Fail, InvalidPreAcceptance }
    public enum QuestPartState : byte { NeverEnabled, Enabled, Disabled }
}
