/*
 * Takes files dropped onto the window from the desktop and routes them to an import destination
 * chosen by the UI element under the mouse. Awake publishes the component as a static instance,
 * and Start subscribes ImportFiles to the drag-and-drop hook's OnDroppedFiles event. ImportFiles
 * keeps supported files and expands dropped folders, then passes the list to
 * DetermineFileLocation. That method raycasts three canvases in turn and falls back to map object
 * import when none is hit. Otherwise the first recognised element sets a reference item and a
 * target path, and the files that pass FileImporter's eligibility check are queued for one
 * ImportContent call.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using System;
using System.IO;

public class DragDropImporter : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several of these components exist, the one that wakes last is the one
    /// held here.
    /// </summary>
    public static DragDropImporter instance;

    public GraphicRaycaster caster;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Debug.Log("Subscribing to import files");
        // The hook passes the dropped paths and the drop point, but the destination is chosen
        // later from InputManager.mousePosition rather than from that point.
        B83.Win32.UnityDragAndDropHook.OnDroppedFiles += ImportFiles;
        Debug.Log("Subsribed");
    }

    /// <summary>
    /// Handler for files dropped from the desktop at point p. Unsupported entries raise an alert
    /// but the remaining files still go through. The supported files of dropped folders join
    /// them, and nothing happens when no files remain.
    /// </summary>
    void ImportFiles(List<string> f, B83.Win32.POINT p)
    {
        try
        {
            List<string> files = new List<string>(); 
            List<string> folders = new List<string>();

            foreach (string fi in f)
            {
                // Each entry that is neither a directory nor valid content raises its own alert,
                // and the loop carries on. For example, dropping a.mp3, notes.xyz and Music/
                // alerts once for notes.xyz and leaves files=[a.mp3] and folders=[Music/]. A
                // supported path that is neither an existing file nor a folder is dropped
                // silently.
                if (!Directory.Exists(fi) && !FileImporter.IsValidContent(fi))
                {
                    PromptManager.AlertPrompt("One or more of the selected files is not supported by the Toolkit");
                }
                else if (Directory.Exists(fi))
                 {
                    folders.Add(fi);
                }
                else if (File.Exists(fi))
                {
                    files.Add(fi);
                }
            }
            // Folders are searched recursively, and unsupported files inside them are filtered out
            // without any alert.
            foreach (string folder in folders)
                files.AddRange(Array.FindAll(Directory.GetFiles(folder, "*", SearchOption.AllDirectories), FileImporter.IsValidContent));

            if (files.Count > 0)
            {
                DetermineFileLocation(files);
            }
        }
        catch (Exception e)
        {
            // Failures from either the directory scan or DetermineFileLocation end up here and are
            // shown with the message and stack trace.
            PromptManager.AlertPrompt("An error occured attempting to perform this action!\n" + e.Message + "\n" + e.StackTrace);
        }

    }

    public void DetermineFileLocation(List<string> files)
    {
        // Builds a synthetic pointer event at the current mouse position so the canvases can be
        // raycast outside a real pointer callback.
        PointerEventData m_PointerEventData = new PointerEventData(EventSystem.current);
        m_PointerEventData.position = InputManager.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();

        caster.Raycast(m_PointerEventData, results);

        bool eligible = false;
        string targetPath = "";
        ContentItem refer = null;

        // Fallback order is this component's caster, then the popunder canvas, then the canvas
        // tagged MapCanvas. Each later raycast runs only while the results are still empty.
        if (results.Count == 0)
        {
            Debug.Log("No results 1");
            CanvasManager.PopunderCanvas.GetComponent<GraphicRaycaster>().Raycast(m_PointerEventData, results);

            if (results.Count == 0)
            {
                Debug.Log("No results 2");
                GameObject.FindGameObjectWithTag("MapCanvas").GetComponent<GraphicRaycaster>().Raycast(m_PointerEventData, results);
                if (results.Count == 0)
                {
                    Debug.Log("No results 3");

                    // A drop that hits no UI on any of the three canvases is treated as a map
                    // drop, and all files are offered for map object import.
                    MapManagerUpgrade.ConfirmDesktopMapObjectImport(files.ToArray());

                    return;
                }
            }
        }

        // Results are checked in the raycaster's order, and the first recognised element decides
        // the destination through break or return.
        foreach (RaycastResult r in results)
        {
            if (r.gameObject.name == "PlaylistContentScrollView")
            {
                refer = PlaylistPanel.instance.CurrentPlaylist;
                // Example: with the current playlist named Battle, the target is the song path for
                // an empty creator and pack, followed by "Quick Import/Battle".
                targetPath = FilePathLocation.ReturnNewSongPath("", "") + "Quick Import/" + PlaylistPanel.instance.CurrentPlaylist.As<DrasavoPlaylist>().Name;
                eligible = true;
                break;
            }
            if (r.gameObject.name == "ImportToolkitFolders")
            {
                // A drop on the files viewer imports into that panel's current folder, which
                // always ends with '/' once FolderChanged has set it.
                refer = new ContentItem(r.gameObject.GetComponent<FilesViewerPanel>().CurrentFolder, null);
                targetPath = r.gameObject.GetComponent<FilesViewerPanel>().CurrentFolder;
                eligible = true;
                break;
            }
            if (r.gameObject.name == "MediaFieldBG")
            {
                // Media and icon fields keep the note's file path together with the field
                // component as the reference, and the files go to the encyclopedia media path.
                refer = new ContentItem(r.gameObject.transform.parent.GetComponent<DrasavoNoteFieldUIMedia>().NoteWindow.MyNoteContent.FullFilePath, r.gameObject.transform.parent.GetComponent<DrasavoNoteFieldUIMedia>());
                targetPath = FilePathLocation.ReturnEncyclopediaMediaPath("", "");
                eligible = true;
                break;
            }
            if (r.gameObject.name == "IconFieldBG")
            {
                refer = new ContentItem(r.gameObject.transform.parent.GetComponent<DrasavoNoteFieldUIIcon>().NoteWindow.MyNoteContent.FullFilePath, r.gameObject.transform.parent.GetComponent<DrasavoNoteFieldUIIcon>());
                targetPath = FilePathLocation.ReturnEncyclopediaMediaPath("", "");
                eligible = true;
                break;
            }
            if (r.gameObject.GetComponent<TextStringInputField>() != null)
            {
                // A text input accepts only a single file. A multi-file drop onto it aborts the
                // whole import, while a single file not ending in "txt" lets the loop move on to
                // the next hit.
                if (files.Count != 1)
                {
                    return;
                }
                if (files[0].EndsWith("txt"))
                {
                    r.gameObject.GetComponent<TextStringInputField>().AddTextAtMousePosition(File.ReadAllText(files[0]));
                    eligible = false;
                    return;
                }
            }
            else if (r.gameObject.GetComponent<ContentLibraryFileBrowser>())
            {
                // Dropping onto the content library only shows a notice, and nothing is imported.
                PromptManager.AlertPrompt("Dragging files into the content library directly will be coming in a future patch");
                return;
            }
            if (r.gameObject.name == "ChangeSplashImageBtn")
            {
                refer = new ContentItem("", "PLAYERSPLASH");
                targetPath = FilePathLocation.ReturnEncyclopediaMediaPath("", "");
                eligible = true;
                break;
            }          
        }

        if (eligible)
        {
            Debug.Log("Hit is eligible");

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();
            bool result = false;
            // Each file is checked against the target path. Files that fail are skipped and
            // produce a single temporary prompt, and the remaining ones are still imported.
            foreach (string s in files)
            {
                if (FileImporter.instance.EvaluatePathEligibility(s, targetPath))
                {
                    // The source directory is normalised to forward slashes. For example,
                    // C:\Music\a.mp3 gives C:/Music.
                    FileImporter.FileImport i = new FileImporter.FileImport(s, Path.GetDirectoryName(s).Replace('\\', '/'), refer, targetPath);
                    Debug.Log("Adding file: " + i);
                    imports.Add(i);
                }
                else
                {
                    result = true;
                }
            }
            if (result)
            {
                PromptManager.TempPrompt("One of more of these files are being imported into an invalid location", 1.25f);
            }

            // Called whenever a destination was recognised, even when every file was rejected and
            // the list is empty.
            FileImporter.instance.ImportContent(imports);
        }
    }
}
