// Stand-in for FFmpegOut (with the project's additions): camera capture settings and state; nothing is piped to FFmpeg.
using UnityEngine;

namespace FFmpegOut
{
    public enum FFmpegPreset
    {
        H264Default,
        VP8Default
    }

    public static class FFmpegPipe
    {
        /// <summary>Project addition: makes the bundled FFmpeg executable; there is none here.</summary>
        public static void SetCHMOD()
        {
        }
    }

    /// <summary>
    /// Keeps size, preset, path and whether it is capturing; no video file is written.
    /// </summary>
    public class CameraCapture : MonoBehaviour
    {
        public int width;
        public int height;
        public FFmpegPreset preset;

        string path;
        bool capturing;

        public void StartCapture(string outputPath)
        {
            path = outputPath;
            capturing = true;
        }

        public void StopCapture()
        {
            capturing = false;
        }
    }

    /// <summary>Project addition: switches between the recording and the normal frame rate.</summary>
    public class FrameRateController : MonoBehaviour
    {
        bool recording;

        public void SetRecordingFramerate()
        {
            recording = true;
        }

        public void SetStandardFramerate()
        {
            recording = false;
        }
    }
}
