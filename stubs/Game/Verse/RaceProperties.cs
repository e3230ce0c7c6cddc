// Stand-in for the host game's race properties (RaceProperties): mechanoid or not, meat and leather, humanlike, body.
namespace Verse
{
    public partial class RaceProperties
    {
        public bool IsFlesh => true;
        public System.Collections.Generic.List<RimWorld.HediffGiverSetDef> hediffGiverSets;
        public float lifeExpectancy = 80f;
        public bool mechanoid;
        public ThingDef meatDef;
        public ThingDef leatherDef;
        public bool IsMechanoid => mechanoid;
        public bool humanlike;
        public BodyDef body;
        public bool Humanlike => humanlike;
        public bool Animal => !humanlike && !mechanoid;
    }
}
