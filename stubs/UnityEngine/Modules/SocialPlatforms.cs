// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.IUserProfile): a social user's id and name.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }
}
