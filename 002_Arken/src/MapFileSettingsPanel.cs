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
            // With no file path, fileInfo stays null and the size line is left blank.
            // FileInfo.Length throws FileNotFoundException when the file is missing, which the
            // catch below handles.
            FileInfo fileInfo = ((!string.IsNullOrEmpty(MapManagerUpgrade.CurrentMapMetaContent.FilePath)) ? new FileInfo(Utilities.ReplaceExtension(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath, ".rwmap")) : null);
            mapNameText.Text = "Name: " + currentMap.Name;
            creationDateText.Text = "Creation date: " + currentMapMeta.CreationDate;
            createdByText.Text = "Created by user: " + (string.IsNullOrEmpty(currentMapMeta.MapCreator) ? "Unknown" : currentMapMeta.MapCreator);
            lastModifiedText.Text = "Last modified: " + (string.IsNullOrEmpty(currentMapMeta.LastModified) ? "Unknown" : currentMapMeta.LastModified);
            filenameText.Text = "File name: " + ((!string.IsNullOrEmpty(MapManagerUpgrade.CurrentMapMetaContent.FilePath)) ? Path.GetFileName(Utilities.ReplaceExtension(MapManagerUpgrade.CurrentMapMetaContent.FilePath, ".rwmap")) : "");
            // Bytes go to megabytes with two decimals: 1572864 bytes shows as "1.50mB".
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
    /// <summary>
    /// Counts tiles grouped as "creator - pack", sorted by key, one "count&lt;TAB&gt;key" line
    /// each. Built-in assets and tiles without TileInfo are skipped.
    /// </summary>
    private string AssetsUsed
    {
        get
        {
            string text = "";
            System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>();
            if (MapManagerUpgrade.CurrentMap == null)
            {
                return "";
            }
            foreach (ArkenMapTileUpgradeBase item in MapManagerUpgrade.CurrentMap.AllContentDirectly)
            {
                if (item.TileInfo == null || LoadedTiles.IsBuiltInAsset(item.TileInfo))
                {
                    continue;
                }
                string text2 = item.TileInfo.TileCreator;
                string text3 = item.TileInfo.TilePack;
                // Content-link tiles take their creator and pack from the library item they point
                // to, not from the tile itself.
                if (item.TileInfo is ArkenTilePresetContentLink)
                {
                    ContentItem contentForRelativeFilePath = ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)item.TileInfo).ContentPath);
                    text2 = FilesManager.GetContentCreator(contentForRelativeFilePath);
                    text3 = FilesManager.GetContentPack(contentForRelativeFilePath);
                }
                string text4 = text2 + " - " + text3;
                // When both creator and pack are empty, the tile is counted under "Content
                // Library".
                if (string.IsNullOrEmpty(text2) && string.IsNullOrEmpty(text3))
                {
                    text4 = "Content Library";
                }
                if (!dictionary.ContainsKey(text4))
                {
                    dictionary.Add(text4, 0);
                }
                dictionary[text4]++;
            }
            System.Linq.IOrderedEnumerable<string> enumerable = dictionary.Keys.OrderBy((string x) => x);
            foreach (string item2 in enumerable)
            {
                text = text + dictionary[item2].ToString() + "\t" + item2 + "\n";
            }
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            // Removes the trailing newline. The empty case has already returned above.
            text = text.Substring(0, text.Length - 1);
            return text;
        }
    }
    public void GenerateTileList()
    {
        // Writes a pipe-separated list of the distinct presets behind the map's tiles to the
        // export folder, then opens it.
        string presetContents = "Name|Creator|Pack|Path\n";
        System.Collections.Generic.List<ArkenTilePresetBase> allPresets = new System.Collections.Generic.List<ArkenTilePresetBase>();
        // Tiles are sorted by creator, pack and name before the loop, so rows come out in that
        // order.
        foreach (ArkenMapTileUpgradeBase item in from x in MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull
                                                 orderby x.TileInfo.TileCreator, x.TileInfo.TilePack, x.TileInfo.TileName
                                                 select x)
        {
            if (!(item.TileInfo.TilePack == "MastersToolkit") && !(item.TileInfo is ArkenTilePresetContentLink))
            {
                ArkenTilePresetBase item2 = ArkenTilePresetBase.PresetForFileLoading(item.TileInfo);
                // Duplicates are skipped, so a tile used many times gives a single row.
                if (!allPresets.Contains(item2))
                {
                    allPresets.Add(item2);
                }
            }
        }
        foreach (ArkenTilePresetBase item3 in allPresets)
        {
            presetContents += $"{item3.TileName}|{item3.TileCreator}|{item3.TilePack}|{item3.TilePath}\n";
        }
        string text = FilePathLocation.exportPath + MapManagerUpgrade.CurrentMap.Name + "-AllTiles.csv";
        // An existing export of the same name is replaced.
        if (FilesManager.FileExists(text))
        {
            File.Delete(text);
        }
        File.WriteAllText(text, presetContents);
        OpenInFileBrowser.Open(text);
    }
    public void ShowMapInBrowser()
    {
        OpenInFileBrowser.Open(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath);
    }
}
