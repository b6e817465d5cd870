/*
 * Draws a tileable preset as a repeating texture on a world-space brush material and keeps that
 * material's shader properties in step with the preset. SetImage must run first. It stores the
 * preset and renderer, picks the plain or soft brush material and loads the tile's texture, using
 * the first animation frame for animated presets. It then pushes all properties, derives a default
 * tile scale, adds a collider and subscribes to offset changes. UpdateImageProperties swaps
 * between lit and unlit materials while carrying the texture across, and the level methods toggle
 * visibility and recolour the tile for the map level being viewed.
 */
using System;
using UnityEngine;

/// <summary>
/// Renders a tileable brush preset as a world-space tiled material; the preset must be a
/// DrasavoTilePresetTileable.
/// </summary>
public class TileRendererBrush : ITileRenderer {
    private DrasavoTilePresetTileable myPreset;
    private Renderer myRenderer;
    /// <summary>
    /// True while the renderer holds a NoLight material; it is compared with the preset's
    /// IgnoreTimeOfDay so the material is swapped only when the two disagree.
    /// </summary>
    private bool ignoreTOD;
    /// <summary>
    /// Set once the offset handler is attached, so repeated SetImage calls do not attach it again.
    /// </summary>
    private bool subscribed;

    public Renderer MyRenderer() => myRenderer;

    /// <summary>
    /// Swapping materials discards shader properties, so each branch reads the texture from the old
    /// material and reapplies it and _TexRatio to the new one; for example, a texture 512 wide and
    /// 256 high gives a ratio of 0.5. Every other property is then rewritten from the preset on
    /// each call.
    /// </summary>
    public void UpdateImageProperties() {
        if (this.myPreset.IgnoreTimeOfDay && !this.ignoreTOD) {
            Texture texture = this.myRenderer.material.GetTexture("_TiledTex");
            this.myRenderer.material =
                (!this.myPreset.SoftBrush ? Resources.Load("Materials/WorldSpaceBrushNoLight") : Resources.Load("Materials/WorldSpaceBrushSoftNoLight")) as Material;
            this.myRenderer.material.SetTexture("_TiledTex", texture);
            this.myRenderer.material.SetFloat("_TexRatio", (float)texture.height / (float)texture.width);
            this.ignoreTOD = true;
        } else if (this.ignoreTOD && !this.myPreset.IgnoreTimeOfDay) {
            Texture texture = this.myRenderer.material.GetTexture("_TiledTex");
            this.myRenderer.material = (!this.myPreset.SoftBrush ? Resources.Load("Materials/WorldSpaceBrush") : Resources.Load("Materials/WorldSpaceBrushSoft")) as Material;
            this.myRenderer.material.SetTexture("_TiledTex", texture);
            this.myRenderer.material.SetFloat("_TexRatio", (float)texture.height / (float)texture.width);
            this.ignoreTOD = false;
        }
        this.myRenderer.material.SetColor("_TintColor", this.myPreset.Tint);
        // With hiddenContentTransparent on, a hidden preset is drawn at alpha 0.25 instead of its
        // Opacity.
        this.myRenderer.material.SetColor("_HueColor", new Color(this.myPreset.Hue, this.myPreset.Saturation, this.myPreset.Brightness, MapOptions.hiddenContentTransparent ? (this.myPreset.Hidden ? 0.25f : this.myPreset.Opacity) : this.myPreset.Opacity));
        this.myRenderer.material.SetVector("_BaseScale", new Vector4(1f, 1f, this.myPreset.TileScale, 1f));
        this.myRenderer.material.SetFloat("_Rotation", this.myPreset.TileRotation);
        this.myRenderer.material.SetFloat("_Noise", (float)(this.myPreset.Noise ? 1 : 0));
        this.myRenderer.material.SetFloat("_NoiseSeed", this.myPreset.NoiseSeed);
        this.myRenderer.material.SetFloat("_NoisePeriod", this.myPreset.NoiseScale);
        this.myRenderer.material.SetFloat("_NoiseAddition", this.myPreset.NoiseAddition);
        this.myRenderer.material.SetFloat("_ChromaKeyEnabled", (float)(this.myPreset.ChromaKeyEnabled ? 1 : 0));
        this.myRenderer.material.SetColor("_ChromaKey", this.myPreset.ChromaKeyColour);
        this.myRenderer.material.SetFloat("_ChromaKeyTolerance", this.myPreset.ChromaKeyTolerance);
        this.myRenderer.material.SetColor("_ChromaKeyReplacementColour", this.myPreset.ChromaKeyReplacementColour);
        this.myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", this.myPreset.ChromaKeyReplacementAlpha);
    }

    /// <summary>
    /// Offsets are scaled by texture width over 100 and by ImageQualityMultiplier: an x offset of
    /// 50 on a 200-wide texture with multiplier 1 yields 100. A missing offset is first set to zero
    /// so the reads below have a value.
    /// </summary>
    private void UpdatePositionOffset() {
        Texture texture = this.myRenderer.material.GetTexture("_TiledTex");
        if (this.myPreset.TileOffsetPosition == null)
            this.myPreset.SetTileOffsetPosition(new SVector2(0.0f, 0.0f));
        this.myRenderer.material.SetVector("_PositionOffset", new Vector4(this.myPreset.TileOffsetPosition.x * texture.width / 100f * MapOptions.ImageQualityMultiplier, this.myPreset.TileOffsetPosition.y * texture.width / 100f * MapOptions.ImageQualityMultiplier, 0.0f, 0.0f));
    }

    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer) {
        this.myPreset = preset as DrasavoTilePresetTileable;
        this.myRenderer = renderer;
        // Without a loaded tile the method returns before replacing the material, adding a
        // collider or subscribing.
        DrasavoTileUpgrade tileForPreset = LoadedTiles.GetTileForPreset(preset);
        if (tileForPreset == null)
            return;
        this.myRenderer.material = (!this.myPreset.SoftBrush ? Resources.Load("Materials/WorldSpaceBrush") : Resources.Load("Materials/WorldSpaceBrushSoft")) as Material;
        Texture2D texture2D = preset.Category == DrasavoTileUpgrade.TileCategory.Animated ? tileForPreset.AnimationContent[0].GetTiledTexture() : tileForPreset.ObjectContent.GetTiledTexture();
        renderer.material.SetTexture("_TiledTex", texture2D);
        Material material = renderer.material;
        this.UpdateImageProperties();
        this.UpdatePositionOffset();
        // A scale of exactly 1 is replaced with 100 divided by the texture width, for example
        // 0.195 for a 512-wide texture. It is written back to the preset before _BaseScale is set
        // again.
        if (this.myPreset.TileScale == 1f)
            this.myPreset.SetTileScale(100f / texture2D.width);
        material.SetVector("_BaseScale", new Vector4(1f, 1f, ((DrasavoTilePresetTileable)preset).TileScale, 1f));
        material.SetFloat("_Rotation", ((DrasavoTilePresetTileable)preset).TileRotation);
        // A box collider is added only when none exists, and for super-locked presets only when
        // the account is an admin.
        if (!renderer.gameObject.GetComponent<Collider2D>() && (!preset.SuperLocked || AccountManager.AdminUser))
            renderer.gameObject.AddComponent<BoxCollider2D>();
        if (this.subscribed)
            return;
        this.myPreset.OnUpdateTilePositionOffset += new VoidEvent(this.UpdatePositionOffset);
        this.subscribed = true;
    }

    public void AboveLevel() => this.myRenderer.enabled = false;

    /// <summary>
    /// The final enabled state depends only on the layer filter: object-layer presets hide when
    /// only terrain is shown, and terrain presets hide when only the object layer is shown. Alpha
    /// here is the plain Opacity, without the hidden-content transparency.
    /// </summary>
    public void AtLevel() {
        this.myRenderer.enabled = true;
        if (!this.myPreset.OnTerrainLayer)
            this.myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else
            this.myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        Color color = new Color(this.myPreset.Hue, this.myPreset.Saturation, this.myPreset.Brightness, this.myPreset.Opacity);
        this.myRenderer.material.SetColor("_HueColor", color);
        this.myRenderer.material.SetFloat("_ChromaKeyEnabled", (float)(this.myPreset.ChromaKeyEnabled ? 1 : 0));
        this.myRenderer.material.SetColor("_ChromaKey", this.myPreset.ChromaKeyColour);
        this.myRenderer.material.SetFloat("_ChromaKeyTolerance", this.myPreset.ChromaKeyTolerance);
    }

    public void BelowLevel() {
        if (MapOptions.hideLowerLevel) {
            this.myRenderer.enabled = false;
        } else {
            this.myRenderer.enabled = true;
            // darkenLowerLevel lowers brightness by 0.033, so 1.0 becomes 0.967.
            Color color = new Color(this.myPreset.Hue, this.myPreset.Saturation, this.myPreset.Brightness - (!MapOptions.darkenLowerLevel ? 0.0f : 0.033f), this.myPreset.Opacity);
            this.myRenderer.material.SetColor("_HueColor", color);
            this.myRenderer.material.SetFloat("_ChromaKeyEnabled", (float)(this.myPreset.ChromaKeyEnabled ? 1 : 0));
            this.myRenderer.material.SetColor("_ChromaKey", this.myPreset.ChromaKeyColour);
            this.myRenderer.material.SetFloat("_ChromaKeyTolerance", this.myPreset.ChromaKeyTolerance);
            if (!this.myPreset.OnTerrainLayer)
                this.myRenderer.enabled = !MapOptions.onlyShowTerrain;
            else
                this.myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    /// <summary>
    /// Removing a new delegate for the same instance method detaches the one added in SetImage,
    /// since delegates compare by target and method.
    /// </summary>
    public void OnRendererRemoved() => this.myPreset.OnUpdateTilePositionOffset -= new VoidEvent(this.UpdatePositionOffset);

    /// <summary>
    /// Destroys the tiled texture read from the material and detaches the offset handler.
    /// </summary>
    public void ClearRenderer() {
        if (this.myRenderer.material.HasProperty("_TiledTex"))
            UnityEngine.Object.Destroy(this.myRenderer.material.GetTexture("_TiledTex"));
        this.myPreset.OnUpdateTilePositionOffset -= new VoidEvent(this.UpdatePositionOffset);
    }

    /// <summary>
    /// Writes enabled only when it differs from the requested state; a null renderer is ignored.
    /// </summary>
    public void HiddenUpdate(bool update) {
        if (this.myRenderer == null || this.myRenderer.enabled == update)
            return;
        this.myRenderer.enabled = update;
    }

    public void UpdateCollider() { }
}
