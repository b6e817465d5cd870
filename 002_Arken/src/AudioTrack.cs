using UnityEngine;
using static Utilities;
using static Constants;
using UnityEngine.Networking;
using System;


[System.Serializable]
public class AudioTrack
{
    //An audio track has many pieces
    //Name of track
    private string _trackName;
    //Original File
    private string _originalFile;
    //Byte data for clip
    private byte[] _clipRAW;
    //Name of parent
    private string _parentName;


    public AudioTrack(string parentName, string trackName, string originalFile, byte[] data)
    {
        this._parentName = parentName;
        _trackName = trackName;
        _originalFile = originalFile;
        _clipRAW = data;
    }

    public AudioTrack(string parentName, string trackName, string originalFile)
    {
        this._parentName = parentName;
        _trackName = trackName;
        _originalFile = originalFile;

    }

    //Change the name of the track
    public void SetTrackName(string trackName)
    {
        _trackName = trackName;
    }

    public void SetRAW(byte[] data)
    {
        _clipRAW = data;
    }

    //The loaded clip
    [System.NonSerialized]
    private AudioClip _clipAudio;

    public void SetAudioClip(AudioClip clip)
    {
        _clipAudio = clip;
    }

    public void RemoveAudioClip()
    {
        // Destroys the loaded clip but keeps the reference, so Clip still returns the destroyed
        // object afterwards.
        GameObject.Destroy(_clipAudio);
    }

    public void RemoveRAW()
    {
        _clipRAW = null;
    }

    //Is this file currently playing?
    [System.NonSerialized]
    private bool _isPlaying;

    public bool IsPlaying
    {
        get { return _isPlaying; }
    }

    //Sets whether this track is playing or not
    public void SetPlaying(bool val)
    {
        _isPlaying = val;
    }

    //Return the raw clip data for the file
    public byte[] ClipRAW
    {
        get { return _clipRAW; }
    }

    //Simple get the name of this track
    public string Name
    {
        get { return _trackName; }
    }

    //Name of the source of this track
    public string OriginalFile
    {
        get { return _originalFile; }
    }

    public AudioClip Clip
    {
        get { return _clipAudio; }
    }

    //Equals opp
    public static bool operator ==(AudioTrack s1, AudioTrack s2)
    {
        if (ReferenceEquals(s1, null))
        {
            return ReferenceEquals(s2, null);
        }
        if (ReferenceEquals(s2, null))
        {
            return false;
        }
        // Tracks are equal when both track name and parent name match; the file and audio data are
        // not compared.
        return (s1._trackName == s2._trackName && s1._parentName == s2._parentName);
    }

    //Not equals opp
    public static bool operator !=(AudioTrack s1, AudioTrack s2)
    {
        return !(s1 == s2);
    }
    public override bool Equals(object obj)
    {
        //Very stock standard equals over here
        if (obj == null || obj.GetType() != this.GetType())
        {
            return false;
        }
        return this == (AudioTrack)obj;
    }
    /// <summary>
    /// This hash is based on reference identity, so tracks that are equal by name still hash
    /// differently in sets or dictionaries.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
