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
    /// Keeps the playback state honestly (open, playing, looping, volume, rate, position). With no
    /// decoder the video size stays 0 and no frames come; a file that does not exist raises an Error
    /// event with LoadFailed.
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
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return false;
            }
            path = filePath;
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

        internal MediaControl(MediaPlayer owner)
        {
            this.owner = owner;
        }

        public bool IsPlaying() { return playing; }
        public bool IsBuffering() { return false; }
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
        public int GetVideoWidth() { return 0; }
        public int GetVideoHeight() { return 0; }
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
