/*
 * Shows a preset's text through a TextMeshPro component on the renderer's object and keeps a
 * BoxCollider2D fitted to it. SetImage stores the preset and renderer and applies colour, outline,
 * style and size. SetImage or a font size change then rebuilds the collider, unless the preset is
 * super-locked and the user is not an admin. A rebuild first refreshes the text and its
 * ContentSizeFitter, then waits two frames in a coroutine before replacing the collider.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
public class TileRendererText : ITileRenderer
{
    private DrasavoTilePresetBase myPreset;
    private Renderer myRenderer;

    private TextMeshPro myText;
    private float prevFontSize;
    private bool ignoreTOD = false;

    public Renderer MyRenderer() => myRenderer;

    public void UpdateImageProperties()
    {
        // The local cast shadows the field, so text settings come from the text preset while tint,
        // opacity and lock state are read through this.myPreset.
        DrasavoTilePresetText myPreset = this.myPreset as DrasavoTilePresetText;

        if (myText == null)
            myText = myRenderer.gameObject.GetComponent<TextMeshPro>();
        myText.color = new Color(this.myPreset.Tint.r, this.myPreset.Tint.g, this.myPreset.Tint.b, this.myPreset.Opacity);
        myText.outlineWidth = myPreset.Outline ? myPreset.OutlineWidth : 0;
        myText.outlineColor = myPreset.OutlineColour;
        // The style is rebuilt from Normal on each call, so clearing Bold, Italic or Underline in
        // the preset removes it.
        myText.fontStyle = FontStyles.Normal;
        if (myPreset.Bold)
            myText.fontStyle |= FontStyles.Bold;
        if (myPreset.Italic)
            myText.fontStyle |= FontStyles.Italic;
        if (myPreset.Underline)
            myText.fontStyle |= FontStyles.Underline;
        if (myText.fontSize != myPreset.FontSize)
        {
            myText.fontSize = myPreset.FontSize;
            // A locked tile for a non-admin gets no collider rebuild, only a text refresh.
            if (!this.myPreset.SuperLocked || AccountManager.AdminUser)
                UpdateCollider();
            else
                RefreshText();
        }
    }

    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
    {
        myPreset = preset;
        myRenderer = renderer;
        myText = myRenderer.gameObject.GetComponent<TextMeshPro>();

        UpdateImageProperties();            // Early update of text object before enabled state is known to make renderer size changes prompt a collider update

        if (!preset.SuperLocked || AccountManager.AdminUser)
            UpdateCollider();
    }

    private float oldWidth = -1;

    public void UpdateCollider()
    {
        RefreshText();
        RunCoroutine.instance.Begin(UpdateColliderOneFrameDelay());
    }

    private void RefreshText()
    {
        myText = myRenderer.gameObject.GetComponent<TextMeshPro>();

        if (myText == null)
        {
            return;
        }

        myText.text = ((DrasavoTilePresetText)myPreset).Text;
        myText.fontSize = ((DrasavoTilePresetText)myPreset).FontSize;

        // A ContentSizeFitter set to preferred size is added once. Turning it off and on again
        // makes it lay out anew for the new text and size.
        if (myText.GetComponent<ContentSizeFitter>() == false)
        {
            ContentSizeFitter sizeFitter = myText.gameObject.AddComponent<ContentSizeFitter>();
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        myText.gameObject.GetComponent<ContentSizeFitter>().enabled = false;
        myText.gameObject.GetComponent<ContentSizeFitter>().enabled = true;
    }

    private IEnumerator UpdateColliderOneFrameDelay()
    {
        // Two frames pass so the fitter has resized the text before the new collider is created.
        yield return null;
        yield return null;

        // DestroyImmediate removes each Collider2D at once, which this loop needs; with a deferred
        // destroy, GetComponent would keep returning the same collider.
        while (myRenderer.GetComponent<Collider2D>() != null)
            UnityEngine.Object.DestroyImmediate(myRenderer.GetComponent<Collider2D>());

        if (myRenderer.gameObject.GetComponent<BoxCollider2D>() == false)       // Update collider's offset and size
        {
            myRenderer.gameObject.AddComponent<BoxCollider2D>();
        }
    }

    public void AboveLevel()
    {
        myRenderer.enabled = false;

        if (!myPreset.OnTerrainLayer && myRenderer.enabled == true)
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else if (myPreset.OnTerrainLayer && myRenderer.enabled == true)
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }
    public void AtLevel()
    {
        myRenderer.enabled = true;
    }
    public void BelowLevel()
    {
        if (MapOptions.hideLowerLevel)
            myRenderer.enabled = false;
        else
            myRenderer.enabled = true;
    }
    public void OnRendererRemoved()
    {

    }

    public void ClearRenderer()
    {
    }

    public void HiddenUpdate(bool update)
    {
        if (myRenderer == null)
            return;

        if (myRenderer.enabled != update)
            myRenderer.enabled = update;
    }
}
