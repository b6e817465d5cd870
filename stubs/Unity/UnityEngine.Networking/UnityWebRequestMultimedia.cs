// Stand-in for UnityEngine.Networking.UnityWebRequestTexture and UnityWebRequestMultimedia: GET requests whose body becomes a texture or an audio clip.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(!nonReadable), null); }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null); }
    }
}
