using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// Displays a textfield and image from search result data
// This class in conjunction with SearchProcessor works to return the UI display in the AssetBrowser
public class PopupGlobalSearchResult : MonoBehaviour {

    // The ContentItem to display
    private ContentItem content;

    // Ref to the image that displays the content's display image
    public RawImage myContentImg;

    // Set on `Initialize`
    private System.Action<string> resultClickAction;

    // Set initial data and values for this list object
    public void Initialize(ContentItem c, System.Action<string> resultClicked) {

        // Store data
        content = c;

        // Text is always the Content Name
        GetComponent<ArkenTextImageButton>().Text = FilesManager.GetContentName(c.Content);

        // Save for when we select this UI entry
        resultClickAction = resultClicked;

        // Tiles and maps have unique info
        if (c.Content is ArkenTileMeta) {

            // Tile system is changing, so this is for legacy tiles for now
            InitializeArkenTileMeta(c);

            }
        // Get our value from the ContentItem
        else if (c.Content is ArkenMapMeta) {

            // Get our thumbnail and name from the ContentItem
            InitializeArkenMapMeta(c);
            
            }
        // Note Upgrades use a custom icon
        else if (c.Content is ArkenNoteUpgradeMeta) {

            // Reference our note icon
            myContentImg.texture = c.As<ArkenNoteUpgradeMeta>().NoteIconTex;
            // A hidden note upgrade is dimmed to 10% alpha rather than removed, so it still shows
            // in results.
            myContentImg.color = c.As<ArkenNoteUpgradeMeta>().HideFromView ? new Color(1,1,1, 0.1f) : Color.white;

            }
        // Audio sources need to check if song or sound effect
        else if (FilesManager.TypeNiceName(c.Content) == "Audio") {

            // If we match the song folders, then display as song
            if (c.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(FilesManager.GetContentCreator(c.Content), FilesManager.GetContentPack(c.Content)))) {

                // References our song icon
                myContentImg.texture = TextureReference.instance.GetContentIcon("song");
                
                }
            else {

                // Sound effect these days
                myContentImg.texture = TextureReference.instance.GetContentIcon("sfx");
                
                }

            }
        else {

            // References our type icon
            myContentImg.texture = TextureReference.instance.GetContentIcon(FilesManager.TypeNiceName(c.Content));
            
            }

        // Sizing waits a frame, because the layout has no final rect size until after this object
        // is built.
        StartCoroutine(CorrectImageRatio());
        
        }


    // I'll do this for old-style tile system
    private void InitializeArkenTileMeta(ContentItem c) {

        // If we don't have an icon, log
        if (c.As<ArkenTileMeta>().Thumbnail == null) {
            
            // With no thumbnail, setup stops here, so the variant fill, path sync and tint
            // material below are skipped for this tile.
            Debug.Log("No icon!: " + (c));
            return;

            }

        // We need to make sure each tile has at least one variation
        if (c.As<ArkenTileMeta>().Variations.Count == 0) {

            // Variations[0] is read unguarded below, so an empty list gets one default variant
            // built from this meta.
            c.As<ArkenTileMeta>().AddVariant(new ArkenTilePresetBase(c.As<ArkenTileMeta>()));

            }

        // Tile we actually use to display
        ArkenTilePresetBase archetype;

        // Get our thumbnail and name from the ContentItem
        if (c.As<ArkenTileMeta>().Thumbnail != null) {

            Texture2D myThumb = c.As<ArkenTileMeta>().Thumbnail.GetTexture();

            // Only used with animated tiles
            if (c.As<ArkenTileMeta>().TileCategory == ArkenTileUpgrade.TileCategory.Animated && FilesManager.FileExistsRelative(((ArkenTileMeta)c.Content).Variations[0].TilePath)) {

                // Only checked for animated tiles whose first variation's file exists, otherwise
                // the lookup would have no file to load.
                ArkenTileUpgrade myTile = LoadedTiles.GetTileForPreset(((ArkenTileMeta)c.Content).Variations[0]);
                // _ghostTileFrame is treated as a percentage of the frame count, clamped to a
                // valid index; e.g. 40 frames at 50 gives frame 20.
                myContentImg.texture = myTile.AnimationContent[Mathf.Clamp(Mathf.FloorToInt(myTile.AnimationContent.Count / 100f * ((ArkenTileMeta)c.Content).Variations[0].Animation._ghostTileFrame), 0, myTile.AnimationContent.Count - 1)].GetTexture();

                }

            // This runs after the animated branch, so the static thumbnail always replaces the
            // animation frame set just above.
            myContentImg.texture = myThumb;

            }

        // Use variation image if showing
        myContentImg.color = c.As<ArkenTileMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;




        // Ensure we're correct. Fixes any issues with tile sets not having the correct tile path
        foreach (ArkenTilePresetBase meta in c.As<ArkenTileMeta>().Variations) {

            // Every variation is pointed back at this item's own file path, so each one shares the
            // same tile file.
            if (meta.TilePath != c.FilePath) {

                meta.SetTilePath(c.FilePath);

                }
            
            }

        // Change tile shader to "UI Version"
        myContentImg.material = Instantiate(Resources.Load("Materials/TileUIPreview") as Material);

        // We are working with the first item for rendering - colors
        archetype = c.As<ArkenTileMeta>().Variations[0];

        // Set hue shift values
        myContentImg.material.SetColor("_Tint", archetype.Tint);
        // The hue values are packed into one colour so the preview shader can read them as a
        // single property.
        myContentImg.material.SetColor("_HueColor", new Color(archetype.Hue, archetype.Saturation, archetype.Brightness, archetype.Opacity));

        }

        
    /// <summary>
    /// Maps have a thumbnail or a fallback Map icon, and a neutral hue so the shared material shows
    /// no colour shift.
    /// </summary>
    private void InitializeArkenMapMeta(ContentItem c) {

        // Get our thumbnail and name from the ContentItem
        if (c.As<ArkenMapMeta>().Thumbnail != null) {

            myContentImg.texture = c.As<ArkenMapMeta>().Thumbnail.GetTexture();
            
            }
        else {

            myContentImg.texture = Resources.Load("Textures/ContentIcons/Map") as Texture2D;
            
            }

        myContentImg.color = c.As<ArkenMapMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;

        // A 0.5 grey with full alpha is passed as the hue colour on whatever material this image
        // already has.
        myContentImg.material.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, 1));
        
        }


    // Set values to display updated content
    private void RefreshUI() {

        // Reference data
        ContentItem myContent = content;

        Debug.Log("RefreshUI 2");

        // Tiles and maps have unique info
        if (myContent.Content is ArkenTileMeta) {

            // Get our thumbnail and name from the ContentItem
            if (myContent.As<ArkenTileMeta>().Thumbnail == null) {

                Debug.Log("No icon!: " + (myContent));
                return;

                }

            // Unlike Initialize, a refresh does not rebuild the variant, tile path or tint
            // material and only swaps texture and alpha.
            myContentImg.texture = myContent.As<ArkenTileMeta>().Thumbnail.GetTexture();
            myContentImg.color = myContent.As<ArkenTileMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;

            }
        // Get our value from the ContentItem
        else if (myContent.Content is ArkenMapMeta) {

            // Get our thumbnail and name from the ContentItem
            if (myContent.As<ArkenMapMeta>().Thumbnail != null) {

                myContentImg.texture = myContent.As<ArkenMapMeta>().Thumbnail.GetTexture();
                
                }
            else {

                // Here the missing-thumbnail fallback comes from TextureReference, not from
                // Resources as in InitializeArkenMapMeta.
                myContentImg.texture = TextureReference.instance.mapSprite;
                
                }

            myContentImg.color = myContent.As<ArkenMapMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;

            }
        // Note Upgrades use our custom set article icon
        else if (myContent.Content is ArkenNoteUpgradeMeta) {

            // Use custom note upgrade thumb
            myContentImg.texture = myContent.As<ArkenNoteUpgradeMeta>().NoteIconTex;
            myContentImg.color = myContent.As<ArkenNoteUpgradeMeta>().HideFromView ? new Color(1, 1, 1, 0.1f) : Color.white;

            }

        StartCoroutine(CorrectImageRatio());
        
        }


    private IEnumerator CorrectImageRatio() {

        // Has to be yielded once, we get the correct size after elements are already created
        yield return null;
        SetCorrectImageRatio();
        
        }


    private void SetCorrectImageRatio() {

        // Need to be stretching to correct direction
        if (myContentImg.GetComponent<RectTransform>().anchorMax != new Vector2(1, 1)) {

            // Margins are only applied when the image stretches to fill its parent; any other
            // anchoring is left untouched.
            return;

            }

        // Set max size (hardcoded offset in for some padding
        if (myContentImg.texture == null) {

            // With no texture there is no ratio, so only the 6 pixel padding is set on every side.
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, 6);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -6);

            return;

            }


        // Change ratio to our scale so it's easier to calculate
        float imgRatio = (float)myContentImg.texture.width / (float)myContentImg.texture.height;

        // Make sure we're not more than four times larger (Only works for left/right ratios, dunno how to code for both at the moment)
        if (imgRatio > 4) {

            // Capping the ratio at 4 keeps very wide images from shrinking to a thin strip; tall
            // images have no such cap.
            imgRatio = 4;

            }

        // If width is greater than height
        if (imgRatio >= 1) {

            // The vertical margin is the height the parent loses at this ratio plus 12 of padding,
            // split in half; e.g. width 100 at ratio 2 gives 62, so 31 on top and bottom.
            float xMargin = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width - (myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.width / imgRatio) + 12;
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(6, xMargin / 2f);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -xMargin / 2f);

            }
        else {

            // For tall images the horizontal margin follows the same rule; e.g. height 100 at
            // ratio 0.5 gives 62, so 31 on each side.
            float yMargin = myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height - (myContentImg.rectTransform.parent.GetComponent<RectTransform>().rect.height * imgRatio) + 12;
            myContentImg.GetComponent<RectTransform>().offsetMin = new Vector2(yMargin / 2f, 6);
            myContentImg.GetComponent<RectTransform>().offsetMax = new Vector2(-yMargin / 2f, -6);

            }

        }

        
    // Data to access
    public ContentItem Content {

        get {

            return content;

            }

        }


    // Folder to open to open for downlodaing this content
    public string GetFolderPath {

        get {

            // Backslashes become forward slashes and a trailing slash is added, so the result
            // always ends in "/".
            return Path.GetDirectoryName(content.FullFilePath).Replace('\\', '/') + "/";
            
            }
        
        }


    // Clear on leave
    private void OnDestroy() {

        // Stops a pending CorrectImageRatio from running against an image that is being destroyed.
        StopAllCoroutines();
        
        }


    // Pop open and display this content
    public void Activate() {

        // The click reports the relative FilePath, not FullFilePath; nothing happens if no
        // callback was given.
        resultClickAction?.Invoke(content.FilePath);

        }

}
