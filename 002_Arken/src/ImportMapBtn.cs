/*
 * Lets the user pick map and media files and imports them as maps into a "MapImport" folder under
 * the Cartographer media path. The file browser hands its selection to ConfirmNewImports. That
 * method queues work on ThreadDispatcher, which normalizes path separators and calls
 * ProcessImports. For a single-file import, ImportComplete is subscribed to the importer and, once
 * a map result arrives, asks whether to open it. selectedFiles collects paths between the browser
 * result and processing, then is reset.
 */
using Crosstales.FB;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ImportMapBtn : MonoBehaviour {
    List<string> selectedFiles = null;
    ContentItem importingMap;

    public void SelectFilesForImport() {
        ExtensionFilter imageFilter = new ExtensionFilter("Supported Images (JPG or PNG)", "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "webp", "WebP", "WEBP");
        ExtensionFilter videoFilter = new ExtensionFilter("Supported Video", "mp4", "m4v", "webm", "mov");
        ExtensionFilter jpgFilter = new ExtensionFilter("JPG", "jpg", "JPEG", "jpeg");
        ExtensionFilter pngFilter = new ExtensionFilter("png", "PNG");
        ExtensionFilter webpFilter = new ExtensionFilter("webp", "WebP", "WEBP");
        ExtensionFilter gifFilter = new ExtensionFilter("Animation", "gif", "webm");
        ExtensionFilter allFilter = new ExtensionFilter("All supported media", "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "gif", "webm", "mp4", "m4v", "mov", "webp", "WebP", "WEBP", "uvtt", "dd2vtt", "df2vtt");
        ExtensionFilter uvttFilter = new ExtensionFilter("UniversalVTT", "uvtt", "dd2vtt", "df2vtt");
        ExtensionFilter arkenmapFilter = new ExtensionFilter("Quavobex Map (.rwmap)", "rwmap");
        ExtensionFilter allMapsFilter = new ExtensionFilter("All Map Files", "rwmap", "uvtt", "dd2vtt", "df2vtt");
        // The filters are passed in this order, with "All supported media" first.
        FilesManager.OpenMultiFileBrowser(ConfirmNewImports, "Select files for import", "",
            allFilter, imageFilter, videoFilter, gifFilter, jpgFilter, pngFilter, webpFilter, uvttFilter, arkenmapFilter, allMapsFilter);
    }

    void ConfirmNewImports(string[] files) {
        ThreadDispatcher.AddTask(delegate {
            // A null or empty selection, or one whose first entry is empty, ends here without
            // importing.
            if (files == null)
                return;
            if (files.Length == 0)
                return;
            if (string.IsNullOrEmpty(files[0]))
                return;
            if(selectedFiles == null) {
                selectedFiles = new List<string>();
            }
            selectedFiles.AddRange(files);
            for (int i = 0; i < selectedFiles.Count; i++) {
                // Backslashes become forward slashes, e.g. "C:\Maps\a.png" becomes
                // "C:/Maps/a.png", so every path uses the same separator for the common-directory
                // search and the import.
                selectedFiles[i] = selectedFiles[i].Replace('\\', '/');
            }
            ProcessImports();
        });
    }

    public void ProcessImports() {
        List<FileImporter.FileImport> importsToProcess = new List<FileImporter.FileImport>();
        // The longest common directory of the selection is passed to each FileImport together with
        // the destination folder.
        string baseDir = Utilities.LongestCommonDirectory(selectedFiles);
        Debug.Log("Base folder: " + baseDir);
        foreach (string file in selectedFiles) {
            FileImporter.FileImport newImport = new FileImporter.FileImport(file, baseDir, FilePathLocation.ReturnCartographerMediaPath("", "") + "MapImport/");
            newImport.SetImportType("map");
            if (newImport != null)
                importsToProcess.Add(newImport);
        }
        FileImporter.instance.ImportContent(importsToProcess);
        // Only a single-file import gets the open prompt; the handler is subscribed after
        // ImportContent has been called.
        if (selectedFiles.Count == 1) {
            FileImporter.OnContentImported += ImportComplete;
        }
        // A new list makes the next browser selection start empty.
        selectedFiles = new List<string>();
    }

    void ImportComplete(string path, ContentItem item) {
        // Results without content or with non-map content are ignored, and the handler stays
        // subscribed until a map result arrives.
        if (item.Content == null)
            return;
        if(item.Content is ArkenMapMeta) {
            FileImporter.OnContentImported -= ImportComplete;
            importingMap = item;
            PromptManager.YesNoPrompt("Would you like to open the imported map?", ConfirmOpenMap);
        }
    }

    /// <summary>
    /// On yes, the map is looked up again in the library by its full path and loaded; importingMap
    /// is cleared either way.
    /// </summary>
    void ConfirmOpenMap(bool val) {
        if (val) {
            MapManagerUpgrade.LoadMap(ArkenLibraryUpgrade.GetContentForFilepath(importingMap.FullFilePath));
        }
        importingMap = null;
    }
}
