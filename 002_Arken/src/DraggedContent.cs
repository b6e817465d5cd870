/*
 * Runs one on-screen drag of one or more content items, from pickup to drop. An Initialize
 * overload checks the items, sets the static content type that every later check keys on, parents
 * the label to the popup canvas and subscribes to input events. Each frame, Update moves the label
 * beside the pointer, and DetermineHoverBehaviour raycasts the UI to mark the cursor droppable or
 * not. On left-button release, DetermineDroppedBehaviour raycasts again and routes the items to
 * the first matching target, or to the map when no UI was hit; cancel or right-click abandons the
 * drag instead. Both endings destroy the object, and its OnDestroy removes the input handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using GameDataEditor;
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;
using UnityEngine.XR;

/// <summary>
/// Sits on the dragged label object, which must also carry an ArkenUIImage. The typeText and myText
/// references must be set on the object, since no code here assigns them.
/// </summary>
public class DraggedContent : MonoBehaviour
{
    /// <summary>
    /// Set only by the single-item Initialize; the list overload leaves it unchanged.
    /// </summary>
    public static DraggedContent instance;

    /// <summary>
    /// Items being dragged. Drop routines that act on one item read myContent[0], so the list holds
    /// at least one entry after a successful Initialize.
    /// </summary>
    List<ContentItem> myContent;

    /// <summary>
    /// Static, so it outlives the label. Initialize writes it, and every hover and drop rule
    /// compares against it. Audio metas are narrowed by path to ArkenSongMeta or ArkenSFXMeta, so
    /// later checks usually see the narrowed type rather than ArkenAudioMeta.
    /// </summary>
    public static System.Type myContentType;

    public ArkenText typeText;

    public ArkenText myText;

    /// <summary>
    /// Fetched in Initialize. Each hover frame rewrites its colour: alpha 206 normally, and 100
    /// while over an editable text field.
    /// </summary>
    ArkenUIImage myImg;

    /// <summary>
    /// Display index the label was last parented for; Update compares it with
    /// InputManager.MouseScreen to move the label when the pointer changes displays.
    /// </summary>
    int currentDragScreen;

    /// <summary>
    /// Copied right after the single-item Initialize forces scale to one. The list overload never
    /// sets it, so for multi-item drags it stays the default zero vector.
    /// </summary>
    Vector3 dragStartScale;

    /// <summary>
    /// Raised with the first stored item once either Initialize succeeds.
    /// </summary>
    public static event ContentItemEvent OnContentDragStarted;

    /// <summary>
    /// Raised once per item with an integer code. In this class -1 goes with drops onto the
    /// ArkenBar or its bin, 1 with song drops and accepted note-field drops, and 0 with other
    /// drops, refused moves and abandoned or unmatched drags.
    /// </summary>
    public static event ContentItemIntEvent OnContentDropped;

    /// <summary>
    /// Raised by both DropEnd and FinalDropEvent, so a path that calls FinalDropEvent and then
    /// DropEnd raises it twice.
    /// </summary>
    public static event VoidEvent OnContentDragEnded;

    /// <summary>
    /// True from a successful Initialize until DropEnd or DestroyDropContent.
    /// </summary>
    public static bool dragging = false;

    /// <summary>
    /// Sets up a drag for one item. It returns false, after scheduling its own destruction and
    /// showing a prompt, when the item is null or names a file that FilesManager cannot find. Paths
    /// holding '|' or "://", paths starting "Menu -", and empty paths skip the existence check
    /// because they are references rather than files.
    /// </summary>
    public bool Initialize(ContentItem content)
    {
        if(content == null)
        {
            PromptManager.TempPrompt("Could not load file", 0f);
            Destroy(gameObject);
            return false;
        }
        Debug.Log("Content path: " + content.FilePath);
        if (!content.FilePath.Contains('|') && !content.FilePath.Contains("://") && !content.FilePath.StartsWith("Menu -") 
            && !String.IsNullOrEmpty(content.FilePath) && !FilesManager.FileExists(content.FullFilePath))
        {
            PromptManager.TempPrompt("Could not load file", 0f);
            Destroy(gameObject);
            return false;
        }
        instance = this;
        myImg = GetComponent<ArkenUIImage>();
        myContent = new List<ContentItem>();
        // One level of wrapping is removed, so the label text, the type and every drop target see
        // the inner item.
        if(content.Content is ContentItem)
        {
            content =content.Content as ContentItem;
        }
        myContent.Add(content);

        myText.Text = FilesManager.GetContentName(content.Content);
        // With no loaded object, the type is read from the path prefix. The first five tests are
        // exclusive, but the ARKENBAR| test runs afterwards and overrides any earlier pick. When
        // no prefix matches, the static type keeps whatever value it already held.
        if (content.Content == null)
        {
            if (content.FilePath.StartsWith("WINDOW|"))
            {
                myContentType = typeof(ArkenWindow);
            }
            else if (content.FilePath.Contains("://"))
            {
                myContentType = typeof(Website);
            }
            else if (content.FilePath.Contains("|B|"))
            {
                myContentType = typeof(MapBookmark);
            }
            else if (content.FilePath.StartsWith("Menu -"))
            {
                myContentType = typeof(CartographerPanelClickAndDrag);
            }
            else if (content.FilePath.StartsWith("FOLDER|"))
            {
                myContentType = typeof(ArkenFolderIconButton);
            }
            else if (content.FilePath.StartsWith("HKEY|"))
            {
                myContentType = typeof(HotkeyManager.Hotkey);
            }

            if (content.FilePath.StartsWith("ARKENBAR|"))
            {
                myContentType = typeof(ArkenBarButton);
            }
        }
        else
        {
            // Otherwise the runtime type of the loaded object decides. An ArkenAudioMeta can then
            // be narrowed by ContentTypeAdjust.
            myContentType = content.Content.GetType();
        }
        ContentTypeAdjust(content);

        // Setting transform.parent keeps world scale, so the scale is reset to one right after
        // reparenting to the popup canvas.
        transform.parent = CanvasManager.PopupCanvas;

        transform.localScale = Vector3.one;

        // Release, cancel and right-click are the three ways a drag ends. OnDestroy removes all
        // three handlers, so each subscription lasts as long as this object.
        InputManager.OnLeftClickRelease += DetermineDroppedBehaviour;

        dragging = true;

        SetTypeText();


        dragStartScale = this.transform.localScale;
        // The starting display is recorded so Update only reparents after the pointer actually
        // moves to another screen.
        currentDragScreen = InputManager.MouseScreen;

        InputManager.OnCancel += DestroyDropContent;
        InputManager.OnRightClickDown += DestroyDropContent;

        OnContentDragStarted?.Invoke(myContent[0]);
        // initialized is static and nothing in this class sets it back to false, so once any drag
        // has started, Update runs on every later label as well.
        initialized = true;
        return true;
    }

    /// <summary>
    /// Abandons the drag on cancel or right-click. FinalDropEvent reports every item with code 0,
    /// then the UI selection, flag and cursor are cleared and the label destroyed. Unlike DropEnd,
    /// it leaves FileSelection untouched.
    /// </summary>
    void DestroyDropContent()
    {
        FinalDropEvent();

        dragging = false;
        EventSystem.current.SetSelectedGameObject(null);
        CursorManager.SetCursor(CursorManager.CursorHovering.None);

        Destroy(gameObject);
    }
    /// <summary>
    /// Sets up a multi-item drag. It fails without a prompt on an empty list or a type mismatch,
    /// and with a prompt when the first item or its loaded object is null. Each item is unwrapped
    /// one level and, for audio, narrowed by path the same way ContentTypeAdjust does, then
    /// compared with the first item's type; one mismatch rejects the whole drag.
    /// </summary>
    public bool Initialize(List<ContentItem> content)
    {
        myImg = GetComponent<ArkenUIImage>();

        if (content.Count == 0)
        {
            Destroy(gameObject);
            return false;
        }
        if (content[0] == null)
        {
            Destroy(gameObject);
            {
                PromptManager.TempPrompt("Could not load file", 0f);
                return false;
            }
        }
        // Unlike the single-item overload, items with no loaded object are refused here, so the
        // path-prefix rules never apply to lists.
        if(content[0].Content == null)
        {
            Destroy(gameObject);
            PromptManager.TempPrompt("Could not load file", 0f);
            return false;
        }
        myContent = new List<ContentItem>();
        // The type comes from content[0].Content. As in the single-item path, a first item that
        // wraps another ContentItem is unwrapped one level before this.
        ContentItem first = content[0].Content is ContentItem ? content[0].Content as ContentItem : content[0];
        myContentType = first.Content.GetType();
        ContentTypeAdjust(first);
        foreach(ContentItem con in content)
        {
            ContentItem unwrapped = con;
            if(unwrapped.Content is ContentItem)
            {
                unwrapped = unwrapped.Content as ContentItem;
            }

            // Narrowing each item separately means that a song and a sound effect dragged together
            // compare as ArkenSongMeta against ArkenSFXMeta, and the drag is refused.
            Type otherType = unwrapped.Content.GetType();
            if (otherType == typeof(ArkenAudioMeta))
            {
                if (unwrapped.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(unwrapped.As<ArkenAudioMeta>().Creator, unwrapped.As<ArkenAudioMeta>().Pack)))
                {
                    otherType = typeof(ArkenSongMeta);
                }
                else if(unwrapped.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(unwrapped.As<ArkenAudioMeta>().Creator, unwrapped.As<ArkenAudioMeta>().Pack)))
                {
                    otherType = typeof(ArkenSFXMeta);
                }
            }
            if(otherType != myContentType)
            {
                Destroy(gameObject);
                return false;
            }
        }
        // The items are stored as given, not in their unwrapped form.
        myContent.AddRange(content);
        // The label lists one name per line. Example: two items named Forest and Rain give
        // "Forest\nRain\n".
        string name = "";
        foreach(ContentItem item in myContent)
        {
            name += FilesManager.GetContentName(item.Content) + "\n";
        }
        myText.Text = name;

        SetTypeText();
        

        
        // The multi-line text changes the label's size, so its layout is rebuilt a frame later.
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);

        currentDragScreen = InputManager.MouseScreen;

        transform.parent = CanvasManager.PopupCanvas;

        InputManager.OnLeftClickRelease += DetermineDroppedBehaviour;

        InputManager.OnCancel += DestroyDropContent;
        InputManager.OnRightClickDown += DestroyDropContent;

        dragging = true;

        initialized = true;

        OnContentDragStarted?.Invoke(myContent[0]);
        return true;
    }

    /// <summary>
    /// Narrows ArkenAudioMeta to ArkenSongMeta when the item's full path contains the new-song
    /// folder for its creator and pack, or to ArkenSFXMeta when it contains the new-SFX folder. The
    /// song test is checked first and wins if both match; other types pass through unchanged.
    /// </summary>
    void ContentTypeAdjust(ContentItem item)
    {
        if (myContentType == typeof(ArkenAudioMeta))
        {
            if (item.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(item.As<ArkenAudioMeta>().Creator, item.As<ArkenAudioMeta>().Pack)))
            {
                myContentType = typeof(ArkenSongMeta);
            }
            else if (item.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(item.As<ArkenAudioMeta>().Creator, item.As<ArkenAudioMeta>().Pack)))
            {
                myContentType = typeof(ArkenSFXMeta);
            }
        }
    }

    /// <summary>
    /// Writes "(Name)", using FilesManager.TypeNiceName of the type's full name. While the type is
    /// still ArkenAudioMeta, the first item's path picks a song or sound-effect label by the same
    /// folder test, and the paths and test result are logged.
    /// </summary>
    private void SetTypeText()
    {
        this.typeText.Text = string.Format("({0})", FilesManager.TypeNiceName(myContentType.ToString()));
        if (myContent == null)
        {
            return;
        }
        if (myContentType == typeof(ArkenAudioMeta))
        {
            if (myContent[0].FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(myContent[0].As<ArkenAudioMeta>().Creator, myContent[0].As<ArkenAudioMeta>().Pack)))
            {
                this.typeText.Text = string.Format("({0})", "Audio - Song");
            }
            else if (myContent[0].FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(myContent[0].As<ArkenAudioMeta>().Creator, myContent[0].As<ArkenAudioMeta>().Pack)))
            {
                this.typeText.Text = string.Format("({0})", "Audio - Sound Effect");
            }

            Debug.Log("Path: " + myContent[0].FullFilePath + "\n"
                + myContent[0].As<ArkenAudioMeta>().Creator + " -- " + myContent[0].As<ArkenAudioMeta>().Pack);
            Debug.Log("Required path: " + FilePathLocation.ReturnNewSFXPath(myContent[0].As<ArkenAudioMeta>().Creator, myContent[0].As<ArkenAudioMeta>().Pack));
            Debug.Log("Contains? " + (myContent[0].FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(myContent[0].As<ArkenAudioMeta>().Creator, myContent[0].As<ArkenAudioMeta>().Pack))));
        }
    }

    static bool initialized = false;
    GameObject lastHoveringObj = null;
    /// <summary>
    /// Runs each frame once a drag is set up. It places the label beside the pointer, keeps it on
    /// the display under the pointer, then refreshes the hover feedback.
    /// </summary>
    void Update()
    {
        if (!initialized) return;

        (transform as RectTransform).position = InputManager.mousePosition + new Vector3(50, 0);

        // The label sits 50 units right of the pointer. If its right edge would pass the popup
        // canvas width times its scale, it flips to the pointer's left. Example: canvas width 1920
        // at scale 1, label width 200, pointer x 1850 gives 1900 + 200 > 1920, so x becomes 1850 -
        // 50 - 200 = 1600.
        if(transform.position.x + ((RectTransform)transform).sizeDelta.x > ((RectTransform)CanvasManager.PopupCanvas.transform).sizeDelta.x * CanvasManager.PopupCanvas.localScale.x)
        {
            (transform as RectTransform).position = InputManager.mousePosition - new Vector3(50, 0) - new Vector3(((RectTransform)transform).sizeDelta.x, 0, 0);
        }
        // Scale is forced to one every frame, so the dragStartScale applied below on a display
        // change lasts only until the next frame.
        transform.localScale = Vector3.one;

        if (InputManager.MouseScreen != currentDragScreen)
        {
            transform.parent = CanvasManager.PopupCanvasForDisplay(InputManager.MouseScreen);
            transform.localScale = this.dragStartScale;
            currentDragScreen = InputManager.MouseScreen;
        }

        DetermineHoverBehaviour();
    }
    /// <summary>
    /// First stored item, or null before an Initialize has filled the list.
    /// </summary>
    public ContentItem FirstItem
    {
        get
        {
            if (myContent == null) return null;
            if (myContent.Count == 0) return null;
            return myContent[0];
        }
    }
    /// <summary>
    /// Chooses the cursor each frame. It starts as not droppable with the image at normal alpha.
    /// The main canvas is raycast; if nothing is hit and the type is not ArkenBarButton, the
    /// popunder canvas is tried, then the canvas tagged MapCanvas. A pointer over no UI at all
    /// means a map drop, shown as droppable.
    /// </summary>
    void DetermineHoverBehaviour()
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.NotDroppable);

        if (CanvasManager.CanvasRaycaster == null)
        {
            Debug.Log("No canvas raycaster");
            return;
        }
        myImg.color = new Color32(25, 25, 25, 206);

        List<RaycastResult> results = new List<RaycastResult>();
        CanvasManager.CanvasRaycaster.Raycast(InputManager.PointerData(), results);

        bool valid = false;

        // The check compares the full type name as a string. Bar buttons skip the fallback
        // canvases, so they are never shown as droppable on the map.
        if (results.Count == 0 && myContentType.ToString() != "ArkenBarButton")
        {
            CanvasManager.PopunderCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), results);
            if (results.Count == 0)
            {
                GameObject.FindGameObjectWithTag("MapCanvas").GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), results);
                if(results.Count == 0)
                {
                    CursorManager.SetCursor(CursorManager.CursorHovering.Droppable);
                    return;
                }
            }

        }

        // Hits are kept up to and including the first "ModuleBG", so anything the raycaster
        // returns behind the front-most module background is ignored. Example: hits [button,
        // ModuleBG, otherWindow] are cut to [button, ModuleBG].
        List<RaycastResult> listForMod = new List<RaycastResult>();

        foreach (RaycastResult result in results)
        {
            listForMod.Add(result);
            if (result.gameObject.name == "ModuleBG")
            {
                break;
            }
        }
        // Generic targets apply to any type whose lowercase name contains none of
        // "arkennotefield", "importbutton" or "arkenbarbutton". Each kept hit is tried against the
        // bar, file and folder views, the export panel and text fields, in that order, and the
        // first accepting hit ends the search.
        if (!myContentType.ToString().ToLower().Contains("arkennotefield") && !myContentType.ToString().ToLower().Contains("importbutton") && !myContentType.ToString().ToLower().Contains("arkenbarbutton"))
        {
            foreach (RaycastResult result in listForMod)
            {
                if (ArkenBarHoverTest(result))
                {
                    valid = true;
                    break;
                }
                if (FileFolderHoverTest(result))
                {
                    valid = true;
                    break;
                }
                if (ContentExportHoverText(result))
                {
                    valid = true;
                    break;
                }
                if (NoteTextFieldHoverTest(result))
                {
                    valid = true;
                    myImg.color = new Color32(25, 25, 25, 100);
                    break;
                }
            }
        }

        if(valid)
        {
            CursorManager.SetCursor(CursorManager.CursorHovering.Droppable);
            return;
        }

        // Bar buttons count only the bar and its buttons as targets.
        if(myContentType == typeof(ArkenBarButton))
        {
            foreach(RaycastResult result in listForMod)
            {
                if (ArkenBarHoverTest(result))
                {
                    CursorManager.SetCursor(CursorManager.CursorHovering.Droppable);
                    return;
                }
            }
        }

        // Per-type rules follow. Each one sets the cursor itself and returns; a type with no
        // branch keeps the not-droppable cursor set at the top.
        if (myContentType == typeof(CartographerPanelClickAndDrag))
        {
            T2MenuHover(listForMod);
            return;
        }

        if (myContentType == typeof(ArkenSongMeta) || myContentType == typeof(MusicTrackInfo))
        {
            MusicTrackInfoHover(listForMod);
            return;
        }

        if (myContentType == typeof(ArkenPlaylist) || myContentType == typeof(ArkenPlaylistMeta))
        {
            ArkenPlaylistHover(listForMod);
            return;
        }

        if (myContentType == typeof(AmbienceTrack) || myContentType == typeof(ArkenSFXMeta))
        {
            AmbienceTrackHover(listForMod);
            return;
        }

        if (myContentType == typeof(AmbiencePreset) || myContentType == typeof(ArkenAmbiencePresetMeta))
        {
            AmbiencePresetHover(listForMod);
            return;
        }

        if (myContentType == typeof(SFXPalette) || myContentType == typeof(ArkenSFXPaletteMeta))
        {
            SFXPaletteHover(listForMod);
            return;
        }

        if (myContentType == typeof(AmbienceMix))
        {
            AmbienceMixHover(listForMod);
            return;
        }

        if (myContentType == typeof(ArkenNoteUpgradeMeta))
        {
            NoteHover(listForMod);
            return;
        }

        // IsSubclassOf excludes ArkenNoteField itself, so only derived field types reach
        // NoteFieldHover.
        if (myContentType.IsSubclassOf(typeof(ArkenNoteField)))
        {
            NoteFieldHover(listForMod);
            return;
        }

        if (myContentType == typeof(ArkenTileMeta))
        {
            TileMetaHover(listForMod);
            return;
        }

        if (myContentType == typeof(ArkenFolderIconButton))
        {
            FolderHover(listForMod);
            return;
        }

        if (myContentType == typeof(string))
        {
            StringHover(listForMod);
        }
    }

    void StringHover(List<RaycastResult> results)
    {

    }

    /// <summary>
    /// Valid when any hit other than the label carries T2MenuShortcuts or T2MenuShortcutButton.
    /// </summary>
    void T2MenuHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach(RaycastResult result in results)
        {
            if(result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.GetComponent<T2MenuShortcuts>() != null)
            {
                valid = true;
                break;
            }
            if (result.gameObject.GetComponent<T2MenuShortcutButton>() != null)
            {
                valid = true;
                break;
            }
        }
        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }
    /// <summary>
    /// Songs are accepted by the playlist-content and music-queue views, by playlist song buttons,
    /// and by file buttons whose allowed type is ArkenPlaylistMeta.
    /// </summary>
    void MusicTrackInfoHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach(RaycastResult result in results)
        {
            if(result.gameObject == gameObject)
            {
                continue;
            }
            if(result.gameObject.name == "PlaylistContentScrollView" || result.gameObject.name == "MusicQueueScrollview")
            {
                valid = true;
                break;
            }
            if(result.gameObject.GetComponent<PlaylistSongButton>() != null)
            {
                valid = true;
                break;
            }
            if(result.gameObject.GetComponent<ArkenFileButton>() != null)
            {
                if(result.gameObject.GetComponent<ArkenFileButton>().AllowedType == typeof(ArkenPlaylistMeta))
                {
                    valid = true;
                    break;
                }
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }
    /// <summary>
    /// Sound effects and ambience tracks are accepted by unassigned palette slots, by ambience and
    /// sound-trigger objects matched by name, by the ambience mix view, and by file buttons for
    /// presets or palettes. Hovering an unassigned slot also selects its ArkenTextImageButton,
    /// which must be on the same object.
    /// </summary>
    void AmbienceTrackHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach(RaycastResult result in results)
        {
            if(result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.GetComponent<UnassignedSFXButton>() != null)
            {
                result.gameObject.GetComponent<ArkenTextImageButton>().Select();
                valid = true;
                break;
            }

            if(result.gameObject.name == "UnassignedSFX")
            {
                valid = true;
                break;
            }

            if(result.gameObject.name.StartsWith("ActiveAmbienceButton"))
            {
                valid = true;
                break;
            }

            if(result.gameObject.name.StartsWith("AmbienceTrackButton"))
            {
                valid = true;
                break;
            }

            if(result.gameObject.name.StartsWith("EffectUI-SoundTrigger"))
            {
                valid = true;
                break;
            }

            if(result.gameObject.name == "AmbienceMixScrollView")
            {
                valid = true;
                break;
            }
            ArkenFileButton filebutton = result.gameObject.GetComponent<ArkenFileButton>();
            if(filebutton != null)
            {
                if(filebutton.AllowedType == typeof(AmbiencePreset) || filebutton.AllowedType == typeof(SFXPalette))
                {
                    valid = true;
                    break;
                }
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }
    /// <summary>
    /// Ambience presets are accepted only over the ambience list or the ambience mix view.
    /// </summary>
    void AmbiencePresetHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.name == "AmbienceScrollView")
            {
                valid = true;
                break;
            }
            if (result.gameObject.name == "AmbienceMixScrollView")
            {
                valid = true;
                break;
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }
    /// <summary>
    /// Palettes are accepted only over the SFX list.
    /// </summary>
    void SFXPaletteHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.name == "SFXScrollView")
            {
                valid = true;
                break;
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }
        /// <summary>
        /// Playlists are accepted only over the playlist list.
        /// </summary>
        void ArkenPlaylistHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.name == "PlaylistScrollView")
            {
                valid = true;
                break;
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }

    /// <summary>
    /// Mixes are accepted over the mixes list, its removal area, or the active mix view.
    /// </summary>
    void AmbienceMixHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if(result.gameObject.name == "AmbienceMixesScrollView" || result.gameObject.name == "RemoveAmbienceMixArea")
            {
                valid = true;
                break;
            }
            if (result.gameObject.name == "AmbienceMixScrollView")
            {
                valid = true;
                break;
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }

    /// <summary>
    /// Note metas are accepted only over the notes file panel.
    /// </summary>
    void NoteHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach(RaycastResult result in results)
        {
            if(result.gameObject == gameObject)
            {
                continue;
            }

            if(result.gameObject.name == "NotesFilePanel")
            {
                valid = true;
                break;
            }
        }
        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }

    /// <summary>
    /// Places the note window's drop indicator while a note field is dragged. A hit on the
    /// indicator itself keeps it where it is and shows droppable. Otherwise the second pass looks
    /// for a field's top or bottom drag point, recording the field and side, or for a category,
    /// which hides the indicator. The third pass finds the owning StandaloneNoteWindow and, if it
    /// holds note content, moves the indicator.
    /// </summary>
    void NoteFieldHover(List<RaycastResult> results)
    {
        bool valid = false;
        RectTransform lastTrans = null;
        bool after = false;

        foreach(RaycastResult result in results)
        {
            if(result.gameObject.name == "ContentDropIndicator")
            {
                CursorManager.SetCursor(CursorManager.CursorHovering.Droppable);
                return;
            }
        }

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            // TopDragPoint means insert before the parent field and BottomDragPoint means after
            // it. The window is given the same target through SetNoteFieldDropLocation, and
            // NoteFieldDropBehaviour later calls ConfirmNoteFieldDropLocation on that window.
            if (result.gameObject.name == "TopDragPoint")
            {
                ArkenNoteFieldUIBase lastCheck = result.gameObject.transform.parent.GetComponent<ArkenNoteFieldUIBase>();
                if (lastCheck != null)
                {
                    var noteWindow = lastCheck.NoteWindow;
                    var dropIndicator = noteWindow.ContentDropIndicator;

                    lastTrans = lastCheck.transform as RectTransform;
                    after = false;
                    noteWindow.SetNoteFieldDropLocation(lastCheck, false);
                    break;
                }
            }
            else if (result.gameObject.name == "BottomDragPoint")
            {
                ArkenNoteFieldUIBase lastCheck = result.gameObject.transform.parent.GetComponent<ArkenNoteFieldUIBase>();
                if (lastCheck != null)
                {
                    var noteWindow = lastCheck.NoteWindow;
                    var dropIndicator = noteWindow.ContentDropIndicator;

                    lastTrans = lastCheck.transform as RectTransform;
                    after = true;
                    noteWindow.SetNoteFieldDropLocation(lastCheck, true);
                    break;
                }
            }

            // The category is looked up on the hit or its parent. Finding one hides the indicator
            // and ends this pass, so later hits are not examined.
            var category = result.gameObject.GetComponent<ArkenNoteFieldUICategory>();
            if(category == null)
            {
                category = result.gameObject.transform.parent.GetComponent<ArkenNoteFieldUICategory>();
            }
            if(category != null)
            {
                category.NoteWindow.ContentDropIndicator.gameObject.SetActive(false);
                break;
            }
        }

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            var noteWindow = result.gameObject.GetComponent<StandaloneNoteWindow>();
            if (noteWindow == null && result.gameObject.name == "NotePanel")
            {
                // From a "NotePanel" hit, the loop climbs through each ancestor up to the root
                // until one carries a StandaloneNoteWindow. All the work happens in the loop
                // header; the body is empty.
                for (Transform t = result.gameObject.transform; t.parent != null && noteWindow == null; t = t.parent, noteWindow = t.GetComponent<StandaloneNoteWindow>()) ;
            }
            if (noteWindow != null)
            {
                // A window without loaded note content stops the search, leaving the cursor not
                // droppable.
                if (noteWindow.MyNoteContent == null)
                {
                    break;
                }

                valid = true;
                if(lastTrans != null)
                {
                    // The indicator moves into the field's parent. Example: field at sibling index
                    // 3, before: the indicator takes index 3 and pushes the field down, unless it
                    // already sits at index 2; after: it takes index 4.
                    RectTransform div = noteWindow.ContentDropIndicator;
                    div.gameObject.SetActive(true);
                    div.transform.parent = lastTrans.parent;
                    if (!after)
                    {
                        if (div.GetSiblingIndex() != lastTrans.GetSiblingIndex() - 1)
                            div.transform.SetSiblingIndex(lastTrans.GetSiblingIndex());
                    }
                    else
                    {
                        div.transform.SetSiblingIndex(lastTrans.GetSiblingIndex() + 1);
                    }
                    UIUtilities.RefreshLayoutOneFrameDelay(div.transform.parent as RectTransform);
                }
                break;
            }
        }


        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }

    /// <summary>
    /// Tile metas are accepted over media fields, icon fields and splash image borders.
    /// </summary>
    void TileMetaHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }

            // Names are matched exactly, so renamed field objects stop accepting tiles.
            if (result.gameObject.name == "MediaFieldBG" || result.gameObject.name == "IconFieldBG"  || result.gameObject.name == "SplashImageBorder")
            {
                valid = true;
                break;
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }

    /// <summary>
    /// Folders are accepted only over the folder shortcut list.
    /// </summary>
    void FolderHover(List<RaycastResult> results)
    {
        bool valid = false;

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }

            if (result.gameObject.name == "FolderShortcutScrollView")
            {
                valid = true;
                break;
            }
        }

        CursorManager.SetCursor(valid ? CursorManager.CursorHovering.Droppable : CursorManager.CursorHovering.NotDroppable);
    }

    void ArkenTilePresetHover(List<RaycastResult> results)
    {
        bool valid = false;
        foreach(RaycastResult result in results)
        {
            if(result.gameObject == gameObject)
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Accepts a hit on the bar or on one of its buttons. A button hit also selects its
    /// ArkenButton, which must be on the same object.
    /// </summary>
    bool ArkenBarHoverTest(RaycastResult r)
    {
        if (r.gameObject.GetComponent<ArkenBar>() != null)
        {
            return true;
        }
        if (r.gameObject.GetComponent<ArkenBarButton>() != null)
        {
            r.gameObject.GetComponent<ArkenButton>().Select();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Accepts by object name only, with no side effect during hover.
    /// </summary>
    bool ContentExportHoverText(RaycastResult r)
    {
        if(r.gameObject.name == "ContentPanel-Content-ArkenExport")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the first matching component counts, checked in this order: file button (its allowed
    /// type must equal the dragged type), folder hierarchy button (same root as the first item),
    /// meta viewer, folder icon, then folder navigation button. The last three accept when their
    /// path contains the base path for the dragged type.
    /// </summary>
    bool FileFolderHoverTest(RaycastResult r)
    {
        if (r.gameObject.GetComponent<ArkenFileButton>() != null)
        {
            return (r.gameObject.GetComponent<ArkenFileButton>().AllowedType == myContentType);
        }
        else if (r.gameObject.GetComponent<ArkenFolderHierarchyButton>() != null)
        {
            return r.gameObject.GetComponent<ArkenFolderHierarchyButton>().SameRootFolder(myContent[0].FullFilePath);
        }
        else if(r.gameObject.GetComponent<ArkenBaseMetaViewer>() != null)
        {
            return r.gameObject.GetComponent<ArkenBaseMetaViewer>().Content.FullFilePath.Contains(FilesManager.GetBasePathForType("", "", myContentType));
        }
        else if(r.gameObject.GetComponent<ArkenFolderIconButton>() != null)
        {
            return r.gameObject.GetComponent<ArkenFolderIconButton>().PathWithPack.Contains(FilesManager.GetBasePathForType("", "", myContentType));
        }
        else if(r.gameObject.GetComponent<FolderNavigationButton>() != null)
        {
            return r.gameObject.GetComponent<FolderNavigationButton>().PathWithPack.Contains(FilesManager.GetBasePathForType("", "", myContentType));
        }

        return false;
    }

    /// <summary>
    /// An interactable TextStringInputField accepts and moves its caret to the pointer on every
    /// hover frame; a non-interactable one refuses.
    /// </summary>
    bool NoteTextFieldHoverTest(RaycastResult r)
    {
        var textstringfield = r.gameObject.GetComponent<TextStringInputField>();
        if(textstringfield != null)
        {
            if (!textstringfield.interactable) return false;
            textstringfield.SetCaretToMousePosition();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs on left-button release, using the same raycast fallback as hover. With no UI hit, one
    /// item is placed on the map and the drag ends; several items get a prompt and continue with an
    /// empty hit list. The bar bin is checked next, then bar-only rules for bar buttons, generic
    /// tests, note-field drop boxes and finally per-type routines. Every path ends in DropEnd
    /// except a missing raycaster, which leaves the drag running.
    /// </summary>
    void DetermineDroppedBehaviour()
    {
        if(CanvasManager.CanvasRaycaster == null)
        {
            return;
        }

        List<RaycastResult> results = new List<RaycastResult>();

        CanvasManager.CanvasRaycaster.Raycast(InputManager.PointerData(), results);
        if (results.Count == 0 && myContentType.ToString() != "ArkenBarButton")
        {
            CanvasManager.PopunderCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), results);
            if (results.Count == 0)
            {
                GameObject.FindGameObjectWithTag("MapCanvas").GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), results);
                if (results.Count == 0)
                {
                    if (myContent.Count == 1)
                    {
                        MapContentDrop();
                        DropEnd();
                        return;
                    }
                    PromptManager.TempPrompt("Only one piece of content can be dropped on the map at a time", 1.5f);
                }
            }
        }

        List<RaycastResult> listForMod = new List<RaycastResult>();
        
        foreach (RaycastResult result in results)
        {
            listForMod.Add(result);
            if(result.gameObject.name == "ModuleBG")
            {
                break;
            }
        }

        bool successfulDrop = false;

        // A hit named "ArkenBarBin" anywhere in the kept hits reports each item with -1 and ends
        // the drag.
        foreach (RaycastResult result in listForMod)
        {
            if (result.gameObject.name == "ArkenBarBin")
            {
                successfulDrop = true;
                foreach(ContentItem con in myContent)
                {
                    OnContentDropped?.Invoke(con, -1);
                }
                break;
            }
        }

        // Bar buttons are tried against the bar first, so a bar button dropped back on the bar
        // ends here.
        if(!successfulDrop && myContentType.ToString() == "ArkenBarButton")
        {
            foreach (RaycastResult result in listForMod)
            {
                if (ArkenBarDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
            }
        }

        if (successfulDrop)
        {
            DropEnd();
            return;
        }

        // These are the same generic targets as hover, but bar buttons are not excluded, so one
        // that missed the bar is also tried here. Order matters: bar, folder move, other file
        // views, drop boxes, text fields, effect UI, export panel. A test that returns false may
        // already have shown a prompt or raised OnContentDropped.
        if (!myContentType.ToString().ToLower().Contains("arkennotefield") && !myContentType.ToString().ToLower().Contains("importbutton"))
        {
            foreach (RaycastResult result in listForMod)
            {
                if (ArkenBarDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
                if (FolderDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
                if (OtherFileFolderDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
                if (DropBoxDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
                if (NoteTextFieldDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
                if (DoubleClickEffectUIDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
                if(ContentExportDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
            }
        }

        // Note-field types accept only ArkenDropContentBox targets at this stage.
        if(myContentType.ToString().ToLower().Contains("arkennotefield"))
        {
            foreach (RaycastResult result in listForMod)
            {
                if (DropBoxDropTest(result))
                {
                    successfulDrop = true;
                    break;
                }
            }
        }

        if (successfulDrop)
        {
            DropEnd();
            return;
        }

        // Per-type routines receive the same trimmed hit list. Whichever routine runs, matched or
        // not, DropEnd follows.
        if (myContentType == typeof(ArkenSongMeta) || myContentType == typeof(MusicTrackInfo))
        {
            SongDropBehaviour(listForMod);
        }
        else
        if (myContentType == typeof(ArkenPlaylist) || myContentType == typeof(ArkenPlaylistMeta))
        {
            ArkenPlaylistDropBehaviour(listForMod);
        }
        else
        if (myContentType == typeof(AmbienceTrack) || myContentType == typeof(ArkenSFXMeta))
        {
            SoundEffectDropBehaviour(listForMod);
        }
        else
        if (myContentType == typeof(AmbiencePreset) || myContentType == typeof(ArkenAmbiencePresetMeta))
        {
            AmbiencePresetDropBehaviour(listForMod);
        }
        else
        if (myContentType == typeof(SFXPalette) || myContentType == typeof(ArkenSFXPaletteMeta))
        {
            SFXPaletteDropBehaviour(listForMod);
        }
        else
        if (myContentType == typeof(ArkenNoteUpgradeMeta))
        {
            NoteDropBehaviour(listForMod);
        }
        else
        if (myContentType.IsSubclassOf(typeof(ArkenNoteField)))
        {
            NoteFieldDropBehaviour(listForMod);
        }
        else
        if(myContentType == typeof(ArkenTileMeta))
        {
            TileMetaDropBehaviour(listForMod);
        }
        else
        if(myContentType == typeof(CartographerPanelClickAndDrag))
        {
            T2MenuDropBehaviour(listForMod);
        }
        if(myContentType == typeof(ArkenFolderIconButton))
        {
            FolderDropBehaviour(listForMod);
        }
        if(myContentType == typeof(string))
        {
            StringDropBehaviour(listForMod);
        }

        DropEnd();
    }

    /// <summary>
    /// Shared ending. It clears the file selection and UI selection, resets the static flag and
    /// cursor, raises OnContentDragEnded and destroys the label; OnDestroy then removes the input
    /// handlers.
    /// </summary>
    void DropEnd()
    {
        FileSelection.DeselectAll();
        
        EventSystem.current.SetSelectedGameObject(null);
        
        dragging = false;
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
        OnContentDragEnded?.Invoke();
        Destroy(gameObject);
    }


    void StringDropBehaviour(List<RaycastResult> results)
    {
        if(myContent[0].As<string>().StartsWith("Menu -"))
        {
            foreach (RaycastResult result in results)
            {
                if(result.gameObject.name == "CMenuShortcutHolder")
                {
                }
            }
        }
    }

    void T2MenuDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
       
        }
    }

    /// <summary>
    /// Handles sound effects and ambience tracks. The first pass takes the front-most specific
    /// target. The second pass looks only for container views, so a specific button anywhere in the
    /// hits wins over a container. Music views refuse with a prompt. If nothing matches, every item
    /// is reported with 0.
    /// </summary>
    void SoundEffectDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
            if(result.gameObject == gameObject)
            {
                continue;
            }
            if(result.gameObject.name == "PlaylistContentScrollView")
            {
                PromptManager.TempPrompt("Can not place SFX into a music playlist", 1.25f);
                return;
            }
            if(result.gameObject.name == "MusicQueueScrollview")
            {
                PromptManager.TempPrompt("Can not place SFX into a music playlist", 1.25f);
                return;
            }
            // Each item is inserted at the slot's Order in that slot's palette, and the palette is
            // saved once afterwards.
            if (result.gameObject.GetComponent<UnassignedSFXButton>() != null)
            {
                foreach(ContentItem item in myContent)
                {
                    result.gameObject.GetComponent<UnassignedSFXButton>().MyPalette.As<SFXPalette>().AddTrackAtPosition(item, result.gameObject.GetComponent<UnassignedSFXButton>().Order);
                    OnContentDropped?.Invoke(item, 0);
                }
                FilesManager.SaveFile(result.gameObject.GetComponent<UnassignedSFXButton>().MyPalette);
                return;
            }

            // Adds every item to the preset behind the mixer button, saves the preset, and expands
            // its track list if it is collapsed.
            if (result.gameObject.GetComponent<AmbienceMixerButton>())
            {
                foreach(ContentItem item in myContent)
                {
                    result.gameObject.GetComponent<AmbienceMixerButton>().MyPreset.As<AmbiencePreset>().AddTrack(item);
                    OnContentDropped?.Invoke(item, 0);
                }
                PromptManager.TempPrompt(myContent.Count.ToString() + " SFX added", 1f);
                FilesManager.SaveFile(result.gameObject.GetComponent<AmbienceMixerButton>().MyPreset);
                if(result.gameObject.GetComponent<AmbienceMixerButton>().TracksShowing == false)
                {
                    result.gameObject.GetComponent<AmbienceMixerButton>().ToggleTracks();
                }
                return;
            }
            if (result.gameObject.GetComponent<AmbienceTrackButton>())
            {
                foreach (ContentItem item in myContent)
                {
                    result.gameObject.GetComponent<AmbienceTrackButton>().MyPreset.As<AmbiencePreset>().AddTrack(item);
                    OnContentDropped?.Invoke(item, 0);
                }
                PromptManager.TempPrompt(myContent.Count.ToString() + " SFX added", 1f);
                FilesManager.SaveFile(result.gameObject.GetComponent<AmbienceTrackButton>().MyPreset);
                return;
            }

            // The preset or palette is loaded from the button's file path, extended, and saved
            // back to the same path. File buttons of other types are skipped so the next hit can
            // be tried.
            if(result.gameObject.GetComponent<ArkenFileButton>() != null)
            {
                if(result.gameObject.GetComponent<ArkenFileButton>().AllowedType == typeof(AmbiencePreset))
                {
                    AmbiencePreset preset = ArkenLibraryUpgrade.GetContentForFilepath(result.gameObject.GetComponent<ArkenFileButton>().GetFilePath, false).As<AmbiencePreset>();
                    foreach (ContentItem item in myContent)
                    {
                        preset.AddTrack(item);
                        OnContentDropped?.Invoke(item, 0);
                    }
                    PromptManager.TempPrompt(myContent.Count.ToString() + " SFX added to Ambience preset:\n" + preset.Name, 1f);
                    FilesManager.SaveFile(preset, result.gameObject.GetComponent<ArkenFileButton>().GetFilePath);
                    return;
                }
                else if(result.gameObject.GetComponent<ArkenFileButton>().AllowedType == typeof(SFXPalette))
                {
                    SFXPalette Preset = ArkenLibraryUpgrade.GetContentForFilepath(result.gameObject.GetComponent<ArkenFileButton>().GetFilePath, false).As<SFXPalette>();
                    foreach (ContentItem item in myContent)
                    {
                        Preset.AddTrack(item);
                        OnContentDropped?.Invoke(item, 0);
                    }
                    PromptManager.TempPrompt(myContent.Count.ToString() + " SFX added to SFX Palette:\n" + Preset.Name, 1f);
                    FilesManager.SaveFile(Preset, result.gameObject.GetComponent<ArkenFileButton>().GetFilePath);
                    return;
                }
                continue;
            }

            // Sound triggers and the ambience drop point use only the first item.
            if (result.gameObject.GetComponent<SoundTriggerEffectUI>() != null)
            {
                result.gameObject.GetComponent<SoundTriggerEffectUI>().SetNewSFX(myContent[0].FilePath);
                return;
            }

            if(result.gameObject.name == "AmbienceDropPoint")
            {
                result.gameObject.transform.parent.GetComponent<CustomiseAmbiencePanel>().SetAmbience(myContent[0]);
                OnContentDropped?.Invoke(myContent[0], 0);
                return;
            }
        }

        foreach(RaycastResult result in results)
        {
            // Here the palette is saved after each added item rather than once at the end.
            if (result.gameObject.name == "UnassignedSFX")
            {
                foreach (ContentItem item in myContent)
                {
                    result.gameObject.transform.parent.GetComponent<SFXPalettePanel>().CurrentSFXPalette.As<SFXPalette>().AddTrack(item);
                    FilesManager.SaveFile(result.gameObject.transform.parent.GetComponent<SFXPalettePanel>().CurrentSFXPalette);
                    OnContentDropped?.Invoke(item, 0);
                }
                return;
            }
            else if(result.gameObject.name == "AmbienceMixScrollView")
            {
                Debug.Log("Dropping on ambience");
                foreach(ContentItem item in myContent)
                {
                    if(item.Content is ArkenAudioMeta)
                    {
                        AmbiencePreset preset = new AmbiencePreset(FilesManager.GetContentName(item.Content));
                        preset.AddTrack(item);
                        ArkenAmbiencePresetMeta newMeta = new ArkenAmbiencePresetMeta(preset);
                        FilesManager.SaveFile(preset, FilePathLocation.ReturnAmbiencePresetBasePath("", "") + "Generated/" + preset.Name + ".rwamb");
                        FilesManager.SaveFile(newMeta, FilePathLocation.ReturnAmbiencePresetBasePath("", "") + "Generated/" + preset.Name + ".rwmeta");
                        AmbiencePlayer.AddActiveAmbience(new ContentItem(FilePathLocation.ReturnAmbiencePresetBasePath("", "") + "Generated/" + preset.Name + ".rwamb",
                            preset, false), true);
                    }
                    OnContentDropped?.Invoke(item, 0);
                }
                return;
            }
        }
        FinalDropEvent();
    }

    /// <summary>
    /// Playlists dropped on the playlist list move into the menu's base folder and the menu
    /// reloads. On the music queue, each playlist is appended at -1, and a meta is first swapped
    /// for its .rwpl sibling.
    /// </summary>
    void ArkenPlaylistDropBehaviour(List<RaycastResult> results)
    {
        foreach(RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.name == "PlaylistScrollView")
            {
                // Only the first item's pack is checked. A pack item makes the loop move to the
                // next hit instead of refusing the drop outright.
                if (!string.IsNullOrEmpty(FilesManager.GetContentPack(myContent[0])))
                {
                    continue;
                }
                FilesManager.MoveFiles(myContent, PlaylistMenu.instance.BaseFolder);
                PlaylistMenu.instance.LoadContent();
                return;
            }

            if(result.gameObject.name == "MusicQueueScrollview")
            {
                foreach(ContentItem item in myContent)
                {
                    OnContentDropped?.Invoke(item, 0);
                    if(item.Content is ArkenPlaylistMeta)
                    {
                        MusicPlayer.AddPlaylistToQueue(ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwpl")).As<ArkenPlaylist>(), -1);
                    }
                    else
                    {
                        MusicPlayer.AddPlaylistToQueue(item.Content as ArkenPlaylist, -1);
                    }
                }
                return;
            }
        }
        FinalDropEvent();
    }

    /// <summary>
    /// Ambience presets dropped on the ambience list move into its base folder unless the first
    /// item is in a pack. On the mix view, each preset is removed from the active set and then
    /// added again, and the removal area only removes. Unmatched drops reach FinalDropEvent.
    /// </summary>
    void AmbiencePresetDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.name == "AmbienceScrollView")
            {
                if (!string.IsNullOrEmpty(FilesManager.GetContentPack(myContent[0])))
                {
                    continue;
                }
                FilesManager.MoveFiles(myContent, AmbienceMenu.instance.BaseFolder);
                AmbienceMenu.instance.LoadContent();
                return;
            }
            if(result.gameObject.name == "AmbienceMixScrollView")
            {
                foreach(ContentItem item in myContent)
                {
                    AmbiencePlayer.RemoveActiveAmbience(item, false);
                    AmbiencePlayer.AddActiveAmbience(item, true);
                    OnContentDropped?.Invoke(item, 0);
                }
                return;
            }
            if (result.gameObject.name == "RemoveAmbienceMixArea")
            {
                foreach (ContentItem item in myContent)
                {
                    AmbiencePlayer.RemoveActiveAmbience(item, false);
                    OnContentDropped?.Invoke(item, 0);
                }
                return;
            }
        }
        FinalDropEvent();
    }

    /// <summary>
    /// On the SFX list, palettes move and the menu reloads. This branch does not return, so
    /// FinalDropEvent still reports every item with 0 afterwards.
    /// </summary>
    void SFXPaletteDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.name == "SFXScrollView")
            {
                if (!string.IsNullOrEmpty(FilesManager.GetContentPack(myContent[0])))
                {
                    continue;
                }
                FilesManager.MoveFiles(myContent, SFXPaletteMenu.instance.BaseFolder);
                SFXPaletteMenu.instance.LoadContent();
            }
        }
        FinalDropEvent();
    }

    /// <summary>
    /// Handles songs. The first pass covers playlist song buttons (insert at their Order into the
    /// selected playlist, then save), playlist file buttons (load the .rwpl sibling, append, save
    /// back) and queue song buttons (insert at their Order). The second pass appends to the
    /// selected playlist or to the end of the queue.
    /// </summary>
    void SongDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }


            if(result.gameObject.GetComponent<PlaylistSongButton>() != null)
            {
                ArkenPlaylist list = PlaylistMenu.instance.selectedPlaylist.Content as ArkenPlaylist;
                foreach(ContentItem item in myContent)
                {
                    OnContentDropped?.Invoke(item, 1);
                    list.AddSongToPosition(item, result.gameObject.GetComponent<PlaylistSongButton>().Order);
                }
                FilesManager.SaveFile(PlaylistMenu.instance.selectedPlaylist);
                return;
            }

            // File buttons of other types are skipped so the next hit is tried.
            if (result.gameObject.GetComponent<ArkenFileButton>() != null)
            {
                if (result.gameObject.GetComponent<ArkenFileButton>().AllowedType == typeof(ArkenPlaylistMeta))
                {
                    ArkenPlaylist Playlist = ArkenLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(result.gameObject.GetComponent<ArkenFileButton>().GetFilePath, ".rwpl"), false).As<ArkenPlaylist>();
                    foreach (ContentItem item in myContent)
                    {
                        Playlist.AddSong(item);
                        OnContentDropped?.Invoke(item, 1);
                    }
                    PromptManager.TempPrompt(myContent.Count.ToString() + " songs added to playlist:\n" + Playlist.Name, 1f);
                    FilesManager.SaveFile(Playlist, Utilities.ReplaceExtension(result.gameObject.GetComponent<ArkenFileButton>().GetFilePath, ".rwpl"));
                    return;
                }
                continue;
            }

            if(result.gameObject.GetComponent<MusicQueueSongButton>() != null)
            {
                // Every item is passed the same queue position.
                int pos = result.gameObject.GetComponent<MusicQueueSongButton>().Order;

                foreach(ContentItem item in myContent)
                {
                    OnContentDropped?.Invoke(item, 1);
                    MusicPlayer.AddToQueue(item, pos);
                }
                PromptManager.TempPrompt(myContent.Count.ToString() + " songs added to queue", 1f);
                return;
            }
        }

        foreach(RaycastResult result in results)
        {
            if(result.gameObject.name == "PlaylistContentScrollView")
            {
                ArkenPlaylist list = PlaylistMenu.instance.selectedPlaylist.Content as ArkenPlaylist;
                foreach (ContentItem item in myContent)
                {
                    OnContentDropped?.Invoke(item, 1);
                    list.AddSong(item);
                }
                FilesManager.SaveFile(PlaylistMenu.instance.selectedPlaylist);
                return;
            }

            if (result.gameObject.name == "MusicQueueScrollview")
            {
                foreach (ContentItem item in myContent)
                {
                    OnContentDropped?.Invoke(item, 1);
                    MusicPlayer.AddToQueue(item, -1);
                }
                PromptManager.TempPrompt(myContent.Count.ToString() + " songs added to queue", 1f);
                return;
            }
        }

        FinalDropEvent();
    }

    /// <summary>
    /// Notes dropped on the notes panel move into its base folder unless the first item is in a
    /// pack. On a media field, the first item's .rwnote sibling becomes the field's image. This
    /// routine never calls FinalDropEvent.
    /// </summary>
    void NoteDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
            if (result.gameObject.name == "NotesFilePanel")
            {
                if(!string.IsNullOrEmpty(FilesManager.GetContentPack(myContent[0])))
                {
                    continue;
                }
                FilesManager.MoveFiles(myContent, EncyclopediaMenu.instance.BaseFolder);
                EncyclopediaMenu.instance.LoadContent();
                return;
            }

            if(result.gameObject.name == "MediaFieldBG")
            {
                ArkenNoteFieldUIMedia field = result.gameObject.transform.parent.GetComponent<ArkenNoteFieldUIMedia>();
                if (field != null)
                {
                    field.SetImageDirectly(ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(myContent[0].FilePath, ".rwnote")).As<ArkenNoteUpgrade>());
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The first pass returns the window's drop indicator to the window itself and hides it,
    /// removing the hover preview from the field list. The second pass asks the window to confirm
    /// using the location stored during hover, and reports the first item with 1 on success or 0
    /// otherwise. A ModuleBG hit resolves to the window on its parent.
    /// </summary>
    void NoteFieldDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
            StandaloneNoteWindow noteWindow = result.gameObject.GetComponent<StandaloneNoteWindow>();
            if (noteWindow == null && result.gameObject.name == "ModuleBG")
            {
                noteWindow = result.gameObject.transform.parent.GetComponent<StandaloneNoteWindow>();
            }
            if (noteWindow != null)
            {
                noteWindow.ContentDropIndicator.transform.parent = noteWindow.transform;
                noteWindow.ContentDropIndicator.gameObject.SetActive(false);
                break;
            }
        }
        foreach (RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            var noteWindow = result.gameObject.GetComponent<StandaloneNoteWindow>();
            if (noteWindow == null && result.gameObject.name == "ModuleBG")
            {
                noteWindow = result.gameObject.transform.parent.GetComponent<StandaloneNoteWindow>();
            }
            if (noteWindow != null)
            {
                bool valid = noteWindow.ConfirmNoteFieldDropLocation(myContent[0]);
                OnContentDropped?.Invoke(myContent[0], valid ? 1 : 0);
                break;
            }
        }
    }

    /// <summary>
    /// Adds the whole list as shortcuts on the panel that parents the shortcut view.
    /// </summary>
    void FolderDropBehaviour(List<RaycastResult> results)
    {
        foreach (RaycastResult result in results)
        {
            if (result.gameObject.name == "FolderShortcutScrollView")
            {
                result.gameObject.transform.parent.gameObject.GetComponent<ContentLibraryShortcutPanel>().AddShortcut(myContent);
                return;
            }
        }
    }

    /// <summary>
    /// Returns false if possibleCategory is the category itself or is nested at any depth among its
    /// fields, recursing through each field that is a category. Example: A holds B and B holds C;
    /// checking A against C recurses into B, then into C, which equals C, so false propagates up.
    /// Against an unrelated D it returns true.
    /// </summary>
    bool ValidCategoryCheck(ArkenNoteFieldCategory category, ArkenNoteFieldCategory possibleCategory)
    {
        if(category == possibleCategory)
        {
            return false;
        }

        foreach(var value in category.GetFields.Ordered)
        {
            if(value.Value is ArkenNoteFieldCategory)
            {
                if(!ValidCategoryCheck(value.Value as ArkenNoteFieldCategory, possibleCategory))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Media and icon fields take the first item only when their note window is not locked; a
    /// locked field falls through to the next hit. Icon-set buttons and missing-content
    /// replacements also take the first item.
    /// </summary>
    void TileMetaDropBehaviour(List<RaycastResult> results)
    {
        Debug.Log("Tile meta dropped");
        foreach(RaycastResult result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            if (result.gameObject.name == "MediaFieldBG")
            {
                ArkenNoteFieldUIMedia field = result.gameObject.transform.parent.GetComponent<ArkenNoteFieldUIMedia>();
                if(field != null && !field.noteWindow.Locked)
                {
                    field.SetImageDirectly(myContent[0]);
                    return;
                }
            }
            else if (result.gameObject.name == "IconFieldBG")
            {
                Debug.Log("Is icon field");
                ArkenNoteFieldUIIcon field = result.gameObject.transform.parent.GetComponent<ArkenNoteFieldUIIcon>();
                if (field != null && !field.noteWindow.Locked)
                {
                    field.SetImageDirectly(myContent[0]);
                    return;
                }
            }

            if(result.gameObject.name == "SetIconButton")
            {
                result.gameObject.GetComponent<NoteIconFieldUI>().SetNewIcon(myContent[0]);
                return;
            }

            if(result.gameObject.name == "MissingContentReplacement")
            {
                result.gameObject.transform.parent.gameObject.GetComponent<CartographerMissingContentButton>().ReplacePreset(myContent[0]);
                return;
            }
        }
    }

    /// <summary>
    /// On the bar itself, each item is added at the position read from ArkenBar.instance.LastOrder,
    /// while AddButton runs on the hit bar. On a bar button, each item is inserted at that button's
    /// Order. Each item is reported with -1 before it is added.
    /// </summary>
    bool ArkenBarDropTest(RaycastResult r)
    {
        if (r.gameObject.GetComponent<ArkenBar>() != null)
        {
            foreach(ContentItem item in myContent)
            {
                OnContentDropped?.Invoke(item,-1);
                r.gameObject.GetComponent<ArkenBar>().AddButton(item.FilePath, ArkenBar.instance.LastOrder);
            }
            return true;
        }
        if (r.gameObject.GetComponent<ArkenBarButton>() != null)
        {
            foreach (ContentItem item in myContent)
            {
                OnContentDropped?.Invoke(item, -1);
                ArkenBar.instance.AddButton(item.FilePath, r.gameObject.GetComponent<ArkenBarButton>().Order);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves files into a folder target. Official items and items whose first entry has a pack are
    /// never moved. Components are checked in this order: hierarchy button, then breadcrumb button,
    /// then file button.
    /// </summary>
    bool FolderDropTest(RaycastResult r)
    {
        if (myContent[0].Official)
        {
            //Content is official, can't move
            return false;
        }

        if (!string.IsNullOrEmpty(FilesManager.GetContentPack(myContent[0])))
        {
            return false;
        }

        ArkenFileButton ab = r.gameObject.GetComponent<ArkenFileButton>();
        ArkenFolderHierarchyButton hb = r.gameObject.GetComponent<ArkenFolderHierarchyButton>();
        FolderNavigationButton breadb = r.gameObject.GetComponent<FolderNavigationButton>();
        if (hb != null)
        {
            if(!hb.Editable)
            {
                PromptManager.AlertPrompt("You can't add files to a Pack folder");
                return false;
            }
            // Only items sharing the hierarchy button's root folder move, and the folder is opened
            // first if closed. Example: 3 items dragged, 2 under the same root: those 2 move and
            // "Moved 2 items" shows. With none matching, the method returns false.
            List<ContentItem> validContent = new List<ContentItem>();
            foreach (ContentItem item in myContent)
            {
                if (hb.SameRootFolder(item.FullFilePath))
                {
                    validContent.Add(item);
                }
            }
            if (validContent.Count > 0)
            {
                if (!FilesManager.FolderOpen(hb.FolderPath))
                {
                    FilesManager.ToggleFolder(hb.FolderPath);
                }
                FilesManager.MoveFiles(validContent, hb.FolderPathWithSlash);
                PromptManager.TempPrompt("Moved " + validContent.Count.ToString() + " items", 1.25f);
                return true;
            }
        }
        else if(breadb != null)
        {
            // A dragged folder moves recursively under the breadcrumb path and keeps its last
            // folder name. A non-editable target or a matching pack string refuses. Files move
            // only if the breadcrumb path contains their type's base path.
            if(myContentType == typeof(ArkenFolderIconButton))
            {
                if(!breadb.Editable)
                {
                    return false;
                }

                if(breadb.PackStringMatch(myContent[0].FilePath))
                {
                    return false;
                }
                FilePathLocation.RecursiveMove(FilePathLocation.ResolveFolderPath(myContent[0].FilePath), 
                    breadb.PathWithPack, FilePathLocation.ResolveFolderPath(myContent[0].FilePath),
                    "/" + FilePathLocation.GetLastFolderName(FilePathLocation.ResolveFolderPath(myContent[0].FilePath)));
                return true;
            }
            else
            {
                if (breadb.PathWithPack.Contains(FilesManager.GetBasePathForType("", "", myContentType.ToString())))
                {
                    FilesManager.MoveFiles(myContent, breadb.PathWithPack + "/");
                    return true;
                }
            }
        }
        else if (ab != null)
        {
            if(ab.Official)
            {
                PromptManager.AlertPrompt("You can't add files to a Pack folder");
                return false;
            }
            // A file button of another type reports each item with 0 and refuses, so later tests
            // and hits still run.
            if (ab.AllowedType != myContentType)
            {
                foreach (ContentItem item in myContent)
                {
                    OnContentDropped?.Invoke(item, 0);
                }
                return false;
            }
            FilesManager.MoveFiles(myContent, ab.GetFolderPath);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves items onto a folder icon or meta viewer. Both refuse with an alert when their path
    /// lacks the path ReturnPackPath gives for empty creator and pack. Folder icons take dragged
    /// folders by recursive move, or files whose type base path is contained in the icon's path;
    /// meta viewers take files into the viewer's folder.
    /// </summary>
    bool OtherFileFolderDropTest(RaycastResult r)
    {
        var basemeta = r.gameObject.GetComponent<ArkenBaseMetaViewer>();
        var folderIcon = r.gameObject.GetComponent<ArkenFolderIconButton>();

        if(folderIcon != null)
        {
            Debug.Log("Folder full path: " + folderIcon.FullPath);
            if (!folderIcon.PathWithPack.Contains(FilePathLocation.ReturnPackPath("","")))
            {
                PromptManager.AlertPrompt("You can't add files to a Pack folder");
                return false;
            }

            else if (myContentType == typeof(ArkenFolderIconButton))
            {
                if (!folderIcon.Editable)
                {
                    return false;
                }

                if (folderIcon.PackStringMatch(myContent[0].FilePath))
                {
                    return false;
                }
                FilePathLocation.RecursiveMove(FilePathLocation.ResolveFolderPath(myContent[0].FilePath),
                    folderIcon.PathWithPack, FilePathLocation.ResolveFolderPath(myContent[0].FilePath),
                    "/" + FilePathLocation.GetLastFolderName(FilePathLocation.ResolveFolderPath(myContent[0].FilePath)));
                return true;
            }
            else
            {
                if (folderIcon.PathWithPack.Contains(FilesManager.GetBasePathForType("", "", myContentType)))
                {
                    FilesManager.MoveFiles(myContent, folderIcon.PathWithPack + "/");
                    return true;
                }
                return false;
            }
        }
        else if(basemeta != null)
        {
            if (!basemeta.Content.FullFilePath.Contains(FilePathLocation.ReturnPackPath("", "")))
            {
                PromptManager.AlertPrompt("You can't add files to a Pack folder");
                return false;
            }
            // When the viewer's file is not under this type's base path, the drop is reported
            // with code 0 and refused. Otherwise the items move to the viewer's folder.
            if (!basemeta.Content.FullFilePath.Contains(FilesManager.GetBasePathForType("", "", myContentType)))
            {
                foreach (ContentItem item in myContent)
                {
                    OnContentDropped?.Invoke(item, 0);
                }
                return false;
            }
            FilesManager.MoveFiles(myContent, basemeta.GetFolderPath);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Inserts a link to the first item at the pointer position in an interactable text field.
    /// </summary>
    bool NoteTextFieldDropTest(RaycastResult r)
    {
        var textstringfield = r.gameObject.GetComponent<TextStringInputField>();
        if (textstringfield == null) return false;
        if (!textstringfield.interactable) return false;
        textstringfield.SetLinkAtMousePos(myContent[0]);
        return true;
    }

    /// <summary>
    /// Gives the effect UI the first item's relative path.
    /// </summary>
    bool DoubleClickEffectUIDropTest(RaycastResult r)
    {
        var effectField = r.gameObject.GetComponent<DoubleClickEffectUI>();
        if (effectField == null) return false;
        effectField.SetNewContent(myContent[0].FilePath);
        return true;
    }

    /// <summary>
    /// Queues each dragged file that exists on disk for export by its relative path. It returns
    /// true on a name match even when none of the files existed.
    /// </summary>
    bool ContentExportDropTest(RaycastResult r)
    {
        if(r.gameObject.name == "ContentPanel-Content-ArkenExport")
        {
            foreach(ContentItem content in myContent)
            {
                if (FilesManager.FileExists(content.FullFilePath))
                {
                    ContentExport.AddFilesToMove(content.FilePath);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hands the whole list to the ArkenDropContentBox.
    /// </summary>
    bool DropBoxDropTest(RaycastResult r)
    {
        var textstringfield = r.gameObject.GetComponent<ArkenDropContentBox>();
        if (textstringfield == null) return false;
        
        textstringfield.DropContent(myContent);
        return true;
    }

    /// <summary>
    /// Places one item on the map at the pointer's world position. Audio and ambience items open a
    /// right-click menu whose two options carry the item's path plus {content, drop point}, leaving
    /// placement to the chosen option. Notes and tile metas build specific presets; other types
    /// become a content link after a prompt the user can turn off. The tile is then positioned, set
    /// to the current map level, initialized, recorded as a create action and selected.
    /// </summary>
    void MapContentDrop()
    {
        Vector2 dropPoint = MapRaycast.ScreenToWorldPoint((Vector2)InputManager.MousePosition, CameraManagement.MouseOnCamera);

        if(myContentType == typeof(ArkenSFXMeta) || myContentType == typeof(AmbienceTrack))
        {
            var menu = UIUtilities.RightClickMenu("SFX Mode");
            menu.SetCustomButton("Proximity audio", new RightClickProperty("Place Proximity Audio",
                new ContentItem(myContent[0].FullFilePath, new object[] { myContent[0].Content, dropPoint }, false), null));
            menu.SetCustomButton("SFX trigger", new RightClickProperty("Place SFX Trigger",
                new ContentItem(myContent[0].FullFilePath, new object[] { myContent[0].Content, dropPoint }, false), null));
            return;
        }
        if(myContentType == typeof(AmbiencePreset) || myContentType == typeof(ArkenAmbiencePresetMeta))
        {
            var menu = UIUtilities.RightClickMenu("Ambience Mode");
            menu.SetCustomButton("Proximity ambience", new RightClickProperty("Place Proximity Ambience",
                new ContentItem(myContent[0].FullFilePath, new object[] { myContent[0].Content, dropPoint }, false), null));
            menu.SetCustomButton("Manual ambience", new RightClickProperty("Place Manual Ambience",
                new ContentItem(myContent[0].FullFilePath, new object[] { myContent[0].Content, dropPoint }, false), null));
            return;
        }
        // The tile object is created before the type is known. The group and menu branches below
        // destroy it before returning.
        GameObject newMapTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        // With snapping on, the tile goes to UIUtilities.MousePointToGridHalfCorner of the drop
        // point; otherwise it goes exactly to the drop point.
        if(MapOptions.SnapToGrid)
        {
            newMapTile.transform.position = UIUtilities.MousePointToGridHalfCorner(dropPoint);
        }
        else
        {
            newMapTile.transform.position = dropPoint;
        }

        ArkenMapTileUpgradeBase newTileInfo = null;
        // Notes load their .rwnote and .rwmeta siblings, and the tile links to the meta. An icon
        // path starting "MARKER|" keeps the preset's defaults. Any other icon makes the link
        // visible, untinted and shown on lower levels, and blocked by movement blockers when the
        // note has a controllable field.
        if (myContentType == typeof(ArkenNoteUpgradeMeta) || myContentType == typeof(ArkenNoteUpgrade))
        {
            ContentItem note = ArkenLibraryUpgrade.GetContentForFilepath(
                Utilities.ReplaceExtension(myContent[0].FullFilePath, ".rwnote"), false);
            ContentItem noteMeta = ArkenLibraryUpgrade.GetContentForFilepath(
                Utilities.ReplaceExtension(myContent[0].FullFilePath, ".rwmeta"), false);
            newMapTile.name = note.As<ArkenNoteUpgrade>().Name;
            newTileInfo = new ArkenMapTileUpgradeBase(new ArkenTilePresetContentLink(noteMeta), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);
            newTileInfo._brushType = MapOptions.PlacementType.Single;
            newTileInfo._placementType = MapOptions.ObjectPlacementType.ContentLink;
            Debug.Log("Note icon path: " + note.As<ArkenNoteUpgrade>().NoteIcon.IconPath);

            if(!note.As<ArkenNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
            {
                newTileInfo.TileInfo.SetHidden(false);
                ((ArkenTilePresetContentLink)newTileInfo.TileInfo).SetUseDefaultTint(false);
                ((ArkenTilePresetContentLink)newTileInfo.TileInfo).SetVisibleOnLowerLevels(true);
                if(note.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldControllable)))
                {
                    newTileInfo.TileInfo.SetBlockedByMovementBlockers(true);
                }
            }
        }
        else if (myContentType == typeof(ArkenTileMeta))
        {
            ArkenTileMeta tileMeta = myContent[0].As<ArkenTileMeta>();
            // Only tile metas under the cartographer media or encyclopedia token path for their
            // creator and pack become map objects. Others get a two-option menu, and the prepared
            // tile is discarded.
            if(myContent[0].FullFilePath.Contains(FilePathLocation.ReturnCartographerMediaPath(tileMeta.Creator, tileMeta.Pack)) ||
                myContent[0].FullFilePath.Contains(FilePathLocation.ReturnEncyclopediaTokenPath(tileMeta.Creator, tileMeta.Pack)))
            {
                if(tileMeta.TileCategory == ArkenTileUpgrade.TileCategory.Video)
                {
                    newTileInfo = new ArkenMapTileUpgradeBase(new ArkenTilePresetVideo(tileMeta), MapOptions.ObjectPlacementType.Video, MapOptions.PlacementType.Single);
                    if (tileMeta.Variations[0] is ArkenTilePresetVideo)
                    {
                        newTileInfo.TileInfo.CopyValuesFromOtherPreset(tileMeta.Variations[0], true, true);
                    }
                }
                else if (tileMeta.TileCategory == ArkenTileUpgrade.TileCategory.Group)
                {
                    // Groups use their own placement at the pointer on the main camera and discard
                    // the prepared tile.
                    GroupObjectTilePlacement GOTPlacement = new GroupObjectTilePlacement();
                    GOTPlacement.StartPlacement(tileMeta.Variations[0], MapRaycast.ScreenToWorldPoint((Vector2)InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)),
                        GameObject.FindGameObjectWithTag("MapTileHolder").transform);
                    Destroy(newMapTile);
                    return;
                }
                else
                {

                    // Other categories start from the first variation's placement preset, or from
                    // a base preset built from the meta when there are no variations; the tile
                    // path is set either way.
                    if (tileMeta.Variations.Count > 0)
                    {
                        ArkenTilePresetBase preset = ArkenTilePresetBase.PresetForPlacement(tileMeta.Variations[0]);
                        preset.SetTilePath(myContent[0].FilePath);
                        newTileInfo = new ArkenMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
                    }
                    else
                    {
                        ArkenTilePresetBase preset = new ArkenTilePresetBase(tileMeta);
                        preset.SetTilePath(myContent[0].FilePath);
                        newTileInfo = new ArkenMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
                    }
                }


                // Repeatable presets switch to line placement with a polygon brush and a 90-degree
                // rotation; tileable presets switch to tile placement and a tile brush.
                if(newTileInfo.TileInfo is ArkenTilePresetRepeatable)
                {
                    //Repeatable tile
                    newTileInfo.ChangeObjectType(MapOptions.ObjectPlacementType.Line);
                    newTileInfo.ChangeBrushType(MapOptions.PlacementType.Polygon);
                    newTileInfo.TileInfo.SetRotation(90f, true);
                }
                else if(newTileInfo.TileInfo is ArkenTilePresetTileable)
                {
                    //Tileable
                    newTileInfo.ChangeObjectType(MapOptions.ObjectPlacementType.Tile);
                    newTileInfo.ChangeBrushType(MapOptions.PlacementType.Tile);
                }
            }
            else
            {
                var menu = UIUtilities.RightClickMenu("Placement type");
                menu.SetCustomButton("Map object", new RightClickProperty("Place Encyclopedia Media as Map Object",
                    new ContentItem(myContent[0].FullFilePath, new object[] { myContent[0].Content, dropPoint }, false), null));
                menu.SetCustomButton("Content link", new RightClickProperty("Place Encyclopedia Media as Content Link",
                    new ContentItem(myContent[0].FullFilePath, new object[] { myContent[0].Content, dropPoint }, false), null));
                Destroy(newMapTile);
                return;
            }
        }
        else
        {
            PromptManager.DontShowAgainAlertPrompt(PromptTextReference.contentDropText, "MapContentDropPrompt");
            newTileInfo = new ArkenMapTileUpgradeBase(new ArkenTilePresetContentLink(myContent[0]), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);
            newTileInfo.TileInfo.SetDropShadow(false);
            newTileInfo._brushType = MapOptions.PlacementType.Single;
            newTileInfo._placementType = MapOptions.ObjectPlacementType.ContentLink;
        }
        newTileInfo.TileInfo.SetPosition(newMapTile.transform.position);
        newTileInfo.TileInfo.SetMapLevel(MapOptions.mapLevel);
        newMapTile.GetComponent<MapObjectUpgrade>().Initialize(newTileInfo, false);

        // Linkable content records the current map's path and is saved.
        if (myContent[0].Content is LinkableContent)
        {
            myContent[0].As<LinkableContent>().AddLink(MapManagerUpgrade.CurrentMapMetaContent.FilePath);
            Debug.Log("Linkable content added to " + myContent[0] + ": " + MapManagerUpgrade.CurrentMapMetaContent.FilePath);
            FilesManager.SaveFile(myContent[0]);
        }
        // The create action is registered only after the tile object is initialized with its info.
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newMapTile.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, 1f, 1f, false);
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
        newTileInfo.TileInfo.Select(false);
    }

    /// <summary>
    /// Reports every item with code 0 and raises OnContentDragEnded. It runs when a drop matches
    /// nothing and when a drag is cancelled.
    /// </summary>
    void FinalDropEvent()
    {
        foreach (ContentItem item in myContent)
        {
            OnContentDropped?.Invoke(item, 0);
        }
        OnContentDragEnded?.Invoke();
    }

    /// <summary>
    /// Removes the three handlers Initialize added. Removing a delegate that was never added has no
    /// effect, so a label destroyed by a failed setup passes through here too.
    /// </summary>
    private void OnDestroy()
    {
        InputManager.OnLeftClickRelease -= DetermineDroppedBehaviour;
        InputManager.OnCancel -= DestroyDropContent;
        InputManager.OnRightClickDown -= DestroyDropContent;
    }
}
