// Stand-in for the host game's special recipe products (SpecialProductType).
namespace Verse
{
    public enum SpecialProductType { Butchery, Smelted }
}
