/*
 * Rebuilds the content index of .rwmeta metadata files, either across all packs or for one folder,
 * as coroutines that spread the file loading over frames while a load bar shows progress.
 * PartialIndexRebuild and FullIndexRebuild are the entry points. Each stores its coroutine in
 * indexRoutine, which the coroutine clears when it finishes and CancelIndexing clears when
 * InputManager.OnCancel fires. Loaded metadata becomes a DrasavoIndexItem only when
 * DrasavoLibraryUpgrade accepts both the content and its file location. The resulting list goes to
 * DrasavoIndex.SaveIndex before OnIndexComplete is raised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IndexFunctionsManager : MonoBehaviour
{
    public static IndexFunctionsManager instance;


    /// <summary>
    /// Non-null while a rebuild coroutine runs. FullIndexRebuild won't start a second rebuild while
    /// it is set, and CancelIndexing only acts when it is set.
    /// </summary>
    private Coroutine indexRoutine;


    /// <summary>
    /// Raised after the new index has been saved at the end of either rebuild coroutine, but not
    /// when a rebuild is cancelled.
    /// </summary>
    public static event  VoidEvent OnIndexComplete;

    void Awake()
    {
        instance = this;
        // InputManager raises OnCancel both for Escape and for a two-finger touch, so either one
        // stops a running rebuild.
        InputManager.OnCancel += CancelIndexing;
    }

    void CancelIndexing()
    {
        Debug.Log("Cancelling indexing");
        if (indexRoutine != null)
        {
            // Stops every coroutine on this component before it reaches SaveIndex, so the saved
            // index is left as it was.
            StopAllCoroutines();
            PromptManager.CloseLoadbar();
            PromptManager.TempPrompt("Indexing cancelled", 1f);
            indexRoutine = null;
        }
    }




    public void PartialIndexRebuild(string creator, string pack, string folder, bool subfolders)
    {
        // Any running rebuild is stopped and indexRoutine cleared first. The new partial run then
        // replaces the old one, and FullIndexRebuild's guard below doesn't block it.
        StopAllCoroutines();
        PromptManager.CloseLoadbar();
        indexRoutine = null;

        if (creator == null && pack == null && folder == null)
        {
            FullIndexRebuild();
            return;
        }

        // Empty creator and pack with "User Content" re-index the whole tree under
        // ReturnPackPath("", ""), including all subfolders.
        if (creator == "" && pack == "" && folder == "User Content")
        {
            indexRoutine = StartCoroutine(RebuildAllContentInFolder(FilePathLocation.ReturnPackPath("", ""), true));
            return;
        }


        if (creator == null && pack == null && folder == "Content Packs")
        {
            indexRoutine = StartCoroutine(RebuildAllContentInFolder(FilePathLocation.dataPath + "Packs/", true));
            return;
        }

        // When both creator and pack are non-empty, the whole pack is re-indexed recursively, and
        // the folder and subfolders arguments are ignored.
        if (creator != null && creator != "" && pack != null && pack != "")
        {
            indexRoutine = StartCoroutine(RebuildAllContentInFolder(FilePathLocation.ReturnPackPath(creator, pack), true));
            return;
        }


        // In the remaining case a single folder inside the pack path is indexed, recursively only
        // when subfolders is true.
        indexRoutine = StartCoroutine(RebuildAllContentInFolder(FilePathLocation.ReturnPackPath(creator, pack) + folder, subfolders));
    }

    IEnumerator RebuildAllContentInFolder(string folder, bool subfolders)
    {
        int noOfFilesBeforeFrameUpdate = Random.Range(5, 15);

        // Existing entries are edited in place: those under the folder are dropped and replaced by
        // freshly loaded ones, while entries elsewhere keep their current data.
        List<DrasavoIndexItem> items = DrasavoIndex.IndexCopy;

        List<DrasavoIndexItem> removeItems = new List<DrasavoIndexItem>();

        LoadBarPrompt l = PromptManager.LoadbarPrompt("Indexing files. Press ESCAPE to cancel.", 10);


     
   
        foreach (var item in items)
        {
            if (subfolders)
            {
                if (item.FullPath.StartsWith(folder))
                    removeItems.Add(item);
                   

            }
            else
            {
                // Compares the entry's directory with the folder path minus the leading dataPath,
                // with or without a trailing slash. For example, dataPath + "Packs/A/B/Maps" gives
                // "Packs/A/B/Maps". This relies on folder starting with dataPath, and only entries
                // directly in that folder match.
                if (item.Directory == folder.Substring(FilePathLocation.dataPath.Length) || item.Directory == folder.Substring(FilePathLocation.dataPath.Length) +"/")
                    removeItems.Add(item);
                    
            }
        }


        // Removal runs as a second pass because the first loop is still enumerating items.
        for (int j = 0; j < removeItems.Count; j++)
        {
            items.Remove(removeItems[j]);
        }


        List<string> files;
        if (subfolders)
            files = FilesManager.FilesInAllSubDirectories(folder, "*.rwmeta");
        else
            files = FilesManager.FilesinDirectory(folder, "*.rwmeta");

        l.SetMaxValue(files.Count);


        foreach (string file in files)
        {
            l.AddCurrentValue(1);

            // Yields once per .rwmeta file, so a folder holding 200 such files takes at least 200
            // frames.
            if (file.EndsWith(".rwmeta"))
            {
                object item = FilesManager.LoadFile(file, false);

                if (item is DrasavoBaseMeta)
                {
                    DrasavoBaseMeta meta = item as DrasavoBaseMeta;

                    // Files whose content is not allowed, or that sit in the wrong location for
                    // their metadata, are left out of the index.
                    if (DrasavoLibraryUpgrade.ContentIsAllowed(meta) && DrasavoLibraryUpgrade.ContentInCorrectLocation(file, meta))
                    {
                        DrasavoIndexItem itm = new DrasavoIndexItem(meta, file);
                        items.Add(itm);
                    }      
                }
                yield return null;
            }
        }

        DrasavoIndex.SaveIndex(items);

        l.Abort();
        PromptManager.TempPrompt("Index rebuilt!", 1.25f);

        if (OnIndexComplete != null)
            OnIndexComplete();

        indexRoutine = null;
    }


    public void FullIndexRebuild(bool includeDisabledPacks = true)
    {
        // Does nothing while another rebuild is running. PartialIndexRebuild clears indexRoutine
        // before calling this, so its request always starts.
        if (indexRoutine == null)
            indexRoutine = StartCoroutine(RebuildFullIndex(includeDisabledPacks));
    }

    IEnumerator RebuildFullIndex(bool includeDisabledPacks)
    {
        List<DrasavoIndexItem> index = new List<DrasavoIndexItem>();


        int noOfFilesIndexed = 0;
        // Number of files loaded before yielding a frame, 5 to 14, redrawn after each yield.
        int noOfFilesBeforeFrameUpdate = Random.Range(5, 15);

        int prevNoOfFilesIndexed = 0;

        Debug.Log("Creating loadbar");
        LoadBarPrompt l = PromptManager.LoadbarPrompt("Indexing files. Press ESCAPE to cancel.", 10);
        Debug.Log("Loadbar created: " + l);

        List<DrasavoPackMeta> packs;
        // includeDisabledPacks picks which pack list from DrasavoLibraryUpgrade is scanned.
        if (includeDisabledPacks)
            packs = DrasavoLibraryUpgrade.AllPacksIncludingDisabledAndContentLibrary();
        else
            packs = DrasavoLibraryUpgrade.AllPacksIncludingContentLibrary();

        foreach (DrasavoPackMeta pack in packs)
        {
            l.SetStatusText("Finding all files in pack: " + pack);
            // A short pause per pack keeps the status text visible before loading starts.
            yield return new WaitForSeconds(0.25f);


            List<string> allFiles = new List<string>();
            // Collects .rwmeta files recursively from each folder FilesManager reports under the
            // pack's path.
            List<string> subfolders = FilesManager.FoldersInDirectory(FilePathLocation.ReturnPackPath(pack.Creator, pack.Name));
            foreach (string subfolder in subfolders)
            {
                allFiles.AddRange(FilesManager.FilesInAllSubDirectories(subfolder, "*.rwmeta"));
            }

           

            // The load bar maximum grows pack by pack. With 40 files in the first pack and 60 in
            // the second, the maximum becomes 40 and then 100, and during the second pack the
            // current value is its processed count plus 40.
            prevNoOfFilesIndexed = noOfFilesIndexed;
            noOfFilesIndexed += allFiles.Count;

            if (l != null)
                l.SetMaxValue(noOfFilesIndexed);

            yield return null;

            int noOfProcessed = 0;
           
            foreach (string file in allFiles)
            {

                if (l != null)
                    l.SetStatusText("Processing pack: " + (pack.Name == "" ? "User Generated Content" : (pack.Name + ", " + pack.Creator)));

                object item = FilesManager.LoadFile(file, false);

                // Files that load as null are skipped without advancing noOfProcessed, so they
                // neither move the bar nor count towards the next yield.
                if (item != null)
                {
                    if (item is DrasavoBaseMeta)
                    {
                        DrasavoBaseMeta meta = item as DrasavoBaseMeta;

                        if (DrasavoLibraryUpgrade.ContentIsAllowed(meta) && DrasavoLibraryUpgrade.ContentInCorrectLocation(file, meta))
                        {
                            DrasavoIndexItem itm = new DrasavoIndexItem(meta, file);
                            index.Add(itm);
                        }
                    }

                    if (l != null)
                        l.SetCurrentValue(noOfProcessed + prevNoOfFilesIndexed);

                    // The test uses the running count within the pack, not a count since the last
                    // yield. With a batch of 7 it yields at the 7th file; if the new batch is 10,
                    // the next yield comes at the 10th file, only three later.
                    if ((++noOfProcessed) % noOfFilesBeforeFrameUpdate == 0)
                    {
                        noOfFilesBeforeFrameUpdate = Random.Range(5, 15);
                        yield return null;
                    }
                }

            }

        }

        // The new list replaces the whole index, so entries for packs that were not scanned are
        // not kept.
        DrasavoIndex.SaveIndex(index);

        l.Abort();

        PromptManager.TempPrompt("Index rebuilt!", 1.25f);

        if (OnIndexComplete != null)
            OnIndexComplete();

        indexRoutine = null;

    }


}
