// Stand-in for UnityEngine.SocialPlatforms: the parts only import the namespace.
namespace UnityEngine.SocialPlatforms
{
    public partial interface ISocialPlatform { }
}
