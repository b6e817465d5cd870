/*
 * Controls an import button for the content library's current folder. It listens for folder
 * changes on the browser and enables the button only when nothing is being searched, the folder
 * has no creator or pack, and the folder accepts imports. Pressing it opens a multi-file picker
 * whose extension filters come from GetExtensionsForCurrentFolder, which also records
 * currentImportType. The picked files are turned into FileImporter.FileImport entries inside a
 * ThreadDispatcher task and handed to FileImporter.instance in one batch. A PNG-sequence variant
 * does the same with image-only filters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
using System.Linq;
using System;

public class ImportContentToLibrary : MonoBehaviour
{
    public ContentLibraryFileBrowser browser;
    public TextButton myBtn;
    public GameObject importingHeader;
    public GameObject importingDivider;

    /// <summary>
    /// Set on the PNG-sequence button instance; it limits that button to folders under "Media/".
    /// </summary>
    public bool pngImport;

    Crosstales.FB.ExtensionFilter allVisualMedia = new Crosstales.FB.ExtensionFilter("Visual media", "jpg", "jpeg", "png", "gif", "webp", "mp4", "m4v", "webm", "mov", "dungeondraft_pack");
    Crosstales.FB.ExtensionFilter imagesOnly = new Crosstales.FB.ExtensionFilter("Images", "jpg", "jpeg", "png", "webp");
    Crosstales.FB.ExtensionFilter videoOnly = new Crosstales.FB.ExtensionFilter("Video", "mp4", "m4v", "webm", "mov","gif");
    Crosstales.FB.ExtensionFilter audioOnly = new Crosstales.FB.ExtensionFilter("Audio", "mp3", "ogg", "wav");
    Crosstales.FB.ExtensionFilter uvttImport = new Crosstales.FB.ExtensionFilter("UniversalVTT", "uvtt","dd2vtt","df2vtt");
    Crosstales.FB.ExtensionFilter dungeondraftPackImport = new Crosstales.FB.ExtensionFilter("Dungeondraft Pack", "dungeondraft_pack");
    Crosstales.FB.ExtensionFilter mapImport = new Crosstales.FB.ExtensionFilter("Quavobex Map (.rwmap)", "rwmap");
    Crosstales.FB.ExtensionFilter allMapImport = new Crosstales.FB.ExtensionFilter("All Map Files", "rwmap", "uvtt", "dd2vtt", "df2vtt");
    /// <summary>
    /// Written by GetExtensionsForCurrentFolder when the picker opens and read when files come
    /// back, so the two calls must stay paired. The PNG path never sets it, and both of its
    /// branches build the same import anyway.
    /// </summary>
    private string currentImportType;

    void OnEnable()
    {
        browser.OnFolderChanged += FolderChanged;
        // Runs once on enable so the button state matches the folder that is already open.
        FolderChanged(browser.CurrentFolderString);
    }

    void OnDisable()
    {
        browser.OnFolderChanged -= FolderChanged;
    }

    void SetImportButtons()
    {
        if (importingHeader != null)
        {
            importingHeader.SetActive(true);
        }
        if (importingDivider != null)
        {
            importingDivider.SetActive(true);
        }
        // Forces the parent layout to recalculate, because the header and divider have just
        // changed visibility.
        UIUtilities.RefreshLayout(transform.parent as RectTransform);
    }

    void FolderChanged(string f)
    {
        // Any search text disables import before the folder is even inspected.
        if(!string.IsNullOrEmpty(browser.searchField.text))
        {
            myBtn.interactable = false;
            GetComponent<TooltipTextObject>().SetHighlightText("You can not import while searching");
            return;
        }
        // Indices 1 to 3 are read as folder, creator and pack, so the string needs at least four
        // '|' parts or the indexing below throws.
        string[] folder = f.Split('|');

        // A non-empty creator or pack marks a pack folder. For example, parts "", "Maps", "c", "p"
        // are rejected.
        if (folder[2] != "" || folder[3] != "")
        {
            //packs folder
            GetComponent<TooltipTextObject>().SetHighlightText("You can not import into this folder");
            myBtn.interactable = false;
            return;
        }
        string content = folder[1];

        // Blocks names starting with Playlist, Amb, SFX or Encyclopedia, any name containing
        // Autosave, exactly "Audio" or "Media", and the empty root. "Audio/SFX" still passes,
        // because it starts with "Audio" and is not an exact match.
        if (content.StartsWith("Playlist") || content.StartsWith("Amb") || content.StartsWith("SFX") || content.StartsWith("Encyclopedia") || content.Contains("Autosave") || content == "Audio" || content == "Media" || string.IsNullOrEmpty(content))
        {
            GetComponent<TooltipTextObject>().SetHighlightText("You can not import into this folder");
            myBtn.interactable = false;
            return;
        }

        if(pngImport && !content.StartsWith("Media/"))
        {
            GetComponent<TooltipTextObject>().SetHighlightText("PNG Sequences can only be imported into Map Assets or Note Assets folders");
            myBtn.interactable = false;
            return;
        }

        GetComponent<TooltipTextObject>().SetHighlightText("");

        myBtn.interactable = true;
    }

    public void SelectFilesForImport()
    {
        FilesManager.OpenMultiFileBrowser((x) => { FilesSelected(x); }, "Select files to import", "", GetExtensionsForCurrentFolder());
    }

    public void SelectPNGFilesToImport()
    {
        FilesManager.OpenMultiFileBrowser((x) => { PNGSequenceFilesSelected(x); }, "Select files to import", "", new Crosstales.FB.ExtensionFilter[] { imagesOnly });
    }

    Crosstales.FB.ExtensionFilter[] GetExtensionsForCurrentFolder()
    {
        // Filters are chosen by the folder's top-level prefix, and the matching import type is
        // recorded for FilesSelected.
        string[] folder = browser.CurrentFolderString.Split('|');
        string content = folder[1];
        // For example, "Maps/Caves" gives type "Map" with map formats first, followed by visual
        // media that FilesSelected turns into new maps.
        if (content.StartsWith("Maps"))
        {
            currentImportType = "Map";
            return new Crosstales.FB.ExtensionFilter[] { allMapImport,uvttImport,mapImport,allVisualMedia,imagesOnly,videoOnly};
        }
        else if (content.StartsWith("Media"))
        {
            // Inside Media, the Cartographer subtree takes map tiles and everything else is
            // encyclopedia media; both get the same filters.
            if(content.StartsWith("Media/Cartographer"))
            {
                currentImportType = "map tile";
            }
            else
            {
                currentImportType = "encyclopedia media";
            }
            return new Crosstales.FB.ExtensionFilter[] { allVisualMedia, imagesOnly, videoOnly, uvttImport, dungeondraftPackImport };
        }
        else if (content.StartsWith("Audio"))
        {
            if (content.StartsWith("Audio/SFX"))
            {
                currentImportType = "SFX";
            }
            else
            {
                currentImportType = "Song";
            }
            return new Crosstales.FB.ExtensionFilter[] { audioOnly };
        }
        // Any other folder gets the visual media filters, and currentImportType keeps whatever
        // value it had before.
        return new Crosstales.FB.ExtensionFilter[] { allVisualMedia, imagesOnly, videoOnly,dungeondraftPackImport};
    }

    void FilesSelected(string[] files)
    {
        ThreadDispatcher.AddTask(() => {
            if (files == null)
            {
                return;
            }
            if (files.Length==0)
            {
                return;
            }
            // An empty first path ends the task with nothing imported.
            if(string.IsNullOrEmpty(files[0]))
            {
                return;
            }

            for (int i = 0; i < files.Length; i++)
            {
                // Converts Windows separators to '/' before the paths are compared or joined
                // below.
                files[i] = files[i].Replace('\\', '/');
            }

            List<FileImporter.FileImport> importList = new List<FileImporter.FileImport>();

            string lcd = Utilities.LongestCommonDirectory(files);

            string head = lcd.Substring(0, Directory.GetParent(lcd).FullName.Length + 1);

            foreach (string s in files)
            {
                FileImporter.FileImport i = null;
                // Apart from the Map case, every branch copies the file into the pack path plus
                // the current folder.
                switch (currentImportType)
                {
                    case "SFX":
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("","")+browser.CurrentFolderOnly+"/");
                        break;
                    case "Song":
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/");
                        break;
                    case "Map":
                        // Map formats are imported as they are; any other file picked in a Maps
                        // folder is treated as a tile for a new map.
                        if (s.EndsWith(".rwmap") || s.EndsWith(".uvtt") || s.EndsWith(".dd2vtt") || s.EndsWith(".df2vtt"))
                        {
                            i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/");
                        }
                        else
                        {
                            //this is actually a map tile
                            i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnCartographerMediaPath("", "") + "MapImport/");
                            // The tile is copied into the cartographer MapImport folder, marked as
                            // a "map" import, and given a .rwmap destination named after the
                            // source. For example, "cave.png" picked in "Maps/Caves" targets
                            // "Maps/Caves/cave.rwmap" under the pack path.
                            i.SetImportType("map");
                            i.SetDestination(new ContentItem(FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/" + Path.GetFileNameWithoutExtension(s) + ".rwmap"));
                        }
                        break;
                    case "encyclopedia media":
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/");
                        break;
                    case "map tile":
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/");
                        break;
                    case "token":
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/");
                        break;
                    default:
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/");
                        break;
                }
                if (i != null)
                {
                    importList.Add(i);
                }
            }
            Debug.Log("Importing standard files");

            // The whole list goes in one call, then the importing header and divider are shown.
            FileImporter.instance.ImportContent(importList);
            SetImportButtons();
        });

    }

    void PNGSequenceFilesSelected(string[] files)
    {
        ThreadDispatcher.AddTask(() => {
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

            for (int i = 0; i < files.Length; i++)
            {
                files[i] = files[i].Replace('\\', '/');
            }

            List<FileImporter.FileImport> importList = new List<FileImporter.FileImport>();

            string lcd = Utilities.LongestCommonDirectory(files);

            string head = lcd.Substring(0, Directory.GetParent(lcd).FullName.Length + 1);

            foreach (string s in files)
            {
                FileImporter.FileImport i = null;
                switch (currentImportType)
                {
                    case "encyclopedia media":
                        // Differs from FilesSelected only by the extra true argument. Both
                        // branches here build the same import.
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/", true);
                        break;
                    case "map tile":
                    default:
                        i = new FileImporter.FileImport(s, "", FilePathLocation.ReturnPackPath("", "") + browser.CurrentFolderOnly + "/", true);
                        break;
                }
                if (i != null)
                {
                    importList.Add(i);
                }
            }
            Debug.Log("Importing standard files");

            FileImporter.instance.ImportContent(importList);
            SetImportButtons();
        });

        
    }
}
