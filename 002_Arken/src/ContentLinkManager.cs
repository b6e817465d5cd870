/*
 * Routes text commands from hotkeys, right-click menus and OSC messages on the /CLINK address to
 * the app's players, windows, map and settings. Initialize subscribes the handlers. ProcessHotkey
 * and ProcessLink then classify each string by its prefix or contents and pass it to one Process
 * method. Most of those methods resolve a path under FilePathLocation.dataPath through
 * DrasavoLibraryUpgrade and then act on the loaded content. Actions that need consent store their
 * target in a static field (proposedURL, proposedMap or proposedBookmark) and hand a callback to
 * PromptManager.YesNoPrompt; the callback reads that field and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using System.IO;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using extOSC;

/// <summary>
/// Every member is static, so there is one routing table and one pending confirmation of each kind
/// for the whole application.
/// </summary>
public class ContentLinkManager
{
	/// <summary>
	/// Only ProcessMap reads this flag: when it is false, a map link loads without the yes/no
	/// prompt. Initialize sets it back to true.
	/// </summary>
	public static bool requireConfirmation = true;
    /// <summary>
    /// Must run before any link works, and OSCReceiver.instance must already exist. Calling it a
    /// second time adds the two += subscriptions again, so each hotkey or right-click would be
    /// handled twice.
    /// </summary>
    public static void Initialize()
    {
        requireConfirmation = true;
        InputManager.OnHotkeyPressed += ProcessHotkey;
        RightClickButton2.OnButtonPressed += ProcessRightClick;

        // Any OSC message sent to /CLINK is treated as a link string, the same entry point that
        // right-click links use.
        extOSC.OSCReceiver.instance.Bind("/CLINK", ProcessExternalContentLink);


    }

    /// <summary>
    /// Messages that OSCUtilities.ToString cannot turn into a string are dropped without any
    /// prompt.
    /// </summary>
    static void ProcessExternalContentLink(OSCMessage cLink)
	{
		if (OSCUtilities.ToString(cLink, out var s))
		{
			ProcessLink(s);
		}
	}

    /// <summary>
    /// Only the "Activate Link" command is handled, with the item's Data read as the link string;
    /// all other right-click commands are left alone.
    /// </summary>
    static void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "Activate Link")
        {
            ProcessLink(p.Data.As<string>());
        }
    }

    /// <summary>
    /// The tests run in order and only the first match acts. For example, "SHOW|maps/a.png" goes to
    /// ProcessShowContent and never reaches the file branch, even though it contains a dot. A
    /// string that matches nothing, such as a plain word, is ignored. The caller must pass a
    /// non-null string.
    /// </summary>
    public static void ProcessHotkey(string function)
    {
        // The test has no trailing bar, but ProcessSliderChange still reads parts 1 and 2 of
        // "SLIDER|target|value".
        if (function.StartsWith("SLIDER"))
        {
            ProcessSliderChange(function);
        }
        else if (function.StartsWith("AMBON|"))	
        {
            Debug.Log("Processing start ambience hotkey: " + function);
            ProcessAddAmbience(function);
        }
        else if (function.StartsWith("AMBOFF|"))	
        {
            Debug.Log("Processing remove ambience hotkey: " + function);
            ProcessRemoveAmbience(function);
        }
        else if (function.StartsWith("WINDOW|"))
        {
            Debug.Log("Processing window hotkey: " + function);
            ProcessOpenWindow(function);
        }
        else if (function.StartsWith("FOLDER|"))
        {
            ProcessFolder(function);
        }
        else if (function.StartsWith("SHOW|"))
        {
            Debug.Log("Processing Show Player hotkey: " + function);
            ProcessShowContent(function);
        }
        else if (function.Contains("://"))
        {
            // Any string containing "://" is treated as a URL here, before the UID and file tests
            // are reached.
            Debug.Log("Processing URL hotkey: " + function);
            ProcessURL(function);
        }
        else if (function.StartsWith("UID:"))
        {
            ProcessUID(function);
        }
        else if (function == "Global Search")
        {
            TaskbarSearch.instance.SelectSearchBarExternal();
        }
        else if (function.Contains("."))
        {
            // A dotted string with a bar names a file plus a reference, such as
            // "maps/keep.x|B|Gate" for a bookmark. Without a bar it is a plain path relative to
            // dataPath.
            if (function.Contains("|"))
            {
                ProcessSplitFile(function);
            }
            else
            {
                ProcessFile(function);
            }
        }
    }
    /// <summary>
    /// Shares most branches with ProcessHotkey but has no slider, ambience or show handling.
    /// Instead, it forwards "HKEY|" and "Menu - " strings to InputManager.ExternalHotkeyPress as if
    /// that hotkey had been pressed. Null or empty links are logged and then ignored.
    /// </summary>
    public static void ProcessLink(string link)
    {
        Debug.Log("Processing link: " + link);

        if (String.IsNullOrEmpty(link)) return;

		
                if (link.StartsWith("WINDOW|"))
		{
			Debug.Log("Processing window link: " + link);
			ProcessOpenWindow(link);
		}
		else if (link.StartsWith("HKEY|"))
		{
			// Everything after the first bar is forwarded, so "HKEY|Menu - Music" sends "Menu -
			// Music".
			InputManager.ExternalHotkeyPress(link.Substring(link.IndexOf('|') + 1));
		}
		else if (link.StartsWith("Menu - "))
		{
			// Here the whole string, including the "Menu - " prefix, is the hotkey name.
			InputManager.ExternalHotkeyPress(link);
		}
		else if (link.Contains("://"))
		{
			ProcessURL(link);
		}
		else if (link.StartsWith("UID:"))
		{
			ProcessUID(link);
		}
		else if (link.StartsWith("FOLDER|"))
		{
			ProcessFolder(link);
		}
		else if (link.Contains("."))
		{
			if (link.Contains("|"))
			{
				ProcessSplitFile(link);
			}
			else
			{
				ProcessFile(link);
			}
		}
    }

    /// <summary>
    /// Web links open at once; any other scheme asks first.
    /// </summary>
    static void ProcessURL(string link)
    {
        // Only absolute http and https URIs skip the prompt. Relative or unparsable text and every
        // other scheme wait for confirmation.
        if (Uri.TryCreate(link, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            Application.OpenURL(link);
        }
        else
        {
            // Only one pending URL is kept. A second link that arrives before the first prompt is
            // answered overwrites it, so confirming opens the newer link.
            proposedURL = link;
            PromptManager.YesNoPrompt("Would you like to open the link:\n" + link + "?", ConfirmURLOpen);
        }
    }

    /// <summary>
    /// Set by ProcessURL and cleared by ConfirmURLOpen, whatever the answer.
    /// </summary>
    static string proposedURL = null;
    static void ConfirmURLOpen(bool confirm)
    {
        if (confirm && proposedURL != null)
        {
            Application.OpenURL(proposedURL);
        }
        // Clearing the field on both yes and no means a later confirm with no new proposal cannot
        // open a stale link.
        proposedURL = null;
    }

    static void ProcessOpenWindow(string window)
    {
        // Substring(7) drops the seven-character "WINDOW|" prefix. "WINDOW|Dice" opens "Dice",
        // with "dice" as the lower-case second argument.
        string winFile = window.Substring(7);
        WindowManager.OpenWindow(winFile, winFile.ToLower());
    }

	static void ProcessFolder(string folder)
	{
		// Expects exactly "FOLDER|a|b|c"; any other number of parts is ignored. A "?" in the third
		// or fourth part is passed to the browser as null.
		var spl = folder.Split('|');
		if (spl.Length != 4)
		{
			return;
		}
		// Opening the Content Library window first, when it is closed, lets the lookup below find
		// its ContentLibraryFileBrowser component.
		if (!WindowManager.WindowOpened("Content Library", "content library"))
		{
			WindowManager.OpenWindow("Content Library", "content library");
		}
		WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>().FolderChangedExternal(spl[1], (spl[2] == "?") ? null : spl[2], (spl[3] == "?") ? null : spl[3]);
	}

    /// <summary>
    /// filePath is relative to dataPath. The content is loaded once and its runtime type picks the
    /// handler. For playlist, ambience preset and SFX palette metas, the method calls itself with
    /// the matching data extension, so a link to either file of the pair works. Types with no
    /// branch do nothing.
    /// </summary>
    static void ProcessFile(string filePath)
    {
        if (!FilesManager.FileExists(FilePathLocation.dataPath + filePath))
        {
            PromptManager.TempPrompt("File does not exist!", 1f);
            return;
        }
        ContentItem contentItem = DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.dataPath + filePath);
        if (contentItem == null)
        {
            PromptManager.TempPrompt("File is corrupt or missing:\n" + filePath, 1.5f);
            return;
        }
        object myContent = contentItem.Content;
        if (myContent == null)
        {
            PromptManager.TempPrompt("File is corrupt or missing:\n" + filePath, 1.5f);
            return;
        }
        Debug.Log("Loaded file: " + myContent);
        Debug.Log("File type: " + myContent.GetType());
        if (myContent is DrasavoPlaylistMeta)
        {
            // The recursive call repeats the existence and load checks on the path that
            // ReplaceExtension returns.
            ProcessFile(Utilities.ReplaceExtension(filePath, ".rwpl"));
            return;
        }
        if (myContent is DrasavoAmbiencePresetMeta)
        {
            ProcessFile(Utilities.ReplaceExtension(filePath, ".rwamb"));
            return;
        }
        if (myContent is DrasavoSFXPaletteMeta)
        {
            ProcessFile(Utilities.ReplaceExtension(filePath, ".rwsfx"));
            return;
        }
        if (myContent is DrasavoPlaylist)
        {
            ProcessPlaylist(DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.dataPath + filePath));
            return;
        }
        if (myContent is DrasavoAudioMeta)
        {
            DrasavoAudioMeta drasavoAudioMeta = myContent as DrasavoAudioMeta;
            // Location decides whether an audio file is music or a sound effect. The creator and
            // pack folder for songs, or for SFX, with its dataPath prefix removed, must appear
            // inside filePath. Audio found in neither folder is ignored.
            if (filePath.Contains(FilePathLocation.ReturnNewSongPath(drasavoAudioMeta.Creator, drasavoAudioMeta.Pack).Substring(FilePathLocation.dataPath.Length)))
            {
                ProcessMusic(filePath, drasavoAudioMeta);
            }
            else if (filePath.Contains(FilePathLocation.ReturnNewSFXPath(drasavoAudioMeta.Creator, drasavoAudioMeta.Pack).Substring(FilePathLocation.dataPath.Length)))
            {
                ProcessSFX(filePath);
            }
            return;
        }
        if (myContent is AmbiencePreset)
        {
            ProcessAmbiencePreset(filePath);
            return;
        }
        if (myContent is SFXPalette)
        {
            ProcessSFXPalette(filePath);
            return;
        }
        if (myContent is HotkeyManager.HotkeyProfile)
        {
            ProcessHotkeyProfile(myContent as HotkeyManager.HotkeyProfile);
            return;
        }
        if (myContent is ScreenProfile)
        {
            ProcessScreenProfile(filePath);
            return;
        }
        if (myContent is DrasavoMapMeta)
        {
            // The already loaded meta is wrapped in a new ContentItem with its full path, so
            // ProcessMap can read FilePath from it.
            ProcessMap(new ContentItem(FilePathLocation.dataPath + filePath, myContent as DrasavoMapMeta));
            return;
        }
        if (myContent is DrasavoTilePresetBase)
        {
            ProcessMapTile(myContent as DrasavoTilePresetBase);
            return;
        }
        // Both note types open the note window. ProcessNote itself switches the extension to
        // .rwnote.
        if (myContent is DrasavoNoteUpgradeMeta || myContent is DrasavoNoteUpgrade)
        {
            ProcessNote(filePath);
            return;
        }
        // Tile meta is the image case, and ProcessImage chooses its handling from the folder the
        // image sits in.
        if (myContent is DrasavoTileMeta)
        {
            ProcessImage(filePath);
        }
    }

    /// <summary>
    /// Expects "path|type|reference" with at least three parts. Type B on a map opens the bookmark
    /// named by the reference. Type F on a note jumps to a field id; for example, "notes/a.x|F|12"
    /// gives field 12. Any other combination loads the file and stops.
    /// </summary>
    static void ProcessSplitFile(string split)
    {
        var spltFiles = split.Split('|');
        var proposedBMAp = spltFiles[0];
        var type = spltFiles[1];
        var reference = spltFiles[2];
        if (!FilesManager.FileExists(FilePathLocation.dataPath + spltFiles[0]))
        {
            PromptManager.TempPrompt("File could not be found:\n" + FilePathLocation.dataPath + spltFiles[0], 0f);
        }
        else
        {
	        // Uses the relative-path loader, whereas ProcessFile adds the dataPath prefix itself.
	        object myContent = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(spltFiles[0]).Content;
	        if (myContent == null)
	        {
	            PromptManager.TempPrompt("File could not be found:\n" + FilePathLocation.dataPath + spltFiles[0], 2f);
	        }
	        else
	        {
		        if (myContent is DrasavoMapMeta && type == "B")
		        {
			        ProcessBookmark(proposedBMAp, reference);
		        }
		        if (myContent is DrasavoNoteMeta || myContent is DrasavoNoteUpgrade)
		        {
			        if (type == "F")
			        {
				        // A reference that is not an integer is ignored without a prompt.
				        if (int.TryParse(reference, out var fieldID))
				        {
					        ProcessNoteField(proposedBMAp, fieldID);
				        }
			        }
		        }
	        }
            
        }
    }

	
	static void ProcessPlaylist(ContentItem pl)
	{
		MusicPlayer.SetPlaylist(pl, true);
	}

	/// <summary>
	/// Plays a single song by wrapping it in a one-song playlist named "temp" with an empty path.
	/// That playlist becomes the player's playlist, and index 0, its only entry, is selected.
	/// </summary>
	static void ProcessMusic(string path, DrasavoAudioMeta song)
	{
		DrasavoPlaylist playlist = new DrasavoPlaylist("temp");
		playlist.AddSong(new ContentItem(FilePathLocation.dataPath + path, song));
		MusicPlayer.SetPlaylist(new ContentItem("", playlist), true);
		MusicPlayer.SetSong(0);
	}

	/// <summary>
	/// The path passed on is still relative, without the dataPath prefix.
	/// </summary>
	static void ProcessSFX(string path)
	{
		Debug.Log("Processing SFX");
		SFXPlayer.PlaySFXDirectly(path);
	}

	static void ProcessAmbiencePreset(string path)
	{
		AmbiencePlayer.ToggleActiveAmbience(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(path));
	}

	/// <summary>
	/// Expects exactly "AMBON|relativePath"; a path containing a bar produces more parts and makes
	/// this a no-op. The missing-file prompt is queued through ThreadDispatcher.AddTask rather than
	/// shown directly.
	/// </summary>
	static void ProcessAddAmbience(string function)
	{
		string[] split = function.Split('|');
		if (split.Length != 2) return;

		if (!FilesManager.FileExistsRelative(split[1]))
		{
            ThreadDispatcher.AddTask(() => {
			    PromptManager.TempPrompt("This file does not exist!\n" + split[1], 0f);
            });
            return;
        }

        // The file is loaded straight through FilesManager rather than DrasavoLibraryUpgrade, then
        // paired with its full path.
        ContentItem contentItem = new ContentItem(FilePathLocation.dataPath + split[1], FilesManager.LoadFileRelativePath(split[1]));
        Debug.Log("Split: " + split[1]);
        Debug.Log("Created content item: " + contentItem);

        AmbiencePlayer.AddActiveAmbience(contentItem, true);
    }
    
	/// <summary>
	/// Mirrors ProcessAddAmbience for "AMBOFF|relativePath". It builds a fresh ContentItem to say
	/// which active ambience to remove, and passes false where the add call passes true.
	/// </summary>
	static void ProcessRemoveAmbience(string function)
	{
		string[] split = function.Split('|');
		if (split.Length != 2) return;

		if (!FilesManager.FileExistsRelative(split[1]))
		{
            ThreadDispatcher.AddTask(() => {
			    PromptManager.TempPrompt("This file does not exist!\n" + split[1], 0f);
			});
			return;
		}

        ContentItem contentItem = new ContentItem(FilePathLocation.dataPath + split[1], FilesManager.LoadFileRelativePath(split[1]));
        AmbiencePlayer.RemoveActiveAmbience(contentItem, false);
    }

	/// <summary>
	/// file is relative to dataPath. The window is keyed by "StandaloneSFXPalette|" plus the full
	/// path. The lookup uses the WindowName that OpenWindow returns, so the panel that gets
	/// initialized belongs to the window just opened.
	/// </summary>
	static void ProcessSFXPalette(string file)
	{
		var ctnt = DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.dataPath + file);
		if (ctnt == null)
		{
			PromptManager.AlertPrompt("The SFX Palette doesn't appear to exist!\nHow incredibly puzzling!!");
			return;
		}
		var wInstance = WindowManager.OpenWindow("StandaloneSFXPalette|" + ctnt.FullFilePath, "sfx palette");
		var wName = wInstance.WindowName;
		Debug.Log("Attempting to open window 1: " + wName);
		Debug.Log("Object: " + WindowManager.WindowObjectForName(wName, "sfx palette"));
		Debug.Log("Panel: " + WindowManager.WindowObjectForName(wName, "sfx palette").GetComponent<StandaloneSFXPanel>());
        WindowManager.WindowObjectForName(wName, "sfx palette").GetComponent<StandaloneSFXPanel>().Initialize(ctnt);
    }

    static void ProcessHotkeyProfile(HotkeyManager.HotkeyProfile profile)
    {
        HotkeyManager.ChangeProfile(profile, true);
    }
    static void ProcessScreenProfile(string profile)
    {
        // Only the bare file name is used as the profile name, so "profiles/Stage.x" selects
        // "Stage".
        DisplayManager.SetScreenProfile(Path.GetFileNameWithoutExtension(profile));
    }

	/// <summary>
	/// Shared by the map and bookmark flows: ProcessMap and ProcessBookmark both set it, and both
	/// confirm callbacks clear it. If two such prompts are open at once, whichever answers first
	/// uses the path that was set last.
	/// </summary>
	static string proposedMap = null;
	static void ProcessMap(ContentItem mapMeta)
	{
		Debug.Log("Processing map: " + mapMeta);
		proposedMap = mapMeta.FilePath;
		if (requireConfirmation)
		{
		    PromptManager.YesNoPrompt("Would you like to load the map:\n" + proposedMap + "?", ConfirmMapLoad);
		}
		else
		{
			// Without confirmation the callback runs at once with true, taking the same loading
			// path as a yes answer.
			ConfirmMapLoad(true);
		}
	}

	/// <summary>
	/// proposedMap is read when the answer arrives and is loaded as a relative path.
	/// </summary>
	static void ConfirmMapLoad(bool confirm)
	{
		if (confirm)
		{
			MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(proposedMap));
		}
		proposedMap = null;
	}

	/// <summary>
	/// Also reached from ProcessImage, which passes the first variation of a Cartographer tile.
	/// </summary>
	static void ProcessMapTile(DrasavoTilePresetBase tilePreset)
	{
		Debug.Log("Variation: " + tilePreset);
		Debug.Log("Path: " + tilePreset.TilePath);
		List<DrasavoTilePresetBase> selectedLoadApplyTile = new List<DrasavoTilePresetBase>();
		selectedLoadApplyTile.Add(tilePreset);
        SelectedContentManager.SetContentSelected(selectedLoadApplyTile);
        SelectedContentManager.SetBuildMode(false);
    }

	/// <summary>
	/// Whatever extension the link has, the .rwnote file beside it is opened, so links to the note
	/// and to its meta open the same window.
	/// </summary>
	static void ProcessNote(string noteFile)
	{
		ContentItem contentItem = DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.dataPath + Utilities.ReplaceExtension(noteFile, ".rwnote"));
		if (contentItem == null)
		{
			PromptManager.AlertPrompt("The .rwnote file for this note doesn't appear to exist!\nHow incredibly puzzling!!");
			return;
		}
		var wInstance = WindowManager.OpenWindow("NoteWindow|" + contentItem.FullFilePath, "note");
		var wName = wInstance.WindowName;
		Debug.Log("Attempting to open window 2: " + wName);
		WindowManager.WindowObjectForName(wName, "note").GetComponent<StandaloneNoteWindow>().Initialize(contentItem);
    }

	/// <summary>
	/// Opens the window the same way as ProcessNote. Initialize runs first, and then the field with
	/// a UID equal to fieldID is looked up in the window's MyNoteContent and passed to
	/// JumpToNoteField.
	/// </summary>
	static void ProcessNoteField(string noteFile, int fieldID)
	{
		ContentItem contentItem = DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.dataPath + Utilities.ReplaceExtension(noteFile, ".rwnote"));
		if (contentItem == null)
		{
			PromptManager.AlertPrompt("The .rwnote file for this note doesn't appear to exist!\nHow incredibly puzzling!!");
			return;
		}
		var window = WindowManager.OpenWindow("NoteWindow|" + contentItem.FullFilePath, "note");
		var wName = window.WindowName;
		Debug.Log("Attempting to open window 2: " + wName);
		StandaloneNoteWindow noteWindow = WindowManager.WindowObjectForName(wName, "note").GetComponent<StandaloneNoteWindow>();
        noteWindow.Initialize(contentItem);
        noteWindow.JumpToNoteField(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().FieldForUID(fieldID));

    }

	/// <summary>
	/// The tile meta is reloaded from the image path. Whether its full path lies inside the
	/// Cartographer media folder for its creator and pack picks the branch: a map-tile selection,
	/// or an image window built from the .rwfile beside the image.
	/// </summary>
	static void ProcessImage(string imageFile)
	{
		ContentItem contentItem = DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.dataPath + imageFile);
		if (contentItem.FullFilePath.Contains(FilePathLocation.ReturnCartographerMediaPath(contentItem.As<DrasavoTileMeta>().Creator, contentItem.As<DrasavoTileMeta>().Pack)))
		{
			//Cartographer
			if (contentItem.As<DrasavoTileMeta>().Variations.Count > 0)
			{
				// When the first variation's stored path differs from the linked path, it is
				// rewritten and the meta is saved before use. A meta with no variations does
				// nothing.
				if (contentItem.As<DrasavoTileMeta>().Variations[0].TilePath != imageFile)
				{
					contentItem.As<DrasavoTileMeta>().Variations[0].SetFilepath(imageFile);
					Debug.Log("Tile path updated! " + imageFile);
					FilesManager.SaveFile(contentItem);
				}

				ProcessMapTile(contentItem.As<DrasavoTileMeta>().Variations[0]);
			}
		}
		else
		{
			//Content Library
			if (!File.Exists(FilePathLocation.dataPath + Utilities.ReplaceExtension(imageFile, ".rwfile")))
			{
				PromptManager.TempPrompt("The .rwfile for this asset appears to be missing!", 1f);
				return;
			}
			ContentItem itemMeta = DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.dataPath + Utilities.ReplaceExtension(imageFile, ".rwfile"));
			if (itemMeta == null)
			{
				PromptManager.AlertPrompt("The .rwfile file for this image doesn't appear to exist!\nHow incredibly puzzling!!");
				return;
			}
			// The meta comes from the .rwfile, but its full path is then pointed at the image, so
			// the window name below and the viewer's content refer to the image file.
			itemMeta.SetFullFilePath(FilePathLocation.dataPath + imageFile);
			Debug.Log("Image path: " + itemMeta.FullFilePath);
			
			var wInstance = WindowManager.OpenWindow("StandaloneImageWindow|" + itemMeta.FullFilePath, "image window");
			var wName = wInstance.WindowName;
			
			Debug.Log("Attempting to open window 3: " + wName);
			WindowManager.WindowObjectForName(wName, "image window").GetComponent<StandaloneImageWindow>().Initialize(itemMeta);
		}
	}

	/// <summary>
	/// Expects "SHOW|relativePath". Nothing happens while the player screen is inactive, and only
	/// DrasavoTileMeta content can be shown; any other type gets a prompt.
	/// </summary>
	static void ProcessShowContent(string function)
	{
		if (!DisplayManager.PlayerScreenActivated)
		{
			PromptManager.TempPrompt("Player screen has not been activated!", 1f);

			return;
        }

		// Only the second part is read, so any extra parts are ignored.
		string reference = function.Split('|')[1];
		if (!FilesManager.FileExistsRelative(reference))
		{
			ThreadDispatcher.AddTask(() => {
				PromptManager.TempPrompt("This file does not exist!\n" + reference, 0f);
			});
			return;
		}
        ContentItem contentItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(reference);
        if (contentItem.Content is DrasavoTileMeta == false)
		{
            PromptManager.TempPrompt("This type of content can not be shown to players!", 1.2f);
            return;
        }

		ShownContentManager.AddShowContent(contentItem);
    }
	/// <summary>
	/// Expects "SLIDER|target|value", with value parsed as a float; unparsable values and unknown
	/// targets are ignored. Each of the four volume targets sets the mixer parameter of the same
	/// name, saves the value to config and notifies MusicMasterSlider.
	/// </summary>
	static void ProcessSliderChange(string function)
	{
		var sTarget = function.Split('|');
		string target = sTarget[1];

		if (float.TryParse(sTarget[2], out var value))
		{
			switch (target)
			{
				case "SongVolume":
					(Resources.Load("AudioMixers/ObvoviaSoundMixer") as AudioMixer).SetFloat(target, value);
					// The three soundscape channels are saved under config keys that differ from
					// their mixer parameter names.
					ConfigFileManager.SetConfigVariable("SoundscapeSongVolume", value);
					MusicMasterSlider.TriggerInternalEvent(target, value);
					break;
				case "AmbientVolume":
					(Resources.Load("AudioMixers/ObvoviaSoundMixer") as AudioMixer).SetFloat(target, value);
					ConfigFileManager.SetConfigVariable("SoundscapeAmbientVolume", value);
					MusicMasterSlider.TriggerInternalEvent(target, value);
					break;
				case "SFXVolume":
					(Resources.Load("AudioMixers/ObvoviaSoundMixer") as AudioMixer).SetFloat(target, value);
					ConfigFileManager.SetConfigVariable("SoundscapeSFXVolume", value);
					MusicMasterSlider.TriggerInternalEvent(target, value);
					break;
				case "MasterVolume":
					(Resources.Load("AudioMixers/ObvoviaSoundMixer") as AudioMixer).SetFloat(target, value);
					ConfigFileManager.SetConfigVariable("MasterVolume", value);
					MusicMasterSlider.TriggerInternalEvent(target, value);
					break;
				case "UIVolume":
					UISoundManager.SetVolume(value);
					SetUIVolume.TriggerVolumeUpdate();
					break;
				case "Grid Transparency":
					MapOptions.SetGridTransparency(value);
					break;
				case "Time of day":
					// The value is in hours and is divided by 24, so 18 becomes 0.75 of a day.
					AmbientLight.SetTimeOfDay(value / 24f, true);
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Bookmark description waiting for ConfirmBookmark, which clears it together with proposedMap.
	/// </summary>
	static string proposedBookmark = null;
	/// <summary>
	/// When mapPath is already the loaded map, the camera moves straight to the first bookmark
	/// whose Description matches, and its level is set, with no prompt; an unknown name does
	/// nothing. Otherwise the user is asked to open the map, and ConfirmBookmark uses the stored
	/// names.
	/// </summary>
	static void ProcessBookmark(string mapPath, string bookmarkName)
	{
		Debug.Log("Processing bookmark: " + mapPath + " -- " + bookmarkName);
		bool doBackgroundWork = false;
		if (MapManagerUpgrade.CurrentMapMetaContent != null)
        {
			if (MapManagerUpgrade.CurrentMapMetaContent.FilePath == mapPath)
            {
				doBackgroundWork = true;
            }
        }
		proposedBookmark = bookmarkName;
		proposedMap = mapPath;
		if (doBackgroundWork)
		{
			foreach (var bm in MapManagerUpgrade.CurrentMap.Bookmarks)
			{
				if (bm.Description == proposedBookmark)
				{
					MapMovement.instance.MoveToDirectPoint(bm.Position);
					MapMovement.instance.SetPlayerCamPositionFromMapLoad(bm.Position);
					MapOptions.SetMapLevel(bm.Level);
					break;
				}
			}
		}
		else
		{
			PromptManager.YesNoPrompt("This bookmark is located on the map:" + "\n" + mapPath + "\n\n" + "Would you like to open this map?", ConfirmBookmark);
		}
	}

	/// <summary>
	/// On yes, the map is loaded and its .rwmap data is searched by description. Only the first
	/// match is passed to SetProposedMapStartPoint; an unknown name passes nothing.
	/// </summary>
	static void ConfirmBookmark(bool confirm)
	{
		if (confirm)
		{
			MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(proposedMap));
            
			foreach (var bm in DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(proposedMap, ".rwmap")).As<DrasavoMapUpgrade>().Bookmarks)
			{
				if (bm.Description == proposedBookmark)
				{
					MapManagerUpgrade.instance.SetProposedMapStartPoint(bm);
					break;
				}
			}
		}
        proposedMap = null;
        proposedBookmark = null;
	}

	/// <summary>
	/// Expects "UID:ids|mapName", where Substring(4) strips "UID:" and each id must be numeric.
	/// mapName must equal the current map's Name. A single id selects that tile. A comma list such
	/// as "UID:5,9|Keep" first clears the selected tiles, then selects each tile found, and prompts
	/// once if any were missing.
	/// </summary>
	static void ProcessUID(string val)
	{
		var info = val.Split('|');
		var uids = info[0];
		var map = info[1];
		if (MapManagerUpgrade.CurrentMap.Name != map)
		{
			PromptManager.TempPrompt("This item is not present on this map", 1f);
			return;
		}

		if (!uids.Contains(','))
		{
			DrasavoMapTileUpgradeBase mapTile = MapManagerUpgrade.CurrentMap.GetMapTileForUID(long.Parse(uids.Substring(4)));
			if (mapTile == null)
			{
				PromptManager.TempPrompt("This item is not present on this map", 1f);
				return;
			}
			mapTile.TileInfo.Select(false);

        }
		else
		{
			TileManager.ClearTiles();
            var spl = uids.Substring(4).Split(',');
			bool somethingNotFound = false;
			foreach(string s in spl)
			{
				var mapTile = MapManagerUpgrade.CurrentMap.GetMapTileForUID(long.Parse(s));
				if (mapTile == null)
				{
					somethingNotFound = true;
				}
				else
				{
                    SelectedContentManager.AddSelectedContent(mapTile.TileInfo);
					TileManager.SelectTile(mapTile.MyObject.GetComponent<MapObjectUpgrade>(), false, true);
				}
			}
			if (somethingNotFound)
			{
                PromptManager.TempPrompt("Some items are not present on this map", 1f);

            }
        }
	}
}
