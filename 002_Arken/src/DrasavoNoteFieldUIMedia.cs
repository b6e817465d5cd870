/*
 * Displays one media entry (a still image, an animated image or a video) inside a note window and
 * edits its settings through a context menu. Initialize copies the name, colours and border
 * visibility from the media model and subscribes click handling. SetFieldContent then resolves the
 * content path through the library and starts a coroutine that loads either a texture or a video
 * one frame later. Once pixel dimensions are known, SetFieldSize fits the frame between minimum
 * and maximum sizes, applies the custom scale and flags animated content so Update cycles its
 * frames. Menu choices come back through the static RightClickButton2.OnButtonPressed event, which
 * is subscribed per menu and unsubscribed when the menu closes or the field is destroyed.
 */
using Crosstales.FB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine.EventSystems;

public class DrasavoNoteFieldUIMedia : DrasavoNoteFieldUIBase
{
    public DrasavoText fieldName;

    //this field
    public DrasavoImageButton myImageBorder;
    /// <summary>
    /// Shows still and animated image textures; SetFieldContent and ResetToDefault keep only one of
    /// this and the video player active.
    /// </summary>
    public RawImage myImg;
    public MediaPlayer myImgVideo;

    /// <summary>
    /// Placeholder texture shown by ResetToDefault when there is no usable content.
    /// </summary>
    public Texture2D defaultTex;

    /// <summary>
    /// Its position is reset whenever content is loaded or cleared.
    /// </summary>
    public ExpandMediaFieldHandle mediaDragHandle;

    /// <summary>
    /// Shown only while the media has a content path.
    /// </summary>
    public GameObject openInNewWindowBtn;


    /// <summary>
    /// Pixel size of the loaded image or video, -1 until a load finishes; SetFieldSize divides by
    /// these values.
    /// </summary>
    private int _mediaWidth = -1;
    private int _mediaHeight = -1;

    /// <summary>
    /// Index of the frame currently shown for an animated image, wrapped by the model's frame count
    /// in Update.
    /// </summary>
    private int _animatedFrameNo = 0;
    private bool _animated = false;

    private bool _video = false;
    /// <summary>
    /// Seconds accumulated since the last frame change of an animated image.
    /// </summary>
    private float _timeElapsed = 0f;

    /// <summary>
    /// Frame size at custom scale 1 (fitted media size plus 8 px), written by SetFieldSize and used
    /// by SetCustomFrameSize as the reference size.
    /// </summary>
    private float _mediaDefaultWidth = -1f;
    private float _mediaDefaultHeight = -1f;

    /// <summary>
    /// Model backing this view; every setter here writes through it so the note can be saved.
    /// </summary>
    private DrasavoNoteFieldMedia myMedia;

	/// <summary>
	/// Binds the view to its model, category and window; parentCategory and noteWindow are read by
	/// the menu, order and save paths, so they must be set before any of those run.
	/// </summary>
	public void Initialize(DrasavoNoteFieldMedia media, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myMedia = media;
        parentCategory = pCategory;
        noteWindow = window;

        fieldName.Text = media.Name;
        fieldName.color = media.HeadingColor;

        myImageBorder.SetDefaultColour(media.FrameColor);

        // The border is hidden by zero opacity rather than by deactivating it.
        myImageBorder.opacity = myMedia.ShowBorder ? 1 : 0;
        myImageBorder.RefreshButton();

        // Each click reader forwards pointer clicks to ProcessClick, which builds the context
        // menu.
        foreach (var reader in clickReaders)
            reader.MouseClickSubscribe(ProcessClick);

        myImg.raycastTarget = false;

        // The drag point is offered only while the window is unlocked.
        mainDragPoint.SetActive(!window.Locked);

        mediaDragHandle.ResetPosition();

        SetFieldContent();
        openInNewWindowBtn.SetActive(!string.IsNullOrEmpty(media.RelativeContentPath));

        Initialize(myMedia);
    }

    /// <summary>
    /// Cycles animated frames at most every 1/30 s; at 60 fps a frame advances on every second
    /// update. Because the timer is set back to zero rather than reduced by 1/30, leftover time is
    /// dropped.
    /// </summary>
    private void Update()
    {
        if (_animated)
        {
            // A frame count of zero would make the modulo below divide by zero, so animation is
            // switched off and the user is asked to reimport.
            if (myMedia.AnimatedImageFrameCount == 0)
            {
                _animated = false;
                PromptManager.TempPrompt("This image was imported mistakenly as an animated asset.\nPlease reimport the image", 0f);
                return;
            }

            _timeElapsed += Time.deltaTime;
            if (_timeElapsed >= 1f / 30f)
            {
                _timeElapsed = 0f;
                // With 12 frames, frame 11 wraps back to 0.
                _animatedFrameNo = (_animatedFrameNo + 1) % myMedia.AnimatedImageFrameCount;
                myImg.texture = myMedia.AnimatedImage(_animatedFrameNo).GetTexture();
            }
        }
    }

    public DrasavoNoteFieldMedia MyField => myMedia;

    /// <summary>
    /// An empty path, a path the library cannot resolve, or an entry with no loaded content all
    /// fall back to the placeholder; otherwise the tile category picks the video or the image
    /// branch.
    /// </summary>
    private void SetFieldContent()
    {
        Debug.Log("Setting field content");
        if (string.IsNullOrEmpty(myMedia.RelativeContentPath))
        {
            ResetToDefault();
            return;
        }

        var mediaObject = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(myMedia.RelativeContentPath);
        if (mediaObject == null)
        {
            ResetToDefault();
            return;
        }
        if (mediaObject.Content == null)
        {
            ResetToDefault();
            return;
        }

        //if video, set player, if image, set to image
        if (mediaObject.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Video)
        {
            _video = true;
            myImg.gameObject.SetActive(false);
            myImgVideo.gameObject.SetActive(true);
            // The coroutine loads one frame later and sizes the field only once the video reports
            // its dimensions.
            StartCoroutine(SetVideo());
        }
        else
        {
            myImg.gameObject.SetActive(true);
            myImgVideo.gameObject.SetActive(false);
            StartCoroutine(SetImage());
        }

        openInNewWindowBtn.SetActive(!string.IsNullOrEmpty(myMedia.RelativeContentPath));
    }

    /// <summary>
    /// Restores the placeholder inset 75 px on each side within a 256 by 256 border, and stops and
    /// closes any open video so the player does not keep running behind the placeholder.
    /// </summary>
    private void ResetToDefault()
    {
        myImg.texture = defaultTex;
        myImg.gameObject.SetActive(true);
        myImgVideo.gameObject.SetActive(false);

        myImg.rectTransform.offsetMin = new Vector2(75f, 75f);
        myImg.rectTransform.offsetMax = new Vector2(-75f, -75f);

        myImageBorder.targetGraphic.rectTransform.sizeDelta = new Vector2(256f, 256f);

        if (myImgVideo.Control != null)
        {
            myImgVideo.Control.Stop();
            myImgVideo.CloseVideo();
        }

        // The layout rebuild is deferred one frame so the new sizes are picked up.
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);

        openInNewWindowBtn.SetActive(false);
        mediaDragHandle.ResetPosition();
    }

    /// <summary>
    /// Waits one frame before reading the model's image; with no image it exits and leaves the
    /// current texture in place. Dimensions are read from the assigned texture.
    /// </summary>
    private IEnumerator SetImage()
    {
        yield return null;

        if (myMedia.FullImage == null)
            yield break;

        myImg.texture = myMedia.FullImage.GetTexture();
        _mediaWidth = myImg.mainTexture.width;
        _mediaHeight = myImg.mainTexture.height;

        SetFieldSize();

        mediaDragHandle.ResetPosition();

        yield break;
    }

    /// <summary>
    /// Loads the video, opens it with autoplay on, then polls every frame until buffering ends,
    /// playback starts and a nonzero width is reported, because dimensions are only available once
    /// decoding is under way.
    /// </summary>
    private IEnumerator SetVideo()
    {
        Debug.Log("Setting video");

        yield return null;

        if (myMedia.FullVideo == null)
            yield break;

        var vid = myMedia.FullVideo;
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

        _mediaWidth = myImgVideo.Info.GetVideoWidth();
        _mediaHeight = myImgVideo.Info.GetVideoHeight();

        SetFieldSize();

        mediaDragHandle.ResetPosition();

        // The model's video is released only after the player has opened it and its size is known.
        vid.DeleteVideo();

        // Waits one more frame and then pauses, leaving the player stopped on an early frame
        // instead of playing on.
        yield return null;
        myImgVideo.Pause();

        yield break;
    }

    /// <summary>
    /// Fits the media into the note: landscape media (aspect above 1) has its width clamped to 250
    /// up to half the parent's width, and everything else has its height clamped to 250 to 650.
    /// Example: 1920x1080 in an 800 px parent gives a max of 400, a scale of 400/1920 ≈ 0.208 and a
    /// default size of 408x233. A 100x100 image is scaled up by 2.5 to reach 250.
    /// </summary>
    public void SetFieldSize()
    {
        //scale down if too big
        float aspectRatio = (float)_mediaWidth / _mediaHeight;
        float maxFieldWidth = ((RectTransform)transform.parent).rect.width / 2;
        float maxFieldHeight = 650f; //the default max value in the slider property (650 allows for a stretched 1:1 ratio image, vertically)
        float minFieldWidth = 250f;
        float minFieldHeight = 250f;
        float targetScale;

        if (aspectRatio > 1f)
            targetScale = Mathf.Clamp(_mediaWidth, minFieldWidth, maxFieldWidth) / _mediaWidth;
        else
            targetScale = Mathf.Clamp(_mediaHeight, minFieldHeight, maxFieldHeight) / _mediaHeight;

        // The image sits 6 px inside the border, which is 8 px larger than the fitted media.
        myImg.rectTransform.offsetMin = new Vector2(6f, 6f);
        myImg.rectTransform.offsetMax = new Vector2(-6f, -6f);

        _mediaDefaultWidth = _mediaWidth * targetScale + 8f;
        _mediaDefaultHeight = _mediaHeight * targetScale + 8f;

        // Keeps the displayed width at least 250 px: with a fitted width of 400 and a custom scale
        // of 0.5, 200 is below 250, so the scale becomes 0.5 × 1.25 = 0.625, giving exactly 250.
        float imgScale = myMedia.CustomScale * targetScale * _mediaWidth;
        if (imgScale < minFieldWidth)
        {
            myMedia.SetCustomScale(myMedia.CustomScale * (minFieldWidth / imgScale));
        }

        //border
        myImageBorder.targetGraphic.rectTransform.sizeDelta = new Vector2(_mediaWidth * targetScale + 8f, _mediaHeight * targetScale + 8f) * myMedia.CustomScale;

        myImg.color = Color.white;

        // Marks the field as animated when the library entry's category is Animated, whether the
        // entry holds a DrasavoTileMeta or a DrasavoTileUpgrade; this method never clears the
        // flag.
        if (!string.IsNullOrEmpty(myMedia.RelativeContentPath))
        {
            var targetMedia = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(myMedia.RelativeContentPath);

            if (targetMedia.Content is DrasavoTileMeta)
            {
                if (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(myMedia.RelativeContentPath).As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
                    _animated = true;
            }
            else if (targetMedia.Content is DrasavoTileUpgrade 
                && DrasavoLibraryUpgrade.GetContentForRelativeFilePath(myMedia.RelativeContentPath).As<DrasavoTileUpgrade>().Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                _animated = true;
            }
        }

        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    /// <summary>
    /// Sets the custom scale from the drag point's distance relative to the default frame's
    /// diagonal. Example: a default of 408x233 has a diagonal of about 469.8, so a drag to (612,
    /// 350), about 705 away, gives a scale of about 1.5. SetFieldSize may then raise it to the
    /// minimum width.
    /// </summary>
    public void SetCustomFrameSize(Vector2 dragPosition)
    {
        myMedia.SetCustomScale(dragPosition.magnitude / new Vector2(_mediaDefaultWidth, _mediaDefaultHeight).magnitude);
        SetFieldSize();
    }

    public void PlayVideo()
    {
        myImgVideo.Play();
    }

    /// <summary>
    /// Rewinds to the start so the next Play begins from the first frame.
    /// </summary>
    public void StopVideo()
    {
        myImgVideo.Stop();
        myImgVideo.Control.Seek(0);
    }



    /// <summary>
    /// Position of this field within its parent category's field list.
    /// </summary>
    public override int Order => parentCategory.GetFields.GetOrderForEntry(myMedia);

    /// <summary>
    /// Handles commands from the menus built in ProcessClick; commands not listed in the switch,
    /// such as showcontenttoplayers, are ignored here.
    /// </summary>
    private void ProcessRightClick(RightClickProperty value)
    {
        // Every context action except opening in a window is ignored while the note window is
        // locked.
        if (noteWindow.Locked && value.Command != "openimage") return;

        switch (value.Command)
        {
            case "ClearMediaField":
                // A ContentItem with a null path is treated by SetImageDirectly as clearing the
                // field.
                SetImageDirectly(new ContentItem(null, null, false));
                break;
            case "noteopencontentlibrary":
                OpenContentLibrary();
                break;
            case "openimage":
                OpenImageWindow();
                break;
            case "remove note field":
                // Destroying the object runs OnDestroy, which removes the event subscriptions.
                Destroy(gameObject);
                break;
            case "setmediafieldframecolour":
                // The undo point is recorded before the prompt opens; the chosen colour arrives
                // later through the SetBGColour callback.
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetBGColour, MyField.FrameColor, NoteDefaultValues._mediaFrameDefaultColor);
                break;
            case "setmediafieldheadercolour":
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetHeadingColour, MyField.HeadingColor, NoteDefaultValues._textFieldHeadingDefaultColor);
                break;
            case "showborderon":
                noteWindow.TriggerUndoPoint();
                SetShowBorder(true);
                break;
            case "showborderoff":
                noteWindow.TriggerUndoPoint();
                SetShowBorder(false);
                break;
            case "renamemediafield":
                PromptManager.InputPrompt("Set a new name for this text field", Rename, myMedia.Name);
                break;
            case "pastenotefieldhere":

                noteWindow.TriggerUndoPoint();

                // Inserts the pasted field directly after this one.
                parentCategory.AddNoteField(value.Data.Content as DrasavoNoteField, parentCategory.OrderForNoteField(myMedia) + 1);
                noteWindow.RefreshWindow();
                break;
            case "setnoteicon":
                noteWindow.TriggerUndoPoint();
                // The icon is written both to the note's .rwmeta file, saved through FilesManager,
                // and to the loaded note, which is then saved and redrawn.
                var nMeta = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(noteWindow.MyNoteContent.FullFilePath, ".rwmeta"), false);
                nMeta.As<DrasavoNoteUpgradeMeta>().SetIcon(myMedia.RelativeContentPath);
                FilesManager.SaveFile(nMeta);

                noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().SetIcon(myMedia.RelativeContentPath);
                noteWindow.SaveNote();
                noteWindow.RefreshWindow();
                break;
            case "pastenotefieldproperties":

                noteWindow.TriggerUndoPoint();

                // Initialize is run again after copying so the name, colours, border and content
                // reflect the pasted properties.
                myMedia.CopyProperties(value.Data.As<DrasavoNoteFieldMedia>());
                    
                Initialize(myMedia, parentCategory, NoteWindow);

                noteWindow.SaveNote();

                break;
        }
    }

    /// <summary>
    /// Prompt callbacks can arrive after the field's object has been destroyed, when Unity's
    /// overloaded comparison makes this equal null. A null name is ignored.
    /// </summary>
    private void Rename(string newName)
    {
        if (this == null) return;
        if (newName == null) return;
        myMedia.SetName(newName);
        fieldName.Text = newName;
        Save();
    }

    private void SetBGColour(Color c)
    {
        if (this == null) return;
        myImageBorder.SetDefaultColour(c);
        myImageBorder.RefreshButton();
        myMedia.SetFrameColor(c);
    }

    private void SetHeadingColour(Color c)
    {
        if (this == null) return;
        fieldName.color = c;
        myMedia.SetHeadingColor(c);
    }

    private void SetShowBorder(bool val)
    {
        Debug.Log("Setting show border: " + val);
        if (this == null) return;
        myMedia.SetShowBorder(val);
        myImageBorder.GetComponent<DrasavoImageButton>().opacity = myMedia.ShowBorder ? 1 : 0;
        myImageBorder.RefreshButton();
    }

    /// <summary>
    /// Offers a scale from 0.5 to 5; SetCustomScale only stores the value on the model, and the
    /// frame is resized when SetFieldSize next runs.
    /// </summary>
    public void StartSetCustomScale()
    {
        PromptManager.SliderPromptBorderless("Set scale", SetCustomScale, .5f, 5f, myMedia.CustomScale, 1f, false);
    }

    public void SetCustomScale(float setScale)
    {
        myMedia.SetCustomScale(setScale);
    }

    public void Save()
    {
        noteWindow.SaveNote();
    }

    /// <summary>
    /// Offers three media sources; ProcessAddNewImage handles the choice and removes itself, and
    /// RCMenuClosed also removes it if the menu closes without a choice.
    /// </summary>
    public void SelectImage()
    {
        if (noteWindow.Locked) return;
        var menu = UIUtilities.RightClickMenu("Note field options");
        menu.SetCustomButton("From Content Library", new RightClickProperty("image from content library"));
        menu.SetCustomButton("From File Import", new RightClickProperty("image from import"));
        menu.SetCustomButton("From Search (click + drag)", new RightClickProperty("image from search"));
        menu.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessAddNewImage;
    }

    private void ProcessAddNewImage(RightClickProperty p)
    {
        if (noteWindow.Locked) return;
        if (p.Command == "image from content library")
        {
            OpenContentLibrary();
        }
        else if (p.Command == "image from import")
        {
            // Image and video extensions accepted by the file browser.
            ExtensionFilter videoFilter = new ExtensionFilter("Media", "jpg", "jpeg", "png", "webp", "mp4", "mv4", "webm", "gif");
            FilesManager.OpenSingleFileBrowser(ConfirmFileImport, "Select media file", Application.dataPath, new[] { videoFilter });
        }
        else if (p.Command == "image from search")
        {
            TaskbarSearch.instance.SelectSearchBar("visual");
        }

        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
    }

    /// <summary>
    /// Runs through ThreadDispatcher and ignores a null or empty selection, or one whose first path
    /// has no dot. Each file is imported into a Quick Import folder named after the note (passed
    /// through AllowableFilenameString), with a ContentItem pairing the note's path and this field.
    /// </summary>
    private void ConfirmFileImport(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (files == null) return;
            if (files.Length == 0) return;
            if (files[0].IndexOf('.') == -1) return;

            List<FileImporter.FileImport> filesForImport = new List<FileImporter.FileImport>();

            ContentItem note = new ContentItem(noteWindow.MyNoteContent.FullFilePath, this, false);

            foreach (var file in files)
            {
                FileImporter.FileImport fileImp = new FileImporter.FileImport(file, Path.GetDirectoryName(file).Replace('\\', '/'), 
                                                                note, FilePathLocation.ReturnEncyclopediaMediaPath() +
                                                                "Quick Import/" + Utilities.AllowableFilenameString(NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().Name) + "/", false);
                filesForImport.Add(fileImp);
            }

            FileImporter.instance.ImportContent(filesForImport);
        });
    }

    /// <summary>
    /// Limits the library selection to DrasavoTileMeta entries under the visual filter and routes
    /// the result to the list overload of SetImageDirectly.
    /// </summary>
    private void OpenContentLibrary()
    {
        string message = "Select a single file for media field";
        bool canTrimUp = true;
        Action<List<ContentItem>> callback = SetImageDirectly;
        List<Type> validTypes = new List<Type>();
        validTypes.Add(typeof(DrasavoTileMeta));
        ContentLibraryFileBrowser.PrepareFileSelectionAction(message, canTrimUp, callback, validTypes, "visual");
        WindowManager.OpenWindow("Content Library", "content library");
    }

    /// <summary>
    /// Any selection other than exactly one item is ignored.
    /// </summary>
    private void SetImageDirectly(List<ContentItem> content)
    {
        if (content.Count != 1) return;
        SetImageDirectly(content[0]);
    }

    public void SetImageDirectly(DrasavoNoteUpgrade note)
    {
        if (noteWindow.Locked)
            return;
        SetImageDirectly(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(note.NoteIcon.IconPath));
    }

    /// <summary>
    /// Null content counts as an empty path, which clears the field. Content that is not loaded is
    /// read from disk by its full path; the Group category is rejected only when content was
    /// already loaded. Otherwise the order is: undo point, model update, view reload, save.
    /// </summary>
    public void SetImageDirectly(ContentItem content)
    {
        if (noteWindow == null)
            return;

        if (noteWindow.Locked)
        {
            return;
        }

        if (myMedia == null)
        {
            return;
        }

        if (content == null)
        {
            content = new ContentItem("", null, false);
        }

        if (string.IsNullOrEmpty(content.FilePath))
        {
            noteWindow.TriggerUndoPoint();

            myMedia.SetContent(null);
            SetFieldContent();
            noteWindow.SaveNote();
            _animated = false;
            _video = false;
            return;
        }

        if (content.Content == null)
        {
            Debug.Log("Content is null");

            //May be unloaded! Can we load the content from here?
            content = new ContentItem(content.FullFilePath, FilesManager.LoadFile(content.FullFilePath, false), false);
        }
        else
        {
            if (content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Group)
            {
                PromptManager.TempPrompt("Group assets can not be set in this field", 1.25f);
                return;
            }
        }

        noteWindow.TriggerUndoPoint();

        myMedia.SetContent(content.FilePath);
        SetFieldContent();
        noteWindow.SaveNote();
        // The flags are set directly so an animated entry starts cycling on the next Update,
        // before the load coroutine has sized the field.
        _animated = content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated;
        _video = content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Video;
    }

    void UpdateAnimation()
    {

    }

    /// <summary>
    /// Opens the .rwfile that sits beside the media; the window name includes the file's full path.
    /// </summary>
    public void OpenImageWindow()
    {
        var imgContent = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(myMedia.RelativeContentPath, ".rwfile"));
        if (imgContent == null)
        {
            PromptManager.AlertPrompt("The .rwfile file for this image doesn't appear to exist!\nHow incredibly puzzling!!");
            return;
        }
        var imgWindow = WindowManager.OpenWindow("StandaloneImageWindow|" + imgContent.FullFilePath, "image window");
        var imgWindowObject = WindowManager.WindowObjectForName(imgWindow.WindowName, "image window").GetComponent<StandaloneImageWindow>();
        imgWindowObject.Initialize(imgContent);
    }

    /// <summary>
    /// While the window is locked and content is present, only opening in a window and, with the
    /// player screen active, showing it to players are offered; otherwise the full editing menu is
    /// built. Subscribing ProcessRightClick is undone by RCMenuClosed, which also tells the window
    /// the menu is gone.
    /// </summary>
    public void ProcessClick(PointerEventData eventData)
    {
        var menu = UIUtilities.RightClickMenu("Note field options");

        if (noteWindow.Locked && !string.IsNullOrEmpty(myMedia.RelativeContentPath))
        {
            menu.SetCustomButton("Open in window", new RightClickProperty("openimage"));

            if (DisplayManager.PlayerScreenActivated)
            {
                menu.AddDivider();
                menu.SetCustomButton("Show to Players", new RightClickProperty("showcontenttoplayers", 
                    DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(myMedia.RelativeContentPath, ".rwfile")), (string)null));
            }
        }
        else
        {
            menu.SetCustomButton("Clear media field", new RightClickProperty("ClearMediaField", (string)null));
            menu.SetCustomButton("Set as note icon", new RightClickProperty("setnoteicon", (string)null));

            if (!string.IsNullOrEmpty(myMedia.RelativeContentPath))
            {
                menu.SetCustomButton("Open in window", new RightClickProperty("openimage"));
            }

            menu.AddDivider();

            menu.SetCustomButton("Set Frame Colour", new RightClickProperty("setmediafieldframecolour", (string)null));
            menu.SetCustomButton("Set Name Colour", new RightClickProperty("setmediafieldheadercolour", (string)null));

            menu.SetCustomButton("Show border");

            menu.SetCustomButton("Show border|Yes", new RightClickProperty("showborderon", (string)null));
            menu.SetCustomButton("Show border|No", new RightClickProperty("showborderoff", (string)null));

            menu.AddDivider();

            menu.SetCustomButton("Open content library", new RightClickProperty("noteopencontentlibrary", (string)null));

            menu.AddDivider();

            menu.SetCustomButton("Rename", new RightClickProperty("renamemediafield", (string)null));

            menu.AddDivider();

            if (DisplayManager.PlayerScreenActivated && !string.IsNullOrEmpty(myMedia.RelativeContentPath))
            {
                menu.AddDivider();
                menu.SetCustomButton("Show to Players", new RightClickProperty("showcontenttoplayers", 
                    DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(myMedia.RelativeContentPath, ".rwfile")), (string)null));
            }

            NoteRightClickFieldOptions.SetRightClickValues(menu, myMedia, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());
        }

        menu.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
        noteWindow.RCMenuDestroyed();
    }


    /// <summary>
    /// Removes both handlers from the static event so it does not keep calling into a destroyed
    /// field.
    /// </summary>
    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
    }

    /// <summary>
    /// Drags the field model itself, wrapped with an empty path.
    /// </summary>
    public void CreateDraggable()
    {
        if (noteWindow.Locked) return;
        UIUtilities.CreateDraggable(new ContentItem("", myMedia, false));
    }

    /// <summary>
    /// Drags the media's .rwmeta path, and only when content is set.
    /// </summary>
    public void CreateMediaDraggable()
    {
        if (!string.IsNullOrEmpty(myMedia.RelativeContentPath))
            UIUtilities.CreateDraggable(Utilities.ReplaceExtension(myMedia.RelativeContentPath, ".rwmeta"));
    }
}
