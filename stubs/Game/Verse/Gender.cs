// Stand-in for the host game's Gender.
namespace Verse
{
    public enum Gender : byte { None, Male, Female }
}
