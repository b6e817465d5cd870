// Stand-in for Unity Render Streaming (with the project's ResetTrancievers): signaling and video sender state; nothing is streamed.
using UnityEngine;

namespace Unity.RenderStreaming
{
    public class SignalingManager : MonoBehaviour
    {
        bool running;

        public void Run(object signaling, object[] handlers)
        {
            running = true;
        }

        public void Stop()
        {
            running = false;
        }
    }

    public class VideoStreamSender : MonoBehaviour
    {
        float frameRate;

        /// <summary>Project addition: drops the peer transceivers.</summary>
        public void ResetTrancievers()
        {
        }

        public Vector2Int textureSize { get; private set; }

        public void SetTextureSize(Vector2Int size)
        {
            textureSize = size;
        }

        public void SetFrameRate(float value)
        {
            frameRate = value;
        }
    }
}

namespace Unity.RenderStreaming.Signaling { }
