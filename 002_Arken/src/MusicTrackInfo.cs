/*
 * Serializable per-song settings: name, artists, relative path, pack, creator and a volume for
 * each named track. The string and DrasavoAudioMeta constructors load the song's .rwfile from
 * dataPath to learn the track names, each starting at volume 1, while the SFX constructor uses a
 * single track named "1". Only tracks known at construction can hold a volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class MusicTrackInfo
{
    private string _name;
    private string _artists;
    private string _songPath;
    private string _pack;
    private string _creator;
    /// <summary>
    /// Keys are fixed at construction; no method adds or removes them.
    /// </summary>
    private Dictionary<string, float> _trackVolumes;
    
    [field: NonSerialized] public event StringEvent OnTrackVolumeChanged;

    public MusicTrackInfo(string name, string path, string artists, string pack = "", string creator = "")
    {
        _name = name;
        _songPath = path;
        _artists = artists;
        _pack = pack;
        _creator = creator;
        _trackVolumes = new Dictionary<string, float>();
        GetTrackNames();
    }

    public MusicTrackInfo(DrasavoAudioMeta meta, string path)
    {
        _name = meta.Name;
        _songPath = path;
        _artists = meta.ArtistString;
        _pack = meta.Pack;
        _creator = meta.Creator;
        _trackVolumes = new Dictionary<string, float>();
        GetTrackNames();
    }

    public MusicTrackInfo(DrasavoSFXMeta meta, string path)
    {
        _name = meta.Name;
        _songPath = path;
        _artists = meta.Creator;
        _pack = meta.Pack;
        _creator = meta.Creator;
        // No file is loaded here; the SFX gets exactly one track, "1", at full volume.
        _trackVolumes = new Dictionary<string, float>(){{"1",1f}};
    }
    
    private void GetTrackNames()
    {
        // A relative path such as "Audio/Songs/Rain.rwmeta" loads dataPath plus that path with its
        // extension replaced by .rwfile. If the result is not DrasavoAudio, no track names are
        // added, so TrackNames stays empty.
        object obj = FilesManager.LoadFile(FilePathLocation.dataPath + Utilities.ReplaceExtension(_songPath, ".rwfile"), false);
        DrasavoAudio audio = obj as DrasavoAudio;
        Debug.Log("Attempting to load audio: " + _songPath);
        Debug.Log("Loaded audio type: " + obj?.GetType());
        
        if (audio == null)
        {
            return;
        }

        List<string> trackNames = audio.GetTrackNames();

        foreach (string s in trackNames)
        {
            // Dictionary.Add throws ArgumentException if the audio reports the same track name
            // twice.
            _trackVolumes.Add(s, 1);
        }
    }

    public string Name => _name;

    public string Path => _songPath;

    public string FullPath => FilePathLocation.dataPath + _songPath;
    
    public string Artists => _artists;

    /// <summary>
    /// Creator "Quavobex" always reports pack "Belveto" whatever was stored.
    /// </summary>
    public string Pack => _creator == "Quavobex" ? "Belveto" : _pack;

    public void SetPack(string pack)
    {
        _pack = pack;
    }

    public string Creator => _creator;

    public void SetName(string name)
    {
        _name = name;
    }

    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    /// <summary>
    /// Unknown track names read as 0, not as the default of 1.
    /// </summary>
    public float GetTrackVolume(string track)
    {
        if (_trackVolumes.ContainsKey(track))
        {
            return _trackVolumes[track];
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Unknown names are ignored, but OnTrackVolumeChanged still fires for them.
    /// </summary>
    public void SetTrackVolume(string track, float volume)
    {
        if (_trackVolumes.ContainsKey(track))
        {
            _trackVolumes[track] = volume;
        }

        OnTrackVolumeChanged?.Invoke(track);
    }

    /// <summary>
    /// Only the path changes; the track names and volumes are kept.
    /// </summary>
    public void OverridePath(string newPath)
    {
        _songPath = newPath;
    }

    /// <summary>
    /// Returns a new list each call, so changing it does not affect the stored volumes.
    /// </summary>
    public List<string> TrackNames => _trackVolumes.Keys.ToList();
}
