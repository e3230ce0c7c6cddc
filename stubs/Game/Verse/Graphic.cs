// Stand-in for the host game's graphics (Graphic, Graphic_Multi): a texture path drawn with one blank material and one mesh.
using UnityEngine;

namespace Verse
{
    public partial class Graphic
    {
        public string path;
        public Color color = Color.white;
        public Color colorTwo = Color.white;
        public Vector2 drawSize = Vector2.one;
        protected Shader shader;
        protected Material mat;
        public Shader Shader => shader;
        public virtual void Init(string path, Shader shader, Vector2 drawSize, Color color, Color colorTwo)
        {
            this.path = path; this.shader = shader; this.drawSize = drawSize; this.color = color; this.colorTwo = colorTwo;
            mat = MaterialPool.MatFrom(ContentFinder<Texture2D>.Get(path), shader, color);
        }
        public virtual Material MatAt(Rot4 rot, Thing thing = null) => mat;
        public virtual Mesh MeshAt(Rot4 rot) => MeshPool.GridPlane(drawSize);
        public virtual Graphic GetColoredVersion(Shader newShader, Color newColor, Color newColorTwo) =>
            GraphicDatabase.Get(GetType(), path, newShader, drawSize, newColor, newColorTwo);
    }

    /// <summary>A graphic with one texture per facing; the stand-in draws the same material for each.</summary>
    public partial class Graphic_Multi : Graphic { }
}
