/*
 * Builds an in-memory index from artist name to content file paths, filled as audio content
 * finishes loading. Initialize creates the list and subscribes AddArtists to
 * DrasavoLibraryUpgrade.OnContentLoaded, so it must run before content loads.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ArtistManager
{
    public static event StringEvent OnArtistAdded;

    public class Artist
    {
        string _artist;
        List<string> _paths;

        public Artist(string tag)
        {
            _artist = tag;
            _paths = new List<string>();
        }

        public string ArtistName
        {
            get
            {
                return _artist;
            }
        }

        /// <summary>
        /// Returns the live list, so changes a caller makes to it alter the index.
        /// </summary>
        public List<string> Paths
        {
            get
            {
                return _paths;
            }
        }

        public void AddContent(string path)
        {
            if(!_paths.Contains(path))
                _paths.Add(path);
        }

        public void RemoveContent(string path)
        {
            _paths.Remove(path);
        }
    }

    static List<Artist> _artists;
    
    public static void Initialize()
    {
        _artists = new List<Artist>();
        DrasavoLibraryUpgrade.OnContentLoaded += AddArtists;
    }

    public static void AddArtists(ContentItem i)
    {
        // Items whose content is not DrasavoAudioMeta are ignored. OnArtistAdded fires for every
        // name on each call, even when the artist and path were already known.
        if (i.Content is DrasavoAudioMeta) {
            foreach(string s in i.As<DrasavoAudioMeta>().Artists) {
                Artist a = GetArtistForName(s);
                if (a == null) {
                    a = new Artist(s);
                }
                a.AddContent(i.FilePath);
                if(!_artists.Contains(a))
                    _artists.Add(a);
                if(OnArtistAdded != null)
                    OnArtistAdded(s); 
            }
        }
    }

    public static void RemoveTag (string tag, string path)
    {
       
    }

    public static Artist GetArtistForName(string tag)
    {
        // Linear search with an exact, case-sensitive name match.
        foreach(Artist a in _artists) {
            if(a.ArtistName == tag)
                return a;
        }
        return null;
    }

    public static List<string> AllArtists
    {
        get
        {
            List<string> a = new List<string>();
            foreach(Artist artist in _artists) {
                a.Add(artist.ArtistName);
            }
            // Builds a fresh sorted copy, so callers cannot change the index through it.
            return a.OrderBy(x=>x).ToList();
        }
    }
}
