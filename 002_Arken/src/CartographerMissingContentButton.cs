/*
 * Shows one missing preset as a row in the missing-content panel, with its name and a pack
 * tooltip, and lets the user drop replacement content or delete every instance. It listens to the
 * panel's found, not-found and deleted events. Found and not-found events go to all rows, and each
 * row reacts only when the event's preset has the same blank form as its own. If a replacement was
 * already recorded, its thumbnail is shown at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CartographerMissingContentButton : MonoBehaviour
{
    DrasavoTilePresetBase myPreset;

    public Image myImage;
    public DrasavoUIImage replacementImgBorder;
    public GameObject notSelectedObj;
    public TooltipTextObject tooltipSection;
    public DrasavoText presetNameText;

    CartographerMissingContentPanel basePanel;

    public void Initialize(DrasavoTilePresetBase preset, CartographerMissingContentPanel panel)
    {
        myPreset = preset;
        basePanel = panel;

        presetNameText.Text = preset.PresetName;

        // An empty TilePack is labelled as user generated content. Otherwise pack P from creator C
        // reads "Pack: P by C".
        tooltipSection.highlightText = "Name: " + preset.PresetName + "\nPack: " + (preset.TilePack == "" ? "User Generated Content" : preset.TilePack + " by " + preset.TileCreator);

        // These handlers are removed in OnDestroy, so Initialize must run before the row is
        // destroyed, or basePanel is still null there.
        basePanel.OnPresetFound += PresetFound;
        basePanel.OnPresetNotFound += PresetNotFound;
        basePanel.OnPresetDeleted += PresetDeleted;

        // Any exception while loading the replacement's metadata or thumbnail only shows a
        // one-second prompt, and the row keeps its unselected look.
        try
        {
            if (MapManagerUpgrade.instance.missingContent.PresetReplaced(preset))
            {
                DrasavoTileMeta replacementMeta = FilesManager.LoadFileRelativePath(MapManagerUpgrade.instance.missingContent.ReplacedContentForPreset(myPreset).TilePath) as DrasavoTileMeta;

                myImage.sprite = replacementMeta.Thumbnail.GetSprite(true);

                notSelectedObj.SetActive(false);
                myImage.gameObject.SetActive(true);
            }
        }
        catch (System.Exception)
        {
            PromptManager.TempPrompt("An error occurred setting this content", 1f);
        }
    }
    public DrasavoTilePresetBase Preset
    {
        get { return myPreset; }
    }
    void PresetFound(DrasavoTilePresetBase preset)
    {
        if (CartographerMissingContent.BlankPreset(preset) == CartographerMissingContent.BlankPreset(myPreset))
        {
            UpdateImage();
        }
    }
    void PresetNotFound(DrasavoTilePresetBase preset)
    {
        if (CartographerMissingContent.BlankPreset(preset) == CartographerMissingContent.BlankPreset(myPreset))
        {
            AutoFindFailed();
        }
    }
    public void UpdateImage()
    {
        // Looks the preset up among loaded tiles in its file-loading form. It returns quietly at
        // the first missing step: no tile, no thumbnail, or no thumbnail texture.
        DrasavoTileUpgrade tileForPreset = LoadedTiles.GetTileForPreset(DrasavoTilePresetBase.PresetForFileLoading(myPreset));

        Debug.Log("Updating image!");
        Debug.Log("My preset: " + myPreset?.ToString());
        if (tileForPreset == null) 
        {
            Debug.Log("No tile");
            return; 
        }
        if (tileForPreset.Thumbnail == null) 
        {
            Debug.Log("No thumbnail");
            return;
        }
        if (tileForPreset.Thumbnail.GetTexture(true, false) == null) 
        {
            Debug.Log("No thumbnail texture");
            return; 
        }

        myImage.sprite = tileForPreset.Thumbnail.GetSprite(true);

        notSelectedObj.SetActive(false);
        myImage.gameObject.SetActive(true);

        // On success the border turns green and the map objects tracked for this preset are
        // refreshed, so they pick up the tile that is now loaded.
        replacementImgBorder.color = UISettings.DrasavoGreen;

        MapManagerUpgrade.instance.missingContent.RefreshMissingContent(myPreset);
    }
    public void AutoFindFailed()
    {
        // Marks a failed auto-find with a red border and leaves the image as it is.
        replacementImgBorder.color = UISettings.DrasavoRed;
    }
    public void ReplacePreset(ContentItem content)
    {
        DrasavoTileMeta meta = content.As<DrasavoTileMeta>();
        // Group and text tiles are refused with a prompt, and nothing changes.
        if (meta.TileCategory == DrasavoTileUpgrade.TileCategory.Group)
        {
            PromptManager.TempPrompt("Group objects can't be dragged here", 0f);
            return;
        }
        if (meta.TileCategory == DrasavoTileUpgrade.TileCategory.Text)
        {
            PromptManager.TempPrompt("Text objects can not be dragged here", 0f);
            return;
        }
        // Only the first variation of the dropped tile is used. If it has no tile path, it takes
        // the content's file path, and the content is saved so that path is kept.
        DrasavoTilePresetBase preset = meta.Variations[0];
        if (string.IsNullOrEmpty(preset.TilePath))
        {
            preset.SetTilePath(content.FilePath);
            FilesManager.SaveFile(content);
        }

        // Unloads the missing preset's tile before the replacement starts updating map objects.
        LoadedTiles.RemoveTile(myPreset);

        MapManagerUpgrade.instance.missingContent.ReplaceMissingContent(myPreset, preset);

        myImage.sprite = meta.Thumbnail.GetSprite(true);

        notSelectedObj.SetActive(false);
        myImage.gameObject.SetActive(true);
    }
    public void DeletePreset()
    {
        PromptManager.YesNoPrompt("Are you sure you want to delete all instances of " + myPreset.PresetName + " in this map?", ConfirmDelete);
    }
    void ConfirmDelete(bool confirm)
    {
        if (confirm)
        {
            MapManagerUpgrade.instance.missingContent.DeleteMissingContent(myPreset);

            try
            {
                Destroy(gameObject);
            }
            catch { }
        }
    }
    void PresetDeleted(DrasavoTilePresetBase preset)
    {
        // Compares the preset as given with ==, not its blank form as the found and not-found
        // handlers do.
        if (preset == myPreset)
        {
            Destroy(gameObject);
        }
    }
    private void OnDestroy()
    {
        basePanel.OnPresetFound -= PresetFound;
        basePanel.OnPresetNotFound -= PresetNotFound;
        basePanel.OnPresetDeleted -= PresetDeleted;
    }
}
