// Stand-in for UnityEngine's RenderTexture: a blank texture that a camera would render into.
namespace UnityEngine
{
    public partial class RenderTexture : Texture
    {
        public RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }
}
