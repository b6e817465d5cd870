/*
 * Shows a preview of the current selection from SelectedContentManager in a UI raw image:
 * thumbnail, name, a "+N items" count and next/previous buttons. While enabled it listens to the
 * manager's item-updated event, which rebuilds the whole view. It also listens to the editing
 * manager's image-update event, which only reapplies tint, hue values and name. Shader colours go
 * to a per-instance material copy, and the image's RectTransform offsets are set to letterbox the
 * thumbnail by its aspect ratio.
 */
using Crosstales.FB;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class SelectedContentImage : MonoBehaviour
{
    public DrasavoUIRawImage selectedContentImage;
    public DrasavoText selectedContentNameText;
    public TextButton selectedContentCountText;
    public GameObject nextContentButton;
    public GameObject previousContentButton;

    /// <summary>
    /// Read in Awake before any change, and restored for normal thumbnails after a barrier preset
    /// has set the colour to clear.
    /// </summary>
    private Color defaultImageColor;

    void Awake()
    {
        // Works on a copy of the material, so the SetColor calls below change only this image and
        // not the shared material or other images using it.
        selectedContentImage.material = Instantiate(selectedContentImage.material);
        defaultImageColor = selectedContentImage.color;
    }

    void OnEnable()
    {
        SelectedContentManager.OnSelectedItemUpdated += UpdateSelectedContentImage;
        ContentEditingManager.OnImageUpdateRequired += UpdateImageProperties;
        // Events raised while the component was disabled were not received, so the view is synced
        // once on enable.
        UpdateSelectedContentImage();
    }

    void OnDisable()
    {
        SelectedContentManager.OnSelectedItemUpdated -= UpdateSelectedContentImage;
        ContentEditingManager.OnImageUpdateRequired -= UpdateImageProperties;
    }

    void UpdateSelectedContentImage()
    {
        UpdateSelectedContentName();

        if (selectedContentCountText != null)
        {
            if (SelectedContentManager.NoOfSelectedContent > 1)
            {
                selectedContentCountText.gameObject.SetActive(true);
                // Counts the items besides the current one, e.g. 3 selected shows "+2 items"; the
                // navigation buttons are toggled only when the count text is assigned.
                selectedContentCountText.Text = string.Format("+{0} items", SelectedContentManager.NoOfSelectedContent - 1);
                nextContentButton.SetActive(true);
                previousContentButton.SetActive(true);
            }
            else
            {
                selectedContentCountText.gameObject.SetActive(false);
                nextContentButton.SetActive(false);
                previousContentButton.SetActive(false);
            }
        }

        if (SelectedContentManager.NoOfSelectedContent == 0)
        {
            // With nothing selected the thumbnail is cleared and _HueColor gets zero alpha;
            // SetCorrectImageRatio is skipped, so the earlier insets remain.
            selectedContentImage.texture = null;
            selectedContentImage.material.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, 0.0f));
        }
        else
        {
            // Barrier presets show no thumbnail and a transparent image; the null texture later
            // takes the fixed 6-pixel inset.
            if (SelectedContentManager.CurrentlySelectedPreset.TileType == DrasavoTile.TileType.Barrier)
            {
                selectedContentImage.texture = null;
                selectedContentImage.color = Color.clear;
            }
            else
            {
                selectedContentImage.texture = UIUtilities.GetThumbnailFromPreset(SelectedContentManager.CurrentlySelectedPreset);
                selectedContentImage.color = defaultImageColor;
            }
           
            // apply hue
            UpdateImageProperties();

            // Must follow the texture assignment, because the insets are computed from the new
            // texture's width and height.
            SetCorrectImageRatio();
        }
    }

    void UpdateImageProperties()
    {
        // Also called by the editing manager, so it reads the current preset fresh and does
        // nothing on an empty selection.
        if (SelectedContentManager.CurrentlySelectedPreset != null)
        {
            selectedContentImage.material.SetColor("_Color", SelectedContentManager.CurrentlySelectedPreset.Tint);
            // Packs hue, saturation, brightness and opacity into the RGBA channels of _HueColor,
            // while the tint goes to _Color.
            selectedContentImage.material.SetColor("_HueColor", new Color(SelectedContentManager.CurrentlySelectedPreset.Hue,
                                           SelectedContentManager.CurrentlySelectedPreset.Saturation,
                                           SelectedContentManager.CurrentlySelectedPreset.Brightness,
                                           SelectedContentManager.CurrentlySelectedPreset.Opacity));
            UpdateSelectedContentName();
        }
    }

    private void UpdateSelectedContentName()
    {
        if (selectedContentNameText != null)
        {
            if (SelectedContentManager.NoOfSelectedContent == 0)
            {
                selectedContentNameText.Text = "No content selected";
            }
            else
            {
                selectedContentNameText.Text = SelectedContentManager.CurrentlySelectedPreset.PresetName;
            }
        }
    }

    void SetCorrectImageRatio()
    {
        if (selectedContentImage.texture == null)
        {
            selectedContentImage.GetComponent<RectTransform>().offsetMin = new Vector2(6, 6);
            selectedContentImage.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -6);
            return;
        }

        float imageRatio = (float)selectedContentImage.texture.width / (float)selectedContentImage.texture.height;

        // Caps the ratio at 4, so a 1000x100 texture is laid out as 4:1.
        if (imageRatio > 4)
            imageRatio = 4;

        if (imageRatio >= 1)
        {
            // Wide texture: the top and bottom insets share width minus width/ratio, plus 12 for
            // the borders. E.g. width 100 and ratio 2 give 100 - 50 + 12 = 62, so 31 at top and
            // bottom and 6 at the sides.
            float targetHeight = selectedContentImage.rectTransform.rect.width - (selectedContentImage.rectTransform.rect.width / imageRatio) + 12;
            selectedContentImage.GetComponent<RectTransform>().offsetMin = new Vector2(6, targetHeight / 2);
            selectedContentImage.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -targetHeight / 2);
        }
        else
        {
            // Tall texture: the same on the horizontal axis using height*ratio; e.g. height 100
            // and ratio 0.5 give 62, so 31 on each side.
            float targetWidth = selectedContentImage.rectTransform.rect.height - (selectedContentImage.rectTransform.rect.height * imageRatio) + 12;
            selectedContentImage.GetComponent<RectTransform>().offsetMin = new Vector2(targetWidth / 2, 6);
            selectedContentImage.GetComponent<RectTransform>().offsetMax = new Vector2(-targetWidth / 2, -6);
        }
    }

    public void ShowSelectedContent()
    {
        CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.LayerStack);
    }
}
