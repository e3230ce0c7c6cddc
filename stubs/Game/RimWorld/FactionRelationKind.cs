// Stand-in for the host game's FactionRelationKind.
namespace RimWorld
{
    public enum FactionRelationKind : byte { Hostile, Neutral, Ally }
}
