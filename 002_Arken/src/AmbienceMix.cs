/*
 * Holds a named, serializable set of ambience entries, each recording a preset's name, relative
 * file path, volume and playing flag. Entries are built from ContentItems whose content is an
 * AmbiencePreset, and AllAmbience returns them sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class AmbienceMix
{
    [SerializeField] private string _name;

    [SerializeField] private List<AmbienceMixPreset> _ambiencePresets;

    public AmbienceMix(string name)
    {
        _name = name;
        _ambiencePresets = new List<AmbienceMixPreset>();
    }

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public void AddAmbiencePreset(ContentItem item)
    {
        _ambiencePresets.Add(new AmbienceMixPreset(item));
    }

    public void RemoveAmbiencePreset(ContentItem item)
    {
        _ambiencePresets.Remove(new AmbienceMixPreset(item));
    }

    public List<AmbienceMixPreset> AllAmbience
    {
        get
        {
            // Builds a new sorted list on every call, so adding to or removing from the result
            // leaves the mix unchanged; entries with equal names keep their insertion order.
            return _ambiencePresets.OrderBy(x => x.Name).ToList();
        }
    }

    [Serializable]
    public class AmbienceMixPreset : LinkableContent
    {
        [SerializeField] private string _name;

        [SerializeField] private string _presetRelativePath;
        [SerializeField] private float _volume;

        [SerializeField] private bool _playing;

        public AmbienceMixPreset(string name, string path, float volume, bool playing)
        {
            _name = name;
            _presetRelativePath = path;
            _volume = volume;
            _playing = playing;
        }

        public AmbienceMixPreset(ContentItem item)
        {
            // If the content is not an AmbiencePreset, the entry keeps its default values: null
            // name and path, volume 0 and playing false.
            if(item.Content is AmbiencePreset == false)
            {
                return;
            }

            AmbiencePreset preset = item.Content as AmbiencePreset;

            _name = preset.Name;
            // The path comes from the ContentItem, while name, volume and playing come from the
            // preset it holds.
            _presetRelativePath = item.FilePath;
            _volume = preset.Volume;
            _playing = preset.Playing;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string RelativePath
        {
            get
            {
                return _presetRelativePath;
            }
        }

        public float Volume
        {
            get
            {
                return _volume;
            }
        }

        public bool Playing
        {
            get
            {
                return _playing;
            }
        }
    }
}
