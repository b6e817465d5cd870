// Stand-in for UnityEngine.AudioSource and AudioListener: playback state kept honestly (clip, time, volume, isPlaying); nothing is sounded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Plays nothing aloud, but keeps what a game reads back: time advances while playing (the frame
    /// loop calls AdvanceAll(Time.deltaTime) each frame), playback ends at the clip's end unless it
    /// loops, and Pause/UnPause/Stop behave as in Unity.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> active = new List<AudioSource>();

        AudioClip playingClip;
        float position;
        float delay;
        bool playing;
        bool paused;
        float oneShotLeft;
        float sourceVolume = 1f;
        float sourcePitch = 1f;
        float pan;
        float blend;
        int sourcePriority = 128;

        AudioClip assigned;

        /// <summary>Assigning another clip stops the one playing, as in Unity.</summary>
        public AudioClip clip
        {
            get { return assigned; }
            set
            {
                if (value != assigned && playing) Stop();
                assigned = value;
            }
        }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get { return sourceVolume; } set { sourceVolume = Clamp(value, 0f, 1f); } }
        public float pitch { get { return sourcePitch; } set { sourcePitch = Clamp(value, -3f, 3f); } }
        public float panStereo { get { return pan; } set { pan = Clamp(value, -1f, 1f); } }

        public bool isPlaying { get { return (playing && !paused && delay <= 0f) || oneShotLeft > 0f; } }

        /// <summary>Playback position in seconds within the playing clip (the assigned clip when stopped).</summary>
        public float time
        {
            get { return position; }
            set
            {
                if (!playing) playingClip = clip;
                position = playingClip == null ? 0f : Clamp(value, 0f, playingClip.length);
            }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            if (playingClip != clip) position = 0f;
            else if (playing && !paused) position = 0f;
            playingClip = clip;
            this.delay = Math.Max(0f, delay);
            playing = true;
            paused = false;
            Track();
        }

        public void Pause()
        {
            if (playing) paused = true;
        }

        public void UnPause()
        {
            if (playing) paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            delay = 0f;
            position = 0f;
            oneShotLeft = 0f;
            active.Remove(this);
        }

        /// <summary>
        /// The last samples.Length frames played of the channel (a mono clip's one channel feeds both), at the source's volume;
        /// silence while nothing plays or the source is muted.
        /// </summary>
        public void GetOutputData(float[] samples, int channel)
        {
            if (samples == null) return;
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || mute || playingClip == null || playingClip.channels == 0 || playingClip.length <= 0f) return;
            int channels = playingClip.channels;
            float[] frames = new float[samples.Length * channels];
            playingClip.GetData(frames, Math.Max(0, (int)(position / playingClip.length * playingClip.samples) - samples.Length));
            for (int i = 0; i < samples.Length; i++) samples[i] = frames[i * channels + Math.Min(channel, channels - 1)] * sourceVolume;
        }

        /// <summary>Advances every playing source; the frame loop calls this once per frame.</summary>
        public static void AdvanceAll(float deltaTime)
        {
            foreach (AudioSource source in active.ToArray())
            {
                if (source.destroyed || source.owner == null) { active.Remove(source); continue; }
                source.Advance(deltaTime);
            }
        }

        internal void Advance(float dt)
        {
            if (dt <= 0f || (AudioListener.pause && !ignoreListenerPause)) return;
            oneShotLeft = Math.Max(0f, oneShotLeft - dt);
            if (playing && !paused)
            {
                float step = dt;
                if (delay > 0f)
                {
                    float waited = Math.Min(delay, step);
                    delay -= waited;
                    step -= waited;
                }
                if (step > 0f && playingClip != null)
                {
                    float length = playingClip.length;
                    position += step * Math.Abs(sourcePitch);
                    if (position >= length)
                    {
                        if (loop && length > 0f) position %= length;
                        else { playing = false; position = 0f; }
                    }
                }
            }
            if (!playing && oneShotLeft <= 0f) active.Remove(this);
        }

        void Track()
        {
            if (!active.Contains(this)) active.Add(this);
        }

        // Frame-loop messages: as in Unity, an enabled source set to play on awake starts, and disabling stops it.
        void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        void OnDisable()
        {
            Stop();
        }

        static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
    }

    /// <summary>The ears of the scene: a static pause, nothing heard.</summary>
    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
