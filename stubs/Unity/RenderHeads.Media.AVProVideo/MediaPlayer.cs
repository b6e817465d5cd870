// Stand-in for AVPro Video 1.x (RenderHeads): MediaPlayer with its Control, Info, Player and Events; no video is decoded.
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None,
        LoadFailed
    }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            Error,
            FinishedPlaying
        }
    }

    /// <summary>
    /// Keeps the playback state honestly (open, playing, looping, volume, rate, position). No frames
    /// are decoded: the video size and length are what an MP4/MOV file's headers declare (0 for any
    /// other file); playback runs through that length at the rate and, not looping, ends with a
    /// FinishedPlaying event. A file that does not exist raises an Error event with LoadFailed, which
    /// Control.GetLastError gives until the next open.
    /// </summary>
    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL
        }

        public bool m_Loop;
        public bool m_Muted;
        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;

        MediaPlayerEvent events;
        readonly MediaControl control;
        readonly MediaInfo info = new MediaInfo();
        readonly MediaRenderer player = new MediaRenderer();
        string path;

        public MediaPlayer()
        {
            control = new MediaControl(this);
        }

        public MediaPlayerEvent Events
        {
            get
            {
                if (events == null) events = new MediaPlayerEvent();
                return events;
            }
        }

        public MediaControl Control { get { return control; } }
        public MediaInfo Info { get { return info; } }
        public MediaRenderer Player { get { return player; } }

        public bool OpenVideoFromFile(FileLocation location, string filePath, bool autoPlay)
        {
            CloseVideo();
            control.lastError = ErrorCode.None;
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                control.lastError = ErrorCode.LoadFailed;
                Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return false;
            }
            path = filePath;
            info.Read(filePath);
            control.looping = m_Loop;
            control.muted = m_Muted;
            control.playing = autoPlay;
            return true;
        }

        public void CloseVideo()
        {
            path = null;
            control.playing = false;
            control.positionMs = 0;
        }

        public void Play() { control.Play(); }
        public void Pause() { control.Pause(); }
        public void Stop() { control.Stop(); }

        /// <summary>
        /// No frame can be read, so the target texture is handed back unchanged.
        /// </summary>
        public Texture2D ExtractFrame(Texture2D target, float timeSeconds, bool accurateSeek, int timeoutMs, int timeThresholdMs)
        {
            return target;
        }

        internal bool IsOpen { get { return path != null; } }

        void Update()
        {
            if (!control.playing || info.lengthMs <= 0f)
                return;
            control.positionMs += Time.deltaTime * 1000f * control.rate;
            if (control.positionMs < info.lengthMs)
                return;
            if (control.looping)
            {
                control.positionMs %= info.lengthMs;
                return;
            }
            control.positionMs = info.lengthMs;
            control.playing = false;
            Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }
    }

    public class MediaControl
    {
        readonly MediaPlayer owner;
        internal bool playing;
        internal bool looping;
        internal bool muted;
        internal float volume = 1f;
        internal float rate = 1f;
        internal float positionMs;
        internal ErrorCode lastError;

        internal MediaControl(MediaPlayer owner)
        {
            this.owner = owner;
        }

        public bool IsPlaying() { return playing; }
        public bool IsBuffering() { return false; }
        public ErrorCode GetLastError() { return lastError; }
        public void Play() { playing = owner.IsOpen; }
        public void Pause() { playing = false; }
        public void Stop() { playing = false; }
        public void Seek(float timeMs) { positionMs = timeMs; }
        public void SetLooping(bool value) { looping = value; }
        public void MuteAudio(bool value) { muted = value; }
        public void SetVolume(float value) { volume = value; }
        public void SetPlaybackRate(float value) { rate = value; }
    }

    public class MediaInfo
    {
        int width, height;
        internal float lengthMs;

        public int GetVideoWidth() { return width; }
        public int GetVideoHeight() { return height; }

        /// <summary>
        /// Reads the movie header ('mvhd': time scale and duration) and the first visual track
        /// header ('tkhd': width and height in 16.16 fixed point) of an MP4/MOV file's box tree.
        /// </summary>
        internal void Read(string filePath)
        {
            width = height = 0;
            lengthMs = 0f;
            using (var s = System.IO.File.OpenRead(filePath))
                Walk(s, 0, s.Length);
        }

        void Walk(System.IO.Stream s, long start, long end)
        {
            var b = new byte[16];
            for (long at = start; at + 8 <= end; )
            {
                s.Position = at;
                if (s.Read(b, 0, 8) < 8) return;
                long size = Big(b, 0, 4), body = at + 8;
                string type = System.Text.Encoding.ASCII.GetString(b, 4, 4);
                if (size == 1)
                {
                    if (s.Read(b, 8, 8) < 8) return;
                    size = Big(b, 8, 8);
                    body += 8;
                }
                else if (size == 0) size = end - at;
                if (size < body - at || at + size > end) return;
                s.Position = body;
                int version = s.ReadByte();
                if (type == "moov" || type == "trak")
                    Walk(s, body, at + size);
                else if (type == "mvhd" && s.Seek(body + (version == 1 ? 20 : 12), System.IO.SeekOrigin.Begin) > 0 && s.Read(b, 0, version == 1 ? 12 : 8) > 0)
                {
                    long scale = Big(b, 0, 4);
                    if (scale > 0) lengthMs = Big(b, 4, version == 1 ? 8 : 4) * 1000f / scale;
                }
                else if (type == "tkhd" && width == 0 && s.Seek(body + 4 + (version == 1 ? 32 : 20) + 52, System.IO.SeekOrigin.Begin) > 0 && s.Read(b, 0, 8) == 8)
                {
                    width = (int)(Big(b, 0, 4) >> 16);
                    height = (int)(Big(b, 4, 4) >> 16);
                }
                at += size;
            }
        }

        static long Big(byte[] b, int at, int count)
        {
            long v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | b[at + i];
            return v;
        }
    }

    /// <summary>The player's frame output; there is nothing to draw.</summary>
    public class MediaRenderer
    {
        public void Render()
        {
        }
    }

    /// <summary>
    /// Shows a MediaPlayer's frames on a mesh; here it only holds its two references.
    /// </summary>
    public class ApplyToMesh : MonoBehaviour
    {
        public MediaPlayer Player { get; set; }
        public Component MeshRenderer { get; set; }
    }
}
