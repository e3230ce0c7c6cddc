// Stand-in for the host game's World: the planet beyond the maps and its world pawns.
using System.Collections.Generic;
using System.Linq;

namespace RimWorld.Planet
{
    public partial class World
    {
        public System.Collections.Generic.IEnumerable<Verse.Pawn> PlayerPawnsForStoryteller => Verse.Find.Maps.SelectMany(m => m.mapPawns.FreeColonists);
        public RimWorld.StoryState StoryState => storyState ??= new RimWorld.StoryState(null);
        private RimWorld.StoryState storyState;
        public WorldPawns worldPawns = new WorldPawns();
        public WorldObjectsHolder worldObjects = new WorldObjectsHolder();
    }
}
