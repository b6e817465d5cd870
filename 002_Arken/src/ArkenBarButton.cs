/*
 * A single Arkenbar shortcut: Initialize reads a link string, decides its kind from its prefix or
 * shape, and sets the icon, tint, tooltip and contentType to match. That contentType then drives
 * the rest: Subscribe hooks the file-update event plus one playback or window event chosen by it,
 * and ProcessState uses it to decide whether the button is drawn toggled on. Left click hands the
 * link to ContentLinkManager, dragging offers the link as draggable content, and right click opens
 * a menu whose remove command comes back through a static event. Removal goes through
 * ArkenBar.instance.RemoveButton with the stored order, and OnDestroy undoes the subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ArkenBarButton : MonoBehaviour, IDragHandler, IPointerClickHandler, IEndDragHandler
{
    /// <summary>
    /// The link this button stands for, as passed to Initialize. File links are used relative to
    /// FilePathLocation.dataPath, which is why other methods prefix or strip that path before using
    /// or comparing them.
    /// </summary>
    string myLinkedContent;
    /// <summary>
    /// Kind label set during Initialize, either directly or through SetTypeImage or SetWindowIcon.
    /// Subscribe, UnSubscribe and ProcessState match it case-insensitively, and it stays null when
    /// the link fits no branch.
    /// </summary>
    string contentType;

    /// <summary>
    /// Position given at Initialize; it is the key used when asking ArkenBar to remove this button.
    /// </summary>
    public int Order
    {
        get { return myOrder; }
    }
    int myOrder;
    /// <summary>
    /// Set when CreateDraggable refuses this link, so later OnDrag calls in the same drag skip the
    /// attempt; OnEndDrag clears it.
    /// </summary>
    bool invalidFile;

    /// <summary>
    /// Overlay whose texture mirrors this button's icon and whose fade is started on each press.
    /// </summary>
    public SidePanelButtonFade fadebutton;

    /// <summary>
    /// Call once after creation. The branches are tested in order, so a link containing "://" is a
    /// website even if it also has a dot. Example: "WINDOW|Ambience" has no "://", no hkey or
    /// folder prefix and no dot, so it reaches the WINDOW branch and its tooltip becomes "UI
    /// Window: Ambience".
    /// </summary>
    public void Initialize(string contentLink, int order)
    {
        myLinkedContent = contentLink;
        myOrder = order;

        // Text shown after the kind label in the tooltip; it stays empty for branches that don't
        // set it.
        string typeTemp = "";

        // ARKENBAR| entries are non-clickable decorations. The divider gets no tooltip; any other
        // entry shows its second |-separated field as the tooltip, so "ARKENBAR|Combat" shows
        // "Combat".
        if (myLinkedContent.StartsWith("ARKENBAR|"))
        {
            //set as a divider image
            if (myLinkedContent == "ARKENBAR|DIVIDER")
            {

                GetComponent<ArkenUIRawImage>().texture = TextureReference.instance.arkenbarDividerSprite;
                contentType = "divider";
                GetComponent<TooltipTextObject>().highlightText = "";
                GetComponent<ArkenImageButton>().interactable = false;
            }
            else
            {
                GetComponent<ArkenUIRawImage>().texture = TextureReference.instance.infoSprite;
                contentType = "arkenbar text";
                GetComponent<TooltipTextObject>().highlightText = myLinkedContent.Split('|')[1];
                GetComponent<ArkenImageButton>().interactable = false;
            }

        }
        else if (myLinkedContent.ToLower().Contains("://"))
        {
            GetComponent<ArkenUIRawImage>().texture = TextureReference.instance.webLinkSprite;
            contentType = "website";
            typeTemp = myLinkedContent;
            SetTint("Hotkey Profile");
        }
        else if (myLinkedContent.ToLower().StartsWith("hkey|"))
        {
            GetComponent<ArkenUIRawImage>().texture = TextureReference.instance.genericLinkSprite;
            contentType = "hotkey";
            typeTemp = myLinkedContent;
            SetTint("link");
        }
        else if (myLinkedContent.ToLower().StartsWith("folder|"))
        {
            GetComponent<ArkenUIRawImage>().texture = TextureReference.instance.folderSprite;
            contentType = "folder";
            typeTemp = myLinkedContent;
            SetTint("folder");
        }
        else if (myLinkedContent.Contains("."))
        {
            // Bookmark links carry their display name in the third |-separated field, so
            // "x.rwmeta|B|Castle" shows "Castle". SetTypeImage also makes "Bookmark" the
            // contentType.
            if (myLinkedContent.Contains(".rwmeta|B|"))
            {
                SetTypeImage("Bookmark");
                SetTint("Bookmark");
                typeTemp = myLinkedContent.Split('|')[2];
            }
            else
            {
                // Any other dotted link is treated as a library file. If the library has no entry
                // for it, the button destroys itself and returns before any event subscription.
                ContentItem content = ArkenLibraryUpgrade.GetContentForRelativeFilePath(myLinkedContent);
                if (content == null)
                {
                    Destroy(this.gameObject);
                    return;
                }
                // The type name chosen here becomes contentType through SetTypeImage, so it also
                // selects the tint and the events Subscribe registers; a type of "Song" would hook
                // the music player, for example.
                string cType = FilesManager.TypeNiceName(ArkenLibraryUpgrade.ContentNiceType(content.Content, FilePathLocation.dataPath + myLinkedContent));
                SetTypeImage(cType);
                SetTint(cType);

                // This runs after SetTint, so a note meta whose icon path does not start with
                // MARKER| ends up with the light UI colour instead of the note tint.
                if (content.Content is ArkenNoteUpgradeMeta meta && !meta.NoteIcon.IconPath.StartsWith("MARKER|"))
                {
                    GetComponent<ArkenImageButton>().SetDefaultColour(UISettings.UILightColor);
                }

                typeTemp = FilesManager.GetContentName(content.Content);
            }

        }
        else if (myLinkedContent.StartsWith("WINDOW|"))
        {
            // Old window names are rewritten before the name is used for the icon, the tooltip and
            // later window-open checks.
            FixLegacyWindowLinks();

            SetWindowIcon(myLinkedContent.Split('|')[1]);
            SetTint("UI Window");
            typeTemp = myLinkedContent.Split('|')[1];
        }
        else if (myLinkedContent.StartsWith("Menu - "))
        {
            // contentType is set directly here and no tint is applied; the icon is picked from the
            // link text itself.
            contentType = "T2 Shortcut";
            GetComponent<ArkenUIRawImage>().texture = TextureReference.instance.GetT2Icon(myLinkedContent);
            typeTemp = myLinkedContent;
        }

        // ARKENBAR entries already set their tooltip above. Every other link gets "kind: detail",
        // or an empty tooltip when no kind was found.
        if (!myLinkedContent.StartsWith("ARKENBAR|"))
        {
            GetComponent<TooltipTextObject>().highlightText = string.IsNullOrEmpty(contentType) ? "" : contentType + ": " + typeTemp;
        }

        // A second library lookup appends extra tooltip detail: a map's description and thumbnail,
        // or a note's summary.
        if (myLinkedContent.Contains('.'))
        {
            ContentItem content = ArkenLibraryUpgrade.GetContentForRelativeFilePath(myLinkedContent);

            if (content != null)
            {
                // An entry with no Content returns from Initialize here, so the thumbnail, the
                // right-click hook, the subscriptions and the state refresh below are not set up
                // for it.
                if (content.Content == null)
                    return;

                if (content.Content is ArkenMapMeta meta)
                {
                    gameObject.GetComponent<TooltipTextObject>().highlightText += "\n" + meta.Description;

                    if (meta.Thumbnail != null)
                    {
                        gameObject.GetComponent<TooltipTextObject>().highlightImage = meta.Thumbnail.GetTexture(true, false);
                    }
                }
                else if (content.Content is ArkenNoteUpgradeMeta note)
                {
                    gameObject.GetComponent<TooltipTextObject>().highlightText += "\n" + note.TooltipSummary;
                }
            }
        }

        // This only acts when contentType is "Map".
        SetHighlightThumbnail();

        // The right-click event is static and shared, so every button hears every menu command;
        // ProcessRightClick filters by link.
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        // Subscribe must come after contentType is final because it picks its events from it;
        // ProcessState then sets the initial toggled look.
        Subscribe();
        ProcessState();
    }

    #region Initialization

    /// <summary>
    /// Maps old window link names to current ones. It rewrites myLinkedContent, so later clicks and
    /// state checks use the new text.
    /// </summary>
    private void FixLegacyWindowLinks()
    {
        if (myLinkedContent == "WINDOW|Encyclopedia")
            myLinkedContent = "Window|Notes";

        if (myLinkedContent == "WINDOW|Ambience Player")
            myLinkedContent = "WINDOW|Ambience";
    }

    /// <summary>
    /// Looks up a default colour in MapOptions.mapIconDefaultColour by display type and accepts
    /// several spellings per key. A name with no case, such as "link", leaves the colour unchanged.
    /// The parameter shadows the field of the same name, so the field is not touched here.
    /// </summary>
    private void SetTint(string contentType)
    {
        switch (contentType)
        {
            case "Music Playlist":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["Playlist"]);
                break;
            case "Song":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["Song"]);
                break;
            case "Ambience Preset":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["AmbiencePreset"]);
                break;
            case "Sound Effect":
            case "SFX":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["SFX"]);
                break;
            case "SFX Palette":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["SFXPalette"]);
                break;
            case "Map":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["Map"]);
                break;
            case "Hotkey Profile":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["HotkeyProfile"]);
                break;
            case "Screen Profile":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["ScreenProfile"]);
                break;
            case "UI Window":
            case "Window":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["UIWindow"]);
                break;
            case "Visual media":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["MediaFile"]);
                break;
            case "Note":
            case "note":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["Note"]);
                break;
            case "Map Bookmark":
            case "Bookmark":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["Bookmark"]);
                break;
            case "Website":
            case "website":
            case "Web Link":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["WebLink"]);
                break;
            case "Folder":
            case "folder":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["Folder"]);
                break;
            case "File":
            case "file":
                GetComponent<ArkenImageButton>().SetDefaultColour(MapOptions.mapIconDefaultColour["File"]);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Sets the tooltip's highlight texture from the map thumbnail; for any other contentType it
    /// does nothing.
    /// </summary>
    private void SetHighlightThumbnail()
    {
        if (contentType == "Map")
        {
            ArkenMapMeta map = ArkenLibraryUpgrade.GetContentForRelativeFilePath(myLinkedContent).As<ArkenMapMeta>();

            if (map.Thumbnail != null)
            {
                GetComponent<TooltipTextObject>().SetHighlightTexture(map.Thumbnail.GetTexture(true, false));
            }
        }
    }

    /// <summary>
    /// Sets the icon for a file type name and records that name as contentType. Tiles use their
    /// thumbnail, notes use their note icon, and every other type takes the generic icon for that
    /// type.
    /// </summary>
    private void SetTypeImage(string t)
    {
        switch (t)
        {
            case "image":
            case "map tile":
            case "Map Tile":
                ArkenTileMeta tile = ArkenLibraryUpgrade.GetContentForRelativeFilePath(myLinkedContent).As<ArkenTileMeta>();
                // Returning here skips the fade copy and leaves contentType as it was before the
                // call.
                if (tile == null)
                {
                    return;
                }

                if (tile.Thumbnail != null)
                {
                    Texture2D tex = tile.Thumbnail.GetTexture(true, false);

                    // Animated tiles whose first variation is a real tile file, not a preset, show
                    // one frame of the animation instead of the stored thumbnail.
                    if (tile.TileCategory == ArkenTileUpgrade.TileCategory.Animated && !tile.Variations[0].GetType().IsSubclassOf(typeof(ArkenTilePresetBase)) &&
                        FilesManager.FileExistsRelative(tile.Variations[0].TilePath))
                    {
                        ArkenTileUpgrade animatedTile = LoadedTiles.GetTileForPreset(tile.Variations[0]);
                        // The ghost frame is read as a percentage through the animation. With 40
                        // frames and _ghostTileFrame 50, floor(40/100*50) = 20; at 100 the index
                        // would be 40 and is clamped to 39.
                        tex = animatedTile.AnimationContent[Mathf.Clamp(Mathf.FloorToInt(animatedTile.AnimationContent.Count / 100f * tile.Variations[0].Animation._ghostTileFrame), 0, animatedTile.AnimationContent.Count - 1)].GetTexture(true, false);
                    }

                    GetComponent<ArkenUIRawImage>().texture = tex;
                }
                break;
            case "Note":
            case "note":

                ContentItem thisContent = ArkenLibraryUpgrade.GetContentForRelativeFilePath(myLinkedContent);

                ArkenNoteUpgradeMeta thisNote;

                // When the link is the note file itself, its icon lives in the .rwmeta file of the
                // same name, so that meta is looked up instead.
                if (thisContent.Content is ArkenNoteUpgrade)
                {
                    thisNote = ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(myLinkedContent, ".rwmeta")).As<ArkenNoteUpgradeMeta>();
                }
                else
                {
                    thisNote = thisContent.As<ArkenNoteUpgradeMeta>();
                }

                if(thisNote != null)
                {   
                    Texture2D noteIconTex = thisNote.NoteIconTex;
                    // Without an icon texture the image keeps whatever it showed before.
                    if(noteIconTex != null)
                    {
                        GetComponent<ArkenUIRawImage>().texture = noteIconTex;
                    }
                    
                }

                break;

            default:
                GetComponent<ArkenUIRawImage>().texture = TextureReference.instance.GetContentIcon(t);
                break;
        }

        // Keeps the fade overlay showing the same picture as the button.
        if (GetComponent<ArkenUIRawImage>().texture != null)
            fadebutton.GetComponent<ArkenUIRawImage>().texture = GetComponent<ArkenUIRawImage>().texture;

        // The passed type name becomes the button's kind, which Subscribe, UnSubscribe and
        // ProcessState read.
        contentType = t;
    }

    private void SetWindowIcon(string windowName)
    {
        // Window icons are looked up by name under Resources, so "Ambience" loads
        // "Textures/WindowIcons/Ambience window". When no such texture exists, the generic window
        // icon is used.
        Texture2D tex = Resources.Load("Textures/WindowIcons/" + windowName + " window") as Texture2D;
        if (tex == null)
        {
            tex = Resources.Load("Textures/WindowIcons/Generic Window") as Texture2D;
        }

        GetComponent<ArkenUIRawImage>().texture = tex;

        contentType = "UI Window";
    }
    #endregion

    #region Clicking

    /// <summary>
    /// What the link does on click is left entirely to ContentLinkManager; this button only adds
    /// the fade feedback.
    /// </summary>
    public void ButtonPressed()
    {
        ContentLinkManager.ProcessLink(myLinkedContent);

        fadebutton.StartFade();
    }

    #endregion

    /// <summary>
    /// Refreshes the icon when the linked file changes. Incoming paths may be absolute, so the
    /// dataPath prefix is stripped before comparing them with the relative link.
    /// </summary>
    private void FileUpdated(string filePath)
    {
        string usablePath = filePath;

        // Nothing happens unless FilesManager reports the path as existing.
        if (!FilesManager.FileExistsRelative(usablePath))
            return;

        try
        {
            if (filePath.StartsWith(FilePathLocation.dataPath))
            {
                usablePath = filePath.Substring(FilePathLocation.dataPath.Length);
            }
        }
        catch (System.Exception er)
        {
            Debug.Log("Arkenbar substring crash!");
            Debug.Log(filePath);
            throw er;
        }
        // Only file links (those with a dot) are refreshed, and the type is recomputed in case the
        // file's kind changed.
        if (myLinkedContent == usablePath && myLinkedContent.Contains("."))
        {
            SetTypeImage(FilesManager.TypeNiceName(ArkenLibraryUpgrade.ContentNiceType(ArkenLibraryUpgrade.GetContentForRelativeFilePath(myLinkedContent).Content, FilePathLocation.dataPath + myLinkedContent)));
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        //If not left click, return
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        // Dragged
        if (!invalidFile)
        {
            // On success the button listens for the drop, so it can remove itself when the content
            // is dropped with value -1.
            bool draggable = UIUtilities.CreateDraggable(myLinkedContent);

            if (draggable)
            {
                DraggedContent.OnContentDropped += ContentDropped;
            }
            else
            {
                invalidFile = true;
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        invalidFile = false;
    }

    /// <summary>
    /// Drop events are static, so each listening button checks the dropped path against its own
    /// link. A match stops the listening, and a value of -1 also removes the button from the bar.
    /// </summary>
    private void ContentDropped(ContentItem item, int value)
    {
        Debug.Log("CONTENT DROPPED!");
        Debug.Log(item.FilePath + " - " + myLinkedContent);
        if (item.FilePath == myLinkedContent)
        {
            DraggedContent.OnContentDropped -= ContentDropped;

            if (value == -1)
            {
                ArkenBar.instance.RemoveButton(myOrder);
            }
        }
    }

    /// <summary>
    /// Right click builds a menu with hotkey, copy-URI and remove commands, each carrying this
    /// link; the remove command comes back through ProcessRightClick.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Arkenbar button");

            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem("", myLinkedContent, false), null));
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", new ContentItem("", myLinkedContent, false), null));


            menu.AddDivider();

            //Delete
            menu.SetCustomButton("Remove from Arkenbar", new RightClickProperty("Remove from Arkenbar", new ContentItem(FilePathLocation.dataPath + myLinkedContent, null, false), null));
        }
    }

    /// <summary>
    /// Removes this button only when the command's file path equals this link, since every button
    /// receives the same event.
    /// </summary>
    private void ProcessRightClick(RightClickProperty prop)
    {
        if (prop.Command == "Remove from Arkenbar")
        {
            if (prop.Data.FilePath == myLinkedContent)
                ArkenBar.instance.RemoveButton(myOrder);
        }
    }

    /// <summary>
    /// Unhooks the static events this button joined, so a destroyed button no longer receives them.
    /// </summary>
    private void OnDestroy()
    {
        UnSubscribe();

        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    #region State

    /// <summary>
    /// The file-update hook is always added. The extra event depends on contentType: a song button
    /// re-checks its state when the song changes, a window button when windows change, and so on.
    /// </summary>
    private void Subscribe()
    {
        FilesManager.OnFileUpdated += FileUpdated;

        //Register events
        switch (contentType?.ToLower())
        {
            case "ui window":
                WindowManager.OnWindowsChanged += ProcessState;

                break;

            case "song":
                MusicPlayer.OnSongChangedEmpty += ProcessState;
                break;
            case "sfx":
                OnceOffSFXPlay.OnTrackStarted += ProcessState;
                OnceOffSFXPlay.OnTrackEnded += ProcessState;
                break;
            case "ambience preset":
                AmbiencePlayer.OnAmbienceMixChanged += ProcessState;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Its switch must stay in step with Subscribe's so each handler added there is removed here;
    /// removing a handler that was never added does nothing.
    /// </summary>
    private void UnSubscribe()
    {
        FilesManager.OnFileUpdated -= FileUpdated;

        if (contentType == null)
            return;

        //Unregister events
        switch (contentType.ToLower())
        {
            case "ui window":
                WindowManager.OnWindowsChanged -= ProcessState;

                break;

            case "song":
                MusicPlayer.OnSongChangedEmpty -= ProcessState;
                break;
            case "sfx":
                OnceOffSFXPlay.OnTrackStarted -= ProcessState;
                OnceOffSFXPlay.OnTrackEnded -= ProcessState;
                break;
            case "ambience preset":
                AmbiencePlayer.OnAmbienceMixChanged -= ProcessState;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Works out whether the linked item is active right now (an open window, a playing song or
    /// SFX, or an active ambience) and shows that as a toggled-on button. Any other kind is always
    /// shown off.
    /// </summary>
    private void ProcessState()
    {
        bool selected = false;

        switch (contentType?.ToLower())
        {
            case "ui window":
                // The window name from the link is passed both as written and lower-cased.
                selected = WindowManager.WindowOpened(myLinkedContent.Split('|')[1], myLinkedContent.Split('|')[1].ToLower());
                break;
            case "song":
                ContentItem song = MusicPlayer.GetSongPlaying();
                if (song != null)
                {
                    selected = song.FilePath == myLinkedContent;
                }
                else
                {
                    selected = false;
                }
                break;
            case "sfx":
                selected = OnceOffSFXPlay.TrackIsPlaying(new ContentItem(FilePathLocation.dataPath + myLinkedContent, null, false));
                break;
            case "ambience preset":
                // Selected as soon as one active ambience has this link's path.
                foreach (ContentItem content in AmbiencePlayer.ActiveAmbiences)
                {
                    if (content.FilePath == myLinkedContent)
                    {
                        selected = true;
                        break;
                    }
                }
                break;
            default:

                break;
        }

        // ArkenButton draws a toggled-on button as pressed, so RefreshButton makes the change
        // visible at once.
        ArkenButton b = GetComponent<ArkenButton>();
        b.toggledOn = selected;
        b.RefreshButton();
    }
    #endregion
}
