/*
 * Holds a named sound-effect palette, identified by name, pack and creator, with an ordered list
 * of effect entries and an optional image. Added items are rewrapped so that each stored
 * ContentItem holds an AmbienceTrack. Adding and removing entries raise OnUnassignedTracksChanged.
 * Equality and hashing use only name, pack and creator, so two palettes with the same identity but
 * different entries are equal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SFXPalette : LinkableContent
{
    /// <summary>
    /// The ordered store of effect entries. Both add methods wrap the content before storing it
    /// here.
    /// </summary>
    KVPOrderedList<ContentItem> _unassignedsfxContent;


    string _name, _pack, _creator;

    DrasavoImage _image;

    /// <summary>
    /// Newlines in the name become spaces, and a null name throws at IndexOf. Pack and creator
    /// start out empty.
    /// </summary>
    public SFXPalette(string name)
    {
        if (name.IndexOf('\n') != -1)
            name = name.Replace('\n', ' ');

        _name = name;
        _pack = "";
        _creator = "";
        _unassignedsfxContent = new KVPOrderedList<ContentItem>();
    }

    public string Name {
        get { return _name; }
    }
    
    public string Pack {
        get {
            return _pack;
        }
    }
    public string Creator {
        get {
            return _creator;
        }
    }

    public DrasavoImage AmbienceImage {
        get { return _image; }
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public void SetPack(string pack)
    {
        _pack = pack;
    }

    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    /// <summary>
    /// After the palette is moved into its pack, effects that pointed into the author's MyAssets
    /// point at the same files inside the pack folder; effects of other packs keep their paths.
    /// </summary>
    public void UpdateAmbiencePaths()
    {
        // The pack folder relative to dataPath, found by cutting dataPath's length off the pack
        // path. Example: MyAssets/Rain.wav becomes the pack folder followed by Rain.wav.
        string packFolder = FilePathLocation.ReturnPackPath(_creator, _pack).Substring(FilePathLocation.dataPath.Length);
        foreach (ContentItem track in _unassignedsfxContent.AllValues)
        {
            if (track.FilePath.StartsWith("MyAssets/")) track.SetFilePath(packFolder + track.FilePath.Substring("MyAssets/".Length));
        }
    }

    public void SetAmbienceImage(DrasavoImage image)
    {
        _image = image;
    }

    public List<ContentItem> AllTracksAsContentItem
    {
        get {
            return _unassignedsfxContent.AllValues;
        }
    }

    public KVPOrderedList<ContentItem> AllUnassignedTracks {
        get { return _unassignedsfxContent; }
    }

    

    public List<KVPOrderedList<ContentItem>.KVPEntry<ContentItem>> AllUnassignedTracksOrdered {
        get { return _unassignedsfxContent.Ordered; }
    }

    /// <summary>
    /// NonSerialized on the backing field keeps subscribers out of the serialized data.
    /// </summary>
    [field: NonSerialized]
    public event VoidEvent OnUnassignedTracksChanged;

    public void SetAmbienceImage(Texture2D image)
    {
        // Stores the texture as PNG-encoded bytes in a new DrasavoImage.
        DrasavoImage newImage = new DrasavoImage();
        newImage.SetTexRAW(image.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
        SetAmbienceImage(newImage);
    }

    /// <summary>
    /// Stores a new ContentItem with the same full path. DrasavoAudioMeta content is wrapped in a
    /// new AmbienceTrack; any other content is cast with as, so a type other than AmbienceTrack is
    /// stored as null.
    /// </summary>
    public void AddTrack(ContentItem track)
    {
        AmbienceTrack _track;
        if (track.Content is DrasavoAudioMeta)
        {
            _track = new AmbienceTrack(track.Content as DrasavoAudioMeta);
        }
        else
        {
            _track = track.Content as AmbienceTrack;
        }
        track = new ContentItem(track.FullFilePath, _track, false);
        _unassignedsfxContent.AddEntry(track);

        if (OnUnassignedTracksChanged != null)
            OnUnassignedTracksChanged();
    }

    /// <summary>
    /// Uses the same wrapping as AddTrack but inserts the entry at position in the ordered list.
    /// </summary>
    public void AddTrackAtPosition(ContentItem track, int position)
    {
        AmbienceTrack _track;
        if (track.Content is DrasavoAudioMeta)
        {
            _track = new AmbienceTrack(track.Content as DrasavoAudioMeta);
        }
        else
        {
            _track = track.Content as AmbienceTrack;
        }
        track = new ContentItem(track.FullFilePath, _track, false);
        _unassignedsfxContent.AddEntryAtPosition(track, position);

        if (OnUnassignedTracksChanged != null)
            OnUnassignedTracksChanged();
    }

    public void RemoveTrack(ContentItem track)
    {
        _unassignedsfxContent.RemoveEntry(track);

        if (OnUnassignedTracksChanged != null)
            OnUnassignedTracksChanged();
    }

    /// <summary>
    /// Raises the change event once, after all removals, not once per item.
    /// </summary>
    public void RemoveTracks(List<ContentItem> tracks)
    {
        foreach (ContentItem track in tracks)
            _unassignedsfxContent.RemoveEntry(track);

        if (OnUnassignedTracksChanged != null)
            OnUnassignedTracksChanged();
    }

    /// <summary>
    /// Unlike the other edits, a swap does not raise OnUnassignedTracksChanged.
    /// </summary>
    public void SwapTracks(ContentItem t1, ContentItem t2)
    {
        _unassignedsfxContent.Swap(t1, t2);
    }

    public int NoOfTracks {
        get { return _unassignedsfxContent.Count; }
    }

    public static bool operator ==(SFXPalette s1, SFXPalette s2)
    {
        // Two nulls are equal and a single null is not. The 'is null' checks avoid calling this
        // operator again.
        if (s1 is null)
            return s2 is null;
        else if (s2 is null)
            return false;

        return
            s1._name == s2._name &&
            s1._pack == s2._pack &&
            s1._creator == s2._creator;
    }

    public static bool operator !=(SFXPalette s1, SFXPalette s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        // Requires an exact type match, so an instance of a subclass never equals a plain
        // SFXPalette.
        if (obj == null || obj.GetType() != GetType())
            return false;

        return this == (obj as SFXPalette);
    }

    public override int GetHashCode()
    {
        // Hashes the same three fields that == compares, plus the type, so equal palettes give
        // equal hashes.
        return (_name + _pack + _creator + GetType()).GetHashCode();
    }

    public override string ToString()
    {
        return _name;
    }
}
