/*
 * Runs a settings panel that detects whether the URI handler has been registered in a folder
 * beside the application data folder, then writes a text file of URI strings for functions and
 * content. Until the marker file is found, ManualUpdate runs on each EverythingManager.OnUpdate
 * tick to poll for it, and it swaps the buttons once the file appears. Generation runs as a
 * coroutine that writes through the writer field and reports progress to a load bar prompt. It
 * yields after every ten content entries written so frames keep coming. wr, loadbar and generating
 * are shared between that coroutine and CancelURIGeneration, which runs on the cancel input or
 * when the panel is disabled mid-run.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class URISettingsPanel : MonoBehaviour
{
    public ArkenText uriRegisteredText;
    public GameObject registerURI, generateAllURIStringsBtn;
    public ArkenCheckbox generateFunctions, generateContentLibrary, generateActivePacks;
    /// <summary>
    /// The load bar and writer exist only during a run; completion and cancellation both set them
    /// back to null, and CancelURIGeneration checks for null before releasing them.
    /// </summary>
    LoadBarPrompt loadbar;
    StreamWriter wr;
    /// <summary>
    /// Set true once the output file is opened and false at completion or cancel. GenerateAllURIs
    /// refuses to start while it is true, and OnDisable cancels only when it is true.
    /// </summary>
    bool generating = false;
    /// <summary>
    /// Starts false on each new component, so the first enable always begins polling.
    /// </summary>
    bool registered = false;

    void Start()
    {

    }

    private void OnEnable()
    {
        // Only while unregistered: shows the register button, hides the generate button and starts
        // polling. Once registered is true, later enables leave the panel as ManualUpdate last set
        // it.
        if (!registered)
        {
            uriRegisteredText.Text = "URI Service has not been registered. Click the 'Register URI' button below to register it";
            registerURI.SetActive(true);
            generateAllURIStringsBtn.SetActive(false);
            EverythingManager.OnUpdate += ManualUpdate;
        }

        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }

    private void OnDisable()
    {
        // Removing a handler that was never added is a no-op for C# events, so both removals are
        // harmless when nothing is subscribed.
        EverythingManager.OnUpdate -= ManualUpdate;
        InputManager.OnCancel -= CancelURIGeneration;

        // Cancelling here closes the output file if the panel is hidden partway through a run.
        if (generating)
        {
            CancelURIGeneration();
        }
    }

    void FindRegisteredFile()
    {
        // Registration is detected only by a file named Registered under ToolkitURI in the parent
        // of Application.dataPath. If GetParent returns null, the ?. leaves the prefix empty and
        // the path becomes "/ToolkitURI/Registered".
        registered = FilesManager.FileExists((Directory.GetParent(Application.dataPath)?.ToString() + "/ToolkitURI/Registered"));
    }

    public void RegisterURIService()
    {
        // Starts ToolkitURI.exe from that same folder through Utilities.RunAsAdmin. This method
        // does not set registered; the polling in ManualUpdate picks up the change once the marker
        // file exists.
        Utilities.RunAsAdmin((Directory.GetParent(Application.dataPath)?.ToString() + "/ToolkitURI/ToolkitURI.exe"));
    }

    public void GenerateAllURIs()
    {
        if (generating)
        {
            PromptManager.TempPrompt("You are already generating URIs! Press ESCAPE to cancel", 1.25f);
            return;
        }

        // The long work starts only in ConfirmGenerateAllURIs after a yes answer.
        PromptManager.YesNoPrompt("This can take a long time, depending on\nthe amount of content in your Toolkit.\n\nWould you like to continue?", ConfirmGenerateAllURIs);
    }

    void ManualUpdate()
    {
        // The file system is checked on each tick. The swap of text and buttons happens on the
        // tick after the marker is found, and that branch unsubscribes itself so the swap runs
        // once.
        if (!registered)
        {
            FindRegisteredFile();
        }
        else
        {
            EverythingManager.OnUpdate -= ManualUpdate;
            uriRegisteredText.Text = "URI Service registered!\nRight click on any content to generate its URI string, or click below to generate all of them at once";
            generateAllURIStringsBtn.SetActive(true);
            registerURI.SetActive(false);
        }
    }

    void ConfirmGenerateAllURIs(bool confirm)
    {
        if (confirm)
        {
            // The cancel handler is attached before the coroutine starts so a cancel can stop it
            // at any of its yields; the coroutine removes it again when it finishes.
            InputManager.OnCancel += CancelURIGeneration;
            StartCoroutine(GenerateAllURIsOverTime());
        }
    }

    void CancelURIGeneration()
    {
        // StopAllCoroutines stops every coroutine on this component. The writer and load bar are
        // then released, and AllURIs.txt keeps whatever lines were written before the cancel.
        StopAllCoroutines();
        if (wr != null)
        {
            wr.Close();
            wr.Dispose();
            wr = null;
        }
        if (loadbar != null)
        {
            loadbar.Abort();
            loadbar = null;
        }
        generating = false;
        PromptManager.TempPrompt("URI Generation cancelled", 1f);
    }

    /// <summary>
    /// Writes one line per item in the form "Name,QuavobexMT:path". Lines starting with "//" are
    /// section headers.
    /// </summary>
    IEnumerator GenerateAllURIsOverTime()
    {
        // Waits one frame before touching files, and another after creating the load bar, before
        // the writer is opened.
        yield return null;

        // The previous AllURIs.txt is deleted, and the writer below opens with append set to
        // false, so each run starts from an empty file.
        FilesManager.DeleteFile(FilePathLocation.miscPath + "/AllURIs.txt", false);
        loadbar = PromptManager.LoadbarPrompt("Generating URIs", 0);

        yield return null;

        wr = new StreamWriter(FilePathLocation.miscPath + "/AllURIs.txt", false);
        generating = true;

        wr.WriteLine("//All Quavobex Toolkit URI strings");
        // Each global hotkey name is written as both the display part and the path part, under one
        // header line per category.
        if (generateFunctions.isOn)
        {
            wr.WriteLine("//Functions");
            wr.WriteLine("//--------");
            // The default hotkey profile is loaded here only to grow the load bar by its
            // HotkeysWithNull count; the names written come from HotkeyManager.GlobalHotkeys.
            HotkeyManager.HotkeyProfile hotkeys = FilesManager.LoadFile(FilePathLocation.miscPath + "Default.rwhk", false) as HotkeyManager.HotkeyProfile;
            loadbar.SetStatusText("Generating functions");
            loadbar.AddToMaxValue(hotkeys.HotkeysWithNull.Count);
            foreach (string category in HotkeyManager.GlobalHotkeys.Keys)
            {
                wr.WriteLine("//" + category);
                foreach (string hk in HotkeyManager.GlobalHotkeys[category])
                {
                    wr.WriteLine(hk + ",QuavobexMT:" + hk);
                }
            }
        }

        // One counter runs across every pack and content section, and the coroutine yields after
        // each multiple of 10. For example, 25 entries give pauses after the 10th and 20th, two
        // extra frames in all.
        int noOfContentToGenerateAtOnce = 10, noOfGeneratedURIs = 0;

        List<ArkenPackMeta> packsToAddToList = new List<ArkenPackMeta>();

        if (generateContentLibrary.isOn)
        {
            // A meta with an empty creator and name is the marker for content outside packs; the
            // loop below recognises it by those empty values and labels it User Generated Content.
            packsToAddToList.Add(new ArkenPackMeta("", ""));
        }

        if (generateActivePacks.isOn)
        {
            packsToAddToList.AddRange(ArkenLibraryUpgrade.AllPacks(true));
        }

        if (packsToAddToList.Count > 0)
        {
            loadbar.SetStatusText("Generating content");
            wr.WriteLine("//Content");
            // The maximum becomes the number of .rwmeta files under each selected pack path plus a
            // fixed 200, and the current value restarts at 0. For example, two packs with 40 and
            // 60 files give a maximum of 300.
            int maxValue = 0;
            foreach (ArkenPackMeta p in packsToAddToList)
            {
                maxValue += FilesManager.NoOfFilesInFolders(FilePathLocation.ReturnPackPath(p.Creator, p.Name), ".rwmeta", 0);
            }
            maxValue += 200;//For misc content that's not in a pack, like main menu music
            loadbar.SetMaxValue(maxValue);
            loadbar.SetCurrentValue(0);
        }

        // Each pack gets the same nine sections in a fixed order: Songs, SFX, Playlists, Ambience
        // Presets, SFX Palettes, Maps, Map Assets, Note Media and Notes. A header line is written
        // even when a section has no entries.
        foreach (ArkenPackMeta p in packsToAddToList)
        {
            wr.WriteLine("//--------");
            if (p.Creator == "" && p.Name == "")
            {
                loadbar.SetStatusText("Generating content: User Generated Content");
                wr.WriteLine("//User Generated Content");
            }
            else
            {
                loadbar.SetStatusText("Generating content: " + p.Creator + " - " + p.Name);
                wr.WriteLine("//Pack - " + p.Creator + " - " + p.Name);
            }

            wr.WriteLine("//Songs");
            // Every section searches its folder recursively for .rwmeta files and resolves each
            // one to a ContentItem. Null items are skipped, and only items whose Content is the
            // section's meta type are written, using that meta's Name and the item's FilePath.
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnNewSongPath(p.Creator, p.Name), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenAudioMeta)
                {
                    wr.WriteLine(item.As<ArkenAudioMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//SFX");
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnNewSFXPath(p.Creator, p.Name), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenAudioMeta)
                {
                    wr.WriteLine(item.As<ArkenAudioMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//Playlists");
            // The playlist, ambience, palette and map path helpers take the pack name before the
            // creator, unlike the song, SFX, media and notes helpers.
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnPlaylistBasePath(p.Name, p.Creator), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenPlaylistMeta)
                {
                    wr.WriteLine(item.As<ArkenPlaylistMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//Ambience Presets");
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnAmbiencePresetBasePath(p.Name, p.Creator), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenAmbiencePresetMeta)
                {
                    wr.WriteLine(item.As<ArkenAmbiencePresetMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//SFX Palettes");
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnSFXPaletteBasePath(p.Name, p.Creator), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenSFXPaletteMeta)
                {
                    wr.WriteLine(item.As<ArkenSFXPaletteMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//Maps");
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnMapBasePath(p.Name, p.Creator), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenMapMeta)
                {
                    wr.WriteLine(item.As<ArkenMapMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//Map Assets");
            // Map Assets and Note Media both keep ArkenTileMeta items, read from different
            // folders.
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnCartographerMediaPath(p.Creator, p.Name), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenTileMeta)
                {
                    wr.WriteLine(item.As<ArkenTileMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//Note Media");
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnEncyclopediaMediaPath(p.Creator, p.Name), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenTileMeta)
                {
                    wr.WriteLine(item.As<ArkenTileMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }

            wr.WriteLine("//Notes");
            foreach (string filepath in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnNotesPath(p.Creator, p.Name), "*.rwmeta"))
            {
                ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(filepath, false);
                if (item == null) { continue; }
                if (item.Content is ArkenNoteUpgradeMeta)
                {
                    wr.WriteLine(item.As<ArkenNoteUpgradeMeta>().Name + ",QuavobexMT:" + item.FilePath);
                    loadbar.AddCurrentValue(1);
                    if (++noOfGeneratedURIs % noOfContentToGenerateAtOnce == 0)
                    {
                        yield return null;
                    }
                }
            }
        }

        // Reached only after every section finishes. The writer is closed before the folder is
        // opened, the bar is filled and dismissed, generating is cleared, and the cancel handler
        // is removed so the cancel input no longer targets this run.
        wr.Close();
        wr.Dispose();
        wr = null;
        loadbar.SetPercentage(1);
        loadbar.Abort();
        loadbar = null;
        generating = false;
        InputManager.OnCancel -= CancelURIGeneration;
        PromptManager.AlertPrompt("URI generation complete!");
        // Opens miscPath in the system file browser, where AllURIs.txt was written.
        OpenInFileBrowser.Open(FilePathLocation.miscPath);
    }
}
