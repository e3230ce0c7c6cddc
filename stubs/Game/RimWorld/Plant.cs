// Stand-in for the host game's plants (Plant, PlantProperties): a plant's growth and whether its kind is a tree.
using Verse;

namespace RimWorld
{
    public partial class Plant : ThingWithComps
    {
        public float Growth { get; set; } = 1f;
    }

    public partial class PlantProperties
    {
        public bool isTree;
        public bool IsTree => isTree;
    }
}
