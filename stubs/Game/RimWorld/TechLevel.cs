// Stand-in for the host game's TechLevel.
namespace RimWorld
{
    public enum TechLevel : byte { Undefined, Animal, Neolithic, Medieval, Industrial, Spacer, Ultra, Archotech }
}
