/*
 * Counts the asset types in each installed pack of the pinned creator and writes the totals as a
 * CSV file. Pressing Space resets the result list and starts a coroutine. The coroutine loads
 * every .rwmeta file under each pack's Media folder, sorts it into one PackAssetCount, and yields
 * per file and for half a second per pack to spread the work. When all packs are done, the rows
 * are joined under a header and written in one go.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CountAssets : MonoBehaviour
{
    private void Update() {
        if(Input.GetKeyDown(KeyCode.Space)) {
            StartAssetCount();
        }
    }

    private List<PackAssetCount> packs;

    public void StartAssetCount() {
        packs = new List<PackAssetCount>();
        StartCoroutine(AssetCount());
    }

    private IEnumerator AssetCount() {
        foreach (var pack in PackInfoManager.instance.GetAllPacksForCreator("Quavobex"))
        {
            if(InstallLocationManager.PackInstalled(pack.Identifier, pack.Name)) {
                Debug.Log("Getting content for pack: " + pack.Name);

                PackAssetCount packAssets = new PackAssetCount(pack.Name);

                foreach(string file in FilesManager.GetFiles(InstallLocationManager.GetPath(pack.Identifier) + "Media/", "*.rwmeta")) {
                    var fileReference = FilesManager.LoadFile(file);
                    ArkenTileMeta meta = fileReference as ArkenTileMeta;

                    FileInfo f = new FileInfo(file);
                    // Files whose folder ends in a backslash then Hidden items are skipped after
                    // loading; this test uses the Windows separator only.
                    if (f.DirectoryName.EndsWith("\\Hidden items"))
                    {
                        continue;
                    }

                    yield return null;

                    // The category is checked first: Animated and Video count as animated, and
                    // Group counts as modular. Single metas are classified by their first
                    // variation. Any other category, or a Single with no variations, counts
                    // nothing.
                    if (meta.TileCategory == ArkenTileUpgrade.TileCategory.Animated || meta.TileCategory == ArkenTileUpgrade.TileCategory.Video)
                    {
                        packAssets.animatedCount++;
                    }
                    else if (meta.TileCategory == ArkenTileUpgrade.TileCategory.Group)
                    {
                        packAssets.modularCount++;
                    }
                    else if (meta.TileCategory == ArkenTileUpgrade.TileCategory.Single && meta.Variations.Count > 0)
                    {
                        // Because the is test also matches derived types, the specific preset
                        // types are tested before ArkenTilePreset; a first variation matching none
                        // of them counts nothing.
                        if (meta.Variations[0] is ArkenTilePresetRepeatable)
                        {
                            packAssets.lineCount++;
                        }
                        else if (meta.Variations[0] is ArkenTilePresetTileable)
                        {
                            packAssets.textureCount++;
                        }
                        else if (meta.Variations[0] is ArkenTilePresetGroup)
                        {
                            packAssets.modularCount++;
                        }
                        else if (meta.Variations[0] is ArkenTilePresetVideo)
                        {
                            packAssets.animatedCount++;
                        }
                        else if (meta.Variations[0] is ArkenTilePreset)
                        {
                            // Plain presets inside a Tokens folder, with either separator, count
                            // as tokens; all others count as objects.
                            if (file.Contains("/Tokens/") || file.Contains("\\Tokens\\"))
                            {
                                packAssets.tokenCount++;
                            }
                            else
                            {
                                packAssets.objectCount++;
                            }
                        }
                    }
                }

                Debug.Log("Final asset count for " + packAssets.CurrentCount());

                packs.Add(packAssets);
                // Half-second pause after each installed pack.
                yield return new WaitForSeconds(0.5f);
            }
        }

        Debug.Log("Writing pack asset count...");
        // The header columns follow the same order in which OutputPackCount writes its values.
        string ret = "Pack name,Objects,Textures,Lines,Animated,Tokens,Modular\n";

        foreach(PackAssetCount pack in packs) {
            Debug.Log("Writing pack: " + pack.PackName);
            ret += pack.OutputPackCount();
            ret += "\n";
        }

        // Overwrites the file at this fixed path on every run.
        File.WriteAllText("E:\\Temp2\\ArkenPacksAssetCount.csv", ret);
        Debug.Log("Done!");
    }

    /// <summary>
    /// Per-pack tally. Every installed pack adds a row, so a pack with no countable files still
    /// gets a row of zeros.
    /// </summary>
    public class PackAssetCount {
        private string packName;
        public int objectCount;
        public int textureCount;
        public int lineCount;
        public int animatedCount;
        public int tokenCount;
        public int modularCount;

        public PackAssetCount(string pack) {
            packName = pack;
            objectCount = 0;
            textureCount = 0;
            lineCount = 0;
            animatedCount = 0;
            tokenCount = 0;
            modularCount = 0;
        }

        public string PackName => packName;

        /// <summary>
        /// Builds a CSV row without a trailing newline, which AssetCount adds; e.g. a pack with 4
        /// objects and 2 tokens gives Name,4,0,0,0,2,0.
        /// </summary>
        public string OutputPackCount() {
            return packName + "," + objectCount + "," + textureCount + "," + lineCount + "," + animatedCount + "," + tokenCount + "," + modularCount;
        }

        /// <summary>
        /// Multi-line form used for the log line after each pack.
        /// </summary>
        public string CurrentCount() {
            return packName + "\nObjects: " + objectCount + "\nTextures: " + textureCount + "\nLines: " + lineCount + "\nAnimated: " + animatedCount + "\nTokens: " + tokenCount + "\nModular: " + modularCount;
        }
    }
}
