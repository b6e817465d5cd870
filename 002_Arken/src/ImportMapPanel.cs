/*
 * Lets the user pick one map file and import it either into the currently open map or as a new
 * map, then reacts when the importer reports the result. SelectFile opens the browser,
 * FileSelected stores the chosen path and enables the import button, and ImportMap sends that path
 * to FileImporter. ImportComplete listens to FileImporter.OnContentImported from OnEnable to
 * OnDisable. It acts only on the .rwmeta item matching the selected file. The checkboxes are read
 * again at completion time, so changing them mid-import changes what happens.
 */
using Crosstales.FB;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ImportMapPanel : MonoBehaviour
{
    /// <summary>
    /// Path of the chosen file; null until a valid selection arrives, and cleared each time the
    /// panel is enabled.
    /// </summary>
    string selectedFile = null;

    public DrasavoText selectedFileText;

    public TextButton importMapBtn;

    public DrasavoCheckbox createNewMapCheckbox;
    public DrasavoCheckbox openNewMapCheckbox;

    private void OnEnable()
    {
        // Each opening starts with no selection and a disabled import button, so a path from an
        // earlier session is never imported.
        selectedFile = null;
        selectedFileText.Text = "No map file selected";
        importMapBtn.interactable = false;

        // Paired with the removal in OnDisable so a hidden panel does not react to other imports.
        FileImporter.OnContentImported += ImportComplete;
    }

    private void OnDisable()
    {
        FileImporter.OnContentImported -= ImportComplete;
    }

    public void SelectFile()
    {
        ExtensionFilter filter = new ExtensionFilter("Map file", "jpg", "png", "uvtt", "dd2vtt", "df2vtt");
        FilesManager.OpenSingleFileBrowser(FileSelected, "Select a map", "", filter);
    }

    /// <summary>
    /// Callback from the file browser; the work is queued through ThreadDispatcher rather than
    /// touching the UI directly inside the callback.
    /// </summary>
    private void FileSelected(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            // A cancelled browser, an empty array or a blank first entry all leave the previous
            // selection and button state as they were.
            if (files == null)
            {
                return;
            }

            if (files.Length == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(files[0]))
            {
                return;
            }

            selectedFile = files[0];

            selectedFileText.Text = selectedFile;
            importMapBtn.interactable = true;
        });
    }

    public void ImportMap()
    {
        // Guards against being pressed before a file was chosen.
        if (string.IsNullOrEmpty(selectedFile))
        {
            return;
        }

        if (!createNewMapCheckbox.isOn)
        {
            ImportIntoCurrentMap();
        }
        else
        {
            ImportIntoNewMap();
        }
    }

    void ImportIntoCurrentMap()
    {
        ContentItem m = MapManagerUpgrade.CurrentMapMetaContent;

        // The source directory has backslashes turned into forward slashes; output goes to the
        // cartographer media path plus "Quick Import/", tied to the current map's meta content.
        FileImporter.FileImport f = new FileImporter.FileImport(selectedFile, Path.GetDirectoryName(selectedFile).Replace('\\', '/'), m, FilePathLocation.ReturnCartographerMediaPath("", "") + "Quick Import/", false);
        FileImporter.instance.ImportContent(new List<FileImporter.FileImport>() { f });
    }

    void ImportIntoNewMap()
    {
        // A null map item marks the import as not belonging to any existing map.
        ContentItem m = null;

        FileImporter.FileImport f = new FileImporter.FileImport(selectedFile, Path.GetDirectoryName(selectedFile).Replace('\\', '/'), m, FilePathLocation.ReturnCartographerMediaPath("", "") + "Quick Import/", false);
        FileImporter.instance.ImportContent(new List<FileImporter.FileImport>() { f });
    }

    /// <summary>
    /// Raised for every imported item, including ones not started here, so it filters before
    /// acting.
    /// </summary>
    void ImportComplete(string originalFile, ContentItem i)
    {
        Debug.Log("Import complete 2: " + i);
        // Only the map's metadata file counts as the finished map; other produced files are
        // ignored.
        if (!i.FilePath.EndsWith(".rwmeta"))
        {
            return;
        }
        //Different filenames get converted to core names, but we want the "first" one
        if (FilesManager.GetContentName(i.Content) != Path.GetFileNameWithoutExtension(selectedFile) && FilesManager.GetContentName(i.Content) != Utilities.AllowableFilenameString(Path.GetFileNameWithoutExtension(selectedFile)))
        {
            return;
        }
        // Into the current map: the imported file is placed straight into it; new map: it is
        // either opened or just confirmed with a prompt.
        if (!createNewMapCheckbox.isOn)
        {
            Debug.Log("Importing file directly: " + i);
            MapManagerUpgrade.ImportFileDirectly(i.FullFilePath);
        }
        else if (openNewMapCheckbox.isOn)
        {
            MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(i.FullFilePath));
        }
        else
        {
            PromptManager.TempPrompt("Map successfully imported");
        }
    }
}
