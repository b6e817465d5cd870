/*
 * Flattens each pack's Media/Cartographer tree back into its Tiles folder for every allowed
 * product, every community pack and the user's MyAssets, pruning orphaned metas first. A pack is
 * processed only if its Cartographer folder exists. An alert reports completion once all three
 * passes finish.
 */
using System.IO;
using UnityEngine;

/* 
    Moves media files from the globalised folder back into their respsective pack folders.
*/

public class TileDowngrade : MonoBehaviour
{
    public void Downgrade() {
        //Quavobex content
        string[] avaliablePacks = PackAuthManager.GetAllowedProducts();
        foreach(string pack in avaliablePacks) {
            string directory = InstallLocationManager.GetPath(pack) + "Media/Cartographer/";

            if(Directory.Exists(directory)) {
                // Orphaned metas are removed before the move so they are not carried into Tiles.
                ProcessMetaFiles(directory);
                MoveAllFilesForPack(directory, pack);
            }
        }

        //Community packs
        foreach(PackInfo pack in PackInfoManager.communityPacks) {
            string directory = InstallLocationManager.GetPath(pack.Identifier) + "Media/Cartographer/";

            if(Directory.Exists(directory)) {
                ProcessMetaFiles(directory);
                MoveAllFilesForPack(directory, pack.Identifier);
            }
        }

        //MyAssets
        string myAssetsDirectory = InstallLocationManager.GetPath("QuavobexDataPath") + "MyAssets/Media/Cartographer/";
        if(Directory.Exists(myAssetsDirectory)) {
            ProcessMetaFiles(myAssetsDirectory);
            MoveAllMyAssetsFiles(myAssetsDirectory);
        }

        PromptManager.AlertPrompt("Downgrade complete!");
    }

    /// <summary>
    /// Subfolders are handled first, then this folder's files. Every file lands directly in Tiles
    /// under its own name, so the folder structure is lost and the emptied folders remain.
    /// </summary>
    private void MoveAllFilesForPack(string directory, string pack) {
        string[] subDirectories = Directory.GetDirectories(directory);
        foreach(string subDirectory in subDirectories) {
            MoveAllFilesForPack(subDirectory, pack);
        }

        string[] existingFiles = Directory.GetFiles(directory);

        foreach(string file in existingFiles) {
            MoveFile(file, InstallLocationManager.GetPath(pack) + "Tiles/" + Path.GetFileName(file));
        }
    }

    //Any .rwmeta files without a corresponding .rwfile are removed
    private void ProcessMetaFiles(string directory) {
        string[] subDirectories = Directory.GetDirectories(directory);
        foreach(string subDirectory in subDirectories) {
            ProcessMetaFiles(subDirectory);
        }

        string[] existingFiles = Directory.GetFiles(directory);

        foreach(string file in existingFiles) {
            // E.g. Oak.rwmeta is deleted when no Oak.rwfile sits beside it; the .rwfile check
            // looks only in the same folder.
            if(file.EndsWith(".rwmeta") && !File.Exists(Path.ChangeExtension(file, ".rwfile"))) {
                File.Delete(file);
                continue;
            }
        }
    }

    private void MoveAllMyAssetsFiles(string directory) {
        string[] subDirectories = Directory.GetDirectories(directory);
        foreach(string subDirectory in subDirectories) {
            MoveAllMyAssetsFiles(subDirectory);
        }

        string[] existingFiles = Directory.GetFiles(directory);

        foreach(string file in existingFiles) {
            // All MyAssets files go to a single MyAssets/Tiles folder under QuavobexDataPath.
            MoveFile(file, InstallLocationManager.QuavobexDataPath + "MyAssets/Tiles/" + Path.GetFileName(file));
        }
    }

    /// <summary>
    /// Creates the target folder if needed. If a file of that name is already there, the source is
    /// deleted instead, so the first file moved under a given name is kept; e.g. two Tree.png files
    /// from different subfolders leave only the first.
    /// </summary>
    private void MoveFile(string file, string toFile) {
        if(!Directory.Exists(Path.GetDirectoryName(toFile))) {
            Directory.CreateDirectory(Path.GetDirectoryName(toFile));
        }

        if(!File.Exists(toFile)) {
            File.Move(file, toFile);
        } else {
            File.Delete(file);
        }
    }
}
