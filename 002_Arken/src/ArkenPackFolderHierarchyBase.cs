/*
 * Builds the "Purchased Content" branch of a folder tree: a toggle button that, when open, lists
 * one child button per pack creator with matching content under the base folder. FilesManager
 * holds the open state, and Initialize sets it to open, so the branch expands at once.
 * OpenFolderOverTime inserts a nest object just below this button and adds creator buttons one per
 * frame, while CloseFolder stops that work and destroys the nest. Each child receives the click
 * actions stored here, and each child's selection is forwarded out through OnFolderSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArkenPackFolderHierarchyBase : ArkenTextImageButton
{
    public ArkenUIImage folderOpenIndicator;

    private string baseFolder;
    private string multiSelectGroup;
    private List<string> allowableExtensions;
    /// <summary>
    /// Only allowableTypes[0] is used, as the content type checked when listing creators, so the
    /// list must hold at least one entry.
    /// </summary>
    private List<Type> allowableTypes;

    /// <summary>
    /// Parent of the child buttons while the branch is open; it is null when the branch is closed.
    /// </summary>
    private GameObject folderNest;

    private bool canEdit = false;

    private Action<string> fileSingleClickAction;
    private Action<string> fileDoubleClickAction;
    private Action<string> fileMiddleClickAction;

    /// <summary>
    /// instaDrag is the map browser's ask that entries drag at once; this tree has no drag delay
    /// to skip, so it changes nothing here.
    /// </summary>
    public void Initialize(string folder, List<string> extensions, List<Type> allowedTypes, string msGroup = null, Action<string> selectedAction = null, Action<string> fileMiddleClickAction = null, bool editable = false, bool instaDrag = false)
    {
        // Backslashes become '/' so that the FilesManager state key and the "Cartographer"
        // comparison match whichever separator the caller used.
        baseFolder = folder.Replace('\\', '/');

        Text = "Purchased Content";

        StartCoroutine(SetFolderButtonWidth());

        // Forces the stored state to open before it is read, so the branch starts expanded with
        // the arrow turned.
        FilesManager.SetFolderState(baseFolder, true);
        // A z rotation of -90 degrees marks the folder open, and 0 marks it closed.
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

    IEnumerator SetFolderButtonWidth()
    {
        // Waits until the end of the frame so the label graphic has its final size. The button
        // then gets that width plus 100, so a 180-wide label gives 280, with the height unchanged.
        yield return new WaitForEndOfFrame();
        ((RectTransform)transform).sizeDelta = new Vector2(this.targetGraphic.rectTransform.sizeDelta.x + 100.0f, ((RectTransform)transform).sizeDelta.y);
    }

    public void ToggleFolder()
    {
        // The return value of ToggleFolder is used as the open flag for the arrow, and the branch
        // is then opened or closed to match the stored state.
        folderOpenIndicator.transform.eulerAngles = FilesManager.ToggleFolder(baseFolder) ? new Vector3(0, 0, -90.0f) : new Vector3(0, 0, 0);
        Debug.Log("Toggle folder: " + baseFolder + " -- " + FilesManager.FolderOpen(baseFolder));

        if (FilesManager.FolderOpen(baseFolder))
            OpenFolder();
        else
            CloseFolder();
    }


    void OpenFolder()
    {
        StartCoroutine(OpenFolderOverTime());
    }

    IEnumerator OpenFolderOverTime()
    {
        folderNest = Instantiate(GameObjectReference.instance.folderNest, transform.parent);
        // Placing the nest at the sibling index one past this button puts it directly beneath this
        // button in the layout.
        folderNest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

        // First, get all the ArkenPackMetas
        // Then, get all the creators
        // Then, iterate through each unique creator name
        List<string> creatorList = new List<string>();

        // Each creator is kept once, in first-seen order, and packs by "Community Pack" are left
        // out of this branch.
        foreach (ArkenPackMeta meta in ArkenLibraryUpgrade.AllPacks(true))
        {
            if (meta.Creator == "Community Pack")
                continue;

            if (!creatorList.Contains(meta.Creator))
                creatorList.Add(meta.Creator);
        }

        foreach (string creator in creatorList)
        {
            // A creator gets a button when its combined directory holds folders or files of the
            // first allowed type under the base folder. For "Cartographer", content under
            // "Encyclopedia/Tokens" also counts.
            if (FilesManager.FoldersInCombinedCreatorDirectoryExist(creator, allowableTypes[0].ToString(), baseFolder)
                || FilesManager.FilesInCombinedCreatorDirectoryExist(creator, allowableTypes[0].ToString(), baseFolder)
                || (baseFolder == "Cartographer" && 
                    (FilesManager.FilesInCombinedCreatorDirectoryExist(creator, allowableTypes[0].ToString(), "Encyclopedia/Tokens") 
                        || FilesManager.FoldersInCombinedCreatorDirectoryExist(creator, allowableTypes[0].ToString(), "Encyclopedia/Tokens"))))
            {
                CreateFolder(creator);
                // Yielding after each button spreads the instantiation over several frames.
                yield return null;
            }
        }

        // The layout is refreshed once, after every child is in place.
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }


    void CreateFolder(string creator)
    {
        GameObject folderButtonPrefab = GameObjectReference.instance.creatorFolderButton;

        GameObject entryEntry = GameObject.Instantiate(folderButtonPrefab, folderNest.transform);
        // The child joins this button's highlight group and stays toggled on multi-click.
        entryEntry.AddComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
        entryEntry.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
        // Selections made in the child reach listeners of this branch through PassFolderSelected.
        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().OnFolderSelected += PassFolderSelected;


        // Subscribe to the entries of the folders
        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().SetSingleClickAction(fileSingleClickAction);
        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().SetDoubleClickAction(fileDoubleClickAction);

        entryEntry.GetComponent<ArkenCreatorFolderHierarchyButton>().Initialize(creator, baseFolder, creator, allowableExtensions, allowableTypes, multiSelectGroup);
    }

    void CloseFolder()
    {
        // Stops a creator list that is still being built, so no more buttons are added to a nest
        // that is about to go. This also stops a width update that is still pending.
        StopAllCoroutines();

        if (folderNest != null)
        {
            // DestroyImmediate removes the nest and its buttons now, rather than at the end of the
            // frame, before the layout refresh is queued.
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
            // Tints the open indicator to match the button state, and any other state leaves its
            // colour unchanged.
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
