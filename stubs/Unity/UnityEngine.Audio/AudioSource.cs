// Stand-in for UnityEngine.AudioSource and AudioClip: SKELETON declarations, completed by the modules helper.
namespace UnityEngine
{
    public sealed class AudioClip : Object { }
    public sealed class AudioSource : Behaviour { }
}
