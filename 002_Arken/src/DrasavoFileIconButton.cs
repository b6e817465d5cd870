/*
 * Displays one library content item as a thumbnail tile with a label and offers its context menu.
 * Initialize chooses the image by content kind: a tile meta uses its thumbnail, a preview material
 * tinted from its first variation and a category badge; a map uses its thumbnail or a fallback
 * texture; a note uses its icon texture. Hidden content is drawn at 10% alpha. One frame later a
 * coroutine fits the image insets to the texture's aspect ratio. The icon listens to FilesManager
 * delete and rename events, the meta's refresh event and the overlay setting, and OnDestroy
 * removes those handlers.
 */
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class DrasavoFileIconButton : MonoBehaviour, IDragHandler, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
{
    ContentItem content;
    public RawImage myContentImg;
    public Image contentTypeImg;
    public GameObject contentTypeIcon;
    public TextMeshProUGUI myText;

    public static event StringEvent OnFileSelected;

    public void Initialize(ContentItem c)
    {
        content = c;
        Texture tex = null;

        GetComponent<DrasavoTextImageButton>().Text = FilesManager.GetContentName(c.Content);
        contentTypeIcon.SetActive(false);

        if(c.Content is DrasavoBaseMeta baseMeta)
        {
            // Subscribed before the tile branch can return early, so the meta's refresh event
            // reaches RefreshUI even when Initialize stops there.
            baseMeta.OnUIRefreshRequired += RefreshUI;
        }

        if (c.Content is DrasavoTileMeta @tile)
        {
            // A tile without a thumbnail returns here, before the badge, material, overlay and
            // file-event subscriptions and the ratio coroutine are set up.
            if (tile.Thumbnail == null) { Debug.Log("No icon!: " + c); return; }

            if (tile.Variations.Count == 0)
            {
                // Guarantees that Variations[0] exists, since the badge, material and context menu
                // all read the first variation.
                tile.AddVariant(new DrasavoTilePresetBase(tile));
            }


            if (tile.Thumbnail != null)
            {
                tex = tile.Thumbnail.GetTexture();
                if (tile.TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    if (tile.Variations[0].Animation._ghostTileFrame != 0)
                    {
                        if (FilesManager.FileExistsRelative(((DrasavoTileMeta)c.Content).Variations[0].TilePath))
                        {
                            var attachedTile = LoadedTiles.GetTileForPreset(((DrasavoTileMeta)c.Content).Variations[0]);

                            // The ghost frame is scaled as a percentage of the frame count and
                            // clamped to a valid index: with 40 frames and ghost frame 50,
                            // floor(40 / 100 × 50) = 20; ghost frame 100 gives 40, which is
                            // clamped to 39.
                            myContentImg.texture = attachedTile.AnimationContent[Mathf.Clamp(Mathf.FloorToInt(((float)attachedTile.AnimationContent.Count / 100f) * ((DrasavoTileMeta)c.Content).Variations[0].Animation._ghostTileFrame) , 0, attachedTile.AnimationContent.Count - 1)].GetTexture();
                        }
                    }
                    else
                    {
                        myContentImg.texture = tex;
                    }
                }
                
                myContentImg.texture = tex;
            }

            // Hidden content keeps its colors but drops to 10% alpha; visible content is drawn
            // untinted.
            myContentImg.color = tile.HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;

            foreach (DrasavoTilePresetBase presetBase in tile.Variations)
            {
                // Every variation is pointed at this item's file path, so presets stored with
                // another path are rewritten whenever the icon is built.
                if(presetBase.TilePath != content.FilePath)
                    presetBase.SetTilePath(content.FilePath);
            }

            contentTypeIcon.SetActive(true);
            // The badge reflects only the first variation's category.
            SetContentTypeImg(tile.Variations[0]);

            // Instantiating gives this icon its own copy of the preview material, so the colors
            // set below change neither the shared asset from Resources nor other icons.
            myContentImg.material = Instantiate(Resources.Load("Materials/TileUIPreview") as Material);
            DrasavoTilePresetBase preset = tile.Variations[0];
            myContentImg.material.SetColor("_Tint", preset.Tint);
            // The four preset values are packed into one color for the shader: hue in red,
            // saturation in green, brightness in blue, opacity in alpha.
            myContentImg.material.SetColor("_HueColor", new Color(preset.Hue, preset.Saturation, preset.Brightness, preset.Opacity));

            MapOptions.OnContentSelectionOverlayChanged += OverlayStateChanged;
            // Called once directly so the badge matches the current overlay setting before any
            // change event fires.
            OverlayStateChanged();

        }
        else if (c.Content is DrasavoMapMeta map)
        {
            if (map.Thumbnail != null)
            {
                myContentImg.texture = map.Thumbnail.GetTexture();
            }
            else
            {
                // Maps without a thumbnail fall back to the map icon texture from Resources.
                myContentImg.texture = Resources.Load("Textures/ContentIcons/Map") as Texture2D;
            }

            myContentImg.color = map.HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;

            myContentImg.material.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, 1));
        }
        else if (c.Content is DrasavoNoteUpgradeMeta note)
        {
            myContentImg.texture = note.NoteIconTex;
            myContentImg.color = note.HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;
        }

        // The ratio fit is deferred by one frame; see CorrectImageRatio.
        StartCoroutine(CorrectImageRatio());

        FilesManager.OnFileDeleted += TestFileDelete;
        FilesManager.OnFileRenamed += TestFileRename;
    }

    /// <summary>
    /// Re-reads the thumbnail and hidden state when the meta raises its refresh event, then fits
    /// the ratio again; the badge and preview material are left unchanged.
    /// </summary>
    void RefreshUI()
    {
        var item = content;
        Debug.Log("RefreshUI 2");
        if (item.Content is DrasavoTileMeta tile)
        {
            if (tile.Thumbnail == null) { Debug.Log("No icon!: " + item); return; }

            myContentImg.texture = tile.Thumbnail.GetTexture();
            myContentImg.color = tile.HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;
        }
        else if (item.Content is DrasavoMapMeta drasavoMap)
        {
            if (drasavoMap.Thumbnail != null)
            {
                myContentImg.texture = drasavoMap.Thumbnail.GetTexture(); 
            }
            else
            {
                // Here a map without a thumbnail uses the map sprite held by TextureReference.
                myContentImg.texture = TextureReference.instance.mapSprite;
            }

            myContentImg.color = drasavoMap.HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;
        }
        else if (item.Content is DrasavoNoteUpgradeMeta note)
        {
            myContentImg.texture = note.NoteIconTex;
            myContentImg.color = note.HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;
        }

        StartCoroutine(CorrectImageRatio());
    }

    /// <summary>
    /// Yielding null resumes on the next frame, so SetCorrectImageRatio reads the parent rect as it
    /// stands then.
    /// </summary>
    IEnumerator CorrectImageRatio()
    {
        yield return null;
        SetCorrectImageRatio();
    }

    /// <summary>
    /// Fits the image inside its parent by setting RectTransform offsets: a 6-unit margin on one
    /// axis, and on the other axis padding sized to the texture's aspect ratio.
    /// </summary>
    void SetCorrectImageRatio()
    {
        if(myContentImg.texture == null)
        {
            // Without a texture the image fills the parent minus 6 units on each side.
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, 6);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -6);
            return;
        }
        float primaryRatio = (float)myContentImg.texture.width / myContentImg.texture.height;
        // Width-to-height ratios above 4 are capped, which limits the vertical inset that very
        // wide textures receive.
        if (primaryRatio > 4)
            primaryRatio = 4;

        if (primaryRatio < 1)
        {
            // Portrait case: the total horizontal inset is the parent height minus that height
            // times the ratio, plus 12, split between left and right. With height 100 and a 50×100
            // texture (ratio 0.5), 100 − 50 + 12 = 62, so 31 on each side.
            float leftright = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height - myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height * primaryRatio + 12;
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(leftright / 2, 6);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-leftright / 2, -6);
        }
        else
        {
            // Landscape case, square included: the total vertical inset is the parent width minus
            // width divided by ratio, plus 12, split top and bottom. With width 100 and a 200×100
            // texture (ratio 2), 100 − 50 + 12 = 62, so 31 each; a square texture gives 12, a
            // 6-unit margin all round.
            float topbottom = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width - myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width / primaryRatio + 12;
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, topbottom / 2);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -topbottom / 2);
        }
    }

    void SetContentTypeImg(DrasavoTilePresetBase preset)
    {
        // Animated, Video and Group get their own sprite and tooltip; any other category falls to
        // the default and is labelled Image.
        switch (preset.Category)
        {
            default:
                contentTypeImg.sprite = SpriteReference.instance.contentSpriteImage;
                contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Image";
                break;
            case DrasavoTileUpgrade.TileCategory.Animated:
                contentTypeImg.sprite = SpriteReference.instance.contentSpriteAnimated;
                contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Animated";
                break;
            case DrasavoTileUpgrade.TileCategory.Video:
                contentTypeImg.sprite = SpriteReference.instance.contentSpriteVideo;
                contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Video";
                break;
            case DrasavoTileUpgrade.TileCategory.Group:
                contentTypeImg.sprite = SpriteReference.instance.contentSpriteGrouped;
                contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Grouped";
                break;
        }
    }

    public ContentItem Content
    {
        get
        {
            return content;
        }
    }

    void TestFileDelete(string file)
    {
        // Matches on FullFilePath, the same path form GetFolderPath uses.
        if (file == content.FullFilePath) Destroy(gameObject);
    }

    void TestFileRename(string fileOld, string fileNew)
    {
        // Both handlers are removed first because Initialize subscribes them again for the new
        // content.
        if (content.FullFilePath == fileOld)
        {
            FilesManager.OnFileDeleted -= TestFileDelete;
            FilesManager.OnFileRenamed -= TestFileRename;
            // The item is looked up again for the new path, so the label, image and badge come
            // from the renamed content.
            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(fileNew));
        }
    }

    public string GetFolderPath
    {
        get
        {
            // Directory of the item's file, with forward slashes and a trailing slash; the context
            // menu uses it as the paste target.
            return Path.GetDirectoryName(content.FullFilePath).Replace('\\', '/') + "/";
        }
    }
    

    private void OnDestroy()
    {
        FilesManager.OnFileDeleted -= TestFileDelete;
        FilesManager.OnFileRenamed -= TestFileRename;
        StopAllCoroutines();

        // Removes the handler added in Initialize so the meta's refresh event no longer calls into
        // this icon.
        if (content.Content is DrasavoBaseMeta thisMeta)
        {
            thisMeta.OnUIRefreshRequired -= RefreshUI;
        }

        // Also runs for non-tile content, which never subscribed; removing a handler that is not
        // attached has no effect.
        MapOptions.OnContentSelectionOverlayChanged -= OverlayStateChanged;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // Right click fills a menu titled File options; each entry's label or checked state is
            // read from the content at that moment.
            RightClickMenu2 menu = UIUtilities.RightClickMenu("File options");

            // The hide toggle appears only for admin users and only for DrasavoBaseMeta content;
            // its label follows the current HideFromView value.
            if(AccountManager.AdminUser && content.Content is DrasavoBaseMeta baseMeta)
            {
                if (!content.As<DrasavoBaseMeta>().HideFromView)
                    menu.SetCustomButton("Hide from view (ADMIN)", new RightClickProperty("hideselectedfromviewing"));
                else
                    menu.SetCustomButton("Unhide from view (ADMIN)", new RightClickProperty("unhideselectedfromviewing"));
            }

            if (content.Content is DrasavoTileMeta)
            {
                var tile = content.As<DrasavoTileMeta>();
                if (tile.Variations.Count == 0)
                {
                    tile.AddVariant(new DrasavoTilePresetBase(tile));
                }

                // Selection entries are offered only while a map is open.
                if (MapManagerUpgrade.CurrentMap != null)
                {
                    menu.SetCustomButton("Set as selected", new RightClickProperty("Set as selected", Content));
                    menu.SetCustomButton("Add to selected", new RightClickProperty("Add to selected", Content));
                }
                menu.AddDivider();

                // Group and Video tiles skip the placement and most default-value entries: Video
                // gets only the map layer choice, Group only a non-interactive placement entry
                // explaining why. A pipe-separated name is listed below the parent entry named
                // before the pipe, which is added with a null property.
                if (Content.As<DrasavoTileMeta>().Variations[0].Category != DrasavoTileUpgrade.TileCategory.Group &&
                    Content.As<DrasavoTileMeta>().Variations[0].Category != DrasavoTileUpgrade.TileCategory.Video)
                {
                    menu.SetCustomButton("Default placement",null);
                    // Each option's last argument is true when it matches the first variation's
                    // current value, so one option per group is flagged; Token corresponds to the
                    // ContentLink placement type.
                    menu.SetCustomButton("Default placement|Object", new RightClickProperty("Set default placement: Object", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Object));
                    menu.SetCustomButton("Default placement|Line", new RightClickProperty("Set default placement: Line", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Line));
                    menu.SetCustomButton("Default placement|Tile", new RightClickProperty("Set default placement: Tile", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Tile));
                    menu.SetCustomButton("Default placement|Token", new RightClickProperty("Set default placement: Token", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.ContentLink));


                    menu.SetCustomButton("Default Values", null);
                    
                    menu.SetCustomButton("Default Values|Drop Shadow", null);
                    menu.SetCustomButton("Default Values|Drop Shadow|On", new RightClickProperty("Set default drop shadow: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasDropShadow));
                    menu.SetCustomButton("Default Values|Drop Shadow|Off", new RightClickProperty("Set default drop shadow: Off", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].HasDropShadow));

                    menu.SetCustomButton("Default Values|Lighting", null);
                    menu.SetCustomButton("Default Values|Lighting|On", new RightClickProperty("Set default lighting: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasLight));
                    menu.SetCustomButton("Default Values|Lighting|Off", new RightClickProperty("Set default lighting: Off", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].HasLight));

                    menu.SetCustomButton("Default Values|Light Blocking", null);
                    menu.SetCustomButton("Default Values|Light Blocking|On", new RightClickProperty("Set default light blocking: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].Blocking.Light));
                    menu.SetCustomButton("Default Values|Light Blocking|Off", new RightClickProperty("Set default light blocking: Off", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].Blocking.Light));

                    menu.SetCustomButton("Default Values|Map Layer", null);
                    menu.SetCustomButton("Default Values|Map Layer|Terrain", new RightClickProperty("Set default map layer: Terrain", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                    menu.SetCustomButton("Default Values|Map Layer|Object", new RightClickProperty("Set default map layer: Object", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                }
                else if (Content.As<DrasavoTileMeta>().Variations[0].Category == DrasavoTileUpgrade.TileCategory.Video)
                {
                    menu.SetCustomButton("Default Values", null);
                    menu.SetCustomButton("Default Values|Map Layer", null);
                    menu.SetCustomButton("Default Values|Map Layer|Terrain", new RightClickProperty("Set default map layer: Terrain", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                    menu.SetCustomButton("Default Values|Map Layer|Object", new RightClickProperty("Set default map layer: Object", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                }
                else
                {
                    menu.SetNonInteractiveButton("Default placement", new RightClickProperty("", "Only Image and Animated content can have a non-object placement type"));
                }

                if (Content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    menu.SetCustomButton("Default Values|Thumbnail frame", new RightClickProperty("Set default animation thumbnail frame", null, "Set the default thumbnail and ghost image of animated content", true));
                }
                menu.SetCustomButton("Sizing", null);
                menu.SetCustomButton("Sizing|DPI", new RightClickProperty("Set default size: DPI"));
                menu.SetCustomButton("Sizing|Multiplier", new RightClickProperty("Set default size: Multiplier"));
                menu.SetCustomButton("Sizing|Horizontal Squares", new RightClickProperty("Set default size: Squares Horizontal"));
                menu.AddDivider();

                // Show to players requires an active player screen and excludes Video and Group
                // tiles.
                if (DisplayManager.PlayerScreenActivated && content.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Video && content.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Group)
                {
                    menu.SetCustomButton("Show to players", new RightClickProperty("Show to players", content));
                    menu.AddDivider();
                }
            }

            // Options shared by all base metas are appended before the file actions.
            RightClickOptionsBaseMeta.RightClickOptions(menu);

            menu.SetCustomButton("Rename", new RightClickProperty("rename", content));
            menu.SetCustomButton("Duplicate", new RightClickProperty("duplicate", content));
            menu.SetCustomButton("Delete", new RightClickProperty("deleteselected"));
            menu.AddDivider();
            menu.SetCustomButton("Copy", new RightClickProperty("copyfiles"));
            menu.SetCustomButton("Cut", new RightClickProperty("cutfiles"));
            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {
                // Paste appears only when the clipboard holds files, and it targets a ContentItem
                // built for this icon's folder.
                menu.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", GetFolderPath, false)));
            }
            menu.AddDivider();
            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", content, "Assign a hotkey to this content"));

            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", content, null));
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            // A left double click passes the item's FilePath to ContentLinkManager.
            if ((InputManager.doubleLeftClicked))
                ContentLinkManager.ProcessLink(content.FilePath);
        }
    }

    void OverlayStateChanged() => ShowContentOverlays(MapOptions.contentSelectionOverlaysAlwaysOn);

    /// <summary>
    /// Only tile content shows the category badge; for anything else the badge stays hidden.
    /// </summary>
    void ShowContentOverlays(bool visible)
    {
        if (content.Content is DrasavoTileMeta)
        {
            if (contentTypeIcon != null)
                contentTypeIcon.SetActive(visible);
        }
        else
        {
            contentTypeIcon.SetActive(false);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        UIUtilities.CreateDraggable();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (content.Content is DrasavoBaseMeta bMeta)
        {
            // Leaving the icon resets the image color to the hidden or untinted state.
            myContentImg.color = bMeta.HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;
        }

        // When overlays are set to always on, hovering leaves the badge alone; otherwise the badge
        // is visible only while the pointer is over the icon.
        if (!MapOptions.contentSelectionOverlaysAlwaysOn)
            ShowContentOverlays(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!MapOptions.contentSelectionOverlaysAlwaysOn)
            ShowContentOverlays(true);
    }
}
