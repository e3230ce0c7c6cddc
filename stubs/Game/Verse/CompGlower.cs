// Stand-in for the host game's light comp (CompGlower, CompProperties_Glower): a spawned thing glows in its colour.
namespace Verse
{
    public partial class CompProperties_Glower : CompProperties
    {
        public ColorInt glowColor = new ColorInt(255, 255, 255, 0);
        public float glowRadius = 14f;
        public CompProperties_Glower() { compClass = typeof(CompGlower); }
    }

    public partial class CompGlower : ThingComp
    {
        public CompProperties_Glower Props => (CompProperties_Glower)props;
        public bool Glows => parent.Spawned;
        private ColorInt? glowColorInt;
        public ColorInt GlowColor { get => glowColorInt ?? Props.glowColor; set => glowColorInt = value; }
    }
}
