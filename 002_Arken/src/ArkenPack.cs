/*
 * Holds one pack of content: songs, sound effects, ambient effects, map tiles and two preset
 * lists, plus the pack's name, creator, image, creation time and official flag. Callers read the
 * content through count properties and All* getters that build a fresh list on each call. A
 * deserialization in preview mode drops the content lists, so the counts and the song, SFX,
 * ambient and tile getters treat a null list as empty. Equality and hashing use only the pack name
 * and creator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ArkenPack
{
    string _packName;
    /// <summary>
    /// Stored as a Windows file time in UTC (100-nanosecond ticks since 1601), taken when the pack
    /// is constructed.
    /// </summary>
    long _creationDate;
    ArkenImage _packImage;

    List<Song> _songs;
    List<SoundEffect> _soundEffects;
    List<AmbientEffect> _ambientEffects;
    List<ArkenTile> _mapTiles;
    List<ArkenAnimatedTile> _mapAnimatedTIles;
    List<SoundscapePreset> _soundscapePresets;
    List<CartographerPreset> _tilePresets;

    string _creator;

    bool _official;

    bool _previewPack;

    public ArkenPack(string name, string user)
    {
        _packName = name;
        _creator = user;
        _creationDate = DateTime.Now.ToFileTimeUtc();
        _packImage = new ArkenImage();
        _songs = new List<Song>();
        _soundEffects = new List<SoundEffect>();
        _ambientEffects = new List<AmbientEffect>();
        _mapTiles = new List<ArkenTile>();
        _soundscapePresets = new List<SoundscapePreset>();
        _tilePresets = new List<CartographerPreset>();
        _previewPack = false;
    }

    /// <summary>
    /// Get the pack name
    /// </summary>
    public string Name
    {
        get
        {
            return _packName;
        }
        set
        {
            _packName = value;
        }
    }

    /// <summary>
    /// Returns the packImage
    /// </summary>
    public ArkenImage Image
    {
        get
        {
            return _packImage;
        }
        set
        {
            _packImage = value;
        }
    }

    public string User
    {
        get
        {
            return _creator;
        }
    }

    public string CreationDate
    {
        get
        {
            // Converts the file time back and formats it as a short date in the current culture,
            // so the text differs between locales.
            DateTime time = DateTime.FromFileTimeUtc(_creationDate);
            return time.ToShortDateString();
        }
    }

    public int SongCount
    {
        get
        {
            // Songs are null in a preview pack, which counts as zero here; the other counts below
            // do the same.
            if (_songs != null) return _songs.Count;
            return 0;
        }
    }

    public int SFXCount
    {
        get
        {
            return _soundEffects != null ? _soundEffects.Count : 0;
        }
    }

    public int AmbientCount
    {
        get
        {
            return _ambientEffects != null ? _ambientEffects.Count : 0;
        }
    }

    public int TileCount
    {
        get
        {
            return _mapTiles != null ? _mapTiles.Count : 0;
        }
    }

    public void SetOfficial(bool official)
    {
        _official = official;
    }

    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    public bool Official
    {
        get { return _official; }
    }

    /// <summary>
    /// Returns a new list on each call, so adding or removing through it leaves the pack's own list
    /// unchanged; the Song objects themselves are shared.
    /// </summary>
    public List<Song> AllSongs
    {
        get { return _songs != null ? new List<Song>(_songs.ToArray()) : new List<Song>(); }
    }

    public List<AmbientEffect> AllAmbient
    {
        get { return _ambientEffects != null ? new List<AmbientEffect>(_ambientEffects.ToArray()) : new List<AmbientEffect>(); }
    }

    public List<SoundEffect> AllSFX
    {
        get { return _soundEffects != null ? new List<SoundEffect>(_soundEffects.ToArray()) : new List<SoundEffect>(); }
    }

    /// <summary>
    /// This getter has no null check; the constructor and OnDeserialized both give the list a
    /// value, and preview mode does not clear it.
    /// </summary>
    public List<SoundscapePreset> AllSoundscapePresets
    {
        get { return new List<SoundscapePreset>(_soundscapePresets.ToArray()); }
    }

    public List<ArkenTile> AllArkenTiles
    {
        get
        {
            if (_mapTiles == null) return new List<ArkenTile>();
            return new List<ArkenTile>(_mapTiles.ToArray());
        }
    }

    public List<ArkenTile> AllDrasavoTiles => AllArkenTiles;

    /// <summary>
    /// Everything an unpack writes: songs, SFX, ambience, tiles and both preset lists.
    /// </summary>
    public int AllContentCount => SongCount + SFXCount + AmbientCount + AllArkenTiles.Count + AllSoundscapePresets.Count + AllCartographerPresets.Count;

    /// <summary>
    /// Skips presets whose Tiles list is empty, so such presets are also left out of
    /// AllContentCount.
    /// </summary>
    public List<CartographerPreset> AllCartographerPresets
    {
        get
        {
            List<CartographerPreset> presets = new List<CartographerPreset>();
            foreach (CartographerPreset pre in _tilePresets)
            {
                if (pre.Tiles.Count > 0)
                {
                    presets.Add(pre);
                }
            }
            return presets;
        }
    }

    /// <summary>
    /// Makes sure all lists are always actual.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
        // Animated tiles are always discarded after loading, whatever the context holds.
        _mapAnimatedTIles = null;
        // Serialized data without these lists gives null fields; they are created empty so the
        // getters and the song loop below can iterate them.
        if (_songs == null) _songs = new List<Song>();
        if (_soundscapePresets == null) _soundscapePresets = new List<SoundscapePreset>();
        if (_tilePresets == null) _tilePresets = new List<CartographerPreset>();

        // The context must be null or a boxed bool, or the cast throws. A false value loads the
        // pack as a preview: song raw data is released first, then all four content lists are set
        // to null and their counts read zero. A null or true context keeps everything.
        if(context.Context != null && !(bool)context.Context)
        {
            foreach (Song song in _songs) song.DeleteRAWS();
            _previewPack = true;
            _songs = null;
            _soundEffects = null;
            _ambientEffects = null;
            _mapTiles = null;
        }
    }

    public static bool operator ==(ArkenPack pack1, ArkenPack pack2)
    {
        if (ReferenceEquals(pack1, null) && ReferenceEquals(pack2, null)) return true;
        else if (ReferenceEquals(pack1, null) || ReferenceEquals(pack2, null)) return false;

        // Packs are equal when name and creator match, and GetHashCode below uses these same
        // fields.
        return pack1._packName == pack2._packName && pack1._creator == pack2._creator;
    }

    public static bool operator !=(ArkenPack pack1, ArkenPack pack2)
    {
        return !(pack1 == pack2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != this.GetType()) return false;
        return this == (ArkenPack)obj;
    }

    public override int GetHashCode()
    {
        // unchecked lets the multiplication wrap on overflow instead of throwing. A null name or
        // creator contributes 0; for example, a name hashing to h with no creator gives (h * 31) ^
        // 0.
        unchecked
        {
            return ((_packName != null ? _packName.GetHashCode() : 0) * 31) ^ (_creator != null ? _creator.GetHashCode() : 0);
        }
    }
}
