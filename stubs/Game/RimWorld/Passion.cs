// Stand-in for the host game's Passion enum.
namespace RimWorld
{
    public enum Passion : byte { None, Minor, Major }
}
