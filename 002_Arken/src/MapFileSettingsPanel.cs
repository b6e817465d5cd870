/*
 * Shows the open map's file details and a per-pack count of the assets it uses, and can export its
 * tile list. OnEnable reads the current map, its meta and the .rwmap file beside the meta
 * content's path, and fills one text field per detail. AssetsUsed walks every tile to group and
 * count assets that are not built in. GenerateTileList writes a pipe-separated CSV of distinct
 * presets to the export folder and opens it.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
public class MapFileSettingsPanel : MonoBehaviour
{
    public ArkenText mapNameText;
    public ArkenText creationDateText;
    public ArkenText lastModifiedText;
    public ArkenText createdByText;
    public ArkenText filenameText;
    public ArkenText fileSizeText;
    public ArkenText assetsUsedText;
    private void OnEnable()
    {
        ArkenMapUpgrade currentMap = MapManagerUpgrade.CurrentMap;
        ArkenMapMeta currentMapMeta = MapManagerUpgrade.CurrentMapMeta;
        try
        {
            // FileInfo is built only when the content has a file path. Without one, the file name
            // and size lines are left blank.
            FileInfo fileInfo = ((!string.IsNullOrEmpty(MapManagerUpgrade.CurrentMapMetaContent.FilePath)) ? new FileInfo(Utilities.ReplaceExtension(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath, ".rwmap")) : null);
            mapNameText.Text = "Name: " + currentMap.Name;
            creationDateText.Text = "Creation date: " + currentMapMeta.CreationDate;
            createdByText.Text = "Created by user: " + (string.IsNullOrEmpty(currentMapMeta.MapCreator) ? "Unknown" : currentMapMeta.MapCreator);
            lastModifiedText.Text = "Last modified: " + (string.IsNullOrEmpty(currentMapMeta.LastModified) ? "Unknown" : currentMapMeta.LastModified);
            filenameText.Text = "File name: " + ((!string.IsNullOrEmpty(MapManagerUpgrade.CurrentMapMetaContent.FilePath)) ? Path.GetFileName(Utilities.ReplaceExtension(MapManagerUpgrade.CurrentMapMetaContent.FilePath, ".rwmap")) : "");
            // Bytes are divided by 1024 twice to give megabytes with two decimals, so 3,145,728
            // bytes shows as 3.00mB. FileInfo.Length throws FileNotFoundException when the file is
            // missing. In that case the lines already filled keep their new values and the
            // remaining lines are not updated.
            fileSizeText.Text = "File size: " + ((fileInfo == null) ? "" : ((float)fileInfo.Length / 1024f / 1024f).ToString("F2") + "mB");
            assetsUsedText.Text = AssetsUsed;
        }
        catch (FileNotFoundException)
        {
            PromptManager.TempPrompt("Could not find map file:\n" + Utilities.ReplaceExtension(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath, ".rwmap"), 1.5f);
        }
        catch (System.Exception ex)
        {
            throw ex;
        }
    }
    private string AssetsUsed
    {
        get
        {
            string text = "";
            System.Collections.Generic.Dictionary<string, int> tileCounts = new System.Collections.Generic.Dictionary<string, int>();
            if (MapManagerUpgrade.CurrentMap == null)
            {
                return "";
            }
            foreach (ArkenMapTileUpgradeBase tile in MapManagerUpgrade.CurrentMap.AllContentDirectly)
            {
                if (tile.TileInfo == null || LoadedTiles.IsBuiltInAsset(tile.TileInfo))
                {
                    continue;
                }
                string creator = tile.TileInfo.TileCreator;
                string pack = tile.TileInfo.TilePack;
                // For content links, the creator and pack come from the library item at the link's
                // content path and not from the tile info.
                if (tile.TileInfo is ArkenTilePresetContentLink)
                {
                    ContentItem contentForRelativeFilePath = ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)tile.TileInfo).ContentPath);
                    creator = FilesManager.GetContentCreator(contentForRelativeFilePath);
                    pack = FilesManager.GetContentPack(contentForRelativeFilePath);
                }
                string group = creator + " - " + pack;
                // Tiles that have neither a creator nor a pack are counted in one shared Content
                // Library group rather than under a bare " - " label.
                if (string.IsNullOrEmpty(creator) && string.IsNullOrEmpty(pack))
                {
                    group = "Content Library";
                }
                if (!tileCounts.ContainsKey(group))
                {
                    tileCounts.Add(group, 0);
                }
                tileCounts[group]++;
            }
            foreach (string group in tileCounts.Keys.OrderBy((string x) => x))
            {
                text = text + tileCounts[group].ToString() + "\t" + group + "\n";
            }
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return text.Substring(0, text.Length - 1);
        }
    }
    public void GenerateTileList()
    {
        string presetContents = "Name|Creator|Pack|Path\n";
        System.Collections.Generic.List<ArkenTilePresetBase> allPresets = new System.Collections.Generic.List<ArkenTilePresetBase>();
        foreach (ArkenMapTileUpgradeBase tile in from x in MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull
                                                 orderby x.TileInfo.TileCreator, x.TileInfo.TilePack, x.TileInfo.TileName
                                                 select x)
        {
            // Because the tiles are sorted by creator, pack and name, the CSV rows come out in
            // that order. Tiles from the MastersToolkit pack and content links are skipped.
            if (!(tile.TileInfo.TilePack == "MastersToolkit") && !(tile.TileInfo is ArkenTilePresetContentLink))
            {
                ArkenTilePresetBase preset = ArkenTilePresetBase.PresetForFileLoading(tile.TileInfo);
                // Presets are deduplicated with List.Contains, so two tiles become one row only
                // when their presets compare equal.
                if (!allPresets.Contains(preset))
                {
                    allPresets.Add(preset);
                }
            }
        }
        foreach (ArkenTilePresetBase preset in allPresets)
        {
            presetContents += $"{preset.TileName}|{preset.TileCreator}|{preset.TilePack}|{preset.TilePath}\n";
        }
        // The map name is appended directly to exportPath, and any existing file with that name is
        // deleted and replaced.
        string filePath = FilePathLocation.exportPath + MapManagerUpgrade.CurrentMap.Name + "-AllTiles.csv";
        if (FilesManager.FileExists(filePath))
        {
            File.Delete(filePath);
        }
        File.WriteAllText(filePath, presetContents);
        OpenInFileBrowser.Open(filePath);
    }
    public void ShowMapInBrowser()
    {
        OpenInFileBrowser.Open(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath);
    }
}
