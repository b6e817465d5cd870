/*
 * A panel token button for one content item, usually a tile meta. It shows the thumbnail fitted to
 * its frame, a type badge on hover, and a translucent look for hidden items. Initialize subscribes
 * RefreshUI to the meta's refresh event, and OnDestroy removes it. Dragging the button creates and
 * saves a new note for the current map, with this token as its icon, and hands that note to
 * UIUtilities.CreateDraggable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoTokenViewer : MonoBehaviour, IDragHandler, IPointerExitHandler, IPointerEnterHandler
{
    public ContentItem Content
    {
        get
        {
            return content;
        }
    }

    /// <summary>
    /// Returns the item's folder with forward slashes and a trailing "/".
    /// </summary>
    public string GetFolderPath
    {
        get
        {
            return Path.GetDirectoryName(content.FullFilePath).Replace('\\', '/') + "/";
        }
    }

    public void Initialize(ContentItem c)
    {
        content = c;

        GetComponent<DrasavoTextImageButton>().Text = FilesManager.GetContentName(c.Content);

        if (contentTypeIcon != null)
        {
            contentTypeIcon.SetActive(false);
        }   
        c.As<DrasavoBaseMeta>().OnUIRefreshRequired += new VoidEvent(RefreshUI);
        // Only tile metas get a thumbnail and a type badge. Other content keeps just the text
        // label, and its badge stays hidden.
        if (c.Content is DrasavoTileMeta)
        {
            InitializeDrasavoTileMeta(c);
        }
        StartCoroutine(CorrectImageRatio());
    }

    private void InitializeDrasavoTileMeta(ContentItem c)
    {
        if (c == null)
        {
            return;
        }
        if (c.Content == null)
        {
            return;
        }
        // A tile with no thumbnail returns here, before any variation is added or any material is
        // set.
        if (c.As<DrasavoTileMeta>().Thumbnail == null)
        {
            Debug.Log("No icon!: " + c);
            return;
        }
        // This guarantees a Variations[0], which the animation, badge and material code below all
        // index.
        if (c.As<DrasavoTileMeta>().Variations.Count == 0)
        {
            c.As<DrasavoTileMeta>().AddVariant(new DrasavoTilePresetBase(c.As<DrasavoTileMeta>()));
        }
        if (c.As<DrasavoTileMeta>().Thumbnail != null)
        {
            Texture2D icon = c.As<DrasavoTileMeta>().Thumbnail.GetTexture();

            if (c.As<DrasavoTileMeta>().TileCategory == DrasavoTileUpgrade.TileCategory.Animated)
            {
                if (FilesManager.FileExistsRelative(((DrasavoTileMeta)c.Content).Variations[0].TilePath))
                {
                    DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(((DrasavoTileMeta)c.Content).Variations[0]);
                    // The frame index is the count times _ghostTileFrame / 100, floored and
                    // clamped to 0..count-1. With 10 frames and 45 this gives floor(4.5), which is
                    // 4.
                    myContentImg.texture = tile.AnimationContent[Mathf.Clamp(Mathf.FloorToInt(tile.AnimationContent.Count * (((DrasavoTileMeta)c.Content).Variations[0].Animation._ghostTileFrame / 100f)), 0, tile.AnimationContent.Count - 1)].GetTexture();
                }
            }

            myContentImg.texture = icon;
        }
        // Hidden items are drawn at 10% alpha, here and in RefreshUI and OnPointerExit.
        myContentImg.color = (c.As<DrasavoTileMeta>().HideFromView ? new Color(1f, 1f, 1f, 0.1f) : Color.white);

        // Every variation is pointed at this content's own FilePath.
        foreach (DrasavoTilePresetBase item in c.As<DrasavoTileMeta>().Variations)
        {
            if (item.TilePath != c.FilePath)
            {
                item.SetTilePath(c.FilePath);
            }
        }

        if (contentTypeIcon != null)
        {
            contentTypeIcon.SetActive(true);
            SetContentTypeImg(c.As<DrasavoTileMeta>().Variations[0]);
        }

        Material mat = Resources.Load("Materials/TileUIPreview") as Material;

        // An instantiated copy of the material lets each viewer set its own tint without changing
        // the shared asset.
        myContentImg.material = Instantiate(mat);
        var preset = c.As<DrasavoTileMeta>().Variations[0];
        myContentImg.material.SetColor("_Tint", preset.Tint);
        // Hue, saturation, brightness and opacity are packed into the r, g, b and a channels of
        // one color.
        myContentImg.material.SetColor("_HueColor", new Color(preset.Hue, preset.Saturation, preset.Brightness, preset.Opacity));
    }

    /// <summary>
    /// Only tile metas get a new texture and alpha here, but the ratio is fitted again for any
    /// content.
    /// </summary>
    private void RefreshUI()
    {
        ContentItem c = content;
        Debug.Log("RefreshUI 2");

        if (c.Content is DrasavoTileMeta)
        {
            if (c.As<DrasavoTileMeta>().Thumbnail == null)
            {
                Debug.Log("No icon!: " + c);
                return;
            }

            myContentImg.texture = c.As<DrasavoTileMeta>().Thumbnail.GetTexture();
            myContentImg.color = (c.As<DrasavoTileMeta>().HideFromView ? new Color(1f, 1f, 1f, 0.1f) : Color.white);
        }
        StartCoroutine(CorrectImageRatio());
    }

    /// <summary>
    /// Measuring waits one frame, so the parent rect is read after the frame in which the viewer
    /// was set up.
    /// </summary>
    private IEnumerator CorrectImageRatio()
    {
        yield return null;
        SetCorrectImageRatio();
    }

    private void SetCorrectImageRatio()
    {
        // Fitting applies only when the image stretches to its parent's top-right anchor. Without
        // a texture it gets a plain 6-pixel border.
        if (myContentImg.GetComponent<RectTransform>().anchorMax != new Vector2(1f, 1f))
        {
            return;
        }
        if (myContentImg.texture == null)
        {
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6f, 6f);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6f, -6f);
            return;
        }
        float aspectRatio = (float)myContentImg.texture.width / (float)myContentImg.texture.height;
        // Ratios above 4 are capped, which keeps very wide images from shrinking to a sliver.
        if (aspectRatio > 4)
        {
            aspectRatio = 4;
        }
        if (aspectRatio >= 1f)
        {
            // Wide image: the vertical inset fills the unused height and there is a 6-pixel
            // border. In a 100-wide parent with ratio 2, verticalInset = 100 - 50 + 12 = 62, so 31 top and
            // bottom.
            float verticalInset = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width - myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width / aspectRatio + 12f;
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6f, verticalInset / 2f);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6f, -verticalInset / 2f);
            return;
        }
        // A tall image is inset horizontally. With a parent height of 100 and a ratio of 0.5, this
        // gives 100 - 50 + 12 = 62, so 31 on the left and 31 on the right.
        float horizontalInset = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height - myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height * aspectRatio + 12f;
        myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(horizontalInset / 2f, 6f);
        myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-horizontalInset / 2f, -6f);
    }

    private void SetContentTypeImg(DrasavoTilePresetBase preset)
    {
        // Any category not listed falls through to the Image badge.
        switch (preset.Category)
        {
            case DrasavoTileUpgrade.TileCategory.Image:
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
    private void OnDestroy()
    {
        StopAllCoroutines();

        if(content.Content is DrasavoBaseMeta)
        {
            (content.Content as DrasavoBaseMeta).OnUIRefreshRequired -= new VoidEvent(RefreshUI);
        }
    }

    /// <summary>
    /// The badge is shown only for tile metas. Other content always hides it.
    /// </summary>
    private void ShowContentOverlays(bool visible)
    {

        if (contentTypeIcon == null)
        {
            return;
        }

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

    private ContentItem content;

    public RawImage myContentImg;

    public Image contentTypeImg;

    public GameObject contentTypeIcon;

    public void OnDrag(PointerEventData eventData)
    {
        // A new note is made only when nothing is being dragged, so a drag that continues over
        // several events does not create extra notes.
        if (!DraggedContent.dragging)
        {
            UIUtilities.CreateDraggable(CreateNote());
        }
    }

    /// <summary>
    /// The file name tries Name.rwnote, then Name_2.rwnote, Name_3.rwnote and so on in the current
    /// map's note folder. The note title always carries the number, so the first note is titled
    /// "Name_1". Only the .rwnote name is checked for collisions, and the .rwmeta uses the same
    /// base name.
    /// </summary>
    private ContentItem CreateNote()
    {
        string tokenName = content.As<DrasavoTileMeta>().Name;
        string fileName = tokenName + ".rwnote";
        int copyNumber = 1;
        while (FilesManager.FileExists(FilePathLocation.ReturnNotesPath("", "") + "Map Notes/" + Utilities.AllowableFolderPathString(MapManagerUpgrade.CurrentMap.Name) + "/" + fileName))
        {
            copyNumber++;
            fileName = tokenName + "_" + copyNumber + ".rwnote";
        }
        DrasavoNoteUpgrade note = new DrasavoNoteUpgrade(tokenName + "_" + copyNumber);
        note.Fields.AddIconField();
        note.Fields.AddSizeField();
        note.SetIcon(content.FilePath);
        note.Fields.SizeField.SetSquareSize(1f);
        // Player tokens also get vision and controllable fields.
        if (TokenPanel.arePlayerTokens)
        {
            note.Fields.AddVisionField();
            note.Fields.AddControllableField();
        }
        string mapFolder = Utilities.AllowableFolderPathString(MapManagerUpgrade.CurrentMap.Name);
        FilesManager.SaveFile(note, FilePathLocation.ReturnNotesPath("", "") + "Map Notes/" + mapFolder + "/" + fileName);
        FilesManager.SaveFile(new DrasavoNoteUpgradeMeta(note), FilePathLocation.ReturnNotesPath("", "") + "Map Notes/" + mapFolder + "/" + Utilities.ReplaceExtension(fileName, ".rwmeta"));
        // The returned ContentItem is the one for the saved .rwmeta, not for the .rwnote.
        return DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.ReturnNotesPath("", "") + "Map Notes/" + mapFolder + "/" + Utilities.ReplaceExtension(fileName, ".rwmeta"), false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (content.Content is DrasavoBaseMeta)
        {
            myContentImg.color = (content.As<DrasavoBaseMeta>().HideFromView ? new Color(1f, 1f, 1f, 0.1f) : Color.white);
        }

        // Unless overlays are set to always show, the badge appears only while the pointer is over
        // the button.
        if (!MapOptions.contentSelectionOverlaysAlwaysOn)
        {
            ShowContentOverlays(false);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!MapOptions.contentSelectionOverlaysAlwaysOn)
        {
            ShowContentOverlays(true);
        }
    }
}
