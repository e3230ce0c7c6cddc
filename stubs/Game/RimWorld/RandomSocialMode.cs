// Stand-in for the host game's RandomSocialMode: how freely a pawn starts social talk.
namespace RimWorld
{
    public enum RandomSocialMode : byte { Off, Quiet, Normal, SuperActive }
}
