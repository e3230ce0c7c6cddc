// Stand-in for the host game's TextureAndColor: a texture and its tint.
using UnityEngine;

namespace Verse
{
    public partial struct TextureAndColor
    {
        private Texture2D texture;
        private Color color;
        public TextureAndColor(Texture2D texture, Color color) { this.texture = texture; this.color = color; }
        public Texture2D Texture => texture;
        public Color Color => color;
        public bool HasValue => texture != null;
    }
}
