using UnityEngine;
using UnityEngine.EventSystems;

public class AmbiencePresetListUI : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    private ContentItem ambPreset; // The ambience preset this button belongs to
    public ArkenTextImageButton nameText; // Main display button
    public ArkenButton addToPlayerButton; // Add to background player button

    /// <summary>
    /// Initialize this button with its preset
    /// </summary>
    /// <param name="item">The ambience preset content this belongs to</param>
    public void Initialize(ContentItem item)
    {
        ambPreset = item;

        // Both player events are followed by every list button; SetAddButtonState filters to this
        // button's file.
        nameText.Text = FilesManager.GetContentName(item.Content);

        FilesManager.OnFileDeleted += RemoveFile;
        AmbiencePlayer.OnAmbienceAdded += SetAddButtonState;
        AmbiencePlayer.OnAmbienceRemoved += SetAddButtonState;
        SetAddButtonState(ambPreset);
    }

    /// <summary>
    /// The ambience preset this button is responsbile for
    /// </summary>
    public ContentItem Content
    {
        get { return ambPreset; }
    }

    /// <summary>
    /// Called from the add button event to add this ambience preset into the background player
    /// </summary>
    public void AddAmbienceToPlayer()
    {
        AmbiencePlayer.AddActiveAmbience(ambPreset, true);
    }

    public void RemoveAmbienceFromPlayer()
    {
        AmbiencePlayer.RemoveActiveAmbience(ambPreset);
    }

    void SetAddButtonState(ContentItem item)
    {
        // Comparison uses FilePath, while RemoveFile uses FullFilePath.
        if(item.FilePath != ambPreset.FilePath)
        {
            return;
        }
        // The toggle shows whether the player holds this file after the add or remove.
        addToPlayerButton.toggledOn = AmbiencePlayer.ContainsAmbiencePresetFile(item.FilePath);
        addToPlayerButton.RefreshButton();
    }

    private void RemoveFile(string file)
    {
        if (file == ambPreset.FullFilePath)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Right click for context menu
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        //Right click used to access right click menu
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Ambience");

            //Build the context menu based on the file (assigns the callback to each button by its name)
            menu.SetCustomButton("Open", new RightClickProperty("Activate Link", new ContentItem("", ambPreset.FilePath, false), "", false));
            menu.AddDivider();

            if (ambPreset.Content is ArkenBaseMeta)
            {
                RightClickOptionsBaseMeta.RightClickOptions(menu);
            }

            // Rename is offered only when a single item is selected; delete, copy and cut act on
            // the whole selection.
            if (FileSelection.SelectedContent.Count == 1)
            {
                menu.SetCustomButton("Rename", new RightClickProperty("rename", ambPreset, "Rename this file"));
            }
            menu.SetCustomButton("Duplicate", new RightClickProperty("duplicate", ambPreset));
            menu.SetCustomButton("Delete", new RightClickProperty("deleteselected", "Delete the selected content"));
            menu.AddDivider();
            menu.SetCustomButton("Copy", new RightClickProperty("copyfiles"));
            menu.SetCustomButton("Cut", new RightClickProperty("cutfiles"));
            // Paste appears only when files are on the clipboard, and targets this preset's
            // folder.
            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {

                menu.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", GetFolderPath, false)));
            }
            menu.AddDivider();
            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", ambPreset, "Assign this content to a hotkey"));
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", ambPreset));
        }
        else
        {
            // Any non-right click opens the preset through its link.
            ContentLinkManager.ProcessLink(ambPreset.FilePath);
        }
    }

    public string GetFolderPath
    {
        get
        {
            // Backslashes become forward slashes and a trailing slash is added, e.g. "A\B\c.amb"
            // gives "A/B/".
            return System.IO.Path.GetDirectoryName(ambPreset.FullFilePath).Replace('\\', '/') + "/";
        }
    }

    public void OnDrag(PointerEventData pointer)
    {
        if (pointer.button != PointerEventData.InputButton.Left) { return; }
        UIUtilities.CreateDraggable();
    }

    private void OnDestroy()
    {
        FilesManager.OnFileDeleted -= RemoveFile;
        AmbiencePlayer.OnAmbienceAdded -= SetAddButtonState;
        AmbiencePlayer.OnAmbienceRemoved -= SetAddButtonState;
    }
}
