// Stand-in for the host game's Danger levels a path may cross.
namespace Verse
{
    public enum Danger { Unspecified, None, Some, Deadly }
}
