/*
 * Shows a content-link preset as an icon sprite on a single-tile material and chooses its collider
 * shape. SetImage picks the sprite from the content type. For notes it looks up the note's icon
 * item and uses a single image or the first frame of an animation, falling back to the note's own
 * icon texture; other types use bookmark, panel, content-type or generic icons.
 * UpdateImageProperties then applies the lit or unlit material and colour settings. The
 * AboveLevel, AtLevel and BelowLevel methods reselect the material by its instance name before
 * reapplying properties for the level being viewed. UpdateCollider rebuilds the collider for note
 * links.
 */
using UnityEngine;

public class TileRendererContentLink : ITileRenderer {
    private DrasavoTilePresetContentLink myPreset;
    private Renderer myRenderer;
    /// <summary>
    /// True while the NoLight material is applied; UpdateImageProperties swaps the material only
    /// when this disagrees with the preset.
    /// </summary>
    private bool ignoreTOD;

    public Renderer MyRenderer() => myRenderer;

    /// <summary>
    /// Tint comes from the preset's default when UseDefaultTint is set, otherwise from its own
    /// Tint.
    /// </summary>
    public void UpdateImageProperties() {
        if (this.myPreset.IgnoreTimeOfDay && !this.ignoreTOD) {
            Debug.Log("Setting ignore TOD material!");
            this.myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
            this.ignoreTOD = true;
        } else if (this.ignoreTOD && !this.myPreset.IgnoreTimeOfDay) {
            this.myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
            this.ignoreTOD = false;
        }
        if (this.myPreset.UseDefaultTint)
            this.myRenderer.material.SetColor("_TintColor", this.myPreset.GetDefaultTint);
        else
            this.myRenderer.material.SetColor("_TintColor", this.myPreset.Tint);
        // Hidden presets drop to alpha 0.25 when hiddenContentTransparent is on.
        this.myRenderer.material.SetColor("_HueColor", new Color(this.myPreset.Hue, this.myPreset.Saturation, this.myPreset.Brightness, MapOptions.hiddenContentTransparent ? (this.myPreset.Hidden ? 0.25f : this.myPreset.Opacity) : this.myPreset.Opacity));
        this.myRenderer.material.SetFloat("_ChromaKeyEnabled", (float)(this.myPreset.ChromaKeyEnabled ? 1 : 0));
        this.myRenderer.material.SetColor("_ChromaKey", this.myPreset.ChromaKeyColour);
        this.myRenderer.material.SetFloat("_ChromaKeyTolerance", this.myPreset.ChromaKeyTolerance);
        this.myRenderer.material.SetColor("_ChromaKeyReplacementColour", this.myPreset.ChromaKeyReplacementColour);
        this.myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", this.myPreset.ChromaKeyReplacementAlpha);
    }

    /// <summary>
    /// Only a SpriteRenderer gets a sprite here; any other renderer just receives material
    /// properties and a collider.
    /// </summary>
    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer) {
        this.myPreset = preset as DrasavoTilePresetContentLink;
        this.myRenderer = renderer;
        // Set when the note icon is a single image, so the collider follows the sprite's shape
        // instead of being a box.
        bool needsPolygon = false;
        // Cleared so that UpdateImageProperties below loads the NoLight material if the preset
        // ignores time of day; otherwise the current material is kept.
        this.ignoreTOD = false;
        if (renderer is SpriteRenderer) {
            // The content type is compared lower-cased, so "Note" and "note" both match.
            if (this.myPreset.ContentType.ToLower() == "note") {
                ContentItem noteItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(this.myPreset.ContentPath);
                if (noteItem != null) {
                    DrasavoNoteUpgradeMeta noteUpgradeMeta = noteItem.As<DrasavoNoteUpgradeMeta>();
                    Texture2D texture2D = null;
                    // The icon is loaded from the library only when its file, with the extension
                    // replaced, exists under the data path. Otherwise, or when the library has no
                    // item for it, the note's own icon texture is used.
                    if (FilesManager.FileExists(FilePathLocation.dataPath + Utilities.ReplaceExtension(noteUpgradeMeta.NoteIcon.IconPath, ".rwfile"))) {
                        ContentItem iconItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(noteUpgradeMeta.NoteIcon.IconPath, "rwfile"));
                        if (iconItem != null) {
                            object content = iconItem.Content;
                            DrasavoTileUpgrade drasavoTileUpgrade;
                            // Older DrasavoTile content is wrapped in DrasavoTileUpgrade so both
                            // kinds are read the same way.
                            if (content is DrasavoTile)
                                drasavoTileUpgrade = new DrasavoTileUpgrade(content as DrasavoTile);
                            else
                                drasavoTileUpgrade = content as DrasavoTileUpgrade;
                            // A single image gives a static icon; a list of images marks the
                            // preset as animated and shows its first frame.
                            if (drasavoTileUpgrade.Content is DrasavoImage) {
                                texture2D = drasavoTileUpgrade.ObjectContent.GetTexture(true);
                                needsPolygon = true;
                            } else if (drasavoTileUpgrade.Content is System.Collections.Generic.List<DrasavoImage>) {
                                preset.SetCategoryExternal(DrasavoTileUpgrade.TileCategory.Animated);
                                texture2D = drasavoTileUpgrade.AnimationContent[0].GetTexture(true);
                            }
                        } else
                            texture2D = noteUpgradeMeta.NoteIconTex;
                    } else
                        texture2D = noteUpgradeMeta.NoteIconTex;
                    // If no texture was found, the sprite is left unchanged.
                    if (texture2D != null)
                        (renderer as SpriteRenderer).sprite = UIUtilities.CreateSpriteFromTexture(texture2D);
                } else {
                    // With no library item for the note, the content-type icon is used, or the
                    // Scenario window icon when none is registered.
                    Texture2D contentIcon = TextureReference.instance.GetContentIcon(this.myPreset.ContentType);
                    if (contentIcon == null)
                        (renderer as SpriteRenderer).sprite = UIUtilities.CreateFullRectSpriteFromTexture(Resources.Load("Textures/WindowIcons/Scenario") as Texture2D);
                    else
                        (renderer as SpriteRenderer).sprite = UIUtilities.CreateFullRectSpriteFromTexture(contentIcon);
                }
            } else if (this.myPreset.ContentType.ToLower() == "map bookmark") {
                (renderer as SpriteRenderer).sprite = UIUtilities.CreateFullRectSpriteFromTexture(TextureReference.instance.bookmarkSprite);
            } else if (this.myPreset.ContentType.ToLower() == "t2 shortcut") {
                (renderer as SpriteRenderer).sprite = UIUtilities.CreateFullRectSpriteFromTexture(Resources.Load("Textures/CartographerPanelIcons/" + this.myPreset.ContentPath) as Texture2D);
            } else {
                // Other types use their content-type icon, or the generic link sprite when none
                // exists.
                Texture2D contentIcon = TextureReference.instance.GetContentIcon(this.myPreset.ContentType);
                if (contentIcon == null)
                    (renderer as SpriteRenderer).sprite = UIUtilities.CreateFullRectSpriteFromTexture(TextureReference.instance.genericLinkSprite);
                else
                    (renderer as SpriteRenderer).sprite = UIUtilities.CreateFullRectSpriteFromTexture(contentIcon);
            }
        }
        this.UpdateImageProperties();
        // An existing collider is kept; a new one is added only when none is present.
        if (!(renderer.gameObject.GetComponent<Collider2D>() == null))
            return;

        if (needsPolygon)
            renderer.gameObject.AddComponent<PolygonCollider2D>();
        else
            renderer.gameObject.AddComponent<BoxCollider2D>();
    }

    public void AboveLevel() {
        // A preset exactly one level above the viewed one is drawn translucent at alpha 0.33 when
        // upperLevelTransparency is on. For example, when viewing level 2, a level 3 preset is
        // translucent, while a level 4 one falls through to the shadow branch or is hidden.
        if (this.myPreset.MapLevel == MapOptions.mapLevel + 1 && MapOptions.upperLevelTransparency) {
            this.myRenderer.enabled = true;
            if (this.myPreset.IgnoreTimeOfDay) {
                // Renderer.material returns an instance named after its source with " (Instance)"
                // appended, so this name check avoids reloading the material when the right one is
                // already applied.
                if (this.myRenderer.material.name != "SingleTileNoLight (Instance)")
                    this.myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
            } else if (this.myRenderer.material.name != "SingleTile (Instance)")
                this.myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
            this.UpdateImageProperties();
            this.myRenderer.material.SetColor("_HueColor", new Color(this.myPreset.Hue, this.myPreset.Saturation, this.myPreset.Brightness, 0.33f));
        } else if (!MapOptions.hideLevelShadows) {
            this.myRenderer.enabled = true;
            // Shadow mode replaces the material entirely; the chroma key values below are still
            // written to it.
            this.myRenderer.material = Resources.Load("Materials/ObjectShadow") as Material;
            this.myRenderer.material.SetFloat("_ShadowStrength", MapOptions.upperLevelShadowStregth);
        } else
            this.myRenderer.enabled = false;
        this.myRenderer.material.SetFloat("_ChromaKeyEnabled", (float)(this.myPreset.ChromaKeyEnabled ? 1 : 0));
        this.myRenderer.material.SetColor("_ChromaKey", this.myPreset.ChromaKeyColour);
        this.myRenderer.material.SetFloat("_ChromaKeyTolerance", this.myPreset.ChromaKeyTolerance);
        // Disabled renderers skip the layer filter so that it cannot re-enable them.
        if (!this.myRenderer.enabled)
            return;
        if (!this.myPreset.OnTerrainLayer)
            this.myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else
            this.myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }

    public void AtLevel() {
        this.myRenderer.enabled = true;
        if (this.myPreset.IgnoreTimeOfDay) {
            if (this.myRenderer.material.name != "SingleTileNoLight (Instance)")
                this.myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
        } else if (this.myRenderer.material.name != "SingleTile (Instance)")
            this.myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
        this.UpdateImageProperties();
        if (!this.myPreset.OnTerrainLayer)
            this.myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else
            this.myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }

    public void BelowLevel() {
        // The preset is hidden on lower levels when hideLowerLevel is set or when it opts out of
        // lower-level visibility. Otherwise it is drawn with brightness reduced by 0.033 when
        // darkenLowerLevel is on.
        if (MapOptions.hideLowerLevel || !this.myPreset.VisibleOnLowerLevels)
            this.myRenderer.enabled = false;
        else {
            this.myRenderer.enabled = true;
            if (this.myPreset.IgnoreTimeOfDay) {
                if (this.myRenderer.material.name != "SingleTileNoLight (Instance)")
                    this.myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
            } else if (this.myRenderer.material.name != "SingleTile (Instance)")
                this.myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
            this.UpdateImageProperties();
            Color color = new Color(this.myPreset.Hue, this.myPreset.Saturation, this.myPreset.Brightness - (!MapOptions.darkenLowerLevel ? 0.0f : 0.033f), this.myPreset.Opacity);
            this.myRenderer.material.SetColor("_HueColor", color);
            if (!this.myPreset.OnTerrainLayer)
                this.myRenderer.enabled = !MapOptions.onlyShowTerrain;
            else
                this.myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    /// <summary>
    /// This renderer makes no event subscription, so there is nothing to detach.
    /// </summary>
    public void OnRendererRemoved() { }

    /// <summary>
    /// Destroys the sprite created in SetImage, or the material's main texture for other renderers.
    /// </summary>
    public void ClearRenderer() {
        if (this.myRenderer is SpriteRenderer)
            UnityEngine.Object.Destroy((this.myRenderer as SpriteRenderer).sprite);
        else
            UnityEngine.Object.Destroy(this.myRenderer.material.mainTexture);
    }

    public void HiddenUpdate(bool update) {
        if (this.myRenderer == null || this.myRenderer.enabled == update)
            return;
        this.myRenderer.enabled = update;
    }

    /// <summary>
    /// Only note links get their collider rebuilt. The existing collider is destroyed, and a
    /// polygon collider is added when the note icon resolves to a single image, otherwise a box.
    /// Unlike SetImage, a null icon item or non-tile content simply leaves needsPolygon false.
    /// </summary>
    public void UpdateCollider() {
        bool needsPolygon = false;
        if (this.myPreset.ContentType.ToLower() == "note") {
            ContentItem noteItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(this.myPreset.ContentPath);
            if (noteItem != null) {
                DrasavoNoteUpgradeMeta noteUpgradeMeta = noteItem.As<DrasavoNoteUpgradeMeta>();
                if (FilesManager.FileExists(FilePathLocation.dataPath + Utilities.ReplaceExtension(noteUpgradeMeta.NoteIcon.IconPath, ".rwfile"))) {
                    ContentItem iconItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(noteUpgradeMeta.NoteIcon.IconPath, "rwfile"));
                    object content = iconItem != null ? iconItem.Content : null;
                    DrasavoTileUpgrade drasavoTileUpgrade;
                    if (content is DrasavoTile)
                        drasavoTileUpgrade = new DrasavoTileUpgrade(content as DrasavoTile);
                    else
                        drasavoTileUpgrade = content as DrasavoTileUpgrade;
                    if (drasavoTileUpgrade != null && drasavoTileUpgrade.Content is DrasavoImage) {
                        needsPolygon = true;
                    }
                }
            }
            UnityEngine.Object.Destroy(this.myRenderer.gameObject.GetComponent<Collider2D>());
            if (needsPolygon)
                this.myRenderer.gameObject.AddComponent<PolygonCollider2D>();
            else
                this.myRenderer.gameObject.AddComponent<BoxCollider2D>();
        }
    }
}
