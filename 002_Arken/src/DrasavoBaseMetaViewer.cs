/*
 * Shows one library content item (tile, map, note, audio or other file) as a clickable thumbnail
 * and keeps it in step with changes to that item's file. Initialize stores the ContentItem and
 * picks a texture by content type. It can add the file to the index, queues an aspect-ratio fit
 * for the next frame, and subscribes to file and playback events. From then on those events drive
 * the component: a delete or move destroys it, a rename drops its subscriptions and re-runs
 * Initialize on the renamed item, and playback events swap the play/stop sprite. Pointer handlers
 * build the right-click menu, run Activate on a double left click, toggle the type-icon overlay on
 * hover and start drags, and OnDestroy removes the static event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// class to hold information about an
// image/video/audio load

public class DrasavoBaseMetaViewer : MonoBehaviour, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler, IDragHandler
{
    public static event StringEvent OnFileSelected;

    /// <summary>
    /// Set by Initialize and read by almost every other method, so nothing here should run before
    /// Initialize has been called.
    /// </summary>
    ContentItem content;

    public RawImage myContentImg;   // Content for creation. Only used by Tiles

    /// <summary>
    /// Corner sprite that shows the tile category; SetContentTypeImg also writes the tooltip text
    /// of the TooltipTextObject on the same object.
    /// </summary>
    public UnityEngine.UI.Image contentTypeImg;
    /// <summary>
    /// Parent object of the corner icon; it may be left unassigned, and every use checks for null
    /// first.
    /// </summary>
    public GameObject contentTypeIcon;
    /// <summary>
    /// Only shown and updated for DrasavoAudioMeta content. Its current sprite doubles as the
    /// playing state that Activate and ActivateFromButton test.
    /// </summary>
    public DrasavoUIImage playStopBtn;

    /// <summary>
    /// When set, Activate hands the item to this callback instead of playing or opening it, so the
    /// viewer acts as a picker.
    /// </summary>
    System.Action<List<ContentItem>> fileSelectedAction;

    /// <summary>
    /// Guards the file and playback subscriptions so that a repeated Initialize does not add the
    /// handlers twice. TestFileRename clears it before it re-initializes.
    /// </summary>
    bool subscribed = false;

    /// <summary>
    /// sizeIncrease is a uniform scale factor. reindexingOption adds the file to DrasavoIndex when
    /// it is missing there. fileAction switches Activate into selection mode.
    /// </summary>
    public void Initialize(
        ContentItem c, // automatically determines if it's a video or image
        float sizeIncrease = 1f,
        bool reindexingOption = false,
        System.Action<List<ContentItem>> fileAction = null)
    {
        // Any failure is logged with the content and stack trace and then rethrown, so the caller
        // still sees the exception.
        try
        {
            // Stored first because RefreshUI, SetPlayButton and the subscribed handlers all read
            // this.content.
            this.content = c;

            // initialize based on the type
            this.fileSelectedAction = fileAction;

            UpdateSize(sizeIncrease);

            // Every content type gets its display name on the button label before any
            // type-specific setup runs.
            GetComponent<DrasavoTextImageButton>().Text = FilesManager.GetContentName(c.Content);
            if (contentTypeIcon != null)
            {
                // Hidden by default. Only the tile path turns it back on, and only when the tile
                // has variations.
                contentTypeIcon.SetActive(false);
            }

            // Listen for a UI refresh call (if our data changes externally, this will be called)
            c.As<DrasavoBaseMeta>().OnUIRefreshRequired += RefreshUI;

            // The branches are tested in order and the first match wins. Tiles and maps have their
            // own initializers, notes use their icon texture, and audio is split into songs and
            // SFX. Anything else gets a generic icon looked up by its type name.
            if (c.Content is DrasavoTileMeta)     // It's a Tile
            {
                InitializeDrasavoTileMeta(c);
            }
            else if (c.Content is DrasavoMapMeta) // It's a Map
            {
                InitializeDrasavoMapMeta(c);
            }
            else if (c.Content is DrasavoNoteUpgradeMeta)
            {
                myContentImg.texture = c.As<DrasavoNoteUpgradeMeta>().NoteIconTex;
                // Content hidden from view is drawn almost transparent (alpha 0.1) instead of in
                // the normal light UI colour. The same rule is repeated in the tile, map and
                // refresh paths.
                myContentImg.color = c.As<DrasavoBaseMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : UISettings.UILightColor;
            }
            else if (FilesManager.TypeNiceName(c.Content) == "Audio") // it's a song or an SFX
            {
                // An audio file counts as a song when its full path contains the song folder for
                // its own creator and pack. Every other audio file counts as a sound effect.
                if (c.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(FilesManager.GetContentCreator(c.Content), FilesManager.GetContentPack(c.Content))))
                {
                    // this is a song!
                    myContentImg.texture = TextureReference.instance.GetContentLibraryContentIcon("song");
                }
                else
                {
                    // this is an SFX!
                    myContentImg.texture = TextureReference.instance.GetContentLibraryContentIcon("sfx");
                }
            }
            else
            {
                myContentImg.texture = TextureReference.instance.GetContentLibraryContentIcon(FilesManager.TypeNiceName(c.Content));
            }

            // Has no effect unless the content is DrasavoAudioMeta.
            SetPlayButton();

            if (reindexingOption)
            {
                // The index lookup is keyed by full path, pack and creator, and only a miss leads
                // to AddFileToIndex.
                if (DrasavoIndex.FileInIndex(this.content.FullFilePath, FilesManager.GetContentPack(this.content.Content), FilesManager.GetContentCreator(this.content.Content)) == false)
                {
                    DrasavoIndex.AddFileToIndex(this.content.As<DrasavoBaseMeta>(), this.content.FullFilePath);
                }
            }

            // Check our ratio after frame load
            StartCoroutine(CorrectImageRatio());

            // The file-event handlers are only added once per subscription cycle. The audio
            // handlers are added only for audio content, though OnDestroy and TestFileRename
            // remove them unconditionally.
            if (subscribed == false)
            {
                FilesManager.OnFileDeleted += TestFileDelete;
                FilesManager.OnFileRenamed += TestFileRename;
                FilesManager.OnFileMoved += TestFileMoved;

                if (c.Content is DrasavoAudioMeta)
                {
                    MusicPlayer.OnPreviewSongChanged += SongChanged;
                    MusicPlayer.OnSongChangedEmpty += SetPlayButton;
                    OnceOffSFXPlay.OnTrackEnded += SetPlayButton;
                }

                subscribed = true;
            }
        }
        catch (Exception e)
        {
            Debug.Log("DrasavoBaseMetaViewer Initialize crash! Message:" + e.Message);
            Debug.Log("Trying to load meta file: " + c);
            Debug.Log("Stack trace: " + e.StackTrace);

            throw e;
        }
    }

    /// <summary>
    /// The scale is applied to all three axes, so transform.localScale.x can later be read back as
    /// the factor, as TestFileRename does.
    /// </summary>
    public void UpdateSize(float sizeIncrease)
    {
        // Modify this.Scale property to scale the snapped items by the input Float
        //    Y scale is modified for consistency, but ideally sized items would all be square (1)
        transform.localScale = Vector3.one * sizeIncrease;
    }

    /// <summary>
    /// A tile without a thumbnail gets the generic media sprite and returns early. That skips the
    /// default variant, the tint material and the overlay subscription. A tile with a thumbnail is
    /// given a default variant if it has none, then its variants, colour material and corner icon
    /// are set up.
    /// </summary>
    void InitializeDrasavoTileMeta(ContentItem c)
    {
        if (c.As<DrasavoTileMeta>().Thumbnail == null) // has no image
        {
            myContentImg.texture = TextureReference.instance.mediaFileSprite;

            // The corner icon needs Variations[0], so it is only shown when a variation exists.
            if (c.As<DrasavoTileMeta>().Variations is not null && c.As<DrasavoTileMeta>().Variations.Count > 0 && contentTypeIcon != null)
            {
                contentTypeIcon.SetActive(true);
                SetContentTypeImg(c.As<DrasavoTileMeta>().Variations[0]);
            }
            return;
        }

        // Later lines index Variations[0], so at least one variant is created here. Video tiles,
        // by category or by type, get a video preset and all others get a base preset.
        if (c.As<DrasavoTileMeta>().Variations.Count == 0)
        {
            if (c.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Video || c.As<DrasavoTileMeta>().Type == DrasavoTile.TileType.Video)
                c.As<DrasavoTileMeta>().AddVariant(new DrasavoTilePresetVideo(c.As<DrasavoTileMeta>()));
            else
                c.As<DrasavoTileMeta>().AddVariant(new DrasavoTilePresetBase(c.As<DrasavoTileMeta>()));
        }

        if (c.As<DrasavoTileMeta>().Thumbnail != null) // has an image
        {
            Texture2D img = c.As<DrasavoTileMeta>().Thumbnail.GetTexture();

            if (c.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
            {
                if (FilesManager.FileExistsRelative(((DrasavoTileMeta)c.Content).Variations[0].TilePath))
                {
                    DrasavoTileUpgrade drasavoTile = LoadedTiles.GetTileForPreset(((DrasavoTileMeta)c.Content).Variations[0]);

                    // It found the tile with no error
                    if (drasavoTile.AnimationContent[0] == null)
                    {
                        myContentImg.texture = TextureReference.instance.missingAssetSprite;
                    }
                    else
                    {
                        // The frame index treats _ghostTileFrame as a percentage of the animation.
                        // With 30 frames and a value of 50, FloorToInt(0.3 × 50) gives frame 15.
                        // With a value of 100 it gives 30, which the clamp pulls back to the last
                        // frame, 29.
                        myContentImg.texture =
                            drasavoTile.AnimationContent
                                [Mathf.Clamp(Mathf.FloorToInt((drasavoTile.AnimationContent.Count / 100f) * ((DrasavoTileMeta)c.Content).Variations[0].Animation._ghostTileFrame),
                                             0,
                                             drasavoTile.AnimationContent.Count - 1)]
                            .GetTexture();
                    }
                }
            }

            myContentImg.texture = img;
        }

        myContentImg.color = c.As<DrasavoBaseMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : UISettings.UILightColor;

        // Each variant's TilePath is rewritten to this item's FilePath when the two differ, which
        // keeps the presets pointing at the file being shown.
        foreach (DrasavoTilePresetBase p in c.As<DrasavoTileMeta>().Variations)
        {
            if(p.TilePath != c.FilePath)
            {
                p.SetTilePath(c.FilePath);
            }
        }

        if (contentTypeIcon != null)
        {
            contentTypeIcon.SetActive(true);
            SetContentTypeImg(c.As<DrasavoTileMeta>().Variations[0]);
        }

        // The material is instantiated per viewer, so setting _Tint and _HueColor here does not
        // change other viewers that load the same resource.
        myContentImg.material = (Material)Instantiate(Resources.Load("Materials/TileUIPreview"));
        var presetForColour = c.As<DrasavoTileMeta>().Variations[0];
        myContentImg.material.SetColor("_Tint", presetForColour.Tint);
        // Hue, saturation, brightness and opacity from the first variant are packed into the RGBA
        // channels of one colour for the shader.
        myContentImg.material.SetColor("_HueColor", new Color(presetForColour.Hue, presetForColour.Saturation, presetForColour.Brightness, presetForColour.Opacity));

        // The overlay is called once right away so the corner icon matches the current always-on
        // setting before any change event arrives.
        MapOptions.OnContentSelectionOverlayChanged += OverlayStateChanged;
        OverlayStateChanged();
    }

    /// <summary>
    /// Uses the map's own thumbnail when it has one and the Map content icon from Resources
    /// otherwise. The hue colour is set to mid grey (0.5, 0.5, 0.5, 1).
    /// </summary>
    void InitializeDrasavoMapMeta(ContentItem c)
    {
        if (c.As<DrasavoMapMeta>().Thumbnail != null)
        {
            myContentImg.texture = c.As<DrasavoMapMeta>().Thumbnail.GetTexture();
        }
        else
        {
            myContentImg.texture = Resources.Load("Textures/ContentIcons/Map") as Texture2D;
        }

        myContentImg.color = c.As<DrasavoBaseMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : UISettings.UILightColor;
        myContentImg.material.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, 1));
    }

    /// <summary>
    /// Raised through the meta's OnUIRefreshRequired. It reapplies the texture and hide tint for
    /// tile, map and note content, then queues another ratio fit. A tile without a thumbnail
    /// returns before that fit.
    /// </summary>
    void RefreshUI()
    {
        ContentItem con = this.content;

        Debug.Log("RefreshUI 2");

        if (con.Content is DrasavoTileMeta)
        {
            if (con.As<DrasavoTileMeta>().Thumbnail == null) // has no image
            {
                Debug.Log("No icon!: " + con);
                return;
            }

            myContentImg.texture = con.As<DrasavoTileMeta>().Thumbnail.GetTexture();
            myContentImg.color = con.As<DrasavoBaseMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : UISettings.UILightColor;

        }
        else if (con.Content is DrasavoMapMeta)
        {
            if (con.As<DrasavoMapMeta>().Thumbnail != null)
            {
                myContentImg.texture = con.As<DrasavoMapMeta>().Thumbnail.GetTexture();
            }
            else
            {
                myContentImg.texture = TextureReference.instance.mapSprite;
            }

            myContentImg.color = con.As<DrasavoBaseMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : UISettings.UILightColor;
        }
        else if (con.Content is DrasavoNoteUpgradeMeta)
        {
            myContentImg.texture = con.As<DrasavoNoteUpgradeMeta>().NoteIconTex;
            myContentImg.color = con.As<DrasavoBaseMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : UISettings.UILightColor;
        }

        StartCoroutine(CorrectImageRatio());
    }

    /// <summary>
    /// The one-frame wait lets the layout give the parent RectTransform its real size before
    /// SetCorrectImageRatio reads it.
    /// </summary>
    IEnumerator CorrectImageRatio()
    {
        yield return null; // waits 1 frame
        SetCorrectImageRatio();
    }


    /// <summary>
    /// Only runs when the image is stretched to its parent (anchorMax of (1, 1)). It then sets
    /// offsets that keep a 6-unit margin on the long side and letterbox the short side to the
    /// texture's aspect ratio.
    /// </summary>
    void SetCorrectImageRatio()
    {
        if (myContentImg.GetComponent<RectTransform>().anchorMax != new Vector2(1, 1)) // dont do it for big previews
        {
            return;
        }

        //alter image's width so that it reflects its aspect ratio
        if (myContentImg.texture == null)
        {
            // With no texture the image just fills the parent, less a 6-unit border.
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, 6);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -6);
            return;
        }
        float aspectRatio = (float)myContentImg.texture.width / myContentImg.texture.height;

        // Aspect ratios above 4 are capped at 4, which limits how thin a very wide image gets.
        if(aspectRatio > 4)
        {
            aspectRatio = 4;
        }

        // For a landscape texture of 200x100 (ratio 2) in a parent 100 wide: difference = 100 − 50
        // + 12 = 62. That gives a 6-unit side margin and 31 units top and bottom.
        if (aspectRatio >= 1)
        {
            float difference = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width -
                              (myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width / aspectRatio) +
                              12;

            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, difference / 2);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -difference / 2);
        }
        else
        {        float difference = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height -
                              (myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height * aspectRatio) +
                              12;
            // Portrait case: a 50x100 texture (ratio 0.5) in a parent 100 high gives difference =
            // 100 − 50 + 12 = 62. That gives 31 units at left and right and 6 at top and bottom.
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(difference / 2, 6);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-difference / 2, -6);
        }
       
    }

    /// <summary>
    /// Sets the corner sprite and tooltip from the preset's category. Categories not listed, such
    /// as Text, fall back to the Image sprite and tooltip.
    /// </summary>
    void SetContentTypeImg(DrasavoTilePresetBase preset)
    {
        //set sprite corner icon to be the type of tile we are looking at
        switch (preset.Category)
        {
            case DrasavoTileUpgrade.TileCategory.Image:
                this.contentTypeImg.sprite = SpriteReference.instance.contentSpriteImage;
                this.contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Image";
                break;

            case DrasavoTileUpgrade.TileCategory.Animated:
                this.contentTypeImg.sprite = SpriteReference.instance.contentSpriteAnimated;
                this.contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Animated";
                break;

            case DrasavoTileUpgrade.TileCategory.Video:
                this.contentTypeImg.sprite = SpriteReference.instance.contentSpriteVideo;
                this.contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Video";
                break;

            case DrasavoTileUpgrade.TileCategory.Group:
                this.contentTypeImg.sprite = SpriteReference.instance.contentSpriteGrouped;
                this.contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Grouped";
                break;

            default:
                this.contentTypeImg.sprite = SpriteReference.instance.contentSpriteImage;
                this.contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Image";
                break;
        }
    }

    /// <summary>
    /// Any change to the preview song re-evaluates the button, whichever item the event names.
    /// </summary>
    void SongChanged(ContentItem i)
    {
        SetPlayButton();
    }

    /// <summary>
    /// Shows the stop sprite while this item is the preview song, the current song or a playing
    /// one-off SFX, and the play sprite otherwise. Non-audio content is left untouched.
    /// </summary>
    void SetPlayButton()
    {
        if (content.Content is DrasavoAudioMeta)
        {
            playStopBtn.gameObject.SetActive(true);

            if (MusicPlayer.PreviewSong == content || MusicPlayer.CurrentSong == content)
            {
                playStopBtn.sprite = SpriteReference.instance.stopBtnSprite;
            }
            else if (OnceOffSFXPlay.TrackIsPlaying(content))
            {
                playStopBtn.sprite = SpriteReference.instance.stopBtnSprite;
            }
            else
            {
                playStopBtn.sprite = SpriteReference.instance.playBtnSprite;
            }
        }
    }

    /// <summary>
    /// Waits 0.1 s before updating the button so that playback started by
    /// ContentLinkManager.ProcessLink has time to register.
    /// </summary>
    IEnumerator SetPlayButtonDelay()
    {
        yield return new WaitForSeconds(0.1f);
        SetPlayButton();
    }

    public ContentItem Content
    {
        get { return content; }
    }

    /// <summary>
    /// Handler for FilesManager.OnFileDeleted. It compares the full path and destroys only the
    /// viewer showing that file.
    /// </summary>
    void TestFileDelete(string file)
    {
        if (file == content.FullFilePath)
        {
            // destroy the gameobject
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// A move away from this item's path also destroys the viewer, keyed on the source path only.
    /// </summary>
    void TestFileMoved(string from, string to)
    {
        if (from == content.FullFilePath)
        {
            // destroy the gameobject
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Removes the handlers and clears the flag so that Initialize can subscribe again. It then
    /// rebuilds the viewer from the content at the new path, at the current scale and with
    /// reindexing turned on.
    /// </summary>
    void TestFileRename(string fileOld, string fileNew)
    {
        if (content.FullFilePath == fileOld)
        {
            FilesManager.OnFileDeleted -= TestFileDelete;
            FilesManager.OnFileRenamed -= TestFileRename;
            FilesManager.OnFileMoved -= TestFileMoved;
            MusicPlayer.OnPreviewSongChanged -= SongChanged;
            MusicPlayer.OnSongChangedEmpty -= SetPlayButton;
            OnceOffSFXPlay.OnTrackEnded -= SetPlayButton;
            subscribed = false;

            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(fileNew, false), transform.localScale.x, true);
        }
    }

    /// <summary>
    /// Folder of the item with forward slashes and a trailing slash. For example,
    /// "Content/Pack/file.rwfile" becomes "Content/Pack/". It is used as the paste target.
    /// </summary>
    public string GetFolderPath
    {
        get
        {
            return Path.GetDirectoryName(content.FullFilePath).Replace('\\', '/') + "/";
        }
    }

    private void OnDestroy()
    {
        FilesManager.OnFileDeleted -= TestFileDelete;
        FilesManager.OnFileRenamed -= TestFileRename;
        FilesManager.OnFileMoved -= TestFileMoved;
        MusicPlayer.OnPreviewSongChanged -= SongChanged;
        MusicPlayer.OnSongChangedEmpty -= SetPlayButton;
        OnceOffSFXPlay.OnTrackEnded -= SetPlayButton;
        // Stops the pending ratio-fit and play-button coroutines so they don't run on a destroyed
        // object.
        StopAllCoroutines();
        // The meta is only cast when it is a DrasavoBaseMeta, so other content types skip this
        // unsubscribe.
        if (content.Content is DrasavoBaseMeta)
            (content.Content as DrasavoBaseMeta).OnUIRefreshRequired -= RefreshUI;
        MapOptions.OnContentSelectionOverlayChanged -= OverlayStateChanged;
        subscribed = false;
    }

    /// <summary>
    /// A right click builds the context menu and a double left click calls Activate. The menu's
    /// commands come back through RightClickButton2.OnButtonPressed, which is subscribed at the end
    /// of the right-click path.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 right = UIUtilities.RightClickMenu("Content options");

            // Content under the delete path only offers Restore; the early return skips every
            // other option.
            if (content.FullFilePath.StartsWith(FilePathLocation.deletePath))
            {
                right.SetCustomButton("Restore Content", new RightClickProperty("restore selected content"));
                right.AddDivider();
                return;
            }

            // The hide/unhide entry is only offered to admin users, and the label depends on the
            // current HideFromView value.
            if (AccountManager.AdminUser && content.Content is DrasavoBaseMeta)
            {
                if (content.As<DrasavoBaseMeta>().HideFromView == false)
                {
                    right.SetCustomButton("Hide from view (ADMIN)", new RightClickProperty("hideselectedfromviewing"));
                }
                else
                {
                    right.SetCustomButton("Unhide from view (ADMIN)", new RightClickProperty("unhideselectedfromviewing"));
                }
            }


            // tile-specific options
            if (content.Content is DrasavoTileMeta)
            {
                DrasavoTileMeta meta = content.As<DrasavoTileMeta>();

                // create a default tile variation if the meta has no variations
                if (meta.Variations.Count == 0)
                {
                    // Ensures a first variation exists, because the options below read
                    // Variations[0].
                    if (meta.TileCategory == DrasavoTileUpgrade.TileCategory.Video || meta.Type == DrasavoTile.TileType.Video)
                    {
                        meta.AddVariant(new DrasavoTilePresetVideo(meta));
                    }
                    else
                    {
                        meta.AddVariant(new DrasavoTilePresetBase(meta));
                    }
                }

                // if the map is initialized, add tile options
                if (MapManagerUpgrade.CurrentMap != null)
                {
                    // Selection options only make sense when a map is loaded.
                    right.SetCustomButton("Set as selected", new RightClickProperty("Set as selected", Content, null));
                    right.SetCustomButton("Add to selected", new RightClickProperty("Add to selected", Content, null));
                }

                right.AddDivider();

                // default options for this content
                if (Content.As<DrasavoTileMeta>().Variations[0].Category != DrasavoTileUpgrade.TileCategory.Group && Content.As<DrasavoTileMeta>().Variations[0].Category != DrasavoTileUpgrade.TileCategory.Video)
                {
                    // Names separated by '|' nest an entry under the parent entry added just
                    // before with a null property. The last flag argument marks the option
                    // matching the current default as checked.
                    right.SetCustomButton("Default placement", null);
                    right.SetCustomButton("Default placement|Object", new RightClickProperty("Set default placement: Object", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Object));
                    right.SetCustomButton("Default placement|Line", new RightClickProperty("Set default placement: Line", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Line));
                    right.SetCustomButton("Default placement|Tile", new RightClickProperty("Set default placement: Tile", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Tile));
                    right.SetCustomButton("Default placement|Token", new RightClickProperty("Set default placement: Token", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.ContentLink));

                    right.SetCustomButton("Default Values", null);

                    right.SetCustomButton("Default Values|Drop Shadow", null);
                    right.SetCustomButton("Default Values|Drop Shadow|On", new RightClickProperty("Set default drop shadow: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasDropShadow));
                    right.SetCustomButton("Default Values|Drop Shadow|Off", new RightClickProperty("Set default drop shadow: Off", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasDropShadow == false));

                    right.SetCustomButton("Default Values|Lighting", null);
                    right.SetCustomButton("Default Values|Lighting|On", new RightClickProperty("Set default lighting: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasLight));
                    right.SetCustomButton("Default Values|Lighting|Off", new RightClickProperty("Set default lighting: Off", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasLight == false));

                    right.SetCustomButton("Default Values|Light Blocking", null);
                    right.SetCustomButton("Default Values|Light Blocking|On", new RightClickProperty("Set default light blocking: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].Blocking.Light));
                    right.SetCustomButton("Default Values|Light Blocking|Off", new RightClickProperty("Set default light blocking: Off", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].Blocking.Light == false));

                    right.SetCustomButton("Default Values|Map Layer", null);
                    right.SetCustomButton("Default Values|Map Layer|Terrain", new RightClickProperty("Set default map layer: Terrain", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                    right.SetCustomButton("Default Values|Map Layer|Object", new RightClickProperty("Set default map layer: Object", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer == false));
                }
                else if(Content.As<DrasavoTileMeta>().Variations[0].Category == DrasavoTileUpgrade.TileCategory.Video)
                {
                    // Video presets only get map-layer and destroy-after-play defaults.
                    // DestroyAfterOnePlay is read through a cast to DrasavoTilePresetVideo.
                    right.SetCustomButton("Default Values", null);
                    right.SetCustomButton("Default Values|Map Layer", null);
                    right.SetCustomButton("Default Values|Map Layer|Terrain", new RightClickProperty("Set default map layer: Terrain", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                    right.SetCustomButton("Default Values|Map Layer|Object", new RightClickProperty("Set default map layer: Object", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer == false));
                    right.SetCustomButton("Default Values|Destroy After Play", null);
                    right.SetCustomButton("Default Values|Destroy After Play|True", new RightClickProperty("Set default destroy after play: true", null, null, true, ((DrasavoTilePresetVideo)Content.As<DrasavoTileMeta>().Variations[0]).DestroyAfterOnePlay));
                    right.SetCustomButton("Default Values|Destroy After Play|False", new RightClickProperty("Set default destroy after play: false", null, null, true, ((DrasavoTilePresetVideo)Content.As<DrasavoTileMeta>().Variations[0]).DestroyAfterOnePlay == false));
                }
                else
                {
                    // Reached for Group content, which gets a disabled entry explaining why
                    // placement can't be set.
                    right.SetNonInteractiveButton("Default placement", new RightClickProperty("", "Only Image and Animated content can have a non-object placement type"));
                }

                if (Content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    // Animated tiles add a thumbnail-frame option and destroy-after-play entries
                    // under Default Values. These read the animation's _destroyAfterOnePlay rather
                    // than the video preset field.
                    right.SetCustomButton("Default Values|Thumbnail frame", new RightClickProperty("Set default animation thumbnail frame", null, "Set the default thumbnail and ghost image of animated content"));
                    right.SetCustomButton("Default Values|Destroy After Play", null);
                    right.SetCustomButton("Default Values|Destroy After Play|True", new RightClickProperty("Set default destroy after play: true", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].Animation._destroyAfterOnePlay));
                    right.SetCustomButton("Default Values|Destroy After Play|False", new RightClickProperty("Set default destroy after play: false", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].Animation._destroyAfterOnePlay == false));
                }

                right.SetCustomButton("Sizing", null);
                right.SetCustomButton("Sizing|DPI", new RightClickProperty("Set default size: DPI"));
                right.SetCustomButton("Sizing|Multiplier", new RightClickProperty("Set default size: Multiplier"));
                right.SetCustomButton("Sizing|Horizontal Squares", new RightClickProperty("Set default size: Squares Horizontal"));
                right.AddDivider();

                // Group and Text tiles can't be opened in a standalone window.
                if (Content.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Group && Content.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Text)
                {
                    right.SetCustomButton("Open in window", new RightClickProperty("Open in window"));
                }

                // Showing to players needs the player screen to be active and excludes Video and
                // Group tiles.
                if (DisplayManager.PlayerScreenActivated && content.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Video && content.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Group)
                {
                    right.SetCustomButton("Show to players", new RightClickProperty("Show to players", content, null));
                    right.AddDivider();
                }
            }


            // Shared options for all base-meta content are added here, between the tile section
            // and the file actions.
            RightClickOptionsBaseMeta.RightClickOptions(right);


            // File management entries are only added when the content's creator is the empty
            // string.
            if (FilesManager.GetContentCreator(Content.Content) == "")
            {
                right.SetCustomButton("Rename", new RightClickProperty("rename", content));
                right.SetCustomButton("Duplicate", new RightClickProperty("duplicate", content));
                right.SetCustomButton("Delete", new RightClickProperty("deleteselected"));
                right.AddDivider();
                right.SetCustomButton("Copy", new RightClickProperty("copyfiles"));
                right.SetCustomButton("Cut", new RightClickProperty("cutfiles"));

                if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
                {
                    // Paste is only offered when the clipboard holds files. The target is a
                    // ContentItem built from this item's folder path.
                    right.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", GetFolderPath)));
                }
            }

            right.AddDivider();


            right.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", content, "Assign a hotkey to this content"));

            if (this.Content.Content is DrasavoTileMeta)
            {
                // The 'show to player' variants pass a content item whose path is "SHOW|" plus the
                // file path, in place of the item itself.
                right.SetCustomButton("Assign 'show to player' hotkey", new RightClickProperty("Assign Hotkey", new ContentItem("", "SHOW|" + content.FilePath), null));
            }

            right.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", content));

            if (this.Content.Content is DrasavoTileMeta)
            {
                right.SetCustomButton("Copy 'show to player' URI string", new RightClickProperty("Get URI", new ContentItem("", "SHOW|" + content.FilePath), null));
            }

            right.SetCustomButton("Show in browser", new RightClickProperty("Show in browser"));

            // Subscribed each time a menu opens. MenuClosed and ProcessRightClick both remove it,
            // so one menu does not leave a lasting listener.
            RightClickButton2.OnButtonPressed += ProcessRightClick;
            right.OnMenuClosed += MenuClosed;

            return;
        }

        else if (eventData.button == PointerEventData.InputButton.Left && InputManager.doubleLeftClicked)
        {
            Activate();
        }
    }

    void MenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    /// <summary>
    /// Handles "Open in window" and "Show in browser" here; any other command does nothing in this
    /// method. The handler removes itself after any press.
    /// </summary>
    void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "Open in window")
        {
            // Looks up the .rwfile with the same name by relative path. An alert is shown when no
            // such content is found.
            ContentItem con = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(this.content.FilePath, ".rwfile")); // note that this assumes that the file is in the current folder
                                                                                                                                               // since we are doing a relative filepath unless you have two files of the same name

            if (con == null)
            {
                PromptManager.AlertPrompt("The .rwfile file for this image doesn't appear to exist!\nHow incredibly puzzling!!");
                return;
            }

            // pull up a standalone viewer for this
            WindowManager.WindowObjectForName(WindowManager.OpenWindow("StandaloneImageWindow|" + con.FullFilePath, "image window").WindowName, "image window").GetComponent<StandaloneImageWindow>().Initialize(con);
        }

        else if (p.Command == "Show in browser")
        {
            OpenInFileBrowser.Open(content.FullFilePath);
        }

        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    /// <summary>
    /// In selection mode it passes this item to fileSelectedAction as a one-item list and tells the
    /// browser a selection was made. Otherwise it stops audio that is showing the stop sprite, or
    /// processes the item's link and refreshes the button after a delay.
    /// </summary>
    public void Activate()
    {
        if (fileSelectedAction != null)
        {
            fileSelectedAction(new List<ContentItem> { this.content });
            ContentLibraryFileBrowser.FileSelectionSelected();
        }
        else
        {
            if (playStopBtn.sprite == SpriteReference.instance.stopBtnSprite && Content.Content is DrasavoAudioMeta)
            {
                OnceOffSFXPlay.StopSFX(content);

                // The music player is only stopped when its current song has the same FilePath as
                // this item. The SFX stop is called regardless.
                if (MusicPlayer.CurrentSong != null && MusicPlayer.CurrentSong.FilePath == content.FilePath)
                {
                    MusicCommand.ExternalStop();
                }

                playStopBtn.sprite = SpriteReference.instance.playBtnSprite;
            }
            else
            {
                ContentLinkManager.ProcessLink(content.FilePath);
                StartCoroutine(SetPlayButtonDelay());
            }
        }
    }

    /// <summary>
    /// Same stop-or-play toggle as Activate, but without the selection-mode check, so the play
    /// button always plays or stops.
    /// </summary>
    public void ActivateFromButton()
    {
        if (playStopBtn.sprite == SpriteReference.instance.stopBtnSprite && Content.Content is DrasavoAudioMeta)
        {
            OnceOffSFXPlay.StopSFX(content);

            if (MusicPlayer.CurrentSong != null && MusicPlayer.CurrentSong.FilePath == content.FilePath)
            {
                MusicCommand.ExternalStop();
            }

            playStopBtn.sprite = SpriteReference.instance.playBtnSprite;
        }
        else
        {
            ContentLinkManager.ProcessLink(content.FilePath);
            StartCoroutine(SetPlayButtonDelay());
        }
    }

    void OverlayStateChanged()
    {
        ShowContentOverlays(MapOptions.contentSelectionOverlaysAlwaysOn);
    }

    /// <summary>
    /// Only tile content can show the corner type icon; for every other type it is kept hidden.
    /// </summary>
    void ShowContentOverlays(bool visible)
    {
        if (contentTypeIcon == null) return;

        if (content.Content is DrasavoTileMeta)
        {
            if (contentTypeIcon != null)
            {
                contentTypeIcon.SetActive(visible);
            }
        }
        else
        {
            contentTypeIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Flips the starred flag on the meta, mirrors it into the library and saves the file. The
    /// content is expected to be a DrasavoBaseMeta.
    /// </summary>
    public void ToggleStar()
    {
        DrasavoBaseMeta meta = content.Content as DrasavoBaseMeta;

        meta.SetStarred(!meta.Starred);
        DrasavoLibraryUpgrade.SetStarred(content, meta.Starred);
        FilesManager.SaveFile(content);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Resets the tint to the normal or hidden colour when the pointer leaves.
        if (content.Content is DrasavoBaseMeta)
        {
            myContentImg.color = content.As<DrasavoBaseMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : UISettings.UILightColor;
        }

        // When overlays are set to always on, hover does not hide or show them.
        if (!MapOptions.contentSelectionOverlaysAlwaysOn)
            ShowContentOverlays(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!MapOptions.contentSelectionOverlaysAlwaysOn)
            ShowContentOverlays(true);
    }


    /// <summary>
    /// If the object has a MultiSelectable, the no-argument CreateDraggable is used; otherwise a
    /// draggable is built for this item's content.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (GetComponent<MultiSelectable>())
        {
            UIUtilities.CreateDraggable();
        }
        else
        {
            UIUtilities.CreateDraggable(Content);
        }
    }

}
