/*
 * Shows one tile-meta content item as a selectable button in the content selection list. The
 * button has a label (with the search match bolded and underlined), a thumbnail inset to keep its
 * aspect ratio, a tinted preview material, a content-type icon and a large hover image. Initialize
 * prepares the meta by adding a default variation if none exists and syncing tile paths, saving
 * where needed. It then fills the visuals and subscribes to selection, overlay, rename, refresh
 * and delayed-hover events. A left click turns the first variation into a placement preset and
 * adds, toggles or replaces it in SelectedContentManager. A right click builds a nested options
 * menu from that variation's current defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// One button in the content selection list, representing a single DrasavoTileMeta asset. It keeps
/// its selected state, thumbnail, hover preview and overlays in sync through static events it
/// subscribes to in Initialize and unsubscribes from in OnDestroy.
/// </summary>
public class CartographerContentSelectionButton : MonoBehaviour, IPointerClickHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Small thumbnail. Its texture is also the source for the large hover image and for the
    /// aspect-ratio layout.
    /// </summary>
    public RawImage myImg;
    public ContentItem myContent;
    public DrasavoText myText;
    public Image contentTypeImg;
    /// <summary>
    /// Hover preview. It only receives a texture that is not the warning sprite, and ShowLargeImage
    /// keeps it hidden while it has none.
    /// </summary>
    public DrasavoUIRawImage largeImage;
    public GameObject hoverImageObj;
    /// <summary>
    /// Raises the start and end events that show and hide hoverImageObj.
    /// </summary>
    public DelayedHoverEffect delayedHover;

    /// <summary>
    /// Search text from the last Initialize, reused when FileRenamed rebuilds the button for the
    /// new path.
    /// </summary>
    string highlight;

    /// <summary>
    /// Overlay icons toggled by ShowContentOverlays. Either may be left unassigned, which the null
    /// checks there allow.
    /// </summary>
    public GameObject contentTypeIcon;
    public GameObject placementTypeIcon;

    /// <summary>
    /// Returns early and subscribes to nothing when the content is null or not a DrasavoTileMeta,
    /// so every other method assumes Initialize got past these checks. Calling it again, as
    /// FileRenamed does, adds the event handlers again.
    /// </summary>
    public void Initialize(ContentItem item, string highlightedText)
    {
        myContent = item;
        // myContent is stored before the checks, so the Content property returns the item even
        // when Initialize stops early.
        if (myContent.Content == null)
            return;

        if (!(myContent.Content is DrasavoTileMeta))
            return;
        
        highlight = highlightedText;

        string showText;
        if (MapOptions.contentFilenamesVisible)
        {
            showText = myContent.As<DrasavoTileMeta>().Name.Trim();

            // TEST FOR HIGHLIGHT
            if (!string.IsNullOrEmpty(highlightedText))
            {
                // The match is case-insensitive and only the first occurrence is marked.
                int index = showText.ToLower().IndexOf(highlightedText.ToLower());
                if (index != -1)
                {
                    // The closing tags go in first so that index still marks the match start for
                    // the opening tags. Example: name "Stone Wall" and search "wall" give index 6;
                    // inserting at 10 and then at 6 yields "Stone <b><u>Wall</u></b>".
                    showText = showText.Insert(index + highlightedText.Length, "</u></b>");
                    showText = showText.Insert(index, "<b><u>");
                }
            }
        }
        else
        {
            // With filenames hidden the label stays empty and the name is shown as a tooltip
            // instead.
            showText = "";
        }

        myText.Text = showText;

        if (!MapOptions.contentFilenamesVisible)
        {
            gameObject.AddComponent<TooltipTextObject>().SetHighlightText(myContent.As<DrasavoTileMeta>().Name);
        }

        // Guarantees at least one variation, since the rest of Initialize and every later method
        // reads Variations[0]. The new default variant is saved at once.
        if(myContent.As<DrasavoTileMeta>().Variations.Count == 0)
        {
            myContent.As<DrasavoTileMeta>().AddVariant(new DrasavoTilePresetBase(myContent.As<DrasavoTileMeta>()));
            FilesManager.SaveFile(myContent);
        }

        // Each variation's tile path is forced to this item's file path. The rewritten paths are
        // saved only when GetContentPack returns null or empty for this content, so content from a
        // pack is changed in memory but not written back.
        bool saveChanges = false;
        foreach(var variant in myContent.As<DrasavoTileMeta>().Variations)
        {
            if (variant.TilePath != myContent.FilePath)
            {
                variant.SetTilePath(myContent.FilePath);
                saveChanges = true;
            }
        }

        // Save the changes if any were made
        if (saveChanges && string.IsNullOrEmpty(FilesManager.GetContentPack(myContent.Content)))
            FilesManager.SaveFile(myContent);

        // The thumbnail must be assigned before CorrectImageRatio runs, because the ratio is read
        // from myImg.texture.
        SetContentImage();

        SetContentTypeImg(myContent.As<DrasavoTileMeta>().Variations[0]);

        StartCoroutine(CorrectImageRatio());

        SetCorrectImageColour();

        StartCoroutine(SetHoverText());

        // Subscriptions come after the button already shows the current data. OnDestroy removes
        // these handlers again.
        SelectedContentManager.OnContentSelectionListUpdated += SelectionChanged;
        myContent.As<DrasavoTileMeta>().OnUIRefreshRequired += SetContentImage;

        // Applies the current overlay setting once, since the event below only fires on later
        // changes.
        OverlayStateChanged();
        MapOptions.OnContentSelectionOverlayChanged += OverlayStateChanged;
        FilesManager.OnFileRenamed += FileRenamed;

        delayedHover.OnDelayedHoverStart += ShowLargeImage;
        delayedHover.OnDelayedHoverEnd += HideLargeImage;
    }

    public ContentItem Content
    {
        get
        {
            return myContent;
        }
    }

    private void ShowLargeImage()
    {
        // Stays hidden until SetLargeContentImage has given the preview a texture.
        if (largeImage.texture != null)
        {
            hoverImageObj.SetActive(true);
        }
    }

    private void HideLargeImage()
    {
        hoverImageObj.SetActive(false);
    }

    private void FileRenamed(string oldFile, string newFile)
    {
        // Only the button whose full path matches the old path reacts. It drops three
        // subscriptions and re-runs Initialize on the content loaded from the new path, keeping
        // the previous search highlight.
        if(oldFile == myContent.FullFilePath)
        {
            SelectedContentManager.OnContentSelectionListUpdated -= SelectionChanged;
            MapOptions.OnContentSelectionOverlayChanged -= OverlayStateChanged;
            FilesManager.OnFileRenamed -= FileRenamed;
            
            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(newFile, false), highlight);
        }
    }

    private void SelectionChanged()
    {
        bool selected = false;
        // Builds the placement preset from the first variation and asks SelectedContentManager
        // whether it is selected. The result drives the DrasavoButton toggle, which is then
        // redrawn. This runs from the selection-list event and directly at the end of
        // SelectContent.
        if (SelectedContentManager.IsPresetSelected(DrasavoTilePresetBase.PresetForPlacement(myContent.As<DrasavoTileMeta>().Variations[0])))
        {
            selected = true;
        }

        GetComponent<DrasavoButton>().toggledOn = selected;
        GetComponent<DrasavoButton>().RefreshButton();
    }

    void SetContentImage()
    {
        if (myContent.As<DrasavoTileMeta>().Thumbnail != null)
        {
            // Animated content whose first variation is exactly DrasavoTilePresetBase, and not a
            // subclass, can use a chosen ghost frame as its thumbnail. Any other content uses the
            // stored thumbnail.
            if (myContent.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated && !myContent.As<DrasavoTileMeta>().Variations[0].GetType().IsSubclassOf(typeof(DrasavoTilePresetBase)))
            {
                // A ghost frame value of 0 falls back to the stored thumbnail.
                if(myContent.As<DrasavoTileMeta>().Variations[0].Animation._ghostTileFrame != 0)
                {
                    DrasavoTileUpgrade animatedTile = LoadedTiles.GetTileForPreset(myContent.As<DrasavoTileMeta>().Variations[0]);
                    // The frame value is scaled as a percentage of the frame count and clamped to
                    // a valid index. Example: 20 frames and a value of 50 give floor(0.2 × 50) =
                    // 10; a value of 100 gives 20, clamped to 19.
                    myImg.texture = animatedTile.AnimationContent[Mathf.Clamp(Mathf.FloorToInt((animatedTile.AnimationContent.Count / 100f) * myContent.As<DrasavoTileMeta>().Variations[0].Animation._ghostTileFrame), 0, animatedTile.AnimationContent.Count-1)].GetTexture();
                }
                else
                {
                    myImg.texture = myContent.As<DrasavoTileMeta>().Thumbnail.GetTexture();
                }
            }
            else
            {
                myImg.texture = myContent.As<DrasavoTileMeta>().Thumbnail.GetTexture();
            }
        }
        else
        {
            // No meta thumbnail, try replacing meta extension of target content as .rwfile and fetch thumbnail from there, save as new meta thumbnail if valid
            if (FilesManager.FileExists(myContent.FullFilePath.ReplaceExtension(".rwfile")))
            {
                // The sibling file's thumbnail is copied onto the meta only when that file loads
                // as a DrasavoTile or DrasavoTileUpgrade with a thumbnail.
                object thumbnailSourceItem = DrasavoLibraryUpgrade.GetContentForFilepath(myContent.FullFilePath.ReplaceExtension(".rwfile"), false).Content;

                if(thumbnailSourceItem is DrasavoTile)
                {
                    if (((DrasavoTile)thumbnailSourceItem).Thumbnail != null)
                    {
                        myContent.As<DrasavoTileMeta>().SetThumbnail(((DrasavoTile)thumbnailSourceItem).Thumbnail);
                    }
                }
                else if(thumbnailSourceItem is DrasavoTileUpgrade)
                {
                    if (((DrasavoTileUpgrade)thumbnailSourceItem).Thumbnail != null)
                    {
                        myContent.As<DrasavoTileMeta>().SetThumbnail(((DrasavoTileUpgrade)thumbnailSourceItem).Thumbnail);
                    }
                }

                // The meta is saved whenever the sibling file exists, even when no thumbnail was
                // found there.
                FilesManager.SaveFile(myContent);
            }

            // If meta thumbnail was just set above, use it...
            if (myContent.As<DrasavoTileMeta>().Thumbnail != null)
            {
                myImg.texture = myContent.As<DrasavoTileMeta>().Thumbnail.GetTexture();
            }
            else
            {
                // ... else its some unknown file type, show a warning sign
                myImg.texture = TextureReference.instance.mediaFileSprite;
            }
        }
        // Runs after both branches, and again each time the meta raises OnUIRefreshRequired.
        SetLargeContentImage();
    }

    void SetLargeContentImage()
    {
        // The warning sprite is never copied, so in that case the hover preview keeps whatever
        // texture it already had.
        if (myImg.texture != null && myImg.texture != TextureReference.instance.mediaFileSprite)
        {
            largeImage.texture = myImg.texture;
        }
    }

    void SetContentTypeImg(DrasavoTilePresetBase preset)
    {
        // Any category not listed falls back to the Image sprite and tooltip. Every case expects
        // contentTypeImg to carry a TooltipTextObject.
        switch (preset.Category)
        {
            case DrasavoTileUpgrade.TileCategory.Image:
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
            default:
                contentTypeImg.sprite = SpriteReference.instance.contentSpriteImage;
                contentTypeImg.GetComponent<TooltipTextObject>().highlightText = "Image";
                break;
        }
    }

    IEnumerator CorrectImageRatio()
    {
        // have to wait for a frame to let the layout groups update
        yield return null;

        SetCorrectImageRatio();
    }

    IEnumerator SetHoverText()
    {
        // Have to wait a frame for the text to calculate its truncatedness
        yield return null;

        // A tooltip with the full label is added only when the text overflows its area after
        // layout.
        if (myText.isTextTruncated)
        {
            gameObject.AddComponent<TooltipTextObject>().highlightText = myText.Text;
        }
    }

    /// <summary>
    /// Insets the thumbnail and the large preview inside their parents so the image keeps its
    /// aspect ratio, with 6 units of padding on the long side.
    /// </summary>
    void SetCorrectImageRatio()
    {
        // Check there IS an image to display, else return
        if(myImg.texture == null)
        {
            // Without a texture, a plain 6-unit inset is applied on all sides.
            myImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, 6);
            myImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -6);
            return;
        }

        // Get the images ratio
        float ratio = (float)myImg.texture.width / (float)myImg.texture.height;

        // clamp the max ratio to 4, this is to prevent super long/wide content appearing as nothing within the button
        if (ratio > 4)
            ratio = 4;

        // In the wide case the vertical inset is computed from the parent's width. With parent
        // width 100 and ratio 2, width = 100 - (50 - 12) = 62, so 31 is cut from top and bottom.
        // At ratio 1 it is 12, matching the 6-unit padding.
        if(ratio >= 1)  // wide image
        {
            float width = myImg.rectTransform.parent.GetComponent<RectTransform>().rect.width;
            width -= myImg.rectTransform.parent.GetComponent<RectTransform>().rect.width / ratio - 12;
            
            myImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, width / 2);
            myImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -width / 2);

            // The same calculation is repeated for the large preview against its own parent.
            width = largeImage.rectTransform.parent.GetComponent<RectTransform>().rect.width;
            width -= largeImage.rectTransform.parent.GetComponent<RectTransform>().rect.width / ratio - 12;

            largeImage.GetComponent<RectTransform>().offsetMin = new Vector2(6, width / 2);
            largeImage.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -width / 2);
        }
        else            // tall image
        {
            // In the tall case the horizontal inset is computed from the parent's height. Height
            // 100 and ratio 0.5 give 100 - 50 + 12 = 62, so 31 is cut from each side.
            float height = myImg.rectTransform.parent.GetComponent<RectTransform>().rect.height;
            float newWidth = height - myImg.rectTransform.parent.GetComponent<RectTransform>().rect.height * ratio + 12;
            myImg.GetComponent<RectTransform>().offsetMin = new Vector2(newWidth / 2, 6);
            myImg.GetComponent<RectTransform>().offsetMax = new Vector2(-newWidth / 2, -6);

            height = largeImage.rectTransform.parent.GetComponent<RectTransform>().rect.height;
            newWidth = height - largeImage.rectTransform.parent.GetComponent<RectTransform>().rect.height * ratio + 12;
            largeImage.GetComponent<RectTransform>().offsetMin = new Vector2(newWidth / 2, 6);
            largeImage.GetComponent<RectTransform>().offsetMax = new Vector2(-newWidth / 2, -6);
        }
    }

    void SetCorrectImageColour()
    {
        // Each button gets its own material instance, so setting its tint and hue does not change
        // other buttons using the same asset.
        myImg.material = Instantiate(Resources.Load("Materials/TileUIPreview") as Material);
        DrasavoTilePresetBase currentPreset = myContent.As<DrasavoTileMeta>().Variations[0];
        myImg.material.SetColor("_Tint", currentPreset.Tint);
        // Hue, saturation, brightness and opacity are packed into the four channels of one colour
        // property.
        myImg.material.SetColor("_HueColor", new Color(currentPreset.Hue, currentPreset.Saturation, currentPreset.Brightness, currentPreset.Opacity));
    }

    public void SelectContent()
    {
        DrasavoTileMeta meta = myContent.As<DrasavoTileMeta>();
        // The selection holds a placement preset derived from the first variation, tagged with
        // this item's file path.
        DrasavoTilePresetBase result = DrasavoTilePresetBase.PresetForPlacement(meta.Variations[0]);
        result.SetFilepath(myContent.FilePath);

        // Left ctrl held adds to the current selection
        if (InputManager.CtrlHeld)
        {
            // Ctrl toggles this preset. Removing it also deselects its MultiSelectable icon, while
            // adding leaves other selections in place.
            if (SelectedContentManager.IsPresetSelected(result))
            {
                SelectedContentManager.RemoveSelectedContent(result);
                FileSelection.DeselectIcon(GetComponent<MultiSelectable>());
            }
            else
            {
                SelectedContentManager.AddSelectedContent(result);
            }
        }
        // Left shift has seperate behaviour for multi select
        else if (InputManager.ShiftHeld)
        {
            // Shift adds the preset of each button in FileSelection.SelectedContent via
            // SetSelectedDirectly, without clearing the current selection. Each of those objects
            // must carry this component.
            foreach(var button in FileSelection.SelectedContent)
            {
                button.GetComponent<CartographerContentSelectionButton>().SetSelectedDirectly();
            }
        }
        else
        {
            Debug.Log(meta.TileCategory.ToString() + " -- " + result.Category.ToString());
            // Without modifiers the selection is replaced by a list holding only this preset.
            List<DrasavoTilePresetBase> newSelectedContent = new List<DrasavoTilePresetBase>();
            newSelectedContent.Add(result);
            SelectedContentManager.SetContentSelected(newSelectedContent);
        }

        // Build mode is switched off after any of the three paths.
        SelectedContentManager.SetBuildMode(false);

        // SelectionChanged is normally called by the UpdateContent event in PieceChangingMode, but since that doesnt always update now we need to call it
        // manually
        SelectionChanged();

    }

    public void SetSelectedDirectly()
    {
        // Adds this item's placement preset to the selection without toggling or clearing
        // anything. The shift path of SelectContent uses it.
        DrasavoTilePresetBase result = DrasavoTilePresetBase.PresetForPlacement(myContent.As<DrasavoTileMeta>().Variations[0]);
        result.SetFilepath(myContent.FilePath);

        SelectedContentManager.AddSelectedContent(result);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the right button opens the menu; other clicks do nothing here.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 properties = UIUtilities.RightClickMenu("Content options");

            RightClickOptionsBaseMeta.RightClickOptions(properties);

            // Rename is offered only to admin users.
            if (AccountManager.AdminUser)
            {
                properties.SetCustomButton("Rename", new RightClickProperty("rename", Content));
                properties.AddDivider();
            }

            // Add the tile and ghost tile options
            if (Content.As<DrasavoTileMeta>().Variations[0].Category != DrasavoTileUpgrade.TileCategory.Group && Content.As<DrasavoTileMeta>().Variations[0].Category != DrasavoTileUpgrade.TileCategory.Video)
            {
                // Default placement options
                properties.SetCustomButton("Default placement", null);
                // Menu keys are '|'-separated paths, and each parent is registered first with a
                // null property. The last argument of each option compares the first variation's
                // current value with that option. For example, Object is marked when
                // DefaultPlacement is Object.
                properties.SetCustomButton("Default placement|Object", new RightClickProperty("Set default placement: Object", null, null, false, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Object));
                properties.SetCustomButton("Default placement|Line", new RightClickProperty("Set default placement: Line", null, null, false, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Line));
                properties.SetCustomButton("Default placement|Tile", new RightClickProperty("Set default placement: Tile", null, null, false, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.Tile));
                // The Token option corresponds to the ContentLink placement type.
                properties.SetCustomButton("Default placement|Token", new RightClickProperty("Set default placement: Token", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].DefaultPlacement == MapOptions.ObjectPlacementType.ContentLink));

                // Default value options
                properties.SetCustomButton("Default Values", null);
                properties.SetCustomButton("Default Values|Drop Shadow", null);
                properties.SetCustomButton("Default Values|Drop Shadow|On", new RightClickProperty("Set default drop shadow: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasDropShadow));
                properties.SetCustomButton("Default Values|Drop Shadow|Off", new RightClickProperty("Set default drop shadow: Off", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].HasDropShadow));

                properties.SetCustomButton("Default Values|Lighting", null);
                properties.SetCustomButton("Default Values|Lighting|On", new RightClickProperty("Set default lighting: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].HasLight));
                properties.SetCustomButton("Default Values|Lighting|Off", new RightClickProperty("Set default lighting: Off", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].HasLight));

                properties.SetCustomButton("Default Values|Light Blocking", null);
                properties.SetCustomButton("Default Values|Light Blocking|On", new RightClickProperty("Set default light blocking: On", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].Blocking.Light));
                properties.SetCustomButton("Default Values|Light Blocking|Off", new RightClickProperty("Set default light blocking: Off", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].Blocking.Light));

                properties.SetCustomButton("Default Values|Map Layer", null);
                properties.SetCustomButton("Default Values|Map Layer|Terrain", new RightClickProperty("Set default map layer: Terrain", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                properties.SetCustomButton("Default Values|Map Layer|Object", new RightClickProperty("Set default map layer: Object", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
            }
            else if(Content.As<DrasavoTileMeta>().Variations[0].Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                // Video content only gets the map layer and destroy-after-play defaults.
                properties.SetCustomButton("Default Values", null);
                properties.SetCustomButton("Default Values|Map Layer", null);
                properties.SetCustomButton("Default Values|Map Layer|Terrain", new RightClickProperty("Set default map layer: Terrain", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));
                properties.SetCustomButton("Default Values|Map Layer|Object", new RightClickProperty("Set default map layer: Object", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].OnTerrainLayer));

                properties.SetCustomButton("Default Values|Destroy After Play", null);
                // The cast assumes that the first variation of video content is always a
                // DrasavoTilePresetVideo.
                properties.SetCustomButton("Default Values|Destroy After Play|True", new RightClickProperty("Set default destroy after play: true", null, null, true, ((DrasavoTilePresetVideo)Content.As<DrasavoTileMeta>().Variations[0]).DestroyAfterOnePlay));
                properties.SetCustomButton("Default Values|Destroy After Play|False", new RightClickProperty("Set default destroy after play: false", null, null, true, !((DrasavoTilePresetVideo)Content.As<DrasavoTileMeta>().Variations[0]).DestroyAfterOnePlay));
            }
            else
            {
                // Group content gets a non-interactive notice instead of default options.
                properties.SetNonInteractiveButton("Default placement", new RightClickProperty("", "Only Image and Animated content can have a non-object placement type"));
            }

            // This check reads the meta's TileCategory, not the first variation's Category used
            // above. For animated content it adds the thumbnail-frame option and the animation's
            // destroy-after-play flag under Default Values.
            if (Content.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
            {
                properties.SetCustomButton("Default Values|Thumbnail frame", new RightClickProperty("Set default animation thumbnail frame", null, "Set the default thumbnail and ghost image of animated content", true, false));
                
                properties.SetCustomButton("Default Values|Destroy After Play", null);
                properties.SetCustomButton("Default Values|Destroy After Play|True", new RightClickProperty("Set default destroy after play: true", null, null, true, Content.As<DrasavoTileMeta>().Variations[0].Animation._destroyAfterOnePlay));
                properties.SetCustomButton("Default Values|Destroy After Play|False", new RightClickProperty("Set default destroy after play: false", null, null, true, !Content.As<DrasavoTileMeta>().Variations[0].Animation._destroyAfterOnePlay));
            }

            // Sizing options
            properties.SetCustomButton("Sizing", null);
            properties.SetCustomButton("Sizing|DPI", new RightClickProperty("Set default size: DPI"));
            properties.SetCustomButton("Sizing|Multiplier", new RightClickProperty("Set default size: Multiplier"));
            properties.SetCustomButton("Sizing|Horizontal Squares", new RightClickProperty("Set default size: Squares Horizontal"));

            properties.AddDivider();

            // Show to players requires the player screen to be active and excludes video and group
            // content.
            if (DisplayManager.PlayerScreenActivated && myContent.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Video && myContent.As<DrasavoTileMeta>().TileCategory != DrasavoTileUpgrade.TileCategory.Group)
            {
                properties.SetCustomButton("Show to players", new RightClickProperty("Show to players", myContent));
                
                properties.AddDivider();
            }
            
            properties.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", myContent, "Assign a hotkey to this content"));

            if(Content.Content is DrasavoTileMeta)
            {
                // Uses the same action as the entry above, but on a ContentItem with an empty
                // first argument and the file path prefixed with "SHOW|".
                properties.SetCustomButton("Assign 'show to player' hotkey", new RightClickProperty("Assign Hotkey", new ContentItem("", "SHOW|" + myContent.FilePath, false)));
            }

            properties.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", myContent));
            
            if(Content.Content is DrasavoTileMeta)
            {
                // The URI is built from the same "SHOW|" item as the hotkey entry above.
                properties.SetCustomButton("Copy 'show to player' URI string", new RightClickProperty("Get URI", new ContentItem("", "SHOW|" + myContent.FilePath, false)));
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        // Only left-button drags create a draggable. It carries a new ContentItem with this item's
        // full path and meta.
        UIUtilities.CreateDraggable(new ContentItem(myContent.FullFilePath, myContent.As<DrasavoTileMeta>(), false));
    }

    private void OnDestroy()
    {
        // Removes the handlers Initialize added on the static managers and on the meta.
        SelectedContentManager.OnContentSelectionListUpdated -= SelectionChanged;
        MapOptions.OnContentSelectionOverlayChanged -= OverlayStateChanged;
        myContent.As<DrasavoTileMeta>().OnUIRefreshRequired -= SetContentImage;
        FilesManager.OnFileRenamed -= FileRenamed;
    }

    void OverlayStateChanged()
    {
        // With overlays always on the icons stay visible; otherwise they stay hidden until the
        // pointer enters.
        ShowContentOverlays(MapOptions.contentSelectionOverlaysAlwaysOn);
    }

    void ShowContentOverlays(bool visible)
    {
        if (contentTypeIcon != null)
        {
            contentTypeIcon.SetActive(visible);
        }

        if(placementTypeIcon != null)
        {
            placementTypeIcon.SetActive(visible);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // When overlays are always on they are already visible, so enter and exit leave them
        // alone.
        if (!MapOptions.contentSelectionOverlaysAlwaysOn)
        {
            ShowContentOverlays(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // fullyExited is checked so that moving onto a child element does not hide the overlays.
        if(eventData.fullyExited)
        {
            if (!MapOptions.contentSelectionOverlaysAlwaysOn)
            {
                ShowContentOverlays(false);
            }
        }
    }
}
