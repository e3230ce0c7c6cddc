// Stand-in for UnityEngine.Assertions.Must: the parts only import the namespace.
namespace UnityEngine.Assertions.Must
{
    public static partial class MustExtensions { }
}
