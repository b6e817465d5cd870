/*
 * Shows one pack as a row with its name, its tiled image and an enabled toggle, and keeps the
 * toggle and the name colour in step with the library's enabled state. User clicks go through
 * TogglePackEnabled to the library. Changes made elsewhere arrive through OnEnabledPackChanged,
 * which the row listens to only while it is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class EnabledPackItem : MonoBehaviour
{
    public ArkenText packNameText;
    public ArkenCheckbox packEnabledToggle;
    public ArkenUIRawImage packImage;
    private ArkenPackMeta packMeta;
    public void Initialize(ArkenPackMeta pack)
    {
        packMeta = pack;
        packNameText.Text = pack.Name;
        packNameText.ignoreUIColours = true;
        packEnabledToggle.onValueChanged.AddListener(TogglePackEnabled);
        packImage.texture = pack.Image.GetTiledTexture();
        packImage.GetComponent<TooltipTextObject>().SetHighlightTexture(pack.Image.GetTiledTexture());
    }
    private void OnEnable()
    {
        ArkenLibraryUpgrade.OnEnabledPackChanged += EnabledPackChanged;
        packEnabledToggle.SetIsOnWithoutNotify(ArkenLibraryUpgrade.PackEnabled(packMeta));
        packEnabledToggle.RefreshButton();
        SetPackTextColour();
    }
    private void SetPackTextColour()
    {
        // Enabled packs show their name in the selected colour and disabled packs in the light
        // colour.
        packNameText.color = (ArkenLibraryUpgrade.PackEnabled(packMeta) ? UISettings.UISelectedColor : UISettings.UILightColor);
    }
    private void EnabledPackChanged(string packName, string packCreator)
    {
        // Only events that name this row's pack, matched on both name and creator, update it. The
        // toggle is set without notify so that TogglePackEnabled does not run a second time.
        if (!(packMeta.Name != packName) && !(packMeta.Creator != packCreator))
        {
            packEnabledToggle.SetIsOnWithoutNotify(ArkenLibraryUpgrade.PackEnabled(packMeta));
            packEnabledToggle.RefreshButton();
            SetPackTextColour();
        }
    }
    private void TogglePackEnabled(bool val)
    {
        if (val)
        {
            ArkenLibraryUpgrade.SetPackEnabled(packMeta);
        }
        else
        {
            ArkenLibraryUpgrade.SetPackDisabled(packMeta);
        }
        SetPackTextColour();
    }
    private void OnDisable()
    {
        ArkenLibraryUpgrade.OnEnabledPackChanged -= EnabledPackChanged;
    }
}
