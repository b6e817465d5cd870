/*
 * Shows a note's icon image and lets the user replace it, open it, or drag the note. Initialize
 * stores the note item and hooks mouse-down readers, and only a right button press opens the
 * context menu. SetNewIcon accepts only image tiles, writes the new icon path into both the note
 * and its .rwmeta metadata item, saves both files, then redraws the icon.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class NoteIconFieldUI : DrasavoNoteFieldUIBase, IDragHandler
{
    private ContentItem myNote;

    public DrasavoUIRawImage noteIconField;

    public void Initialize(ContentItem note)
    {
        myNote = note;
        UpdateIcon();

        for (int i = 0; i < clickReaders.Count; i++)
        {
            clickReaders[i].MouseDownSubscribe(ProcessClick);
        }
    }

    public ContentItem MyNote => myNote;

    public void SetNewIcon(ContentItem tileMetaContentItem)
    {
        if (noteWindow.Locked) return;

        if (tileMetaContentItem.As<DrasavoTileMeta>().TileCategory != ArkenTileUpgrade.TileCategory.Image)
        {
            PromptManager.TempPrompt("Animation or video content can not yet be added to a media field");
            return;
        }

        // The metadata item is looked up by the note's full path with its extension replaced by
        // .rwmeta, and it gets the same tile path as the note so the two files agree.
        ContentItem metaItem = DrasavoLibraryUpgrade.GetContentForFilepath(myNote.FullFilePath.ReplaceExtension(".rwmeta"));
        metaItem.As<DrasavoNoteUpgradeMeta>().SetIcon(tileMetaContentItem.FilePath);

        myNote.As<DrasavoNoteUpgrade>().SetIcon(tileMetaContentItem.FilePath);

        FilesManager.SaveFile(myNote);
        FilesManager.SaveFile(metaItem);

        UpdateIcon();
    }

    public void UpdateIcon()
    {
        noteIconField.texture = myNote.As<DrasavoNoteUpgrade>().NoteIconTex;
    }

    public void SelectImage()
    {
        WindowManager.OpenWindow("Content Library", "content library");
    }

    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked) return;

        switch (value.Command)
        {
            case "noteopencontentlibrary":
                SelectImage();
                break;

            case "openimage":
                // Icon paths starting with "MARKER|" are not passed to the link manager, just as
                // the menu leaves out Open in window for them.
                if (!myNote.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
                {
                    ContentLinkManager.ProcessLink(myNote.As<DrasavoNoteUpgrade>().NoteIcon.IconPath);
                }
                break;
        }
    }

    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) return;

        // Readers fire on mouse down, so every button other than right is ignored here.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 rc = UIUtilities.RightClickMenu("Note field options");
            rc.SetCustomButton("Open content library", new RightClickProperty("noteopencontentlibrary", null));

            if (!myNote.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
                rc.SetCustomButton("Open in window", new RightClickProperty("openimage"));

            rc.AddDivider();

            if (DisplayManager.PlayerScreenActivated)
            {
                rc.AddDivider();
                // Shown only while the player screen is active; the entry carries the note item
                // itself.
                rc.SetCustomButton("Show to Players", new RightClickProperty("showcontenttoplayers", new ContentItem("", myNote)));
            }

            rc.OnMenuClosed += RCMenuClosed;

            RightClickButton2.OnButtonPressed += ProcessRightClick;
            noteWindow.SubscribeToRightClick();
        }
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }

    public void OnDrag(PointerEventData eventData)
    {
        // A drag hands over the note's .rwmeta path rather than the note item.
        if (noteWindow.Locked) return;

        UIUtilities.CreateDraggable(myNote.FilePath.ReplaceExtension(".rwmeta"));
    }
}
