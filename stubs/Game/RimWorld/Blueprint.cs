// Stand-in for the host game's blueprints (Blueprint).
using Verse;

namespace RimWorld
{
    public partial class Blueprint : ThingWithComps { }
}
