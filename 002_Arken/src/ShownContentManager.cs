/*
 * Keeps a static map from each ContentItem shown to players to the window object made for it on
 * the player screen. Initialize must run first, because it creates the map and subscribes to
 * right-click commands and hotkeys, both of which lead to AddShowContent. AddShowContent resolves
 * note and tile metadata to the content itself and creates a PlayerScreenImageWindow. It then
 * opens the Shown Content window and raises OnContentShown so that a list entry can be added. The
 * other methods look up, resize, hide or remove entries by the same key.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShownContentManager
{
    /// <summary>
    /// A value becomes null after HideShownContent destroys its object and stays so until
    /// ShowShownContent removes the entry.
    /// </summary>
    static Dictionary<ContentItem, GameObject> _shownContent;

    /// <summary>
    /// Raised once for each newly shown item, after its window exists; not raised for an item that
    /// is already shown.
    /// </summary>
    public static event ContentItemEvent OnContentShown;

    public static void Initialize()
    {
        _shownContent = new Dictionary<ContentItem, GameObject>();

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    static void ProcessRightClick(RightClickProperty value)
    {
        if(value.Command == "showcontenttoplayers" || value.Command == "Show to players")
            AddShowContent(value.Data);
    }

    static void ProcessHotkey(string function)
    {
        if(function == "Show selected to players")
        {
            // The hotkey needs an active player screen and exactly one selected item; in every
            // other case it shows a short prompt and stops.
            if (!DisplayManager.PlayerScreenActivated)
            {
                PromptManager.TempPrompt("Player screen must be active to show to players", 0f);
                return;
            }
            if(SelectedContentManager.NoOfSelectedContent == 0)
            {
                PromptManager.TempPrompt("No content selected to show to players", 0f);
                return;
            }

            if(SelectedContentManager.NoOfSelectedContent > 1)
            {
                PromptManager.TempPrompt("You can only show one selected object to players", 0f);
                return;
            }

            // Builds an item for the selected tile's .rwfile under the data path, paired with the
            // loaded tile for that preset.
            ContentItem cItem = new ContentItem(Utilities.ReplaceExtension(FilePathLocation.dataPath + SelectedContentManager.AllSelectedContent[0].TilePath, ".rwfile"),
                LoadedTiles.GetTileForPreset(SelectedContentManager.AllSelectedContent[0]), false);
            AddShowContent(cItem);
        }
    }

    public static void AddShowContent(ContentItem item)
    {
        Debug.Log("Adding shown content: " + item);

        if (item == null)
        {
            PromptManager.TempPrompt("Could not show this content", 0f);
            return;
        }

        if (!FilesManager.FileExists(item.FullFilePath))
        {
            PromptManager.TempPrompt("Could not show this content", 0f);
            return;
        }

        // A note's metadata is replaced by the content at its icon path, read from the matching
        // .rwnote; tile metadata is replaced by the content of the matching .rwfile.
        if (item.Content is DrasavoNoteUpgradeMeta)
        {
            item = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwnote")).As<DrasavoNoteUpgrade>().NoteIcon.IconPath);
        }

        if (item.Content is DrasavoTileMeta)
        {
            item = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwfile"));
        }

        // Checked after resolution, so content reached through metadata or directly is shown once,
        // as far as the dictionary's key equality for ContentItem matches the two.
        if (_shownContent.ContainsKey(item))
        {
            return;
        }

        // The window goes onto the popup canvas of the display assigned to the player screen.
        GameObject containerObj = Object.Instantiate(Resources.Load("Prefabs/UI/Windows/PlayerImageWindow"), 
            CanvasManager.ExtendedCanvasForDisplay(DisplayManager.DisplayNoForScreen("PlayerScreen")).popupCanvas.transform) as GameObject;
        _shownContent.Add(item, containerObj);

        // Note media prefers animated frames, then a full video, then the still image, and uses
        // the note's frame colour; tiles choose by category and use the default frame colour.
        if (item.Content is DrasavoNoteFieldMedia)
        {
            if (item.As<DrasavoNoteFieldMedia>().AnimatedImageFrameCount > 0)
            {
                containerObj.GetComponent<PlayerScreenImageWindow>().Initialize(item.As<DrasavoNoteFieldMedia>().AllAnimatedFrames, item.As<DrasavoNoteFieldMedia>().FrameColor);
            }
            else if(item.As<DrasavoNoteFieldMedia>().FullVideo != null)
            {
                containerObj.GetComponent<PlayerScreenImageWindow>().Initialize(item.As<DrasavoNoteFieldMedia>().FullVideo, item.As<DrasavoNoteFieldMedia>().FrameColor);
            }
            else
            {
                containerObj.GetComponent<PlayerScreenImageWindow>().Initialize(item.As<DrasavoNoteFieldMedia>().FullImage, item.As<DrasavoNoteFieldMedia>().FrameColor);
            }
        }
        else if (item.Content is DrasavoTileUpgrade)
        {
            if (item.As<DrasavoTileUpgrade>().Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                containerObj.GetComponent<PlayerScreenImageWindow>().Initialize(item.As<DrasavoTileUpgrade>().AnimationContent, NoteDefaultValues._mediaFrameDefaultColor);
            }
            else if (item.As<DrasavoTileUpgrade>().Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                containerObj.GetComponent<PlayerScreenImageWindow>().Initialize(item.As<DrasavoTileUpgrade>().VideoContent, NoteDefaultValues._mediaFrameDefaultColor);
            }
            else 
            {
                containerObj.GetComponent<PlayerScreenImageWindow>().Initialize(item.As<DrasavoTileUpgrade>().ObjectContent, NoteDefaultValues._mediaFrameDefaultColor);
            }
        }


        if (_shownContent.Count >= 1 && !WindowManager.WindowOpened("Shown Content", "shown content"))
        {
            WindowManager.OpenWindow("Shown Content", "shown content");
        }

        OnContentShown?.Invoke(item);
    }

    public static GameObject GetShownContentObject(ContentItem item)
    {
        if (_shownContent.ContainsKey(item))
        {
            return _shownContent[item];
        }
        return null;
    }

    public static void StopShowingContent(ContentItem item)
    {
        if (_shownContent.ContainsKey(item))
        {
            Object.Destroy(_shownContent[item]);
            _shownContent.Remove(item);
        }

        // Closes the Shown Content window once the map is empty, even when the item was not in it.
        if (_shownContent.Count == 0)
            WindowManager.WindowObjectForName("Shown Content", "shown content").GetComponent<DrasavoWindowUI>().CloseWindow();
    }

    public static void HideShownContent()
    {
        // Keys are copied first because the loop writes to the dictionary; entries are kept with
        // null values and not removed.
        foreach (ContentItem item in new List<ContentItem>(_shownContent.Keys))
        {
            Object.Destroy(_shownContent[item]);
            _shownContent[item] = null;
        }
    }

    public static void ShowShownContent()
    {
        // Does not recreate windows: each entry whose object was cleared is removed through
        // StopShowingContent, which closes the list window when none remain.
        foreach (ContentItem item in new List<ContentItem>(_shownContent.Keys))
        {
            if (_shownContent[item] == null)
            {
                StopShowingContent(item);
            }
        }
    }

    public static void SetContentSize(ContentItem item, float size)
    {
        if (_shownContent.ContainsKey(item))
        {
            // Scales uniformly; has no effect when the item is not shown.
            _shownContent[item].transform.localScale = Vector3.one * size;
        }
    }
}
