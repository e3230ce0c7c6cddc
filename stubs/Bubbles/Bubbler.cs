// Stand-in for the Bubbles mod's Bubbler (speech bubbles over pawns): the part only checks that the type is loaded.
namespace Bubbles.Core
{
    public static class Bubbler { }
}
