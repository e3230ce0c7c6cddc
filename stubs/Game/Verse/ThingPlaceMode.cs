// Stand-in for the host game's ThingPlaceMode: how a dropped thing is placed.
namespace Verse
{
    public enum ThingPlaceMode { Direct, Near, Radius }
}
