/*
 * Shows the note's icon in a frame as a still image, a looping animated texture or a video, and
 * lets the user change, clear or import it. Which of the three is shown depends on the note's icon
 * path as SetFieldContent routes it, not on this field's own content. SetImage and SetVideo are
 * coroutines that wait a frame before sizing the border to the media. Update then steps animated
 * frames while the _animated flag is set. Icon changes are written to the note, its .rwmeta file
 * and this field together. Two menus, options and image selection, attach handlers to the static
 * RightClickButton2.OnButtonPressed event, and those handlers are detached when a command is
 * handled, when the menu closes, or when the widget is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using System.IO;
using Crosstales.FB;
using TMPro;
using System;
using RenderHeads.Media.AVProVideo;

public class DrasavoNoteFieldUIIcon : DrasavoNoteFieldUIBase
{

    public DrasavoImageButton myImageBorder;
    public RawImage myImg;
    public MediaPlayer myImgVideo;
    public Texture2D defaultTex;
    public DrasavoCheckbox showTokenNumber;
    public DrasavoInputField tokenNumberField;
    public DrasavoColourSelector tokenIdentifierColourSelector;

    /// <summary>
    /// Index of the animated frame currently shown; Update advances it.
    /// </summary>
    private int _animatedFrameNo;
    /// <summary>
    /// Set by SetImage or SetImageDirectly for animated tiles. ResetField clears it, and so does
    /// Update when the note reports no frames.
    /// </summary>
    private bool _animated;
    private bool _video;
    /// <summary>
    /// Seconds gathered since the last frame step.
    /// </summary>
    private float _timeElapsed = 0;

    private DrasavoNoteFieldIcon myMedia;

    public void Initialize(DrasavoNoteFieldIcon media, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myMedia = media;
        parentCategory = pCategory;
        noteWindow = window;

        myImageBorder.SetDefaultColour(media.FrameColor);
        myImageBorder.RefreshButton();

        foreach(PassClickToOther pass in clickReaders)
        {
            // Any click on a reader opens the options menu through ProcessClick.
            pass.MouseClickSubscribe(ProcessClick);
        }
        // The image ignores raycasts, so it does not catch clicks over the icon area.
        myImg.raycastTarget = false;

        mainDragPoint.SetActive(!window.Locked);

        // Display setup runs before the common base initialisation.
        SetFieldContent();

        // common initialisation
        Initialize(myMedia);
    }

    /// <summary>
    /// Animation steps at about 30 frames per second. The timer resets to zero rather than carrying
    /// leftover time, so at 60 fps (about 0.0167 s per frame) the frame advances every second
    /// rendered frame.
    /// </summary>
    private void Update()
    {
        if (_animated)
        {
            // A zero frame count would make the modulo below divide by zero. The animation is
            // stopped instead and the user is asked to reimport.
            if(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIconAnimatedFrameCount == 0)
            {
                _animated = false;
                PromptManager.TempPrompt("This image was imported mistakenly as an animated asset.\nPlease reimport the image", 0);
                return;
            }

            _timeElapsed += Time.deltaTime;
            if (_timeElapsed >= 1.0f/30.0f)
            {
                _timeElapsed = 0;
                // The frame index wraps: with 12 frames, index 11 is followed by 0.
                _animatedFrameNo = (_animatedFrameNo + 1) % noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIconAnimatedFrameCount;
                myImg.texture = noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIconAnimatedTex(_animatedFrameNo);
            }
        }
    }

    public DrasavoNoteFieldIcon MyField
    {
        get
        {
            return myMedia;
        }
    }

    /// <summary>
    /// Picks the display mode from the note's icon path. A MARKER| path or a path not found in the
    /// library is shown as an image. A library tile of the Video category is shown in the media
    /// player, and any other tile is shown as an image with the player stopped.
    /// </summary>
    private void SetFieldContent()
    {
        Debug.Log("Setting field content");
        // Checks whether the component has been destroyed before any state is touched.
        if (!this){ return; }

        // An empty icon path returns before the token controls at the end are synced.
        if (string.IsNullOrEmpty(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath)) { return; }
        if (noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
        {
            StartCoroutine(SetImage()); 
        }
        else if (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath) == null)
        {
            StartCoroutine(SetImage());
        }
        else
        {
            if (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath).As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Video)
            {
                _video = true;
                myImg.gameObject.SetActive(false);
                myImgVideo.gameObject.SetActive(true);
                StartCoroutine(SetVideo());
            }
            else
            {
                _video = false;
                // Control exists only once a video has been opened; it is stopped and closed only
                // in that case.
                if (myImgVideo.Control != null)
                {
                    myImgVideo.Control.Stop();
                    myImgVideo.CloseVideo();
                }
                myImgVideo.gameObject.SetActive(false);
                myImg.gameObject.SetActive(true);
                StartCoroutine(SetImage());
            }
        }


        // The token identifier controls are synced from the field model on every non-empty
        // refresh.
        showTokenNumber.isOn = myMedia.ShowTokenIdentifier;
        tokenNumberField.text = myMedia.TokenIdentifier;
        tokenIdentifierColourSelector.SetColour(myMedia.TokenIdentifierColor);
    }


    /// <summary>
    /// Both token setters save the note straight away.
    /// </summary>
    public void SetShowTokenIdentifier(bool val)
    {
        myMedia.SetShowTokenIdentifier(val);
        noteWindow.SaveNote();
    }

    public void SetTokenIdentifier(string val)
    {
        myMedia.SetTokenIdentifier(val);
        noteWindow.SaveNote();
    }

    public void SetTokenIdentifierColour()
    {
        // The colour selector opens with white as its default.
        tokenIdentifierColourSelector.SelectColour(ConfirmTokenIdentifierColour, myMedia.TokenIdentifierColor, Color.white);
    }

    /// <summary>
    /// Only stores the colour; this method does not call SaveNote itself.
    /// </summary>
    private void ConfirmTokenIdentifierColour(Color c)
    {
        myMedia.SetTokenIdentifierColor(c);
    }

    /// <summary>
    /// Waits one frame, then shows the note's icon texture and sizes the border to it.
    /// </summary>
    private IEnumerator SetImage()
    {
        yield return null;

        myImg.texture = noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIconTex;

        float aspect = (float)myImg.mainTexture.width / myImg.mainTexture.height;

        float max_dimension_width = 256;
        float max_dimension_height = 256;
        float min_dimension_width = 100;
        float min_dimension_height = 100;



        float mult_factor;

        // The longer side is clamped to the range 100..256 and the other side is scaled with it. A
        // 512x256 texture has aspect 2, its width clamps to 256, so the factor is 0.5 and the
        // border is 264x136. A 50x80 texture clamps its height to 100, a factor of 1.25, giving a
        // border of 70.5x108.
        if(aspect > 1)
        {
            mult_factor = Mathf.Clamp(myImg.mainTexture.width, min_dimension_width, max_dimension_width) / myImg.texture.width;
        }
        else
        {
            mult_factor = Mathf.Clamp(myImg.mainTexture.height, min_dimension_height, max_dimension_height) / myImg.texture.height;
        }

        // The image is inset 6 units from each edge of its parent rect.
        myImg.rectTransform.offsetMin = new Vector2(6,6);
        myImg.rectTransform.offsetMax = new Vector2(-6, -6);
        // The border is 8 units larger in each dimension than the scaled media.
        myImageBorder.targetGraphic.rectTransform.sizeDelta = new Vector2((myImg.mainTexture.width * mult_factor) + 8, (myImg.mainTexture.height * mult_factor) + 8);
        myImg.color = Color.white;


        // The parent layout is refreshed a frame later so it picks up the new border size.
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);


        // Only library content is checked for animation; marker icons never set _animated here.
        if (!noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
        {
            ContentItem item = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath);
            if (item == null) { yield break; }

            // A tile meta is animated if its first variation is animated, or, when it has no
            // variations, if its own category is Animated.
            if (item.Content is DrasavoTileMeta)
            {
                DrasavoTileMeta tile = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath).As<DrasavoTileMeta>();
                
                //Grabs the first asset of the group to get the type of the group
                if (tile.Variations.Count > 0)
                {
                    if (tile.Variations[0].Category == DrasavoTileUpgrade.TileCategory.Animated)
                    {
                        _animated = true;
                    }
                }
                else if (tile.TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    _animated = true;
                }
            }
            else if (item.Content is DrasavoTileUpgrade)
            {
                if (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath).As<DrasavoTileUpgrade>().Category == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    _animated = true;
                }
            }
        }
    }

    public override int Order
    {
        get
        {
            return parentCategory.GetFields.GetOrderForEntry(myMedia);
        }
    }

    /// <summary>
    /// In a locked window only openimage gets through. Unlike the line field, this handler detaches
    /// itself after any button, so one press ends its subscription.
    /// </summary>
    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked && value.Command != "openimage") { return; }

        switch (value.Command)
        {
            case "ClearIconField":
                ResetField();
                break;
            case "noteopencontentlibrary":
                OpenContentLibrary();
                break;
            case "openimage":
                // Opens the .rwmeta counterpart of the icon path through the link manager.
                ContentLinkManager.ProcessLink(Utilities.ReplaceExtension(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath, ".rwmeta"));
                break;
            case "remove note field":
                Destroy(gameObject);
                break;
            case "setmediafieldframecolour":
                // The undo point is taken before the colour prompt opens, not when a colour is
                // confirmed.
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetBGColour, MyField.FrameColor, NoteDefaultValues._mediaFrameDefaultColor);
                break;
            case "pastenotefieldhere":
                noteWindow.TriggerUndoPoint();
                // The pasted field is inserted right after this one, at this field's order plus 1.
                parentCategory.AddNoteField(value.Data.Content as DrasavoNoteField, parentCategory.OrderForNoteField(myMedia) + 1);
                noteWindow.RefreshWindow();
                break;
            case "setnoteicon":
                noteWindow.TriggerUndoPoint();
                // Sets the note's icon to its current path again, then refreshes the window.
                noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().SetIcon(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath);
                noteWindow.RefreshWindow();
                break;
            case "pastenotefieldproperties":
                noteWindow.TriggerUndoPoint();
                myMedia.CopyProperties(value.Data.As<DrasavoNoteFieldIcon>());
                // Initialize is run again so the copied frame colour and content reach the widget.
                Initialize(myMedia, parentCategory, NoteWindow);
                noteWindow.SaveNote();
                break;
        }

        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    /// <summary>
    /// Reverts the icon to the default note marker in both the .rwmeta file and the note. It then
    /// turns off animation and video playback.
    /// </summary>
    private void ResetField()
    {
        noteWindow.TriggerUndoPoint();

        ContentItem metaItem = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(noteWindow.MyNoteContent.FullFilePath, ".rwmeta"), false);
        metaItem.As<DrasavoNoteUpgradeMeta>().SetIcon("MARKER|Markers/NoteMarker");

        //Saves the .rwmeta file to correspond to the new marker
        FilesManager.SaveFile(metaItem);

        noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().SetIcon("MARKER|Markers/NoteMarker");
        // With the marker path, SetFieldContent takes the image route, and SetImage skips the
        // animation check for markers.
        SetFieldContent();
        noteWindow.SaveNote();

        _animated = false;
        _video = false;

        myImgVideo.gameObject.SetActive(false);
        myImg.gameObject.SetActive(true);

        if (myImgVideo.Control != null)
        {
            myImgVideo.Control.Stop();
            myImgVideo.CloseVideo();
        }
    }
    /// <summary>
    /// Updates the border display and the model but does not save the note.
    /// </summary>
    private void SetBGColour(Color c)
    {
        if (this == null) { return; }
        myImageBorder.SetDefaultColour(c);
        myImageBorder.RefreshButton();
        myMedia.SetFrameColor(c);
    }

    public void Save()
    {
        noteWindow.SaveNote();
    }

    /// <summary>
    /// Opens a three-option menu for choosing the icon's source. ProcessAddNewImage handles the
    /// chosen option, and RCMenuClosed detaches it if nothing is chosen.
    /// </summary>
    public void SelectImage()
    {
        if (noteWindow.Locked) { return; }

        RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");
        menu.SetCustomButton("From Content Library", new RightClickProperty("image from content library"));
        menu.SetCustomButton("From File Import", new RightClickProperty("image from import"));
        menu.SetCustomButton("From Search (click + drag)", new RightClickProperty("image from search"));
        menu.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessAddNewImage;
    }

    /// <summary>
    /// Detaches itself after any option, handled or not.
    /// </summary>
    private void ProcessAddNewImage(RightClickProperty p)
    {
        if (noteWindow.Locked) { return; }

        if (p.Command == "image from content library")
        {
            OpenContentLibrary();
        }
        else if (p.Command == "image from import")
        {
            ExtensionFilter imgFilter = new ExtensionFilter("Media", "jpg", "jpeg", "png", "webp", "mp4", "mv4", "webm", "gif");

            // The chosen paths arrive in ConfirmFileImport.
            FilesManager.OpenSingleFileBrowser(ConfirmFileImport, "Select visual media file", FilePathLocation.dataPath, imgFilter);
            
        }
        else if (p.Command == "image from search")
        {
            TaskbarSearch.instance.SelectSearchBar("visual");
        }

        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
    }

    /// <summary>
    /// Import is queued on the thread dispatcher. Nothing happens if the selection is null or
    /// empty, or if the first path has no '.' in it.
    /// </summary>
    private void ConfirmFileImport(string[] files)
    {
        ThreadDispatcher.AddTask(delegate
        {
            if (files == null) { return; }
            if (files.Length == 0) { return; }

            if (files[0].IndexOf('.') == -1) { return; }





            List<FileImporter.FileImport> FilesToImport = new List<FileImporter.FileImport>();

            // Carries this widget as content alongside the note's path, and is passed to every
            // import.
            ContentItem _originalItem = new ContentItem(noteWindow.MyNoteContent.FullFilePath, this, false);
            foreach (var file in files)
            {
                // Each file is copied into Quick Import/<note name>/ under the encyclopedia media
                // path, with the name passed through AllowableFilenameString.
                FileImporter.FileImport import = new FileImporter.FileImport(file, Path.GetDirectoryName(file).Replace('\\', '/'), _originalItem, FilePathLocation.ReturnEncyclopediaMediaPath("", "") + "Quick Import/" + Utilities.AllowableFilenameString(NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().Name) + "/");
                FilesToImport.Add(import);
            }


            FileImporter.instance.ImportContent(FilesToImport);
        });
    }

    private void OpenContentLibrary()
    {
        string message = "Select a single file for icon field";
        bool restrictTo1 = true;
        // The library reports its selection back through the list overload of SetImageDirectly.
        Action<List<ContentItem>> call = SetImageDirectly;
        List<Type> type = new List<Type>();
        type.Add(typeof(DrasavoTileMeta));

        // Selection is limited to one DrasavoTileMeta item under the "visual" filter.
        ContentLibraryFileBrowser.PrepareFileSelectionAction(message, restrictTo1, call, type, "visual");
        WindowManager.OpenWindow("Content Library", "content library");
    }

    private void SetImageDirectly(List<ContentItem> content)
    {
        // Any selection other than exactly one item is ignored.
        if (content.Count != 1) { return; }
        SetImageDirectly(content[0]);
    }

    public void SetImageDirectly(DrasavoNoteUpgrade note)
    {
        SetImageDirectly(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(note.NoteIcon.IconPath));
    }

    /// <summary>
    /// Sets a library tile as the icon. Non-tile content and Group tiles are refused with a
    /// message, and the window lock blocks the whole call.
    /// </summary>
    public void SetImageDirectly(ContentItem content)
    {
        if (noteWindow.Locked) { return; }

        Debug.Log("Content dragged: " + content);
        if(content.Content == null)
        {
            // An item that holds only a path is loaded from disk first.
            content = new ContentItem(content.FullFilePath, FilesManager.LoadFile(content.FullFilePath, false), false);
        }

        if (!(content.Content is DrasavoTileMeta))
        {
            PromptManager.TempPrompt("Invalid content type", 0);
            return;
        }
        else
        {
            if (content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Group)
            {
                PromptManager.TempPrompt("Group assets can not be set in this field", 1.25f);
                return;
            }

            noteWindow.TriggerUndoPoint();

            ContentItem metaItem = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(noteWindow.MyNoteContent.FullFilePath, ".rwmeta"), false);
            // The .rwmeta file, the field and the note all receive the same path so they stay in
            // step.
            metaItem.As<DrasavoNoteUpgradeMeta>().SetIcon(content.FilePath);

            //Saves the .rwmeta file to correspond to the new png
            FilesManager.SaveFile(metaItem);

            myMedia.SetContent(content.FilePath);
            noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().SetIcon(content.FilePath);
            SetFieldContent();
            noteWindow.SaveNote();

            // The flags come straight from the chosen tile. The SetImage coroutine started above
            // may also set _animated a frame later.
            _animated = content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated;
            _video = content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Video;
        }
    }

    private void SetImage(string[] file)
    {
        if (noteWindow.Locked) { return; }
        myMedia.SetContent(@"MyAssets/Media/Encyclopedia/Me1.rwmeta");
        SetFieldContent();
        noteWindow.SaveNote();
    }

    /// <summary>
    /// Waits a frame, loads the note's video and opens it in the player. It then polls once per
    /// frame until buffering ends, playback starts and a non-zero width is reported, and only then
    /// sizes the border.
    /// </summary>
    private IEnumerator SetVideo()
    {
        Debug.Log("Setting video");
        yield return null;
        if (noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIconVideo == null) { yield break; }
        DrasavoVideo vid = noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIconVideo;
        //Unloads and reloads the video
        vid.LoadVideo();

        myImgVideo.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, vid.VideoPath, true);

        while (myImgVideo.Control.IsBuffering())
        {
            yield return null;
        }
        Debug.Log("Buffering complete");

        while (!myImgVideo.Control.IsPlaying())
        {
            yield return null;
        }
        Debug.Log("Playing complete");

        while (myImgVideo.Info.GetVideoWidth() == 0)
        {
            yield return null;
        }
        Debug.Log("Width acquired: " + myImgVideo.Info.GetVideoWidth());

        // Sizes use the video's own dimensions, read after the width is known, so the height is
        // not divided by zero here.
        float aspect = (float)myImgVideo.Info.GetVideoWidth() / myImgVideo.Info.GetVideoHeight();

        // The width can be at most half the parent's width, the height at most 650, and both sides
        // at least 400. A 1920x1080 video in a 1000-wide parent clamps to 500, a factor of about
        // 0.26, giving a border of 508 by about 289.
        float max_dimension_width = ((RectTransform)transform.parent).rect.width / 2;
        float max_dimension_height = 650;

        float min_dimension_width = 400;
        float min_dimension_height = 400;


        float mult_factor;

        if(aspect > 1)
        {
            mult_factor = Mathf.Clamp(myImgVideo.Info.GetVideoWidth(), min_dimension_width, max_dimension_width) / myImgVideo.Info.GetVideoWidth();
        }
        else
        {
            mult_factor = Mathf.Clamp(myImgVideo.Info.GetVideoHeight(), min_dimension_height, max_dimension_height) / myImgVideo.Info.GetVideoHeight();
        }


        myImgVideo.GetComponent<RectTransform>().offsetMin = new Vector2(6, 6);
        myImgVideo.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -6);
        myImageBorder.targetGraphic.rectTransform.sizeDelta = new Vector2((myImgVideo.Info.GetVideoWidth() * mult_factor) + 8, (myImgVideo.Info.GetVideoHeight() * mult_factor) + 8);

        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);

        //Non-event deletion of the external files created by the video player
        vid.DeleteVideo();
    }

    /// <summary>
    /// Builds the options menu. In a locked window an icon path without '|' gets a reduced
    /// open-only menu; every other case gets the full menu. Paths containing '|', like the MARKER|
    /// form set by ResetField, are never offered opening or show-to-players.
    /// </summary>
    public void ProcessClick(PointerEventData eventData)
    {
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");
        if (noteWindow.Locked && !noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.Contains('|'))
        {
            menu.SetCustomButton("Open in window", new RightClickProperty("openimage"));
            if (DisplayManager.PlayerScreenActivated)
            {
                // Show to Players appears only when a .rwfile counterpart of the icon exists in
                // the library.
                ContentItem playerItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath, ".rwfile"));
                if (playerItem != null)
                {
                    menu.AddDivider();
                    menu.SetCustomButton("Show to Players", new RightClickProperty("showcontenttoplayers", new ContentItem(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath, playerItem.Content, false)));
                }
            }

            // Of the locked menu's buttons, only opening in a window is handled here.
            menu.OnMenuClosed += RCMenuClosed;
            RightClickButton2.OnButtonPressed += ProcessRightClick;
            noteWindow.SubscribeToRightClick();
            return;
        }
        else
        {
            menu.SetCustomButton("Clear icon field", new RightClickProperty("ClearIconField"));
            if (!noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.Contains('|'))
            {
                menu.SetCustomButton("Open in window", new RightClickProperty("openimage"));
            }
            menu.AddDivider();
            menu.SetCustomButton("Set Frame Colour", new RightClickProperty("setmediafieldframecolour"));
            menu.SetCustomButton("Set Name Colour", new RightClickProperty("setmediafieldheadercolour"));
            menu.AddDivider();
            menu.SetCustomButton("Open content library", new RightClickProperty("noteopencontentlibrary"));
            menu.AddDivider();
            menu.SetCustomButton("Rename", new RightClickProperty("renamemediafield"));
            menu.AddDivider();
            if (DisplayManager.PlayerScreenActivated)
            {
                if (!noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.Contains('|'))
                {
                    ContentItem playerItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath, ".rwfile"));
                    if (playerItem != null)
                    {
                        menu.AddDivider();
                        menu.SetCustomButton("Show to Players", new RightClickProperty("showcontenttoplayers", new ContentItem(noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().NoteIcon.IconPath, playerItem.Content, false)));
                    }
                }

                // The shared field options are added only when the player screen is active.
                NoteRightClickFieldOptions.SetRightClickValues(menu, myMedia, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());
            }
            menu.OnMenuClosed += RCMenuClosed;

            RightClickButton2.OnButtonPressed += ProcessRightClick;
            noteWindow.SubscribeToRightClick();
        }
    }

    /// <summary>
    /// Detaches both menu handlers. Removing a handler that is not attached has no effect on a C#
    /// event.
    /// </summary>
    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
        noteWindow.RCMenuDestroyed();
    }

    /// <summary>
    /// Detaches the static event handlers so a destroyed widget receives no further button presses.
    /// </summary>
    void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
    }

    /// <summary>
    /// Dragging this field is blocked while locked, but dragging the whole note is not.
    /// </summary>
    public void CreateDraggableField()
    {
        if (noteWindow.Locked) { return; }
        UIUtilities.CreateDraggable(new ContentItem("", myMedia, false));
    }

    public void CreateDraggableNote()
    {
        UIUtilities.CreateDraggable(noteWindow.MyNoteContent);
    }
}
