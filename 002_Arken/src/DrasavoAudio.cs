/*
 * Models one audio entry (a song, ambient effect or sound effect) as shared metadata plus an
 * ordered list of AudioTrack objects, looked up by name or by index. Constructors either start
 * empty or copy fields from an AmbientEffect, Song or SoundEffect, and set IsSong to match. Tracks
 * are added by name and skipped when that name already exists, so track names stay unique within
 * the entry, and name lookups return the first match. Equality and hashing rest only on name, pack
 * and creator. After deserialization, SetCategory moves the first tag into the category when none
 * was stored.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;

[System.Serializable]
public class DrasavoAudio{
	//Variables
	//==========//
	private string _name;
	private string _pack;
	private string _creator;
	private string _album;
	private string _category;
	private float _duration;
	private bool _isSong;
	private int _orderValue;

	private List<string> _tags;
	private List<string> _artists;
	private List<AudioTrack> _tracks;

	/// <summary>
	/// Newlines in the name are replaced with spaces, so "Dark\nForest" becomes "Dark Forest". The
	/// artist, track and tag lists start empty.
	/// </summary>
	public DrasavoAudio (string name, string pack, string creator, bool song){
		if (name.IndexOf ('\n') != -1) {
			name = name.Replace('\n', ' ');
		}
		_name = name;
		_pack = pack;
		_creator = creator;
		_artists = new List<string>();
		_tracks = new List<AudioTrack>();
		_tags = new List<string>();
		_isSong = song;
	}

	public DrasavoAudio(AmbientEffect amb)
	{
		_name = amb.Name;
		_pack = amb.Pack;
		_creator = amb.Creator;
		_tracks = amb.Tracks;
		_tags = amb.Tags;
		_duration = amb.Duration;
		_artists = new List<string>();
		_isSong = false;
	}

	public DrasavoAudio(Song s)
	{
		_name = s.Name;
		_pack = s.Pack;
		_creator = s.Creator;
		_tracks = s.Tracks;
		_artists = s.Artists;
		_tags = s.Tags;
		_duration = s.Duration;
		_isSong = true;
	}

	/// <summary>
	/// Sound effects carry a category but no duration, so duration is set to 0 here.
	/// </summary>
	public DrasavoAudio(SoundEffect s)
	{
		_name = s.Name;
		_pack = s.Pack;
		_creator = s.Creator;
		_tracks = s.Tracks;
		_category = s.Category;
		_tags = s.Tags;
		_duration = 0;
		_artists = new List<string>();
		_isSong = false;
	}

	//Events
	//==========//
	[field: NonSerialized]
	public event DrasavoAudioTrackEvent OnTrackAdded;

	//Access methods
	//==========//
	public string Name{ get { return _name; } }
	public string Pack{ get { return _pack; } }
	public string Creator{ get { return _creator; } }
	public void SetPack(string pack) { _pack = pack; }
	public void SetCreator(string creator) { _creator = creator; }

	public void SetIsSong(bool value)
	{
		_isSong = value;
	}
	public bool IsSong { get { return _isSong; } }

	public void SetAlbum(string album)
	{
		_album = album;
	}
	public string Album{ get { return _album; } }
	public string Category { get { return _category; } }

	public void SetDuration(float duration)
	{
		_duration = duration;
	}

	public void SetOrderValue(int order)
	{
		_orderValue = order;
	}

	public int OrderValue { get { return _orderValue; } }

	public float Duration{ get { return _duration; } }

	public void AddArtist(string artist)
	{
		_artists.Add (artist);
	}
	/// <summary>
	/// Splits on commas without trimming, so "A, B" yields "A" and " B". The list overload then
	/// copies the items.
	/// </summary>
	public void SetArtists(string artists)
	{
		List<string> newList = new List<string> (artists.Split (','));
		SetArtists (newList);
	}
	/// <summary>
	/// Builds a new list instead of keeping the caller's, so later changes to the argument list
	/// don't reach this entry.
	/// </summary>
	public void SetArtists(List<string> artists)
	{
		_artists = new List<string> ();
		foreach (string a in artists) {
			_artists.Add(a);
		}
	}
	public List<string> Artists	{
		get { return _artists; }
	}

	/// <summary>
	/// Joins artists with ", ", so ["A","B"] gives "A, B" and an empty list gives an empty string.
	/// TagsString below follows the same rule.
	/// </summary>
	public string ArtistsString {
		get 
		{
			string artists = "";
			for (int i = 0; i < _artists.Count; i++) {
				artists += _artists [i];
				if (i + 1 != _artists.Count) {
					artists += ", ";
				}
			}
			return artists;
		}
	}

	public List<string> Tags{ get { return _tags; } }

	public string TagsString
	{
		get
		{
			string tags = "";
			for (int i = 0; i < _tags.Count; i++)
			{
				tags += _tags[i];
				if (i + 1 != _tags.Count)
				{
					tags += ", ";
				}
			}
			return tags;
		}
	}
	
	public int NoOfTracks{ get { return _tracks.Count; } }

	public void SetCategory(string category)
	{
		_category = category;
	}
	//Required methods
	//==========================//
	public void AddTrack(string trackName, string originalFile, byte[] rawData)
	{
		// A track whose name already exists is ignored. This overload stores the supplied raw
		// bytes and does not raise OnTrackAdded; the file-only overload below does.
		if (AudioTrackExists (trackName) == false) {
			AudioTrack track = new AudioTrack (_name, trackName, originalFile, rawData);
			_tracks.Add (track);
		}
	}

	public void AddTrack(string trackName, string originalFile)
	{
		// Uses the same duplicate check. OnTrackAdded fires only for a newly added track and only
		// when a handler is attached. The event is not serialized, so handlers must be attached
		// again after loading.
		if (AudioTrackExists (trackName) == false) {
			Debug.Log("Track doesn't exist");
			AudioTrack track = new AudioTrack (_name, trackName, originalFile);
			_tracks.Add (track);
			if (OnTrackAdded != null) {
				OnTrackAdded(track);
			}
		}
	}
	/// <summary>Gets the audio asset of a specific track as an AudioClip.</summary>
	/// <returns>The Music Asset to play.</returns>
	/// <param name="clip">Track number.</param>
	public AudioClip GetClipAudio(int clip)
	{
		// An index at or past the end falls back to the first track: index 5 with 2 tracks returns
		// track 0. With no tracks the result is null.
		if (_tracks.Count <= clip) {
			if (_tracks.Count > 0) {
				return _tracks [0].Clip;
			} else {
				return null;
			}
		} else {
			return _tracks [clip].Clip;
		}
	}

	/// <summary>Gets an AudioClip from a track with name.</summary>
	/// <returns>The Asset.</returns>
	/// <param name="clip">Clip.</param>
	public AudioClip GetClipAudio (string clip)
	{
		// Returns the clip of the first track with exactly this name, or null when no track
		// matches.
		foreach (AudioTrack a in _tracks)
		{
			if (a.Name == clip)
			{
				return a.Clip;
			}
		}
		return null;
	}

	/// <summary>Sets the clip's AudioClip so it can be played in game.</summary>
	/// <param name="clip">Track name.</param>
	/// <param name="audio">Track AudioClip.</param>
	public void SetClipAudio (string clip, AudioClip audio)
	{
		// Every track with a matching name receives the clip. A name that matches nothing changes
		// nothing.
		foreach (AudioTrack a in _tracks) {
			if (a.Name == clip)
			{
				a.SetAudioClip (audio);
			}
		}
	}

	public void SetSongName (string name)
	{
		_name = name;
	}

	//Removes the AudioClips for all audio game objects
	public void RemoveAudioClips()
	{
		foreach (AudioTrack a in _tracks) {
			a.RemoveAudioClip ();
		}
	}

	//Checks if the track is in the song
	public bool AudioTrackExists (string trackName) 
	{
		foreach (AudioTrack track in _tracks) {

			if (track.Name == trackName) {
				return true;
			}
		}
		return false;
	}

	//Finds the original audio file for the track if it exists
	public byte[] GetRAWForTrack (string trackName)
	{
		// When no track matches, a one-byte array is returned instead of null. The index overload
		// does the same for numbers past the end.
		foreach (AudioTrack track in _tracks) {
			if (track.Name == trackName) {
				return track.ClipRAW;
			}
		}
		return new byte[1];
	}

	public byte[] GetRAWForTrack (int track)
	{
		if (track >= _tracks.Count) {
			return new byte[1];
		}
		return _tracks [track].ClipRAW;
	}

	//Gets a list of track names
	public List<string> GetTrackNames()
	{
		List<string> trackNames = new List<string> ();
		foreach (AudioTrack t in _tracks) {
			trackNames.Add (t.Name);
		}
		return trackNames;
	}

	public AudioTrack GetTrackForName (string trackName)
	{
		foreach (AudioTrack track in _tracks)
		{
			if (track.Name == trackName)
			{
				return track;
			}
		}
		return null;
	}

	public AudioTrack GetTrackForNumber (int trackNo)
	{
		if (_tracks.Count <= trackNo) {
			return null;
		} else {
			return _tracks [trackNo];
		}
	}

	//Deletes RAW bytes from all tracks
	public void DeleteRAWS()
	{
		foreach (AudioTrack track in _tracks) {
			track.RemoveRAW ();
		}
	}

	//Deletes a track from the song
	public void DeleteTrack(AudioTrack track)
	{
		// The clip and raw data are released before the track is removed from the list.
		track.RemoveAudioClip ();
		track.RemoveRAW ();
		_tracks.Remove (track);
	}

	public void DeleteTrack(string track)
	{
		DeleteTrack (GetTrackForName (track));
	}

	[OnDeserialized]
	void PreviewPack(StreamingContext context)
	{

	}

	//Quality of life methods
	//==========================//
	public static bool operator ==(DrasavoAudio s1, DrasavoAudio s2)
	{
		// If both are null, or both are same instance, return true.
		if (System.Object.ReferenceEquals(s1, s2))
		{
			return true;
		}

		// If one is null, but not both, return false.
		if (((object)s1 == null) || ((object)s2 == null))
		{
			return false;
		}

		// Return true if the fields match:
		if (s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator)
		{
			return true;
		}
		return false;
	}

	public static bool operator !=(DrasavoAudio s1, DrasavoAudio s2)
	{
		return !(s1 == s2);
	}

	public override bool Equals(System.Object obj)
	{
		// If parameter is null return false.
		if(obj == null || obj.GetType() != this.GetType()) {
			return false;
		}
		// Only objects of exactly this runtime type can be equal. The comparison then defers to
		// operator ==, which checks name, pack and creator.
		return this == (DrasavoAudio)obj;
	}

	public override int GetHashCode()
	{
		// Hashes the concatenated name, pack and creator, the same fields that operator ==
		// compares.
		return (_name + _pack + _creator).GetHashCode();
	}

	public bool HasTag(string tag)
	{
		// The query goes through the same Utilities.CapitalizeFirstLetter call that SetTags
		// applies, so it is compared against tags in their stored form.
		return _tags.Contains(Utilities.CapitalizeFirstLetter(tag));
	}

	public void SetTags(string tags)
	{
		SetTags(tags.Split (','));
	}

	public void SetTags(string[] tags)
	{
		_tags = new List<string>();
		foreach (string tag in tags) {
			// Each tag is trimmed of spaces and then passed through
			// Utilities.CapitalizeFirstLetter. For example, "forest, night" splits into "forest"
			// and " night", and both are trimmed before storing.
			_tags.Add(Utilities.CapitalizeFirstLetter(tag.Trim(' ')));
		}
	}

	public override string ToString()
	{
		// Produces, for example, "Rain: Nature - Creator, 3 tracks".
		return String.Format ("{0}: {1} - {2}, {3} tracks", _name, _pack, _creator, _tracks.Count);
	}
	[OnDeserialized]
	public void SetCategory(StreamingContext context)
	{
		// Runs after deserialization. When no category was stored and tags exist, the first tag
		// becomes the category and is removed from the tags: ["Forest","Night"] gives category
		// "Forest" and tags ["Night"].
		if (string.IsNullOrEmpty (_category) && _tags.Count > 0)
		{
			_category = _tags [0];
			_tags.Remove(_tags[0]);
		}
	}
}
