// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup: exposed parameters kept by name, groups made on demand; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public AudioMixer() { }

        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && parameters.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }

        /// <summary>Groups whose path contains subPath; a group is made under that name the first time one is asked for.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            string wanted = subPath ?? "";
            List<AudioMixerGroup> found = groups.FindAll(g => g.name.Contains(wanted));
            if (found.Count == 0)
            {
                AudioMixerGroup g = new AudioMixerGroup(this, wanted.Length == 0 ? "Master" : wanted);
                groups.Add(g);
                found.Add(g);
            }
            return found.ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; }
    }
}
