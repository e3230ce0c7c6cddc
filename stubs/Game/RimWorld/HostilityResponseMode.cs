// Stand-in for the host game's HostilityResponseMode: how a pawn answers threats.
namespace RimWorld
{
    public enum HostilityResponseMode : byte { Ignore, Attack, Flee }
}
