// Stand-in for UnityEngine's Renderer and MeshRenderer components (blank: only whether they are enabled).
namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled = true;
    }

    public partial class MeshRenderer : Renderer { }
}
