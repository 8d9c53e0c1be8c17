// Stand-in for UnityEngine.SocialPlatforms (headless): imported by the code but nothing in it is used; one small type keeps the namespace.
namespace UnityEngine.SocialPlatforms {
    public enum TimeScope {
    }
}
