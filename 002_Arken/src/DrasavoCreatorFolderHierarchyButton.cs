/*
 * Forms one folder row in a creator content tree, standing for a relative directory under one
 * creator and one content type. The type part of each key is the first allowed type's ToString, or
 * "CL-" when no types are given. Opening the row places a nest sibling after it, and coroutines
 * fill it with child rows of this same class for the subfolders, then with file rows that pass the
 * extension and content checks. Open state lives in FilesManager under typeString + creator + "/"
 * + relativeDir. A static event sends the selected key to every live row so that the others clear
 * their selection, and child selection events bubble upward through PassThroughFolderSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoCreatorFolderHierarchyButton : DrasavoTextImageButton, IBeginDragHandler, IEventSystemHandler, IPointerUpHandler
{
	public DrasavoUIImage folderOpenIndicator;

	private string creator;

	private string relativeDir;

	private string multiSelectGroup;

	private bool selected;

	private List<string> allowableExtensions;

	private List<Type> allowableTypes;

	private GameObject folderNest;

	private Action<string> fileSingleClickAction;

	private Action<string> fileMiddleClickAction;

	private Action<string> fileDoubleClickAction;

	public static event VoidEvent OnFoldersChanged;

	public event StringEvent OnFolderSelected;

	public static event StringEvent OnFolderSelectedInternal;

	public event StringStringEvent OnFolderSelectedWithCreator;

	/// <summary>
	/// Callers set the click actions before calling this, because a row whose stored state is open
	/// loads its children here and passes those actions to them.
	/// </summary>
	public void Initialize(string packCreator, string folder, string customName, List<string> extensions, List<Type> allowedTypes, string msGroup)
	{
		creator = packCreator;
		relativeDir = folder.Replace('\\', '/');
		Text = customName;
		StartCoroutine(SetFolderButtonWidth());
		if (allowedTypes.Count > 0)
		{
			// Example key: for a type whose ToString is "DrasavoMapMeta", creator "Community Pack"
			// and directory "Maps", the key is "DrasavoMapMetaCommunity Pack/Maps". There is no
			// separator between the type and the creator.
			folderOpenIndicator.transform.eulerAngles = (FilesManager.FolderOpen(allowedTypes[0].ToString() + creator + "/" + relativeDir) ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, 0f));
		}
		else
		{
			folderOpenIndicator.transform.eulerAngles = (FilesManager.FolderOpen("CL-" + creator + "/" + relativeDir) ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, 0f));
		}
		allowableExtensions = extensions;
		allowableTypes = allowedTypes;
		base.onClick.AddListener(ToggleFolder);
		multiSelectGroup = msGroup;
		// The subscription to the static event is removed in OnDestroy. Without that, the event
		// would keep calling destroyed rows.
		DrasavoCreatorFolderHierarchyButton.OnFolderSelectedInternal += FolderSelectedInternal;
		string typeString = ((allowedTypes.Count <= 0) ? "CL-" : allowedTypes[0].ToString());
		// The indicator is hidden when there are no subfolders and no extensions are given,
		// because nothing would be listed. A hidden indicator also stops OpenFolder from creating
		// a nest.
		if (!FilesManager.FoldersInCombinedCreatorDirectoryExist(packCreator, typeString, relativeDir) && extensions.Count == 0)
		{
			folderOpenIndicator.gameObject.SetActive(false);
		}
		// A "Cartographer" row shows the indicator again when token content exists, because
		// LoadAllFolders adds an extra Tokens row for it.
		if (relativeDir == "Cartographer" && (FilesManager.FoldersInCombinedCreatorDirectoryExist(packCreator, typeString, "Encyclopedia/Tokens") || FilesManager.FilesInCombinedCreatorDirectoryExist(packCreator, typeString, "Encyclopedia/Tokens")) && extensions.Count == 0)
		{
			folderOpenIndicator.gameObject.SetActive(true);
		}
		// If the stored state is already open, the row reopens at once, which restores the
		// expansion whenever the tree is rebuilt.
		if (allowedTypes.Count > 0)
		{
			if (FilesManager.FolderOpen(allowedTypes[0].ToString() + creator + "/" + relativeDir))
			{
				OpenFolder();
			}
		}
		else if (FilesManager.FolderOpen("CL-" + creator + "/" + relativeDir))
		{
			OpenFolder();
		}
	}

	public void SetSingleClickAction(Action<string> action)
	{
		fileSingleClickAction = action;
	}

	public void SetDoubleClickAction(Action<string> action)
	{
		fileDoubleClickAction = action;
		// Setting the double-click action also overwrites the middle-click action with the same
		// delegate.
		fileMiddleClickAction = action;
	}

	public void SetMiddleClickAction(Action<string> action)
	{
		fileMiddleClickAction = action;
	}

	private void CheckFolder(string file)
	{
		// The directory of the file is normalised to forward slashes and compared with this row's
		// key. On a match the key is raised as OnFolderSelected, and this lookup uses the first
		// type with no "CL-" fallback.
		if (allowableTypes[0].ToString() + creator + "/" + relativeDir == Path.GetDirectoryName(file).Replace('\\', '/') && this.OnFolderSelected != null)
		{
			this.OnFolderSelected(allowableTypes[0].ToString() + creator + "/" + relativeDir);
		}
	}

	/// <summary>
	/// Selections from child rows are raised again here, once plain and once paired with this row's
	/// creator.
	/// </summary>
	private void PassThroughFolderSelected(string folder)
	{
		if (this.OnFolderSelected != null)
		{
			this.OnFolderSelected(folder);
		}
		if (this.OnFolderSelectedWithCreator != null)
		{
			this.OnFolderSelectedWithCreator(folder, creator);
		}
	}

	private IEnumerator SetFolderButtonWidth()
	{
		yield return new WaitForEndOfFrame();
		((RectTransform)base.transform).sizeDelta = new Vector2(targetGraphic.rectTransform.sizeDelta.x + 100f, ((RectTransform)base.transform).sizeDelta.y);
	}

	public void ToggleFolder()
	{
		string typeString = ((allowableTypes.Count <= 0) ? "CL-" : allowableTypes[0].ToString());
		// The first click selects the row: it broadcasts the key so that other rows deselect, and
		// it opens the folder if it is closed but never closes it. A later click on the selected
		// row toggles open and closed. Both paths report "RELATIVE|creator|dir", for example
		// "RELATIVE|Community Pack|Maps".
		if (!selected)
		{
			selected = true;
			if (DrasavoCreatorFolderHierarchyButton.OnFolderSelectedInternal != null)
			{
				DrasavoCreatorFolderHierarchyButton.OnFolderSelectedInternal(typeString + creator + "/" + relativeDir);
			}
			if (!FilesManager.FolderOpen(typeString + creator + "/" + relativeDir))
			{
				folderOpenIndicator.transform.eulerAngles = (FilesManager.ToggleFolder(typeString + creator + "/" + relativeDir) ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, 0f));
				OpenFolder();
			}
			if (this.OnFolderSelected != null)
			{
				this.OnFolderSelected("RELATIVE|" + creator + "|" + relativeDir);
			}
			return;
		}
		folderOpenIndicator.transform.eulerAngles = (FilesManager.ToggleFolder(typeString + creator + "/" + relativeDir) ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, 0f));
		if (FilesManager.FolderOpen(typeString + creator + "/" + relativeDir))
		{
			OpenFolder();
		}
		else
		{
			CloseFolder();
		}
		if (this.OnFolderSelected != null)
		{
			this.OnFolderSelected("RELATIVE|" + creator + "|" + relativeDir);
		}
	}

	public static void DeselectAllFolders()
	{
		if (DrasavoCreatorFolderHierarchyButton.OnFolderSelectedInternal != null)
		{
			// Every key contains "/", so an empty string matches no row and every selected row
			// clears itself.
			DrasavoCreatorFolderHierarchyButton.OnFolderSelectedInternal("");
		}
	}

	private void OpenFolder()
	{
		// A nest is created only when the indicator is visible, that is, when the row has
		// something to list.
		if (folderOpenIndicator.gameObject.activeSelf)
		{
			folderNest = UnityEngine.Object.Instantiate(GameObjectReference.instance.folderNest, base.transform.parent);
			folderNest.transform.SetSiblingIndex(base.transform.GetSiblingIndex() + 1);
		}
		StartCoroutine(LoadAllFolders());
	}

	private IEnumerator LoadAllFolders()
	{
		string typeString = ((allowableTypes.Count <= 0) ? "CL-" : allowableTypes[0].ToString());
		// Subfolders named "logs" are skipped. Each child gets the full folder path as its
		// directory, its last path segment as its label, and the same extensions, types and group.
		// The coroutine waits one frame per row.
		foreach (string folder in FilesManager.FoldersInCombinedCreatorDirectory(creator, typeString, relativeDir))
		{
			if (!(Path.GetFileName(folder) == "logs"))
			{
				GameObject folderButton = UnityEngine.Object.Instantiate(GameObjectReference.instance.creatorFolderButton, folderNest.transform);
				folderButton.AddComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
				folderButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
				folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(fileSingleClickAction);
				folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetDoubleClickAction(fileDoubleClickAction);
				folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize(creator, folder.Replace('\\', '/'), Path.GetFileName(folder), allowableExtensions, allowableTypes, multiSelectGroup);
				folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += PassThroughFolderSelected;
				yield return null;
			}
		}
		// A "Cartographer" row gets one extra child pointing at "Encyclopedia/Tokens", labelled
		// "Tokens", when tokens exist there.
		if (relativeDir == "Cartographer" && (FilesManager.FilesInCombinedCreatorDirectoryExist(creator, typeString, "Encyclopedia/Tokens") || FilesManager.FoldersInCombinedCreatorDirectoryExist(creator, typeString, "Encyclopedia/Tokens")))
		{
			GameObject folderButton = UnityEngine.Object.Instantiate(GameObjectReference.instance.creatorFolderButton, folderNest.transform);
			folderButton.AddComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
			folderButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
			folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(fileSingleClickAction);
			folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetDoubleClickAction(fileDoubleClickAction);
			folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize(creator, "Encyclopedia/Tokens", "Tokens", allowableExtensions, allowableTypes, multiSelectGroup);
			folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += PassThroughFolderSelected;
		}
		UIUtilities.RefreshLayout(base.transform.parent as RectTransform);
		// Files load in a separate coroutine that starts after all folders, so file rows follow
		// the folder rows in the nest.
		StartCoroutine(LoadAllFiles());
	}

	private IEnumerator LoadAllFiles()
	{
		string typeString = ((allowableTypes.Count <= 0) ? "CL-" : allowableTypes[0].ToString());
		foreach (string file in FilesManager.FilesInCombinedCreatorDirectory(creator, typeString, relativeDir))
		{
			// Path.GetExtension includes the dot, so entries must look like ".rwmeta". An empty
			// extension list lists no files. A file must also have content that
			// DrasavoLibraryUpgrade finds allowed, in the right location and with its associated
			// file.
			if (allowableExtensions.Count != 0 && allowableExtensions.Contains(Path.GetExtension(file)))
			{
				ContentItem contentForFilepath = DrasavoLibraryUpgrade.GetContentForFilepath(file, false);
				if (!(contentForFilepath == null) && contentForFilepath.Content != null && DrasavoLibraryUpgrade.ContentIsAllowed(contentForFilepath.Content) && DrasavoLibraryUpgrade.ContentInCorrectLocation(file, contentForFilepath.Content) && DrasavoLibraryUpgrade.ContentHasAssociatedFile(file, contentForFilepath.Content))
				{
					GameObject fileButton = UnityEngine.Object.Instantiate(GameObjectReference.instance.fileButton, folderNest.transform);
					// A file row is wired up, and the coroutine waits a frame, only when
					// DrasavoFileButton.Initialize returns true.
					if (fileButton.GetComponent<DrasavoFileButton>().Initialize(file, allowableTypes, canMove: false))
					{
						fileButton.GetComponent<DrasavoFileButton>().SetSingleClickFunction(fileSingleClickAction);
						fileButton.GetComponent<DrasavoFileButton>().SetDoubleClickFunction(fileDoubleClickAction);
						fileButton.GetComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
						fileButton.GetComponent<MultiSelectable>().Initialize(multiSelectGroup);
						SetRightClickProperties(fileButton, file);
						yield return null;
					}
				}
			}
		}
		if (folderNest != null)
		{
			UIUtilities.RefreshLayoutOneFrameDelay(folderNest.transform as RectTransform);
		}
	}

	/// <summary>
	/// Every row whose key differs from the broadcast key clears its highlight and its selected
	/// flag. The row that raised the broadcast receives its own key and stays selected.
	/// </summary>
	private void FolderSelectedInternal(string folder)
	{
		string typeString = ((allowableTypes.Count <= 0) ? "CL-" : allowableTypes[0].ToString());
		if (!(folder == typeString + creator + "/" + relativeDir))
		{
			if (selected)
			{
				GetComponent<MultiMenuHighlight>().ClearSelection();
			}
			selected = false;
		}
	}

	private void CloseFolder()
	{
		Debug.Log("Closing folder");
		// StopAllCoroutines also halts any folder or file loading still running, so nothing is
		// added to the nest being destroyed.
		StopAllCoroutines();
		if (folderNest != null)
		{
			UnityEngine.Object.DestroyImmediate(folderNest);
			folderNest = null;
		}
		UIUtilities.RefreshLayoutOneFrameDelay(base.transform.parent as RectTransform);
	}

	private void SetRightClickProperties(GameObject button, string filePath)
	{
		GenericRightClick component = button.AddComponent<GenericRightClick>();
		// Menu entries are added only for ".rwmeta" files, and other files get an empty
		// GenericRightClick. The first matching allowed type picks the menu, tested in the order
		// note, map, playlist, ambience, SFX palette, and every ".rwmeta" menu ends with a divider
		// and "Revert to original".
		if (!(Path.GetExtension(filePath) == ".rwmeta"))
		{
			return;
		}
		if (allowableTypes.Contains(typeof(DrasavoNoteUpgradeMeta)))
		{
			component.AddRightClickProperty("Open", new RightClickProperty("NoteOpen", new ContentItem(filePath, null, hidden: false)));
			component.AddRightClickProperty("Open in new window", new RightClickProperty("NoteOpenNewWindow", new ContentItem(filePath, null, hidden: false)));
			component.AddDivider();
			component.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null, hidden: false), "Assign a hotkey to this Note"));
			component.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null, hidden: false)));
		}
		else if (allowableTypes.Contains(typeof(DrasavoMapMeta)))
		{
			component.AddRightClickProperty("Open", new RightClickProperty("MapOpen", new ContentItem(filePath, null, hidden: false)));
			component.AddDivider();
			component.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null, hidden: false), "Assign a hotkey to this map"));
			component.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null, hidden: false)));
		}
		else if (allowableTypes.Contains(typeof(DrasavoPlaylistMeta)))
		{
			component.AddRightClickProperty("Open", new RightClickProperty("PlaylistOpen", new ContentItem(filePath, null, hidden: false)));
			component.AddRightClickProperty("Save as custom playlist", new RightClickProperty("PlaylistCustomFromOfficial", DrasavoLibraryUpgrade.GetContentForFilepath(filePath, false)));
			component.AddRightClickProperty("DIVIDER", null);
			component.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null, hidden: false), "Assign a hotkey to this playlist"));
			component.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null, hidden: false)));
		}
		else if (allowableTypes.Contains(typeof(DrasavoAmbiencePresetMeta)))
		{
			component.AddRightClickProperty("Add to player", new RightClickProperty("Add ambience to player", DrasavoLibraryUpgrade.GetContentForFilepath(filePath, false)));
			component.AddRightClickProperty("Save as custom ambience", new RightClickProperty("AmbienceCustomFromOfficial", DrasavoLibraryUpgrade.GetContentForFilepath(filePath, false)));
			component.AddRightClickProperty("DIVIDER", null);
			component.AddRightClickProperty("Assign hotkey (Toggle)", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null, hidden: false), "Assign a hotkey to toggle this ambience preset"));
			// The on and off payloads take the file path with the FilePathLocation.dataPath prefix
			// removed, so the path must begin with that prefix. For example, dataPath "/data" and
			// "/data/Amb/x.rwmeta" give "AMBON|/Amb/x.rwmeta".
			component.AddRightClickProperty("Assign hotkey (Turn on)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBON|" + filePath.Substring(FilePathLocation.dataPath.Length), hidden: false), "Assign a hotkey to enable this ambience preset"));
			component.AddRightClickProperty("Assign hotkey (Turn off)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBOFF|" + filePath.Substring(FilePathLocation.dataPath.Length), hidden: false), "Assign a hotkey to disable this ambience preset"));
			component.AddDivider();
			component.AddDivider();
			component.AddRightClickProperty("Copy URI string (Toggle)", new RightClickProperty("Get URI", new ContentItem(filePath, null, hidden: false)));
			component.AddRightClickProperty("Copy URI string (Turn on)", new RightClickProperty("Get URI", new ContentItem("", "AMBON|" + filePath.Substring(FilePathLocation.dataPath.Length), hidden: false)));
			component.AddRightClickProperty("Copy URI string (Turn off)", new RightClickProperty("Get URI", new ContentItem("", "AMBOFF|" + filePath.Substring(FilePathLocation.dataPath.Length), hidden: false)));
		}
		else if (allowableTypes.Contains(typeof(DrasavoSFXPaletteMeta)))
		{
			component.AddRightClickProperty("Open", new RightClickProperty("SFXOpen", new ContentItem(filePath, null, hidden: false)));
			component.AddRightClickProperty("Open in new window", new RightClickProperty("SFXOpenNewWindow", new ContentItem(filePath, null, hidden: false)));
			component.AddRightClickProperty("Save as custom SFX Palette", new RightClickProperty("SFXPaletteCustomFromOfficial", DrasavoLibraryUpgrade.GetContentForFilepath(filePath, false)));
			component.AddRightClickProperty("DIVIDER", null);
			component.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null, hidden: false), "Assign a hotkey to this SFX Palette"));
			component.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null, hidden: false)));
		}
		component.AddDivider();
		component.AddRightClickProperty("Revert to original", new RightClickProperty("Revert to original"));
	}

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		base.DoStateTransition(state, instant);
		// This uses the same indicator tint mapping as the community root row, with
		// non-interactable buttons treated as Disabled.
		if (!(folderOpenIndicator == null))
		{
			if (!base.interactable)
			{
				state = SelectionState.Disabled;
			}
			switch (state)
			{
			case SelectionState.Normal:
				folderOpenIndicator.color = UISettings.UILightColor;
				break;
			case SelectionState.Highlighted:
				folderOpenIndicator.color = UISettings.UIHighlightColor;
				break;
			case SelectionState.Pressed:
				folderOpenIndicator.color = UISettings.UISelectedColor;
				break;
			case SelectionState.Disabled:
				folderOpenIndicator.color = UISettings.UIDarkColor;
				break;
			}
		}
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		DrasavoCreatorFolderHierarchyButton.OnFolderSelectedInternal -= FolderSelectedInternal;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// Dragging does not move anything and only shows a 1.5 second notice.
		PromptManager.TempPrompt("Official content folders can not be moved", 1.5f);
	}
}
