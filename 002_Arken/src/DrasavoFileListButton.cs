/*
 * A list entry for one library content item, whose Initialize gives it a label and a type icon and
 * subscribes it to the static delete and rename events of FilesManager. When its file is deleted
 * the entry destroys itself. When its file is renamed it unsubscribes and runs Initialize again
 * with the content found at the new path. A right click opens a file context menu, a double left
 * click opens the item's link, and a left drag starts a draggable. OnDestroy removes the event
 * subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;

public class DrasavoFileListButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{

    private ContentItem content;
    /// <summary>
    /// The setter is empty, so Content changes only when Initialize writes the backing field.
    /// </summary>
    public ContentItem Content { get { return content; } private set {  } }
    private string contentType;
    public DrasavoUIRawImage contentImg;

	public void Initialize (ContentItem c)
    {
        // Initialize must run before any other member is used, because the rest of the class
        // dereferences content.
        content = c;
        GetComponent<DrasavoTextImageButton>().Text = FilesManager.GetContentName(content.Content);
        // The type name comes from looking the content up again by its relative path, not from
        // c.Content directly.
        SetTypeImage(FilesManager.TypeNiceName(DrasavoLibraryUpgrade.ContentNiceType(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(c.FilePath).Content, c.FullFilePath)));
        FilesManager.OnFileDeleted += RemoveFile;
        FilesManager.OnFileRenamed += RenameFile;
	}

    private void SetTypeImage (string t)
    {
        Debug.Log("Content type: " + t);
        if (t == "image" || t == "map tile" || t == "Map Tile")
        {
            DrasavoTileMeta tile = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(content.FilePath).As<DrasavoTileMeta>();
            // With no thumbnail, contentImg keeps whatever texture it already had.
            if (tile.Thumbnail != null)
            {
                contentImg.texture = tile.Thumbnail.GetTexture(true, false);
            }
        }
        else if (t == "Note" || t == "note")
        {
            Texture2D tex = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(content.FilePath).As<DrasavoNoteUpgradeMeta>().NoteIconTex;
            if (tex != null)
            {
                // For notes, the icon also becomes the tooltip's highlight image and the tooltip
                // text is cleared.
                contentImg.texture = tex;
                gameObject.GetComponent<TooltipTextObject>().highlightImage = tex;
                gameObject.GetComponent<TooltipTextObject>().highlightText = "";
                Debug.Log("Image is note!", gameObject);
            }
        }
        else
        {
            contentImg.texture = TextureReference.instance.GetContentIcon(t);
        }
        contentType = t;
    }

    private void RemoveFile(string file)
    {
        // This is an exact string comparison, so a path that differs in separators or casing won't
        // match.
        if (file == content.FullFilePath) { Destroy(gameObject); }
    }

    private void RenameFile(string fileOld, string fileNew)
    {
        if (fileOld == content.FullFilePath)
        {
            // Initialize subscribes again, so unsubscribing first keeps each handler attached once
            // instead of running twice per event.
            FilesManager.OnFileDeleted -= RemoveFile;
            FilesManager.OnFileRenamed -= RenameFile;
            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(fileNew));
        }
    }

    /// <summary>
    /// For example, "C:\lib\a.png" gives "C:\lib", which becomes "C:/lib/".
    /// </summary>
    public string GetFolderPath { get { return Path.GetDirectoryName(content.FullFilePath).Replace('\\', '/') + "/"; } }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("File options");
            menu.SetCustomButton("Open", new RightClickProperty("Activate Link", new ContentItem("", content.FilePath, false)));
            menu.AddDivider();
            if (content.Content is DrasavoBaseMeta)
            {
                RightClickOptionsBaseMeta.RightClickOptions(menu);
            }
            // Rename is offered only when exactly one item is selected, while Delete acts on the
            // whole selection.
            if (FileSelection.SelectedContent.Count == 1) menu.SetCustomButton("Rename", new RightClickProperty("rename", content, "Rename this file"));
            menu.SetCustomButton("Duplicate", new RightClickProperty("duplicate", content));
            menu.SetCustomButton("Delete", new RightClickProperty("deleteselected", "Delete the selected content"));
            menu.AddDivider();
            menu.SetCustomButton("Copy", new RightClickProperty("copyfiles"));
            menu.SetCustomButton("Cut", new RightClickProperty("cutfiles"));
            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {
                // Paste targets the folder that holds this item.
                menu.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", GetFolderPath, false)));
            }
            menu.AddDivider();
            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", content, "Assign this content to a hotkey"));
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", content));
        } else if (eventData.button == PointerEventData.InputButton.Left)
        {
           // A single left click does nothing here.
           if (InputManager.doubleLeftClicked)
            {
                ContentLinkManager.ProcessLink(content.FilePath);
            }
        }
    }

    public void OnDrag(PointerEventData pointer)
    {
        if (pointer.button != PointerEventData.InputButton.Left) return;
        UIUtilities.CreateDraggable();
    }

    private void OnDestroy()
    {
        // Without this, the static events would keep calling handlers on a destroyed object.
        FilesManager.OnFileDeleted -= RemoveFile;
        FilesManager.OnFileRenamed -= RenameFile;
    }

   
}
