// Stand-in for NatSuite Recorders (with the project's path argument): MP4/GIF recorders, clock and inputs; no frames are captured or encoded.
using System;
using System.Threading.Tasks;
using NatSuite.Recorders.Clocks;
using NatSuite.Recorders.Internal;
using UnityEngine;

namespace NatSuite.Recorders.Internal
{
    /// <summary>
    /// A recorder writing to a path. Nothing is encoded here: FinishWriting writes no file and
    /// completes with null.
    /// </summary>
    public abstract class NativeRecorder
    {
        protected readonly int width;
        protected readonly int height;
        protected readonly string path;

        protected NativeRecorder(int width, int height, string path)
        {
            this.width = width;
            this.height = height;
            this.path = path;
        }

        public Task<string> FinishWriting()
        {
            return Task.FromResult<string>(null);
        }
    }
}

namespace NatSuite.Recorders
{
    public class MP4Recorder : NativeRecorder
    {
        public MP4Recorder(int width, int height, float frameRate, string path, int sampleRate, int channelCount, int videoBitRate, int keyframeInterval, int audioBitRate)
            : base(width, height, path)
        {
        }
    }

    public class GIFRecorder : NativeRecorder
    {
        public GIFRecorder(int width, int height, float frameDuration, string path)
            : base(width, height, path)
        {
        }
    }
}

namespace NatSuite.Recorders.Clocks
{
    /// <summary>The wall clock the inputs stamp frames with.</summary>
    public class RealtimeClock
    {
    }
}

namespace NatSuite.Recorders.Inputs
{
    /// <summary>Feeds a camera's frames to a recorder; there are no frames to read here.</summary>
    public class CameraInput : IDisposable
    {
        public CameraInput(NativeRecorder recorder, RealtimeClock clock, Camera camera)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Feeds an audio listener's samples to a recorder; there is no audio output here.</summary>
    public class AudioInput : IDisposable
    {
        public AudioInput(NativeRecorder recorder, RealtimeClock clock, Component audioListener)
        {
        }

        public void Dispose()
        {
        }
    }
}
