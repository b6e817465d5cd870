using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the Syrinscape soundsets and elements. 
/// </summary>
public class SyrinscapeManager : MonoBehaviour 
{
	#region Variables
	// Variables
	// The full list of all available soundsets
	static List<SyrinscapeSoundset> _soundsets;
	// The currently selected soundset
	public static SyrinscapeSoundset _selectedSoundset;
	#endregion

	#region Events
	// Events
	// Used when a soundset is added to the list of all soundsets
	public static event SyrinscapeSoundsetEvent OnSoundsetAdded;
	// Used when the soundset becomes selected, to alert various UI panels to refresh
	public static event SyrinscapeSoundsetEvent OnSoundsetSelected;
	// Used when a mood is selected
	public static event SyrinscapeMoodEvent OnMoodSelected;
	// Used when an element is selected, to a alert a UI panel to set the track name
	public static event SyrinscapeElementEvent OnElementSelected;
	#endregion

	#region Functions

	/// <summary>
	/// Initializes Syrinscape core. Creates a new empty list for the soundsets.
	/// </summary>
	public static void Initialize()
	{
		// Must run before AddSoundset or the lookups, which use this list without a null check.
		_soundsets = new List<SyrinscapeSoundset>();
	}

	/// <summary>
	/// Adds a soundset to the list of all soundsets.
	/// </summary>
	/// <param name="soundset">Soundset.</param>
	public static void AddSoundset(SyrinscapeSoundset soundset)
	{
		// Duplicates are allowed; the lookups return the first match.
		_soundsets.Add(soundset);
		if(OnSoundsetAdded != null)
		{
			OnSoundsetAdded(soundset);
		}
	}	

	/// <summary>
	/// Gets an individual soundset by its name.
	/// </summary>
	/// <returns>The soundset from name.</returns>
	/// <param name="name">Name.</param>
	public static SyrinscapeSoundset GetSoundsetFromName(string name)
	{
		foreach(SyrinscapeSoundset s in _soundsets)
		{
			if(s.Name == name)
			{
				return s;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets an individual soundset by its uuid.
	/// </summary>
	/// <returns>The soundset from UUID.</returns>
	/// <param name="uuid">Uuid.</param>
	public static SyrinscapeSoundset GetSoundsetFromUUID(string uuid)
	{
		foreach(SyrinscapeSoundset s in _soundsets)
		{
			if(s.UUID == uuid)
			{
				return s;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets an individual soundset by its URL.
	/// </summary>
	/// <returns>The soundset from U.</returns>
	/// <param name="url">URL.</param>
	public static SyrinscapeSoundset GetSoundsetFromURL(string url)
	{
		foreach(SyrinscapeSoundset s in _soundsets)
		{			
			if(s.URL == url)
			{
				return s;
			}
		}

		return null;
	}

	/// <summary>
	/// Alerts the UI panels to indicate when one has been chosen.
	/// </summary>
	/// <param name="soundset">Soundset.</param>
	public static void SoundsetSelected(SyrinscapeSoundset soundset)
	{
		// The selection is stored before listeners are notified, so they can read
		// _selectedSoundset.
		_selectedSoundset = soundset;
		if(OnSoundsetSelected != null)
		{
			OnSoundsetSelected(soundset);
		}

	}

	/// <summary>
	/// Alerts listeners that a mood has been chosen.
	/// </summary>
	/// <param name="mood">Mood.</param>
	public static void MoodSelected(SyrinscapeMood mood)
	{
		// The mood is not stored; it is only passed on to listeners.
		if(OnMoodSelected != null)
		{
			OnMoodSelected(mood);
		}
	}

	/// <summary>
	/// Used to update the HF Track Info panel when any elements are selected. 
	/// </summary>
	/// <param name="element">Element.</param>
	public static void ElementSelected(SyrinscapeElement element)
	{
		if(OnElementSelected != null)
		{
			OnElementSelected(element);
		}
	}
	#endregion

	#region Getters/setters

	/// <summary>
	/// Gets a list of all available soundsets.
	/// </summary>
	/// <value>The all soundsets.</value>
	public static List<SyrinscapeSoundset> AllSoundsets { get { return _soundsets; } private set { } }
	#endregion

}
