/*
 * A serializable playlist identified by its name, pack and creator, holding songs as ContentItem
 * entries in a KVPOrderedList that keeps their order. Songs added as raw DrasavoAudioMeta are
 * wrapped in a MusicTrackInfo with every track volume set to 0.8, and the wrapped item is what
 * gets stored and returned. Adding and removing songs raise OnSongsChanged; renaming, moving,
 * refreshing and path updates do not. Equality and hashing use only the three identifying strings,
 * so two playlists with different songs but the same name, pack and creator compare equal.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ArkenPlaylist : LinkableContent
{
    private string _name;
    private string _pack;
    private string _creator;

    /// <summary>
    /// Holds every song in play order; entries are located by their ContentItem or by order index.
    /// </summary>
    private KVPOrderedList<ContentItem> _songs;

    /// <summary>
    /// Not serialized, so subscribers are never saved with the playlist; only the add and remove
    /// methods raise it.
    /// </summary>
    [field: NonSerialized] public event VoidEvent OnSongsChanged;

    public ArkenPlaylist(string name, string pack = "", string creator = "")
    {
        // Newlines in the name become spaces, so "Night\nRain" is stored as "Night Rain"; Rename
        // and SetPack do not apply this.
        if (name.IndexOf('\n') != -1) name = name.Replace('\n', ' ');
        _name = name;
        _pack = pack;
        _creator = creator;
        _songs = new KVPOrderedList<ContentItem>();
    }

    /// <summary>
    /// Only the name and the songs are taken from the other playlist; _pack and _creator are not
    /// assigned here, and no event is raised.
    /// </summary>
    public ArkenPlaylist(DrasavoPlaylist other)
    {
        _name = other._name;
        _songs = new KVPOrderedList<ContentItem>();
        // Walking Ordered and appending each value reproduces the source playlist's song order.
        foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> entry in other._songs.Ordered)
        {
            _songs.AddEntry(entry.Value);
        }
    }

    public string Name => _name;
    
    public string Pack => _pack;

    public string Creator => _creator;

    public int SongCount => _songs.Count;

    public void Rename(string name)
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
    /// After the playlist is moved into its pack, songs that pointed into the author's MyAssets
    /// point at the same files inside the pack folder; songs of other packs keep their paths.
    /// </summary>
    public void UpdatePaths()
    {
        // The pack path is made relative by cutting off the dataPath prefix, which assumes
        // ReturnPackPath starts with dataPath. For example, with a relative pack folder
        // "Packs/Me/Forest/", "MyAssets/Songs/a.rwmeta" becomes "Packs/Me/Forest/Songs/a.rwmeta".
        string packFolder = FilePathLocation.ReturnPackPath(_creator, _pack).Substring(FilePathLocation.dataPath.Length);
        foreach (ContentItem song in _songs.AllValues)
        {
            if (!song.FilePath.StartsWith("MyAssets/")) continue;
            // The matching MusicTrackInfo gets the same new path so its own Path and FullPath
            // follow the moved file.
            song.SetFilePath(packFolder + song.FilePath.Substring("MyAssets/".Length));
            (song.Content as MusicTrackInfo)?.OverridePath(song.FilePath);
        }
    }

    public KVPOrderedList<ContentItem> OrderedSongs
    {
        get => _songs;
        private set { }
    }

    public List<ContentItem> Songs => _songs.AllValues;

    /// <summary>
    /// Does a linear scan comparing the relative FilePath by exact string equality, so a full path
    /// or a differently cased path will not match.
    /// </summary>
    public bool ContainsSong(string songPath)
    {
        foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> kvp in _songs.Ordered)
        {
            if (kvp.Value.FilePath == songPath)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every entry with that path is replaced, not just the first. The metadata is reloaded from
    /// disk and a fresh MusicTrackInfo is built, so custom track volumes go back to the 1 set for
    /// each track name found, and no change event is raised.
    /// </summary>
    public void RefreshSong(string songPath)
    {
        foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> kvp in _songs.Ordered)
        {
            if (kvp.Value.FilePath == songPath)
            {
                DrasavoAudioMeta newMeta = DrasavoLibraryUpgrade.GetContentForFilepath(kvp.Value.FullFilePath).As<DrasavoAudioMeta>();
                kvp.SetValue(new ContentItem(kvp.Value.FullFilePath, new MusicTrackInfo(newMeta, kvp.Value.FilePath)));
            }
        }
    }

    public ContentItem AddSong(ContentItem song)
    {
        // The exact-type check only converts content whose runtime type is DrasavoAudioMeta. A
        // MusicTrackInfo or any other content is stored unchanged, keeping its volumes, and
        // callers should keep the returned item because it may be a new object.
        if (song.Content.GetType().IsEquivalentTo(typeof(DrasavoAudioMeta)))
        {
            song = new ContentItem(song.FullFilePath, new MusicTrackInfo(song.Content as DrasavoAudioMeta, song.FilePath));
            foreach (string trackName in song.As<MusicTrackInfo>().TrackNames)
            {
                song.As<MusicTrackInfo>().SetTrackVolume(trackName, 0.8f);
            }
        }

        _songs.AddEntry(song);
        OnSongsChanged?.Invoke();
        return song;
    }

    /// <summary>
    /// Converts raw audio metadata exactly as AddSong does; what order means, and how out-of-range
    /// values behave, is left to KVPOrderedList.AddEntryAtPosition.
    /// </summary>
    public ContentItem AddSongToPosition(ContentItem song, int order)
    {
        if (song.Content.GetType().IsEquivalentTo(typeof(DrasavoAudioMeta)))
        {
            song = new ContentItem(song.FullFilePath, new MusicTrackInfo(song.Content as DrasavoAudioMeta, song.FilePath));
            foreach (string trackName in song.As<MusicTrackInfo>().TrackNames)
            {
                song.As<MusicTrackInfo>().SetTrackVolume(trackName, 0.8f);
            }
        }

        _songs.AddEntryAtPosition(song, order);
        OnSongsChanged?.Invoke();
        return song;
    }

    public void RemoveSong(ContentItem song)
    {
        _songs.RemoveEntry(song);
        OnSongsChanged?.Invoke();
    }

    public void RemoveSongFromPosition(int position)
    {
        _songs.RemoveEntryFromPosition(position);
        OnSongsChanged?.Invoke();
    }

    /// <summary>
    /// The song takes the destination's current order index; how the other entries shift is decided
    /// by KVPOrderedList.SetNewOrder.
    /// </summary>
    public void MoveSong(ContentItem song, ContentItem destination)
    {
        _songs.SetNewOrder(song, _songs.GetOrderForEntry(destination));
    }

    /// <summary>
    /// Moving up means a lower order index, for example from 3 to 2; no change event is raised.
    /// </summary>
    public void MoveSongUp(ContentItem song)
    {
        _songs.SetNewOrder(song, _songs.GetOrderForEntry(song)-1);
    }
    
    public void MoveSongDown(ContentItem song)
    {
        _songs.SetNewOrder(song, _songs.GetOrderForEntry(song)+1);
    }

    /// <summary>
    /// Uses "is null" rather than == so the null tests do not call this operator again. Two nulls
    /// are equal, and exactly one null is unequal.
    /// </summary>
    public static bool operator ==(DrasavoPlaylist s1, DrasavoPlaylist s2)
    {
        if (s1 is null)
        {
            return s2 is null;
        }
        else
        {
            if (s2 is null) return false;
            return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator;
        }
    }

    public static bool operator !=(DrasavoPlaylist s1, DrasavoPlaylist s2)
    {
        return !(s1 == s2);
    }

    /// <summary>
    /// Requires the exact same runtime type before falling back to the name, pack and creator
    /// comparison.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || obj.GetType() != this.GetType()) return false;
        return this == (DrasavoPlaylist) obj;
    }

    public override int GetHashCode()
    {
        // Equal triples concatenate to the same string, which keeps the hash consistent with ==.
        // Different triples can still collide, such as ("ab", "c", "") and ("a", "bc", "").
        return (_name + _pack + _creator).GetHashCode();
    }
}
