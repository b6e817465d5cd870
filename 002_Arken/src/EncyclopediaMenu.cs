/*
 * Runs the notes browser panel: a list of pack, creator, folder and note-file buttons next to a
 * note panel that shows the selected note. LoadContent rebuilds the list, adding the folder
 * buttons at once and the root's note meta files one per frame in a coroutine. Selecting a .rwmeta
 * entry saves the note currently shown, then loads the .rwnote with the same name and path into
 * the panel; a middle click or double click opens it in a separate window instead. Event handlers
 * added in OnEnable and removed in OnDisable keep the selection in step with note creation, rename
 * and delete, and also route right-click commands. Prompts tie two-step actions such as deletion
 * and preset naming through pending fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EncyclopediaMenu : FolderBasePanel
{
	/// <summary>
	/// Holds the last instance whose Awake ran.
	/// </summary>
	public static EncyclopediaMenu instance;
	/// <summary>
	/// The note loaded into notePanel; while it is non-null, FileSelected saves the panel's content
	/// before loading another.
	/// </summary>
	public ContentItem selectedNote;
	public StandaloneNoteWindow notePanel;
	/// <summary>
	/// The .rwnote path waiting for the delete confirmation; it is cleared after the answer.
	/// </summary>
	private string fileToDelete;
	/// <summary>
	/// The category built by CreateNotePreset, held until the user gives the preset a name.
	/// </summary>
	private DrasavoNoteFieldCategory intendedPreset;
	/// <summary>
	/// True from the start of LoadAllFiles until it finishes, so OnEnable can see that a load did
	/// not complete.
	/// </summary>
	private bool filesLoading;

	private void Awake()
	{
		instance = this;
		selectedNote = null;

		// The notes root is the base folder for this panel.
		SetBaseFolder(FilePathLocation.ReturnNotesPath("", ""));

		// Asks the library for content of the note meta type and ignores the return value.
		DrasavoLibraryUpgrade.GetContentForType(typeof(DrasavoNoteUpgradeMeta).Name, null, null);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// The same four handlers are removed in OnDisable, so a disabled panel no longer reacts to
		// menu or file events.
		RightClickButton2.OnButtonPressed += RightClickMenuPressed;
		CreateNewNotePanel.OnNoteCreated += NewNoteCreated;
		FilesManager.OnFileRenamed += FileRenamed;
		FilesManager.OnFileDeleted += FileDeleted;

		selectedFolder = FilePathLocation.ReturnNotesPath("", "");
		// Buttons are only built on the first enable, after the area has been emptied or after an
		// interrupted file load; later enables reuse the existing list.
		if (folderArea.childCount == 0 || filesLoading)
		{
			LoadContent();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		RightClickButton2.OnButtonPressed -= RightClickMenuPressed;
		CreateNewNotePanel.OnNoteCreated -= NewNoteCreated;
		FilesManager.OnFileRenamed -= FileRenamed;
		FilesManager.OnFileDeleted -= FileDeleted;
	}

	public override void LoadContent()
	{
		// Stopping an earlier LoadAllFiles first keeps it from adding file buttons into the list
		// that is rebuilt below.
		StopAllCoroutines();

		UIUtilities.ClearButtons(folderArea, new string[] {});

		var notesRoot = FilePathLocation.ReturnNotesPath("", "");

		// The first button is the pack folder hierarchy for note meta files, with single-click and
		// middle-click handlers.
		var newCreatorButton = GameObject.Instantiate(GameObjectReference.instance.packFolderHierarchyBase, folderArea.transform);

		newCreatorButton.AddComponent<MultiMenuHighlight>().SetButtonGroup("EncyclopediaMenu");
		newCreatorButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
		var standardButton = newCreatorButton.GetComponent<DrasavoPackFolderHierarchyBase>();

		standardButton.Initialize("", new List<string>() { ".rwmeta" }, new List<Type>() { typeof(DrasavoNoteUpgradeMeta) }, "NoteFiles", FileSelected, FileSelectedByMiddleClick, false);

		// The community folder button appears only when that creator exists and its combined note
		// folders hold at least one .rwmeta file.
		if (DrasavoLibraryUpgrade.AllCreators.Contains("Community Pack"))
		{
			if (FilesManager.NoOfFilesInCombinedCreatorFolders("Encyclopedia/Notes", "Community Pack", ".rwmeta", 0) > 0)
			{
				var newCommBark = GameObject.Instantiate(GameObjectReference.instance.creatorFolderButton, folderArea.transform);

				newCommBark.AddComponent<MultiMenuHighlight>().SetButtonGroup("EncyclopediaMenu");
				newCommBark.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
				newCommBark.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += FolderSelected;
				newCommBark.transform.Find("FolderIcon").GetComponent<DrasavoUIImage>().sprite = SpriteReference.instance.communityFolderIconSprite;
				newCommBark.GetComponent<DrasavoCreatorFolderHierarchyButton>().targetGraphic.GetComponent<TextMeshProUGUI>().fontStyle = FontStyles.Bold;

				newCommBark.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(FileSelected);

				newCommBark.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize("Community Pack", "", "Community Packs", new List<string>() { ".rwmeta" }, new List<Type>() { typeof(DrasavoNoteUpgradeMeta) }, "NoteFiles");
			}
		}

		// One button for each subfolder of the notes root; only the root's direct files are added
		// below.
		foreach (string d in Directory.GetDirectories(notesRoot))
		{
			var newBark = GameObject.Instantiate(GameObjectReference.instance.folderButton, folderArea.transform);

			newBark.AddComponent<MultiMenuHighlight>().SetButtonGroup("EncyclopediaFileMenu");
			newBark.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
			newBark.GetComponent<DrasavoFolderHierarchyButton>().SetSingleClickAction(FileSelected);
			newBark.GetComponent<DrasavoFolderHierarchyButton>().SetMiddleClickAction(FileSelectedByMiddleClick);
			newBark.GetComponent<DrasavoFolderHierarchyButton>().OnFolderSelected += FolderSelected;

			// Directory paths are turned to forward slashes before they are passed on; on Windows,
			// "Notes\Monsters" becomes "Notes/Monsters".
			newBark.GetComponent<DrasavoFolderHierarchyButton>().Initialize(d.Replace('\\', '/'), new List<string>() { ".rwmeta" }, new List<Type>() { typeof(DrasavoNoteUpgradeMeta) }, notesRoot, "", "NoteMenu", true, true);
		}

		// The flag is set before the coroutine starts and is cleared only at its end, so an
		// interrupted load leaves it true.
		filesLoading = true;
		StartCoroutine(LoadAllFiles(FilePathLocation.ReturnNotesPath("", ""), new List<string>() { ".rwmeta" }, new List<Type>() { typeof(DrasavoNoteUpgradeMeta) }));
	}

	private void NewNoteCreated(string path)
	{
		// The list is rebuilt first so the new note's button exists before it is selected.
		LoadContent();
		// An overwritten note on display is not saved back over its new file.
		if (selectedNote != null && selectedNote.FullFilePath == Utilities.ReplaceExtension(path, ".rwnote")) selectedNote = null;
		FileSelected(path);
	}

	private void FileRenamed(string oldPath, string newPath)
	{
		if (selectedNote == null)
		{
			return;
		}

		// The selection is cleared before FileSelected, so its save step is skipped and the note
		// reopens from newPath.
		if (selectedNote.FullFilePath == oldPath)
		{
			selectedNote = null;
			FileSelected(newPath);
		}
	}

	private void FileDeleted(string path)
	{
		if (selectedNote == null)
		{
			return;
		}

		// Paths are compared as .rwnote, so deleting "Notes/Orc.rwmeta" clears a selection of
		// "Notes/Orc.rwnote"; the panel itself is not reset here.
		if (selectedNote.FullFilePath == Utilities.ReplaceExtension(path, ".rwnote"))
		{
			selectedNote = null;
		}
	}

	private void FileSelected(string path)
	{
		// The content already in the panel is saved before another note replaces it, but only
		// while a note is selected.
		if (selectedNote != null)
		{
			if (notePanel.MyNoteContent != null)
			{
				FilesManager.SaveFile(notePanel.MyNoteContent);
			}
		}

		Debug.Log("File selected: " + path);

		// Selection works on .rwmeta paths, but the note body is the .rwnote file;
		// "Notes/Orc.rwmeta" loads "Notes/Orc.rwnote".
		selectedNote = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(path, ".rwnote"), false);

		if (selectedNote == null)
		{
			// After a failed lookup selectedNote stays null, so the next selection skips the save
			// step.
			PromptManager.AlertPrompt("The .rwnote file for this note doesn't appear to exist!\nHow incredibly puzzling!!");
			return;
		}

		notePanel.Initialize(selectedNote);
	}

	private void FileSelectedByMiddleClick(string path)
	{
		// Unlike FileSelected, the previous note is not saved first, and selectedNote is left
		// pointing at the note in the panel.
		var windowNote = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(path, ".rwnote"), false);

		if (windowNote == null)
		{
			PromptManager.AlertPrompt("The .rwnote file for this note doesn't appear to exist!\nHow incredibly puzzling!!");
			return;
		}

		// The window is named with "NoteWindow|" plus the path, and its object is then found by
		// the name the returned window reports.
		var noteWindow = WindowManager.OpenWindow("NoteWindow|" + path, "note");
		GameObject g = WindowManager.WindowObjectForName(noteWindow.WindowName, "note");
		g.GetComponent<StandaloneNoteWindow>().Initialize(windowNote);
	}

	private void DeleteFile(string path)
	{
		// The .rwnote path is stored because the prompt answer arrives later through
		// ConfirmNoteDelete.
		fileToDelete = Utilities.ReplaceExtension(path, ".rwnote");

		PromptManager.YesNoPrompt("Are you sure you want to delete this note?", ConfirmNoteDelete);
	}

	private void ConfirmNoteDelete(bool confirm)
	{
		// Without a pending path there is nothing to delete, for example when this callback has
		// already run.
		if (fileToDelete == null)
		{
			return;
		}

		if (confirm)
		{
			FilesManager.DeleteFile(fileToDelete, false);

			// After a delete the whole list is rebuilt so the removed note's button goes away.
			LoadContent();
		}

		// Cleared whatever the answer, so each prompt deletes at most once.
		fileToDelete = null;
	}

	private void ChangeTags()
    {
		string selectedTags = "";
		bool uniform = true;
		foreach(MultiSelectable m in FileSelection.SelectedContent)
        {
			var smlb = m.GetComponent<SongMetaListButton>();
			if (smlb != null)
            {
				var smlbTags = (smlb.Content.Content as DrasavoAudioMeta).TagsString;

				if (smlbTags != selectedTags && selectedTags != "")
                {
					uniform = false;
					break;
                }

				selectedTags = smlbTags;
            }
        }
        PromptManager.InputPrompt("Enter the new tags\nSeparate each tag with a comma", ConfirmChangeTags, uniform ? selectedTags : "", TMP_InputField.ContentType.Standard);

	}

	private void ConfirmChangeTags(string tags)
	{
		if (string.IsNullOrEmpty(tags))
		{
			return;
		}

		foreach(MultiSelectable m in FileSelection.SelectedContent)
        {
			var smlb = m.GetComponent<SongMetaListButton>();

			if (smlb != null)
            {
				var meta = smlb.Content.Content as DrasavoAudioMeta;
				meta.SetTags(tags);
				var drasavoAudio = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(smlb.Content.FilePath, ".rwfile")).As<DrasavoAudio>();
				drasavoAudio.SetTags(tags);

				FilesManager.SaveFile(new ContentItem(smlb.Content.FullFilePath, meta, meta.Official));
				FilesManager.SaveFile(new ContentItem(Utilities.ReplaceExtension(smlb.Content.FullFilePath, ".rwfile"), drasavoAudio, false));
			}
        }
	}

	public void OpenContentLibrary()
	{
		WindowManager.OpenWindow("Content Library", "content library");
	}

	public void CreateNote()
	{
		GameObject.Instantiate(GameObjectReference.instance.newNotePanel, CanvasManager.PopupCanvas).GetComponent<CreateNewNotePanel>().Initialize(selectedFolder);
	}

	public void CreateNotePreset()
	{
		// A preset is copied from the note in the panel, so there must be one.
		if (notePanel.MyNoteContent == null)
		{
			return;
		}

		intendedPreset = new DrasavoNoteFieldCategory("");
		// The new category takes its structure from the panel's base category; its name is set
		// once the prompt returns.
		intendedPreset.CreatePresetFromCategoryField(notePanel.BaseCategory);

		PromptManager.InputPrompt("Set a name for your note preset", ConfirmNotePreset, "", TMP_InputField.ContentType.Standard);
	}

	private void ConfirmNotePreset(string noteName)
	{
		// A null name returns without saving or showing a message.
		if (noteName == null)
		{
			return;
		}

		if (string.IsNullOrWhiteSpace(noteName))
		{
			PromptManager.TempPrompt("You must set a name!", 1);
			return;
		}

		intendedPreset.SetName(noteName);

		// The file name is the preset name passed through AllowableFilenameString, with ".rwnp"
		// added, in the note presets folder.
		FilesManager.SaveFile(intendedPreset, FilePathLocation.ReturnNotePresetsPath("", "") + Utilities.AllowableFilenameString(intendedPreset.Name) + ".rwnp");

		PromptManager.TempPrompt("Note preset saved: " + noteName, 1);
	}

	// Files

	private IEnumerator LoadAllFiles(string fullFolderPath, List<string> allowableExtensions, List<Type> allowableTypes)
	{
		// Lists only the folder's direct files; subfolders have their own buttons.
		string[] files = Directory.GetFiles(fullFolderPath);

		foreach (string file in files)
		{
			// Path.GetExtension keeps the dot and List.Contains matches case exactly, so
			// "a.rwmeta" passes but "a.RWMETA" does not.
			if (allowableExtensions.Contains(Path.GetExtension(file)))
			{
				var newButton = GameObject.Instantiate(GameObjectReference.instance.fileButton, folderArea.transform);
				newButton.GetComponent<DrasavoFileButton>().Initialize(file, allowableTypes, true);

				if (newButton != null)
				{
					newButton.GetComponent<MultiMenuHighlight>().SetButtonGroup("EncyclopediaFileMenu");

					newButton.GetComponent<DrasavoFileButton>().SetSingleClickFunction(FileSelected);
					// A double click opens the note in its own window, the same as a middle click
					// on a folder entry.
					newButton.GetComponent<DrasavoFileButton>().SetDoubleClickFunction(FileSelectedByMiddleClick);
					newButton.GetComponent<MultiSelectable>().Initialize("NoteMenu");

					SetRightClickOptions(newButton, file);
				}

				// The coroutine waits one frame after each matching file, so a root with 40 notes
				// takes 40 frames to fill in.
				yield return null;
			}
		}
		filesLoading = false;
	}

	private void SetRightClickOptions(GameObject button, string filePath)
	{
		Debug.Log("setting right click options: " + filePath);

		// Each file button gets its own right-click component with the entries below.
		var rightClickButton = button.AddComponent<GenericRightClick>();

		// In this class RightClickMenuPressed acts only on NoteOpen and NoteOpenNewWindow from
		// these entries.
		rightClickButton.AddRightClickProperty("Open", new RightClickProperty("NoteOpen", new ContentItem(filePath, null, false)));
		rightClickButton.AddRightClickProperty("Open in new window", new RightClickProperty("NoteOpenNewWindow", new ContentItem(filePath, null, false)));

		rightClickButton.AddRightClickProperty("DIVIDER", null);

		rightClickButton.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath, null, false)));
		rightClickButton.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath, null, false)));
		rightClickButton.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath, null, false)));

		rightClickButton.AddDivider();

		rightClickButton.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
		rightClickButton.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
		rightClickButton.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));

		rightClickButton.AddDivider();

		rightClickButton.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
		rightClickButton.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
		// Paste carries the notes root in place of a file path.
		rightClickButton.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnNotesPath("", ""), false)));

		rightClickButton.AddDivider();

		rightClickButton.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null, false), "Assign a hotkey to this Note"));
		rightClickButton.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null, false)));
	}

	/// <summary>
	/// RightClickButton2.OnButtonPressed is static, so this handler sees presses from any
	/// right-click menu while the panel is enabled and acts only on the commands listed.
	/// </summary>
	private void RightClickMenuPressed(RightClickProperty value)
	{
		if (value == null)
		{
			return;
		}

		switch(value.Command)
		{
			case "delete note":
				// This command goes through the confirmation prompt rather than deleting at once.
				DeleteFile(value.Data.FullFilePath);
				break;
			case "change note tags":
				break;
			case "NoteOpen":
				FileSelected(value.Data.FullFilePath);
				break;
			case "NoteOpenNewWindow":
				FileSelectedByMiddleClick(value.Data.FullFilePath);
				break;
		}
	}
}
