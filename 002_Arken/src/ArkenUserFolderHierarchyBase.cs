/*
 * Builds the "Your Content" branch of a folder tree: a toggle button that, when open, lists one
 * child button per folder directly under the base folder. FilesManager holds the open state, and
 * Initialize sets it to open, so the branch starts expanded. The running open coroutine is kept in
 * openFolderRoutine and stopped before a new one starts. Children are created one per frame inside
 * a nest placed just under this button, they receive the click actions stored here, and their
 * selections pass out through OnFolderSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArkenUserFolderHierarchyBase : ArkenTextImageButton
{
    public ArkenUIImage folderOpenIndicator;

    private string baseFolder;
    private string multiSelectGroup;
    private List<string> allowableExtensions;
    private List<Type> allowableTypes;

    private GameObject folderNest;
    /// <summary>
    /// Handle to the open routine in progress, so that a new open can stop it first.
    /// </summary>
    private Coroutine openFolderRoutine;

    private bool canEdit = false;

    private Action<string> fileSingleClickAction;
    private Action<string> fileDoubleClickAction;
    private Action<string> fileMiddleClickAction;

    public void Initialize(string folder, List<string> extensions, List<Type> allowedTypes, string msGroup, Action<string> selectedAction, Action<string> fileMiddleClickAction = null, bool editable = false)
    {
        // Backslashes become '/' so that the FilesManager state key matches whichever separator
        // the caller used.
        baseFolder = folder.Replace('\\', '/');

        Text = "Your Content";

        StartCoroutine(SetFolderButtonWidth());

        // Forces the stored state to open before it is read, so the branch starts expanded with
        // the arrow turned.
        FilesManager.SetFolderState(baseFolder, true);
        folderOpenIndicator.transform.eulerAngles = FilesManager.FolderOpen(baseFolder) ? new Vector3(0, 0, -90.0f) : new Vector3(0, 0, 0);

        allowableExtensions = extensions;
        allowableTypes = allowedTypes;

        onClick.AddListener(ToggleFolder);
        this.fileSingleClickAction = selectedAction;
        canEdit = editable;
        multiSelectGroup = msGroup;

        if (FilesManager.FolderOpen(baseFolder))
            OpenFolder();
    }

    public void SetSingleClickAction(Action<string> action)
    {
        this.fileSingleClickAction = action;
    }

    public void SetDoubleClickAction(Action<string> action)
    {
        this.fileDoubleClickAction = action;
    }

    public void SetMiddleClickAction(Action<string> action)
    {
        this.fileMiddleClickAction = action;
    }

    /// <summary>
    /// Waits until the end of the frame so the label graphic has its final size, then makes the
    /// button that width plus 100; for example, 150 gives 250.
    /// </summary>
    IEnumerator SetFolderButtonWidth()
    {
        yield return new WaitForEndOfFrame();
        ((RectTransform)transform).sizeDelta = new Vector2(this.targetGraphic.rectTransform.sizeDelta.x + 100.0f, ((RectTransform)transform).sizeDelta.y);
    }

    public void ToggleFolder()
    {
        // The return value of ToggleFolder sets the arrow, with -90 degrees for open and 0 for
        // closed, and the branch then follows the stored state.
        folderOpenIndicator.transform.eulerAngles = FilesManager.ToggleFolder(baseFolder) ? new Vector3(0, 0, -90.0f) : new Vector3(0, 0, 0);
        Debug.Log("Toggle folder: " + baseFolder + " -- " + FilesManager.FolderOpen(baseFolder));

        if (FilesManager.FolderOpen(baseFolder))
            OpenFolder();
        else
            CloseFolder();
    }


    void OpenFolder()
    {
        // Stopping the earlier run keeps it from adding any more buttons.
        if (openFolderRoutine != null)
            StopCoroutine(openFolderRoutine);
        openFolderRoutine = StartCoroutine(OpenFolderOverTime());
    }

    IEnumerator OpenFolderOverTime()
    {
        folderNest = Instantiate(GameObjectReference.instance.folderNest, transform.parent);
        // Placing the nest at the sibling index one past this button puts it directly beneath this
        // button.
        folderNest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

        // Each subfolder name becomes one child, one per frame; an empty folder list leaves an
        // empty nest.
        foreach (string entry in FilesManager.FoldersInDirectory(baseFolder))
        {
            CreateFolder(entry);
            yield return null;
        }

        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }


    void CreateFolder(string creator)
    {
        GameObject folderButtonPrefab = GameObjectReference.instance.creatorFolderButton;

        GameObject entryEntry = GameObject.Instantiate(folderButtonPrefab, folderNest.transform);
        entryEntry.AddComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
        entryEntry.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().OnFolderSelected += PassFolderSelected;


        // Subscribe to the entries of the folders
        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().SetSingleClickAction(fileSingleClickAction);
        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().SetDoubleClickAction(fileDoubleClickAction);

        // The folder name is passed in the positions where the pack branch passes a creator.
        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().Initialize(creator, baseFolder, creator, allowableExtensions, allowableTypes, multiSelectGroup);
    }

    void CloseFolder()
    {
        // Ends any listing still running, including the routine in openFolderRoutine.
        StopAllCoroutines();

        if (folderNest != null)
        {
            // DestroyImmediate removes the nest and its buttons now, rather than at the end of the
            // frame.
            DestroyImmediate(folderNest);
            folderNest = null;
        }
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    public void PassFolderSelected(string folder)
    {
        if (OnFolderSelected != null)
            OnFolderSelected(folder);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        {
            if (folderOpenIndicator == null)
                return;

            // A non-interactable button always shows the disabled colour, whatever state was
            // passed in.
            if (!interactable)
            {
                state = SelectionState.Disabled;
            }
            switch (state)
            {
                case SelectionState.Normal:
                    {
                        folderOpenIndicator.color = UISettings.UILightColor;
                        break;
                    }

                case SelectionState.Highlighted:
                    {
                        folderOpenIndicator.color = UISettings.UIHighlightColor;
                        break;


                    }

                case SelectionState.Pressed:
                    {
                        folderOpenIndicator.color = UISettings.UISelectedColor;
                        break;
                    }
                case SelectionState.Disabled:
                    {
                        folderOpenIndicator.color = UISettings.UIDarkColor;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }

    public event StringEvent OnFolderSelected;

    public static event VoidEvent OnFoldersChanged;
}
