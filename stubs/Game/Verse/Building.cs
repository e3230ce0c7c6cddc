// Stand-in for the host game's buildings (Building).
namespace Verse
{
    public partial class Building : ThingWithComps { }
}
