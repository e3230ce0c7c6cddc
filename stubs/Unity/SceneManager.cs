// Stand-in for UnityEngine.SceneManagement (the namespace a plug-in names; no scenes are loaded here).
namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager { }
}
