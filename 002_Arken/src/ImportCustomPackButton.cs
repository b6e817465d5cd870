/*
 * Lets a user pick one or more arkenpack files and passes each to the launcher's pack import,
 * marked official only when an admin holds Alt while starting the selection. A static flag carries
 * that choice from SelectFile into the static PackSelected callback. A separate prompt chain asks
 * for a pack name, then a creator, then extracts a zip into a Packs folder built from those two
 * values; SetOfficialPackValues later rewrites the rwmeta files in that same folder and counts its
 * files.
 */
using System.IO;
using MHLab.PATCH.Compression.ZIP;
using MHLab.PATCH.Extensions;
using UnityEngine;

public class ImportCustomPackButton : MonoBehaviour
{
    public Launcher launcher;

    /// <summary>
    /// Static because the static PackSelected callback must read it; every file in one selection
    /// gets the same value.
    /// </summary>
    private static bool isOfficial;

    private string packName;

    private string packCreator;

    private string zipFilePath;

    private int noOfFiles;

    public void SelectFile() {
        Crosstales.FB.ExtensionFilter modelFile = new Crosstales.FB.ExtensionFilter("Pack files", "arkenpack");

        // Reset on every selection so an earlier admin choice is not reused; non-admins always
        // import as non-official.
        isOfficial = false;

        if(AccountManager.AdminUser) {
            isOfficial = InputManager.AltHeld;
        }

        OpenMultiFileBrowser(PackSelected, "Import arkenpack files", "", modelFile);
    }

    public static void OpenSingleFileBrowser(System.Action<string[]> method, string title, string defaultLocation, params Crosstales.FB.ExtensionFilter[] extensions) {
    }

    public static void OpenMultiFileBrowser(System.Action<string[]> method, string title, string defaultLocation, params Crosstales.FB.ExtensionFilter[] extensions) {
        // The true argument enables multi-select, so the callback gets an array of chosen paths.
        Crosstales.FB.FileBrowser.Instance.OpenFilesAsync(method, title, defaultLocation, "", true, extensions);
    }

    private static void PackSelected(string[] files) {
        if(files == null) {
            return;
        }

        foreach(var file in files) {
            Launcher.instance.ImportPack(file, isOfficial);
        }
    }

    private void OfficialPack(bool official) {
        if(official) {
            PromptManager.InputPrompt("Pack name:", SetName);
        }
    }

    private void SetName(string name) {
        // An empty answer ends the chain, so neither the creator prompt nor extraction runs.
        if(string.IsNullOrEmpty(name)) return;

        packName = name;

        PromptManager.InputPrompt("Pack Creator:", SetCreator);
    }

    private void SetCreator(string creator) {
        if(string.IsNullOrEmpty(creator)) return;

        packCreator = creator;

        UnzipPack();
    }

    private void UnzipPack() {
        // Creator and name are joined with no separator, e.g. creator X and name Y give Packs/XY/.
        ZIPCompressor.ExtractZipFile(zipFilePath, "", InstallLocationManager.QuavobexDataPath + "Packs/" + packCreator + packName + "/");
    }

    private void SetOfficialPackValues(PackInfo pack) {
        //Find the rwmeta file and update its name
        foreach (string meta in Directory.GetFiles(InstallLocationManager.QuavobexDataPath + "Packs/" + packCreator + packName + "/", "*.rwmeta"))
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            binaryFormatter.Binder = new ContentFileBinder();
            // Each rwmeta found is read, deleted, then saved as packName.rwmeta, so with several
            // matches the last one processed remains.
            FileStream fileStream = new FileStream(meta, FileMode.OpenOrCreate);

            fileStream.Position = 0;
            // The as cast gives null when the stream holds another type.
            ArkenPackMeta packContents = binaryFormatter.Deserialize(fileStream) as ArkenPackMeta;

            fileStream.Close();

            File.Delete(meta);

            packContents.SetName(pack.Name);
            packContents.SetCreator(pack.Creator);
            packContents.SetOfficial(!pack.Custom);

            fileStream = new FileStream(InstallLocationManager.QuavobexDataPath + "Packs/" + packCreator + packName + "/" + packName + ".rwmeta", FileMode.Create);

            fileStream.Position = 0;
            binaryFormatter.Serialize(fileStream, packContents);
            fileStream.Close();
        }

        // Counts files in the folder and all nested subfolders; folders themselves are not
        // counted.
        noOfFiles = RecursiveGetNoOfFiles(InstallLocationManager.QuavobexDataPath + "Packs/" + packCreator + packName);
    }

    private int RecursiveGetNoOfFiles(string folder) {
        int files = Directory.GetFiles(folder).Length;

        string[] extraFolders = Directory.GetDirectories(folder);

        foreach (string f in extraFolders) {
            files += RecursiveGetNoOfFiles(f);
        }

        return files;
    }
}
