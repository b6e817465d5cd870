/*
 * Static music playback controller: it keeps an ordered queue of songs, picks the current and next
 * queue order from the shuffle and repeat settings, and spawns one MusicTrackSound object for each
 * track of the chosen song. Initialize must run before any other member, because it creates the
 * queue, the history and the track lists, and it hooks up the MusicCommand, hotkey and right-click
 * handlers that drive playback. SetSong(int) stores the wanted order in _nextSong and goes through
 * MoveToNextSong, which ends in SetSong(ContentItem); that loads the audio, and the tracks start
 * together once the load counter reaches the number spawned. Preview songs replace the queue with
 * a single entry and use a separate track list, and both paths retire old sounds through the
 * shared _soundsToRemove list. Listeners learn of changes through OnQueueChanged, OnSongChanged
 * and OnSongChangedEmpty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MusicPlayer {
	#region VARIABLES
	private static bool _stopButtonFadesOut = false;
	private static bool _shuffle = false;
	/// <summary>
	/// Values 0, 1 and 2, cycled by ToggleRepeat. At 1, stepping past the last order wraps to 0. At
	/// 2, DetermineNextSong keeps next equal to current, so the same song replays. At 0, next runs
	/// past the end, and MoveToNextSong then resets current to 0 and returns without playing.
	/// </summary>
	private static int _repeat = 1;
	private static float _crossfadeTime = 1f;
	/// <summary>
	/// Both are queue orders, not indexes into the track lists; _songHistory stacks previously
	/// played orders for MoveToPrevSong.
	/// </summary>
	private static int _currentSong = 0;
	private static int _nextSong = 0;
	/// <summary>
	/// Playback position in seconds, reset to 0 on every song change; MoveToPrevSong reads it to
	/// choose between restarting and going back.
	/// </summary>
	private static float _currentSongTime = 0f;
	private static Stack<int> _songHistory;
	/// <summary>
	/// Set when a song is chosen explicitly. It lets MoveToNextSong advance even under repeat-one,
	/// and it makes CrossfadeTime return the configured fade. SongIsSong clears it once the new
	/// tracks are spawned.
	/// </summary>
	private static bool _songSetDirectly = false;
	private static ContentItem selectedPlaylist;
	private static KVPOrderedList<ContentItem> _queue;
	private static List<MusicTrackSound> _currentTrackObjects;
	private static ContentItem previewContent;
	private static List<MusicTrackSound> _previewTrackObjects;
	private static ContentItem _lastSelectedPlaylist;
	/// <summary>
	/// Sounds replaced by a new song or preview; they stay here until the new batch reports fully
	/// loaded, and only then are they removed.
	/// </summary>
	private static List<MusicTrackSound> _soundsToRemove;
	/// <summary>
	/// Counters for the current load batch. Both are reset before spawning, and the batch plays
	/// when loadedTracks equals tracksToLoad; song and preview loads share them.
	/// </summary>
	private static int tracksToLoad = 0;
	private static int loadedTracks = 0;

	#endregion
	#region EVENTS
	public static event ContentItemIntEvent OnSongChanged;
	public static event ContentItemEvent OnPreviewSongChanged;
	public static event VoidEvent OnSongChangedEmpty;
	public static event VoidEvent OnQueueChanged;
	#endregion

	/// <summary>
	/// The config defaults are a 1 second crossfade and a stop button that fades out, which
	/// overrides the field's initial false.
	/// </summary>
	public static void Initialize() {
		_songHistory = new Stack<int>();
		_queue = new KVPOrderedList<ContentItem>();
		_shuffle = false;
		_repeat = 1;
		_nextSong = 0;
		_currentSong = 0;
		_songSetDirectly = false;
		_currentTrackObjects = new List<MusicTrackSound>();
		_previewTrackObjects = new List<MusicTrackSound>();
		_soundsToRemove = new List<MusicTrackSound>();

		_crossfadeTime = ConfigFileManager.GetVariable("MusicCrossfadeTime", 1f);
		_stopButtonFadesOut = ConfigFileManager.GetVariable("MusicStopButtonFadesOut", true);

		MusicCommand.OnNextSong += MoveToNextSong;
		MusicCommand.OnPrevSong += MoveToPrevSong;
		MusicCommand.OnShuffle += ToggleShuffle;
		MusicCommand.OnRepeat += ToggleRepeat;
		InputManager.OnHotkeyPressed += ProcessHotkey;
		RightClickButton2.OnButtonPressed += ProcessRightClick;
	}

	/// <summary>
	/// Unmatched function names do nothing; both clear commands empty the whole queue.
	/// </summary>
	private static void ProcessHotkey(string function) {
		switch (function) {
			case "Next Song":
				MoveToNextSong();
				break;
			case "Prev Song":
				MoveToPrevSong();
				break;
			case "Toggle Playlist Shuffle":
				ToggleShuffle();
				break;
			case "Toggle Playlist Repeat":
				ToggleRepeat();
				break;
			case "Delete":
				RemoveSelectedContent();
				break;
			case "Clear Music Playlist":
			case "Clear all audio":
				ClearQueue();
				break;
		}
	}

	private static void ProcessRightClick(RightClickProperty prop) {
		switch (prop.Command) {
			case "add to queue":
				// Appends each selected song list button or playlist song button; other selected
				// items are skipped.
				foreach (MultiSelectable content in FileSelection.SelectedContent) {
					if (content.GetComponent<SongMetaListButton>() != null) {
						AddToQueue(content.GetComponent<SongMetaListButton>().Content);
                    }
					else if (content.GetComponent<PlaylistSongButton>() != null) {
						AddToQueue(content.GetComponent<PlaylistSongButton>().MyContent);
                    }
                }
				break;
			case "remove from queue":
                RemoveSelectedContent();
                break;
		}
    }

	private static void RemoveSelectedContent() {
		// Removes by each selected queue button's stored order.
		foreach (MultiSelectable content in FileSelection.SelectedContent) {
			if (content.GetComponent<MusicQueueSongButton>() != null) {
				RemoveSongFromQueue(content.GetComponent<MusicQueueSongButton>().Order);
            }
        }
    }

	/// <summary>
	/// Replaces the queue with the playlist's songs in stored order and marks the choice as direct.
	/// By default it starts at order 0, or at a random order under shuffle. The prompt and
	/// LastSelectedPlaylist update even without autoplay.
	/// </summary>
	public static void SetPlaylist(ContentItem pl, bool autoplay = true) {
		DrasavoPlaylist newPlaylist = pl.As<DrasavoPlaylist>();
		_queue = new KVPOrderedList<ContentItem>();
		_songSetDirectly = true;
		foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> song in newPlaylist.OrderedSongs.Ordered) {
			_queue.AddEntry(song.Value);
		}
		if (OnQueueChanged != null) {
			OnQueueChanged();
		}
		if (autoplay) {
			PlayFromBeginning();
		}
		PromptManager.TempPrompt("Playlist started: " + newPlaylist.Name,0);
		_lastSelectedPlaylist = pl;
    }

	public static bool SongIsPlaying {
		get {
			// The first main track's Playing state wins; the first preview track is read only when
			// no main tracks exist.
			if (_currentTrackObjects.Count == 0 && _previewTrackObjects.Count == 0) {
				return false;
			}
			if (_currentTrackObjects.Count > 0) {
				return _currentTrackObjects[0].Playing;
			}
			else if (_previewTrackObjects.Count > 0) {
				return _previewTrackObjects[0].Playing;
			}
			return false;
		}
	}

	public static ContentItem LastSelectedPlaylist {
		get { return _lastSelectedPlaylist; }
	}

	public static KVPOrderedList<ContentItem> Queue {
		get { return _queue; }
	}

	/// <summary>
	/// Audio meta items are wrapped into a ContentItem carrying MusicTrackInfo, which is the form
	/// NextSongPreview and the queue buttons read. A position of -1 (the default) appends.
	/// </summary>
	public static void AddToQueue(ContentItem song, int position = -1) {
		if (song.Content.GetType() == typeof(DrasavoAudioMeta)) {
			song = new ContentItem(song.FullFilePath, new MusicTrackInfo(song.Content as DrasavoAudioMeta, song.FilePath), song.Official);
		}
		if (position > -1) {
			_queue.AddEntryAtPosition(song, position);
		}
		else {
			_queue.AddEntry(song);
		}
		if (OnQueueChanged != null) {
			OnQueueChanged();
		}
	}

	/// <summary>
	/// Each song goes to the base position plus its own order. Inserting a playlist with orders 0,
	/// 1, 2 at position 5 gives 5, 6, 7; -1 uses the queue count as the base.
	/// </summary>
	public static void AddPlaylistToQueue(DrasavoPlaylist playlist, int position) {
		int pos = position;
		if (position == -1) {
			pos = _queue.Count;
		}
		foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> entry in playlist.OrderedSongs.Ordered) {
			_queue.AddEntryAtPosition(entry.Value, pos + entry.Order);
		}
		if (OnQueueChanged != null) {
			OnQueueChanged();
		}
	}

	/// <summary>
	/// Empties the queue and history, stops music through MusicCommand, and removes the current
	/// track objects at once rather than through _soundsToRemove.
	/// </summary>
	public static void ClearQueue() {
		_queue = new KVPOrderedList<ContentItem>();
		_songHistory = new Stack<int>();
		_currentSong = 0;
		MusicCommand.ExternalStop();
		foreach (MusicTrackSound sound in _currentTrackObjects) {
			sound.RemoveTrack();
		}
		_currentTrackObjects = new List<MusicTrackSound>();
		if (OnQueueChanged != null) {
			OnQueueChanged();
		}
	}

	public static void RemoveSongFromQueue(int order) {
		_queue.RemoveEntryFromPosition(order);
		if (OnQueueChanged != null) {
			OnQueueChanged();
		}
	}

	/// <summary>
	/// Recomputes _nextSong so the upcoming song follows the new mode; history is kept here, while
	/// SetShuffle and SetRepeat clear it.
	/// </summary>
	public static void ToggleShuffle() {
		_shuffle = !_shuffle;
		Debug.Log("Shuffle: " + _shuffle);
		DetermineNextSong();
	}

	public static void ToggleRepeat() {
		// Cycles 0 → 1 → 2 → 0.
		_repeat = (_repeat + 1) % 3;
		Debug.Log("Repeat: " + _repeat);
		DetermineNextSong();
	}

	public static void SetRepeat(int repeat) {
		_repeat = repeat;
		_songHistory = new Stack<int>();
		DetermineNextSong();
	}

	public static int RepeatState {
		get { return _repeat; }
	}

	public static void SetShuffle(bool shuffle) {
		_shuffle = shuffle;
		_songHistory = new Stack<int>();
		DetermineNextSong();
	}

	public static bool ShuffleState {
		get { return _shuffle; }
	}

	public static void SetCrossfadeTime(float value) {
		_crossfadeTime = value;
	}

	public static float CrossfadeTime {
		get {
			// A repeat-one replay with no direct choice gets no crossfade; TrueCrossfadeTime
			// always gives the configured value.
			if (_repeat == 2 && !_songSetDirectly) {
				return 0;
			}
			return _crossfadeTime;
		}
	}

	public static float TrueCrossfadeTime {
		get {
			return _crossfadeTime;
		}
	}

	/// <summary>
	/// Under shuffle, the integer Random.Range excludes its upper bound, so the start order is 0 to
	/// count-1. An empty queue removes the tracks and announces null with order -1.
	/// </summary>
	public static void PlayFromBeginning() {
		Debug.Log("Playing from beginning");
		if (_queue == null) {
			return;
		}
		if (_queue.Ordered.Count > 0) {
			SetSong(_shuffle ? UnityEngine.Random.Range(0, _queue.Ordered.Count) : 0);
		}
		else {
			RemoveTrackObjects();
			if (OnSongChanged != null) {
				OnSongChanged(null, -1);
			}
		}
	}

	public static void SetSongDirectly(ContentItem content) {
		if (_queue == null) {
			return;
		}
		_songHistory = new Stack<int>();
		_currentSongTime = 0;
		_songSetDirectly = true;

		DetermineNextSong();
	}

	/// <summary>
	/// Unlike SetSong(int), this leaves _songSetDirectly as it is. Under repeat-one, a songNo equal
	/// to the current order therefore restarts the current song.
	/// </summary>
	public static void SetSongDirectly(int songNo) {
		Debug.Log("Setting song directly: " + songNo);
		_nextSong = songNo;
		MoveToNextSong();
	}

	/// <summary>
	/// Moves the current order without playing anything, then recomputes the next one.
	/// </summary>
	public static void OverrideCurrentSongNumber(int songNo) {
		_currentSong = songNo;
		DetermineNextSong();
	}

	public static void FlagSetSongDirectly() {
		_songSetDirectly = true;
	}

	public static void FlagInstantStop() {
		for (int i = 0; i < _currentTrackObjects.Count; i++) {
			_currentTrackObjects[i].FlagInstantStop();
		}
	}

	public static ContentItem CurrentSong {
		get { return _queue.GetEntryForValue(_currentSong); }
	}

	public static int CurrentSongOrder {
		get { return _currentSong; }
	}

	/// <summary>
	/// Next starts equal to current and stays so under repeat-one. Shuffle draws random orders
	/// until one differs, though a single-entry queue keeps current. Otherwise it increments: with
	/// 3 songs and current 2, next is 3, which repeat-all wraps to 0 and repeat-off leaves out of
	/// range.
	/// </summary>
	public static void DetermineNextSong() {
		_nextSong = _currentSong;

		if (_queue == null) {
			return;
		}
		if (_repeat == 2) {
			return;
		}

		if (_shuffle) {
			while (_nextSong == _currentSong && _queue.Count > 1) {
				_nextSong = UnityEngine.Random.Range(0, _queue.Ordered.Count);
			}

		}
		else {
			_nextSong++;
		}
		
		if (_nextSong >= _queue.Ordered.Count) {
			if (_repeat == 1) {
				_nextSong = 0;
				return;
			}
		}
		
	}

	/// <summary>
	/// Under repeat-one with no direct choice, it rewinds and reloads the same song. Otherwise it
	/// pushes current to history, promotes _nextSong, computes the one after, and plays. An
	/// out-of-range order resets current to 0 and returns without playing or raising events.
	/// </summary>
	public static void MoveToNextSong() {
		Debug.Log("Moving to next song");
		if (_queue == null) {
			if (OnSongChangedEmpty != null) {
				OnSongChangedEmpty();
			}
			return;
		}
		if (_repeat == 2 && _nextSong == _currentSong && !_songSetDirectly) {
			Debug.Log("Repeat is enabled");
			if (OnSongChangedEmpty != null) {
				OnSongChangedEmpty();
			}
			_currentSongTime = 0;
			Debug.Log("Current song time set: " + _currentSongTime);
			SetCurrentSongTime(0f, true);
			SetSong(_queue.GetEntryForValue(_currentSong));

		}
		else {
			_songHistory.Push(_currentSong);
			_currentSong = _nextSong;
			_currentSongTime = 0;
			DetermineNextSong();
			if (_currentSong < 0 || _currentSong >= _queue.Count) {
				_currentSong = 0;
				return;
			}
			SetSong(_queue.GetEntryForValue(_currentSong));
			if (OnSongChangedEmpty != null) {
				OnSongChangedEmpty();
			}
		}
	}

	/// <summary>
	/// Null when next lies past the end, as at the end of the queue with repeat off.
	/// </summary>
	public static MusicTrackInfo NextSongPreview() {
		if (_queue == null) {
			return null;
		}
		if (_nextSong >= _queue.Count) {
			return null;
		}
		return _queue.GetKVPForOrder(_nextSong).Value.Content as MusicTrackInfo;
	}

	/// <summary>
	/// Without hardSet, only the recorded time changes; with it, every main and preview track also
	/// seeks.
	/// </summary>
	public static void SetCurrentSongTime(float songTime, bool hardSet) {
		_currentSongTime = songTime;
		if (hardSet) {
			foreach (MusicTrackSound sound in _currentTrackObjects) {
				sound.Seek = songTime;
			}
			foreach (MusicTrackSound sound in _previewTrackObjects) {
				sound.Seek = songTime;
			}
		}
	}

	public static float GetCurrentSongTime() {
		return _currentSongTime;
	}

	/// <summary>
	/// Null when the current order lies beyond the queue.
	/// </summary>
	public static ContentItem GetSongPlaying() {
		if (_queue.Count <= _currentSong) {
			return null;
		}
		return _queue.GetKVPForOrder(_currentSong).Value;
	}

	public static bool StopButtonFadesOut {
		get { return _stopButtonFadesOut; }
	}

	public static void SetStopButtonFadesOut(bool val) {
		_stopButtonFadesOut = val;
		// Also persists the choice to the config file.
		ConfigFileManager.SetConfigVariable("MusicStopButtonFadesOut", val);
	}

	/// <summary>
	/// An empty or missing queue, or repeat-one, only raises OnSongChangedEmpty. After more than 2
	/// seconds of play, it seeks to 0. Otherwise it pops the history and plays that order; with an
	/// empty history, nothing changes.
	/// </summary>
	public static void MoveToPrevSong() {
		if (_queue == null) {
			if (OnSongChangedEmpty != null) {
				OnSongChangedEmpty();
			}
			return;
		}
		if (_queue.Count == 0) {
			if (OnSongChangedEmpty != null) {
				OnSongChangedEmpty();
			}
			return;
		}
		if (_repeat == 2) {
			if (OnSongChangedEmpty != null) {
				OnSongChangedEmpty();
			}
			_currentSongTime = 0;
			return;
		}
		if (_currentSongTime > 2f) {
			SetCurrentSongTime(0, true);
		}
		else if (_songHistory.Count > 0) {
			_currentSong = _songHistory.Pop();
			SetSong(_queue.GetEntryForValue(_currentSong));
		}
		if (OnSongChangedEmpty != null) {
			OnSongChangedEmpty();
		}
	}

	/// <summary>
	/// The direct flag makes MoveToNextSong advance to this order even under repeat-one.
	/// </summary>
	public static void SetSong(int order) {
		_nextSong = order;
		_songSetDirectly = true;
		MoveToNextSong();
	}

	public static void SetSong(ContentItem content) {
		Debug.Log("Setting song");

		// Current tracks move to the pending list, to be removed by the next finished load or by
		// StopPreviewSong.
		if (content == null) {
			for (int i = _currentTrackObjects.Count - 1; i >= 0; i--) {
				_soundsToRemove.Add(_currentTrackObjects[i]);
				_currentTrackObjects.Remove(_currentTrackObjects[i]);
			}
			if (OnSongChanged != null) {
				OnSongChanged(content, _currentSong);
			}
			return;
		}
		// A missing file prompts and leaves current playback as it is.
		if (!FilesManager.FileExists(content.FullFilePath)) {
			PromptManager.TempPrompt("Song file missing: " + content.FullFilePath, 0);
			return;
		}
		object obj = DrasavoLibraryUpgrade.GetContentForFilepath(content.FullFilePath, false).Content;
		if (obj is DrasavoAudioMeta) {
			DrasavoAudioMeta meta = obj as DrasavoAudioMeta;
			Debug.Log("Audio is meta");
			// Songs from that creator outside the two named packs are re-pointed into the
			// Belveto pack by name lookup.
			if (meta.Creator == "Quavobex" && meta.Pack != "Great British Care Pack" && meta.Pack != "Belveto") {
				meta.SetPack("Belveto");
				Debug.Log("Meta details: " + meta.Pack + " -- " + meta.Creator + " -- " + content.FullFilePath);
				if (DrasavoLibraryUpgrade.FindMissingMeta("Quavobex", "Belveto", meta.Name, "Song") != null) {
					content.SetFullFilePath(DrasavoLibraryUpgrade.FindMissingMeta("Quavobex", "Belveto", meta.Name, "Song").FullFilePath);
				}
				else {
					PromptManager.TempPrompt("This song no longer exists. It may be in Belveto under a different name", 0);
					return;
				}
            }

			// Only files stored under the path ReturnNewSongPath gives for the meta's creator and
			// pack go on to load; others do nothing.
			if (content.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(((DrasavoAudioMeta)obj).Creator, ((DrasavoAudioMeta)obj).Pack))) {
				Debug.Log("Passes the test!");
				SongIsSong(content, obj as DrasavoAudioMeta);
			}
		}
	}

	private static void SongIsSong(ContentItem content, DrasavoAudioMeta meta) {
		if (previewContent != null) {
			RemovePreviewTracks();
		}
		Debug.Log("Song is song");
		if (meta == null) {
			Debug.Log("Meta is null");
			return;
		}
		// Track data comes from the same path with the .rwfile extension.
		DrasavoAudio audio = DrasavoLibraryUpgrade.LoadContent(Utilities.ReplaceExtension(content.FullFilePath, ".rwfile")) as DrasavoAudio;
		if (audio == null) {
			Debug.Log("Audio is null");
			return;
		}
		// Each old track is removed here at once, and RemoveTrack also takes it back out of the
		// pending list.
		for (int i = _currentTrackObjects.Count - 1; i >= 0; i--) {
			Debug.Log("Removing track: " + _currentTrackObjects[i]);
			if (!_soundsToRemove.Contains(_currentTrackObjects[i])) {
				_soundsToRemove.Add(_currentTrackObjects[i]);
			}
			RemoveTrack(_currentTrackObjects[i]);
			_currentTrackObjects.Remove(_currentTrackObjects[i]);
		}

		// The first spawned track alone gets UpdateSongTime2, since tracksToLoad is 0 only on the
		// first pass.
		tracksToLoad = 0; loadedTracks = 0;
		foreach (string trackName in audio.GetTrackNames()) {
			TrackVar track = audio.GetTrackForName(trackName);
			GameObject track_sound = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Music/Sounds/MusicTrackSound"));
			_currentTrackObjects.Add(track_sound.GetComponent<MusicTrackSound>());
			if (tracksToLoad == 0) track_sound.AddComponent<UpdateSongTime2>().Initialize();
			tracksToLoad += 1;
			track_sound.GetComponent<MusicTrackSound>().OnLoadComplete += TrackLoaded;
			track_sound.GetComponent<MusicTrackSound>().Initialize(content, true, track, false);
		}
		
		if (OnSongChanged != null) {
			OnSongChanged(content, _currentSong);
		}
		_songSetDirectly = false;
	}

	/// <summary>
	/// When the last track reports, all main tracks start together, and the old sounds still
	/// pending are removed.
	/// </summary>
	private static void TrackLoaded() {
		loadedTracks += 1;
		if (tracksToLoad == loadedTracks) {
			foreach (MusicTrackSound sound in _currentTrackObjects) {
				sound.PlayTrack();
			}
			for (int i = _soundsToRemove.Count - 1; i >= 0; i--) {
				RemoveTrack(_soundsToRemove[i]);
			}
		}
	}

	private static void RemoveTrack (MusicTrackSound track) {
		// Drops the sound from the pending list as well.
		track.RemoveTrack();
		_soundsToRemove.Remove(track);
    }

	public static void RemoveTrackObjects() {
		for (int i = _currentTrackObjects.Count - 1; i >= 0; i--) {
			RemoveTrack(_currentTrackObjects[i]);
		}
		_currentTrackObjects = new List<MusicTrackSound>();
	}

	/// <summary>
	/// Matches on both track name and song name and returns null if none matches; the cast expects
	/// each Preset to hold MusicTrackInfo.
	/// </summary>
	public static MusicTrackSound GetTrack(string songName, string trackName) {
		foreach (MusicTrackSound track in _currentTrackObjects) {
			if (track.Track.Name == trackName && ((MusicTrackInfo)track.Preset.Content).Name == songName) {
				return track;
			}
		}
		return null;
	}

	#region PREVIEW SONGS
	public static ContentItem PreviewSong {
		get { return previewContent; }
	}

	/// <summary>
	/// Null is ignored. The queue is replaced by this single song, so the preview becomes the
	/// queue's only entry.
	/// </summary>
	public static void SetPreviewSong(ContentItem content) {
		Debug.Log("Setting song");

		if (content == null) {
			return;
		}
		if (content.Content is DrasavoAudioMeta) {
			content = new ContentItem(content.FullFilePath, new MusicTrackInfo(content.As<DrasavoAudioMeta>(), content.FilePath), false);
		}
		object obj = FilesManager.LoadFile(content.FullFilePath, false);
		_queue = new KVPOrderedList<ContentItem>();
		_queue.AddEntry(content);
		// Same path test as SetSong, with the meta read through FilesManager.LoadFile.
		if (obj is DrasavoAudioMeta && content.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(((DrasavoAudioMeta)obj).Creator, ((DrasavoAudioMeta)obj).Pack))) {
			LoadPreviewSong(content, obj as DrasavoAudioMeta);
		}
	}

	private static void LoadPreviewSong(ContentItem content, DrasavoAudioMeta meta) {
		// Main tracks are removed at once, while old preview tracks wait in the pending list until
		// the new preview finishes loading.
		RemoveTrackObjects();
		if (meta == null) {
			return;
		}
		DrasavoAudio audio = DrasavoLibraryUpgrade.LoadContent(Utilities.ReplaceExtension(content.FullFilePath, ".rwfile")) as DrasavoAudio;
		if (audio == null) {
			return;
		}
		for (int i = _currentTrackObjects.Count - 1; i >= 0; i--) {
			if (!_soundsToRemove.Contains(_currentTrackObjects[i])) {
				_currentTrackObjects[i].FlagInstantStop();
				_soundsToRemove.Add(_currentTrackObjects[i]);
			}
			_currentTrackObjects.Remove(_currentTrackObjects[i]);
		}
		RemovePreviewTracks();

		tracksToLoad = 0; loadedTracks = 0;
		foreach (string trackName in audio.GetTrackNames()) {
			TrackVar track = audio.GetTrackForName(trackName);
			GameObject track_sound = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Music/Sounds/MusicTrackSound"));
			_previewTrackObjects.Add(track_sound.GetComponent<MusicTrackSound>());
			if (tracksToLoad == 0) track_sound.AddComponent<UpdateSongTime2>().Initialize();
			tracksToLoad += 1;
			track_sound.GetComponent<MusicTrackSound>().OnLoadComplete += PreviewTrackLoaded;
			// The final true marks these sounds as preview tracks.
			track_sound.GetComponent<MusicTrackSound>().Initialize(content, true, track, true);
		}
		previewContent = content;
		if (OnPreviewSongChanged != null) {
			OnPreviewSongChanged(content);
		}
	}

	/// <summary>
	/// Mirrors TrackLoaded for the preview list, then replaces the pending list.
	/// </summary>
	private static void PreviewTrackLoaded() {
		loadedTracks += 1;
		if (tracksToLoad == loadedTracks) {
			foreach (MusicTrackSound sound in _previewTrackObjects) {
				sound.PlayTrack();
			}
			for (int i = _soundsToRemove.Count - 1; i >= 0; i--) {
				RemoveTrack(_soundsToRemove[i]);
			}
			_soundsToRemove = new List<MusicTrackSound>();
		}
	}

	/// <summary>
	/// Removes preview tracks and every pending sound at once rather than waiting for a load.
	/// </summary>
	public static void StopPreviewSong() {
		Debug.Log("Stopping preview song: " + _previewTrackObjects.Count);
		RemovePreviewTracks();
		for (int i = _soundsToRemove.Count - 1; i >= 0; i--) {
			RemoveTrack(_soundsToRemove[i]);
		}
		_soundsToRemove = new List<MusicTrackSound>();
	}

	/// <summary>
	/// Moves preview tracks to the pending list without stopping them and clears previewContent.
	/// </summary>
	private static void RemovePreviewTracks() {
		for (int i = _previewTrackObjects.Count - 1; i >= 0; i--) {
			if (!_soundsToRemove.Contains(_previewTrackObjects[i])) {
				_soundsToRemove.Add(_previewTrackObjects[i]);
			}
			_previewTrackObjects.Remove(_previewTrackObjects[i]);
		}
		previewContent = null;
	}
	#endregion
}
