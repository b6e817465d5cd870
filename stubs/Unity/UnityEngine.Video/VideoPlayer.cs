// Stand-in for UnityEngine.Video.VideoPlayer: playback state and events without decoding; a WebM file's frame size is read from its header; a video's length is 0.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    /// <summary>
    /// Nothing is decoded or drawn, so a video has no frames or length; a prepared WebM file gives
    /// its frame size (PixelWidth/PixelHeight of its first video track). What callers wait on
    /// still happens, a frame at a time, as the frame loop calls AdvanceAll each frame: a prepared
    /// file (one that exists) raises prepareCompleted, Play raises started and makes isPlaying true,
    /// and on the next frame the (empty) video reaches its end: loopPointReached is raised and
    /// playback stops, unless isLooping. A missing file raises errorReceived instead.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        static readonly List<VideoPlayer> pending = new List<VideoPlayer>();

        string address;
        bool prepareRequested;
        bool playRequested;
        bool playing;
        bool paused;
        // Replaced, never changed in place, so a copied component doesn't share them.
        Dictionary<ushort, float> trackVolumes = new Dictionary<ushort, float>();
        Dictionary<ushort, bool> trackMutes = new Dictionary<ushort, bool>();

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        /// <summary>Setting a new address drops the prepared state; with playOnAwake the player opens and plays it, as callers that only set url expect.</summary>
        public string url
        {
            get { return address; }
            set
            {
                if (value == address) return;
                address = value;
                isPrepared = false;
                playing = false;
                if (playOnAwake && isActiveAndEnabled) Play();
            }
        }

        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        /// <summary>The renderer whose material shows the video (a Renderer in Unity).</summary>
        public Component targetMaterialRenderer { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get { return playing && !paused; } }
        public double time { get; set; }
        public long frame { get { return 0; } }
        public ulong frameCount { get { return 0; } }
        public uint width { get; private set; }
        public uint height { get; private set; }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) { trackVolumes = new Dictionary<ushort, float>(trackVolumes) { [trackIndex] = volume < 0f ? 0f : volume > 1f ? 1f : volume }; }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { trackMutes = new Dictionary<ushort, bool>(trackMutes) { [trackIndex] = mute }; }

        /// <summary>With no source set there is nothing to open, so Prepare and Play wait for one (setting url plays on awake).</summary>
        public void Prepare()
        {
            if (isPrepared || string.IsNullOrEmpty(address)) return;
            prepareRequested = true;
            Track();
        }

        public void Play()
        {
            if (playing && paused)
            {
                paused = false;
                return;
            }
            if (playing || string.IsNullOrEmpty(address)) return;
            prepareRequested = !isPrepared;
            playRequested = true;
            Track();
        }

        public void Pause()
        {
            if (playing) paused = true;
            else if (playRequested) playRequested = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            playRequested = false;
            prepareRequested = false;
            isPrepared = false;
            time = 0;
            pending.Remove(this);
        }

        /// <summary>Moves every player on by a frame; the frame loop calls this once per frame.</summary>
        public static void AdvanceAll()
        {
            foreach (VideoPlayer player in pending.ToArray())
            {
                if (player.destroyed || player.owner == null) { pending.Remove(player); continue; }
                player.Advance();
            }
        }

        void Advance()
        {
            if (playing)
            {
                if (paused) return;
                // The video is empty, so a frame of playback reaches its end.
                time = 0;
                loopPointReached?.Invoke(this);
                if (!isLooping && playing)
                {
                    playing = false;
                }
                if (!playing) pending.Remove(this);
                return;
            }
            if (prepareRequested)
            {
                prepareRequested = false;
                string problem = Open();
                if (problem != null)
                {
                    playRequested = false;
                    pending.Remove(this);
                    errorReceived?.Invoke(this, problem);
                    return;
                }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (playRequested && isPrepared)
            {
                playRequested = false;
                playing = true;
                paused = false;
                started?.Invoke(this);
                return;
            }
            if (!playRequested) pending.Remove(this);
        }

        /// <summary>Checks the source can be opened: a local file must exist; other addresses are not fetched here.</summary>
        string Open()
        {
            if (string.IsNullOrEmpty(address)) return "No video source set";
            if (!address.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && address.Contains("://")) return "Cannot read video from " + address;
            string path = address.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? address.Substring(5) : address;
            while (path.StartsWith("//", StringComparison.Ordinal)) path = path.Substring(1);
            if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
            if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
            if (!File.Exists(path)) return "Cannot read file.";
            width = height = 0;
            using (Stream s = File.OpenRead(path))
                ReadSize(s, s.Length);
            return null;
        }

        /// <summary>
        /// Walks the Matroska/WebM element tree (EBML: variable-length IDs and sizes) through
        /// Segment, Tracks, TrackEntry and Video to the first track's PixelWidth and PixelHeight.
        /// </summary>
        void ReadSize(Stream s, long end)
        {
            while (s.Position < end && (width == 0 || height == 0))
            {
                long id = Number(s, false), size = Number(s, true);
                if (id < 0 || size == -2) return;
                long next = size < 0 ? end : Math.Min(end, s.Position + size);
                if (id == 0x18538067 || id == 0x1654AE6B || id == 0xAE || id == 0xE0)
                    ReadSize(s, next);
                else if (id == 0xB0 || id == 0xBA)
                {
                    uint value = 0;
                    for (long i = 0; i < size; i++) value = (value << 8) | (uint)s.ReadByte();
                    if (id == 0xB0) width = value; else height = value;
                }
                s.Position = next;
            }
        }

        /// <summary>An EBML variable-length number: an ID keeps its length marker, a size drops it (-1 when all ones, unknown); -2 at a bad byte or the end.</summary>
        static long Number(Stream s, bool isSize)
        {
            int first = s.ReadByte();
            if (first <= 0) return -2;
            int length = 1;
            while ((first & (0x80 >> (length - 1))) == 0) length++;
            long value = isSize ? first & (0xFF >> length) : first;
            bool allOnes = value == (0xFF >> length);
            for (int i = 1; i < length; i++)
            {
                int b = s.ReadByte();
                if (b < 0) return -2;
                value = (value << 8) | (uint)b;
                allOnes &= b == 0xFF;
            }
            return isSize && allOnes ? -1 : value;
        }

        void Track()
        {
            if (!pending.Contains(this)) pending.Add(this);
        }

        // Frame-loop messages: as in Unity, an enabled player set to play on awake starts, and disabling stops it.
        void OnEnable()
        {
            if (playOnAwake && !string.IsNullOrEmpty(address)) Play();
        }

        void OnDisable()
        {
            Stop();
        }
    }

    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
}
