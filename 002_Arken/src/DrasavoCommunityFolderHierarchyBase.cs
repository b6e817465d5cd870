/*
 * Builds the top row of a collapsible "Community Content" tree and, when it is open, fills a
 * nested container with a creator folder row for "Community Pack". Whether the tree is open is
 * kept in FilesManager, keyed by the normalised base folder, and the arrow indicator is rotated to
 * -90 degrees when open and 0 when closed. Initialize forces the base folder open, so the first
 * pass always builds the children. Selection events from the child rows come back through
 * PassFolderSelected and are raised again as this row's OnFolderSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoCommunityFolderHierarchyBase : DrasavoTextImageButton
{
	public DrasavoUIImage folderOpenIndicator;

	private string baseFolder;

	private string multiSelectGroup;

	private List<string> allowableExtensions;

	private List<Type> allowableTypes;

	private GameObject folderNest;

	private Coroutine openFolderRoutine;

	private bool canEdit;

	private Action<string> fileSingleClickAction;

	private Action<string> fileDoubleClickAction;

	private Action<string> fileMiddleClickAction;

	public event StringEvent OnFolderSelected;

	public void Initialize(string folder, List<string> extensions, List<Type> allowedTypes, string msGroup, Action<string> selectedAction, Action<string> fileMiddleClickAction = null, bool editable = false)
	{
		// Backslashes become forward slashes, so a folder given with either separator uses one
		// open-state key and one path form for the child lookups below.
		baseFolder = folder.Replace('\\', '/');
		Text = "Community Content";
		// The width is set at end of frame, once the label graphic has its laid-out size, and is
		// made 100 units wider than that graphic.
		StartCoroutine(SetFolderButtonWidth());
		// The open state is forced before it is read back, so the branch at the end of this method
		// opens the folder on every Initialize.
		FilesManager.SetFolderState(baseFolder, open: true);
		folderOpenIndicator.transform.eulerAngles = (FilesManager.FolderOpen(baseFolder) ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, 0f));
		allowableExtensions = extensions;
		allowableTypes = allowedTypes;
		base.onClick.AddListener(ToggleFolder);
		fileSingleClickAction = selectedAction;
		canEdit = editable;
		multiSelectGroup = msGroup;
		if (FilesManager.FolderOpen(baseFolder))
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
	}

	public void SetMiddleClickAction(Action<string> action)
	{
		fileMiddleClickAction = action;
	}

	private IEnumerator SetFolderButtonWidth()
	{
		yield return new WaitForEndOfFrame();
		((RectTransform)base.transform).sizeDelta = new Vector2(targetGraphic.rectTransform.sizeDelta.x + 100f, ((RectTransform)base.transform).sizeDelta.y);
	}

	public void ToggleFolder()
	{
		folderOpenIndicator.transform.eulerAngles = (FilesManager.ToggleFolder(baseFolder) ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, 0f));
		Debug.Log("Toggle folder: " + baseFolder + " -- " + FilesManager.FolderOpen(baseFolder));
		if (FilesManager.FolderOpen(baseFolder))
		{
			OpenFolder();
		}
		else
		{
			CloseFolder();
		}
	}

	/// <summary>
	/// A running open coroutine is stopped first so an earlier open cannot keep adding children.
	/// </summary>
	private void OpenFolder()
	{
		if (openFolderRoutine != null)
		{
			StopCoroutine(openFolderRoutine);
		}
		openFolderRoutine = StartCoroutine(OpenFolderOverTime());
	}

	private IEnumerator OpenFolderOverTime()
	{
		// The nest is made a sibling placed directly after this button in the same parent, so its
		// rows appear right under this row in the layout.
		folderNest = UnityEngine.Object.Instantiate(GameObjectReference.instance.folderNest, base.transform.parent);
		folderNest.transform.SetSiblingIndex(base.transform.GetSiblingIndex() + 1);
		List<string> list = new List<string>();
		list.Add("Community Pack");
		// The list holds one entry, "Community Pack", which is passed on as the creator name for
		// the child row.
		foreach (string folder in list)
		{
			// allowableTypes must not be empty here, because the first type's name is part of the
			// lookup key. When the base folder is "Cartographer", content under
			// "Encyclopedia/Tokens" also makes the pack row appear.
			if (FilesManager.FoldersInCombinedCreatorDirectoryExist(folder, allowableTypes[0].ToString(), baseFolder) || FilesManager.FilesInCombinedCreatorDirectoryExist(folder, allowableTypes[0].ToString(), baseFolder) || (baseFolder == "Cartographer" && (FilesManager.FilesInCombinedCreatorDirectoryExist(folder, allowableTypes[0].ToString(), "Encyclopedia/Tokens") || FilesManager.FoldersInCombinedCreatorDirectoryExist(folder, allowableTypes[0].ToString(), "Encyclopedia/Tokens"))))
			{
				CreateFolder(folder);
				// The coroutine waits one frame after each created row.
				yield return null;
			}
		}
		// The parent layout is refreshed because the nest has added rows under this button.
		UIUtilities.RefreshLayoutOneFrameDelay(base.transform.parent as RectTransform);
	}

	private void CreateFolder(string creator)
	{
		GameObject folderButton = UnityEngine.Object.Instantiate(GameObjectReference.instance.creatorFolderButton, folderNest.transform);
		// The child joins this button's highlight group and stays toggled when several rows are
		// clicked.
		folderButton.AddComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
		folderButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
		folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += PassFolderSelected;
		folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(fileSingleClickAction);
		folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetDoubleClickAction(fileDoubleClickAction);
		// The actions are set before Initialize because the child may open at once, and it hands
		// those actions on to its own rows. The creator name is used both as the creator and as
		// the label, and the base folder becomes the child's relative directory.
		folderButton.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize(creator, baseFolder, creator, allowableExtensions, allowableTypes, multiSelectGroup);
	}

	private void CloseFolder()
	{
		// Stopping the routine first means an unfinished open cannot add rows to a nest that is
		// about to be destroyed.
		if (openFolderRoutine != null)
		{
			StopCoroutine(openFolderRoutine);
			openFolderRoutine = null;
		}
		if (folderNest != null)
		{
			// DestroyImmediate removes the nest and every child row under it within this frame,
			// before the layout refresh below.
			UnityEngine.Object.DestroyImmediate(folderNest);
			folderNest = null;
		}
		UIUtilities.RefreshLayoutOneFrameDelay(base.transform.parent as RectTransform);
	}

	public void PassFolderSelected(string folder)
	{
		if (this.OnFolderSelected != null)
		{
			this.OnFolderSelected(folder);
		}
	}

	/// <summary>
	/// The indicator tint follows the button's state, and a non-interactable button is treated as
	/// Disabled. Other states leave the tint as it was.
	/// </summary>
	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		base.DoStateTransition(state, instant);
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
}
