// Stand-in for the host game's thing groups (ThingRequestGroup) that ListerThings sorts things into.
namespace Verse
{
    public enum ThingRequestGroup { Undefined, Apparel, Weapon, Pawn, ProjectileInteractable }
}
