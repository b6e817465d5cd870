// Stand-in for the UnityEngine.SocialPlatforms namespace: the project imports it and uses none of its types.
namespace UnityEngine.SocialPlatforms { }
