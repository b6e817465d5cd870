/*
 * Ambience preset browser panel. It lists preset .rwmeta files and folders under the ambience base
 * path, creates presets (empty, or filled with every track of all active ambiences), deletes
 * presets after confirmation, and acts on right-click commands. LoadContent builds folder buttons
 * at once, then adds root files one per frame through the LoadAllFiles coroutine, with
 * filesLoading tracking that run. While enabled, the panel receives every RightClickButton2 press
 * and applies it to FileSelection's current selection. Prompt callbacks share state through
 * fields: playlistToDelete links DeleteFile to its confirmation, and proposedPath and proposedFile
 * carry a new preset from ConfirmAmbience to ConfirmSave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class AmbienceMenu : FolderBasePanel
{
	/// <summary>
	/// Set in Awake, so it refers to whichever AmbienceMenu woke last.
	/// </summary>
	public static AmbienceMenu instance;

	/// <summary>
	/// Content loaded for the .rwamb path of the file most recently clicked through FileSelected.
	/// </summary>
	public ContentItem selectedAmbience;

	/// <summary>
	/// Path awaiting delete confirmation. While it is null, ConfirmPlaylistDelete ignores any
	/// answer.
	/// </summary>
	private string playlistToDelete;

	private string proposedPath;

	/// <summary>
	/// Chosen by which Create method opened the name prompt, and read by ConfirmAmbience to decide
	/// whether to copy the playing tracks.
	/// </summary>
	private bool allPlaying;

	/// <summary>
	/// Set to true by LoadContent and cleared only after LoadAllFiles has processed every file.
	/// </summary>
	private bool filesLoading;

	private AmbiencePreset proposedFile;

	private void Awake()
	{
		instance = this;
		selectedAmbience = null;
		SetBaseFolder(FilePathLocation.ReturnAmbiencePresetBasePath());
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Every RightClickButton2 press comes here while the panel is enabled. OnDisable removes
		// the handler, so repeated enable cycles never stack handlers and run a command twice.
		RightClickButton2.OnButtonPressed += RightClickMenuPressed;
		FilesManager.OnFileRenamed += FileRenamed;
		// Each enable resets the target folder for new presets to the base path until a file is
		// clicked.
		selectedFolder = FilePathLocation.ReturnAmbiencePresetBasePath();
		// The list is only rebuilt when empty or when a file load was interrupted, so re-enabling
		// the panel keeps the buttons it already has.
		if (folderArea.childCount == 0 || filesLoading)
		{
			LoadContent();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		RightClickButton2.OnButtonPressed -= RightClickMenuPressed;
		FilesManager.OnFileRenamed -= FileRenamed;
	}

	private void FileRenamed(string from, string to)
	{
		// Only the source path is checked. A rename that moves a file into the ambience folder
		// from elsewhere does not rebuild the list.
		if (from.StartsWith(FilePathLocation.ReturnAmbiencePresetBasePath()))
		{
			LoadContent();
		}
	}

	public override void LoadContent()
	{
		// Stops any earlier LoadAllFiles run, so an old coroutine cannot keep adding buttons to
		// the list cleared on the next line.
		StopAllCoroutines();
		UIUtilities.ClearButtons(folderArea);
		string fullFilePath = FilePathLocation.ReturnAmbiencePresetBasePath();
		GameObject rootFolder = Object.Instantiate(GameObjectReference.instance.packFolderHierarchyBase, folderArea.transform);
		rootFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("AudioAmbienceMenu");
		rootFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
		rootFolder.GetComponent<DrasavoPackFolderHierarchyBase>().Initialize("", new List<string> { ".rwmeta" }, new List<Type> { typeof(DrasavoAmbiencePresetMeta) }, "AmbienceFiles", FileSelected);
		// The Community Pack entry appears only when that creator exists and has at least one
		// .rwmeta file in its AmbiencePresets folders.
		if (DrasavoLibraryUpgrade.AllCreators.Contains("Community Pack") && FilesManager.NoOfFilesInCombinedCreatorFolders("AmbiencePresets", "Community Pack", ".rwmeta") > 0)
		{
			GameObject creatorFolder = Object.Instantiate(GameObjectReference.instance.creatorFolderButton, folderArea.transform);
			creatorFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("AudioAmbienceMenu");
			creatorFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
			creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += FolderSelected;
			creatorFolder.transform.Find("FolderIcon").GetComponent<DrasavoUIImage>().sprite = SpriteReference.instance.communityFolderIconSprite;
			((TextMeshProUGUI)creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().targetGraphic).fontStyle = FontStyles.Italic;
			creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(FileSelected);
			creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize("Community Pack", "", "Community Packs", new List<string> { ".rwmeta" }, new List<Type> { typeof(DrasavoAmbiencePresetMeta) }, "AmbienceFiles");
		}
		// One button is made for each direct subfolder. Backslashes are turned into forward
		// slashes so paths match the forward-slash form used elsewhere.
		string[] directories = Directory.GetDirectories(fullFilePath);
		foreach (string folder in directories)
		{
			GameObject folderButton = Object.Instantiate(GameObjectReference.instance.folderButton, folderArea.transform);
			folderButton.AddComponent<MultiMenuHighlight>().SetButtonGroup("AudioAmbienceMenu");
			folderButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
			folderButton.GetComponent<DrasavoFolderHierarchyButton>().SetSingleClickAction(FileSelected);
			folderButton.GetComponent<DrasavoFolderHierarchyButton>().OnFolderSelected += FolderSelected;
			folderButton.GetComponent<DrasavoFolderHierarchyButton>().Initialize(folder.Replace('\\', '/'), new List<string> { ".rwmeta" }, new List<Type> { typeof(DrasavoAmbiencePresetMeta) }, fullFilePath, "", "AmbienceFiles", showFolderNames: true, addButton: true);
		}
		// Files in the root folder are added by the coroutine below, not here, so a large folder
		// fills in over several frames.
		string basePathForType = FilesManager.GetBasePathForType("", "", typeof(DrasavoAmbiencePresetMeta));
		filesLoading = true;
		StartCoroutine(LoadAllFiles(basePathForType, new List<string> { ".rwmeta" }, new List<Type> { typeof(DrasavoAmbiencePresetMeta) }));
	}

	/// <summary>
	/// Maps a clicked meta file to its preset file, e.g. "A/Rain.rwmeta" becomes "A/Rain.rwamb".
	/// With Ctrl or Shift held, only the selection fields change, so multi-select clicks do not
	/// open the options menu.
	/// </summary>
	private void FileSelected(string path)
	{
		path = Utilities.ReplaceExtension(path, ".rwamb");
		if (!InputManager.CtrlHeld && !InputManager.ShiftHeld)
		{
			RightClickMenu2 rightClickMenu = UIUtilities.RightClickMenu("Ambience options");
			rightClickMenu.SetCustomButton("Add to player", new RightClickProperty("Add ambience to player", DrasavoLibraryUpgrade.GetContentForFilepath(path), null));
			rightClickMenu.SetCustomButton("Add to map", new RightClickProperty("Add ambience to map", DrasavoLibraryUpgrade.GetContentForFilepath(path), null));
			rightClickMenu.SetCustomButton("Cancel", new RightClickProperty(""));
		}
		selectedAmbience = DrasavoLibraryUpgrade.GetContentForFilepath(path);
		// Takes the folder of the clicked file, so "A/Rain.rwamb" gives "A/". CreateAmbiencePreset
		// then saves there.
		selectedFolder = Path.GetDirectoryName(path).Replace('\\', '/') + "/";
	}

	private void DeleteFile(string path)
	{
		playlistToDelete = path;
		// The answer arrives in ConfirmPlaylistDelete, which reads the path stored on the line
		// above.
		PromptManager.YesNoPrompt("Are you sure you want to delete this ambience?", ConfirmPlaylistDelete);
	}

	private void ConfirmPlaylistDelete(bool confirm)
	{
		if (playlistToDelete == null)
		{
			return;
		}
		if (confirm)
		{
			FilesManager.DeleteFile(playlistToDelete, false);
			// The list is rebuilt only after a confirmed delete. The pending path is cleared for
			// either answer.
			LoadContent();
		}
		playlistToDelete = null;
	}

	public void CreateAmbiencePreset()
	{
		allPlaying = false;
		// The prompt shows selectedFolder relative to the data path, which requires selectedFolder
		// to start with FilePathLocation.dataPath.
		PromptManager.InputPrompt("Creating new ambience preset\n" + selectedFolder.Substring(FilePathLocation.dataPath.Length) + "\n\nEnter a name for your new ambience preset", ConfirmAmbience);
	}

	public void CreateFullAmbiencePreset()
	{
		allPlaying = true;
		PromptManager.InputPrompt("Creating new ambience preset from all playing\n\nEnter a name for your new ambience preset", ConfirmAmbience);
	}

	private void ConfirmAmbience(string name)
	{
		// A null name ends without a message, while an empty name shows an alert.
		if (name == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(name))
		{
			PromptManager.AlertPrompt("You must enter a name for your ambience preset!");
			return;
		}
		AmbiencePreset ambiencePreset = new AmbiencePreset(name);
		// For the name "Rain", this is SelectedFolder followed by the filename-safe form of "Rain"
		// and ".rwamb".
		proposedPath = SelectedFolder + Utilities.AllowableFilenameString(ambiencePreset.Name) + ".rwamb";
		proposedFile = ambiencePreset;
		// The "all playing" variant copies every track of every active ambience into the new
		// preset before the existence check.
		if (allPlaying)
		{
			foreach (ContentItem activeAmbience in AmbiencePlayer.ActiveAmbiences)
			{
				foreach (ContentItem allTrack in activeAmbience.As<AmbiencePreset>().AllTracks)
				{
					ambiencePreset.AddTrack(allTrack);
				}
			}
		}
		// An existing file leads to an overwrite prompt. Otherwise the preset is saved at once.
		if (FilesManager.FileExists(proposedPath))
		{
			PromptManager.YesNoPrompt("A ambience preset with this name already exists\nWould you like to overwrite it?", ConfirmOverwrite);
		}
		else
		{
			ConfirmSave();
		}
	}

	private void ConfirmOverwrite(bool confirm)
	{
		if (confirm)
		{
			ConfirmSave();
		}
		// The proposal is cleared for either answer. ConfirmSave must run before this, because it
		// reads both fields.
		proposedPath = "";
		proposedFile = null;
	}

	private void ConfirmSave()
	{
		// Saves the preset as .rwamb and a DrasavoAmbiencePresetMeta beside it as .rwmeta. It then
		// selects the new file (without modifier keys this opens the options menu), rebuilds the
		// list and makes the preset active. The fields are cleared last because FileSelected and
		// AddActiveAmbience read proposedPath.
		FilesManager.SaveFile(proposedFile, proposedPath);
		FilesManager.SaveFile(new DrasavoAmbiencePresetMeta(proposedFile), Utilities.ReplaceExtension(proposedPath, ".rwmeta"));
		FileSelected(proposedPath);
		LoadContent();
		AmbiencePlayer.AddActiveAmbience(DrasavoLibraryUpgrade.GetContentForFilepath(proposedPath), forceActive: true);
		proposedPath = "";
		proposedFile = null;
	}

	/// <summary>
	/// Only files directly in the folder with an allowed extension get a button. Each button is
	/// followed by a forced layout rebuild and a one-frame yield, so the list grows visibly.
	/// </summary>
	private IEnumerator LoadAllFiles(string fullFolderPath, List<string> allowableExtensions, List<Type> allowableTypes)
	{
		string[] files = Directory.GetFiles(fullFolderPath);
		foreach (string file in files)
		{
			if (!allowableExtensions.Contains(Path.GetExtension(file)))
			{
				continue;
			}
			GameObject obj = Object.Instantiate(GameObjectReference.instance.fileButton, folderArea.transform);
			obj.GetComponent<DrasavoFileButton>().Initialize(file, allowableTypes);
			if (obj != null)
			{
				obj.GetComponent<MultiMenuHighlight>().SetButtonGroup("AudioAmbienceMenu");
				obj.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
				obj.GetComponent<DrasavoFileButton>().SetSingleClickFunction(FileSelected);
				obj.GetComponent<MultiSelectable>().Initialize("AmbienceFiles");
				SetRightClickOptions(obj, file);
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate(folderArea as RectTransform);
			yield return null;
		}
		filesLoading = false;
	}

	/// <summary>
	/// playlistPath is the .rwmeta path of a file button. Toggle variants pass that full path. The
	/// on/off variants pass "AMBON|" or "AMBOFF|" plus the path relative to the data path, e.g.
	/// dataPath "D/" and "D/Amb/Rain.rwmeta" give "AMBON|Amb/Rain.rwmeta". Paste always targets the
	/// ambience base path, not the file's folder.
	/// </summary>
	private void SetRightClickOptions(GameObject button, string playlistPath)
	{
		GenericRightClick genericRightClick = button.AddComponent<GenericRightClick>();
		genericRightClick.AddRightClickProperty("Add to player", new RightClickProperty("Add ambience to player", DrasavoLibraryUpgrade.GetContentForFilepath(playlistPath), null));
		genericRightClick.AddRightClickProperty("DIVIDER", null);
		genericRightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(playlistPath), null));
		genericRightClick.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(playlistPath), null));
		genericRightClick.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(playlistPath), null));
		genericRightClick.AddDivider();
		genericRightClick.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
		genericRightClick.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
		genericRightClick.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));
		genericRightClick.AddDivider();
		genericRightClick.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
		genericRightClick.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
		genericRightClick.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnAmbiencePresetBasePath()), null));
		genericRightClick.AddDivider();
		genericRightClick.AddRightClickProperty("Assign hotkey (Toggle)", new RightClickProperty("Assign Hotkey", new ContentItem(playlistPath), "Assign a hotkey to toggle this ambience preset"));
		genericRightClick.AddRightClickProperty("Assign hotkey (Turn on)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBON|" + playlistPath.Substring(FilePathLocation.dataPath.Length)), "Assign a hotkey to enable this ambience preset"));
		genericRightClick.AddRightClickProperty("Assign hotkey (Turn off)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBOFF|" + playlistPath.Substring(FilePathLocation.dataPath.Length)), "Assign a hotkey to disable this ambience preset"));
		genericRightClick.AddDivider();
		genericRightClick.AddRightClickProperty("Copy URI string (Toggle)", new RightClickProperty("Get URI", new ContentItem(playlistPath), null));
		genericRightClick.AddRightClickProperty("Copy URI string (Turn on)", new RightClickProperty("Get URI", new ContentItem("", "AMBON|" + playlistPath.Substring(FilePathLocation.dataPath.Length)), null));
		genericRightClick.AddRightClickProperty("Copy URI string (Turn off)", new RightClickProperty("Get URI", new ContentItem("", "AMBOFF|" + playlistPath.Substring(FilePathLocation.dataPath.Length)), null));
	}

	/// <summary>
	/// Dispatches on value.Command. Commands that match no case do nothing here.
	/// </summary>
	private void RightClickMenuPressed(RightClickProperty value)
	{
		if (value == null)
		{
			return;
		}
		string command = value.Command;
		switch (command)
		{
		// value.Data.Content is the option name/value pair built by AmbienceAddOptionButton.
		// Selections without an AmbienceTrackButton are skipped.
		case "add effect":
			foreach (MultiSelectable selectable in FileSelection.SelectedContent)
			{
				AmbienceTrackButton trackButton = selectable.GetComponent<AmbienceTrackButton>();
				if (trackButton != null)
				{
					(trackButton.MyContent.Content as AmbienceTrack).AddOption(value.Data.Content);
				}
			}
			break;
		// For removal, the data content is the option name as a string, not a key/value pair.
		case "remove effect":
			foreach (MultiSelectable selectable in FileSelection.SelectedContent)
			{
				AmbienceTrackButton trackButton = selectable.GetComponent<AmbienceTrackButton>();
				if (trackButton != null)
				{
					(trackButton.MyContent.Content as AmbienceTrack).RemoveOption(value.Data.Content as string);
				}
			}
			break;
		// Acts on the current selection, not on value.Data. Only selections whose content is a
		// DrasavoAmbiencePresetMeta are added.
		case "Add ambience to player":
			foreach (MultiSelectable selectable in FileSelection.SelectedContent)
			{
				if (selectable.GetContentItemOfSelectedContent.Content is DrasavoAmbiencePresetMeta)
				{
					AmbiencePlayer.AddActiveAmbience(selectable.GetContentItemOfSelectedContent, forceActive: true);
				}
			}
			break;
		case "Add ambience to map":
		{
			// Exactly one selection is required, although the preset path itself comes from
			// value.Data.
			if (FileSelection.SelectedContent.Count != 1)
			{
				PromptManager.TempPrompt("This can only be done with one ambience preset at a time", 0f);
				return;
			}
			GameObject obj = Object.Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
			DrasavoTilePresetBase tilePreset = new DrasavoTilePresetBase("Ambience", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image);
			tilePreset.Ambience.SetPath(value.Data);
			tilePreset.Ambience.SetActive(true);
			// The tile is placed at the world point under the screen centre. Integer division
			// gives (960, 540) on a 1920×1080 screen. The tile uses the current map level.
			tilePreset.SetPosition(MapRaycast.ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2), CameraManagement.GetCamera()));
			DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(tilePreset);
			newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
			obj.GetComponent<MapObjectUpgrade>().Initialize(newTile, undoRedoEntry: false);
			break;
		}
		case "AmbienceDelete":
			if (value.Data == null)
			{
				return;
			}
			DeleteFile(value.Data.FullFilePath);
			break;
		case "add to ambience":
		{
			// The clicked meta path is mapped to its .rwamb preset. The command stops if that
			// content is not an AmbiencePreset.
			AmbiencePreset ambiencePreset = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(value.Data.FullFilePath, ".rwamb")).As<AmbiencePreset>();
			if (ambiencePreset == null)
			{
				return;
			}
			foreach (MultiSelectable selectable in FileSelection.SelectedContent)
			{
				SFXMetaListButton sfxButton = selectable.GetComponent<SFXMetaListButton>();
				if (sfxButton != null)
				{
					ambiencePreset.AddTrack(sfxButton.Content);
				}
				else if (selectable.GetComponent<AmbienceTrackButton>() != null)
				{
					// A track from another preset is added as a new AmbienceTrack, built from the
					// existing one, in a new ContentItem with the same file path.
					AmbienceTrack track = new AmbienceTrack(selectable.GetComponent<AmbienceTrackButton>().MyContent.As<AmbienceTrack>());
					ContentItem trackItem = new ContentItem(selectable.GetComponent<AmbienceTrackButton>().MyContent.FullFilePath, track);
					ambiencePreset.AddTrack(trackItem);
				}
			}
			// The preset is saved once after all selected items are added. The message reports the
			// total selection count.
			FilesManager.SaveFile(new ContentItem(Utilities.ReplaceExtension(value.Data.FullFilePath, ".rwamb"), ambiencePreset));
			PromptManager.TempPrompt($"{FileSelection.SelectedContent.Count} SFX added to ambience:\n{ambiencePreset.Name}", 1f);
			break;
		}
		case "remove from ambience":
		{
			// Here value.Data already holds the preset content, and value.Data is what gets saved
			// afterwards.
			AmbiencePreset ambiencePreset = value.Data.Content as AmbiencePreset;
			if (ambiencePreset == null)
			{
				return;
			}
			foreach (MultiSelectable selectable in FileSelection.SelectedContent)
			{
				AmbienceTrackButton trackButton = selectable.GetComponent<AmbienceTrackButton>();
				if (trackButton != null)
				{
					trackButton.TrackRemoved(ambiencePreset, trackButton.MyContent);
				}
			}
			FilesManager.SaveFile(value.Data);
			PromptManager.TempPrompt($"{FileSelection.SelectedContent.Count} SFX removed from ambience", 1f);
			break;
		}
		}
	}
}
