// Stand-in for the host game's equipment slot kind (EquipmentType).
namespace Verse
{
    public enum EquipmentType { None, Primary }
}
