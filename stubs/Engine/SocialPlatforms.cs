// Stand-in for the engine's UnityEngine.SocialPlatforms namespace: the scripts only import it; one empty interface makes it exist.
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
    }
}
