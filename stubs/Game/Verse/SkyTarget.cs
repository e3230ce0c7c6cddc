// Stand-in for the host game's sky (SkyTarget, SkyColorSet, SkyManager): the map's current sky is a plain sky whose glow follows the sun.
using UnityEngine;

namespace Verse
{
    public partial struct SkyColorSet
    {
        public Color sky;
        public Color shadow;
        public Color overlay;
        public float saturation;
        public SkyColorSet(Color sky, Color shadow, Color overlay, float saturation) { this.sky = sky; this.shadow = shadow; this.overlay = overlay; this.saturation = saturation; }
    }

    public partial struct SkyTarget
    {
        public float glow;
        public SkyColorSet colors;
        public float lightsourceShineSize;
        public float lightsourceShineIntensity;
        public SkyTarget(float glow, SkyColorSet colorSet, float lightsourceShineSize, float lightsourceShineIntensity)
        {
            this.glow = glow; colors = colorSet; this.lightsourceShineSize = lightsourceShineSize; this.lightsourceShineIntensity = lightsourceShineIntensity;
        }
        public static SkyTarget Lerp(SkyTarget a, SkyTarget b, float t) => new SkyTarget(Mathf.Lerp(a.glow, b.glow, t),
            new SkyColorSet(Color.Lerp(a.colors.sky, b.colors.sky, t), Color.Lerp(a.colors.shadow, b.colors.shadow, t), Color.Lerp(a.colors.overlay, b.colors.overlay, t), Mathf.Lerp(a.colors.saturation, b.colors.saturation, t)),
            Mathf.Lerp(a.lightsourceShineSize, b.lightsourceShineSize, t), Mathf.Lerp(a.lightsourceShineIntensity, b.lightsourceShineIntensity, t));
    }

    public partial class SkyManager
    {
        private readonly Map map;
        public SkyManager(Map map) { this.map = map; }
        /// <summary>
        /// The sky here is always white with a fixed grey shadow and full shine, and only its glow
        /// follows the sun, unlike the game, which blends weather and map conditions into it.
        /// </summary>
        public SkyTarget CurSky => new SkyTarget(RimWorld.GenCelestial.CurCelestialSunGlow(map), new SkyColorSet(Color.white, new Color(0.6f, 0.6f, 0.6f), Color.white, 1f), 1f, 1f);
    }
}
