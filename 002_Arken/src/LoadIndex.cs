/*
 * Builds and updates the content index on a background thread at startup. If no index file exists
 * yet, Start first writes a ToIndex list of every pack. A worker thread then loads the existing
 * index, reads that list into a queue and rebuilds each listed pack's entries, optionally followed
 * by a rebuild of the empty-named pack. Each rebuilt pack is removed from the list file, so a run
 * that stops part way resumes with the packs that remain. Prompts and logging go through
 * ThreadDispatcher because they are raised from the worker thread.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Threading;

public class LoadIndex : MonoBehaviour
{
    Queue<DrasavoPackMeta> packsToIndex;
    List<DrasavoPackMeta> reindexedPacks;
    List<DrasavoPackMeta> toIndexFileList;
    Thread loadIndexThread;
    /// <summary>
    /// Set once any pack is rebuilt; SaveIndex writes the index file only when it is true.
    /// </summary>
    bool newIndexes;
    /// <summary>
    /// True when no index file existed at startup, which forces the extra rebuild in ProcessQueue.
    /// </summary>
    bool firstTimeIndexing;
    public void Start()
    {
        firstTimeIndexing = false;
        newIndexes = false;
        toIndexFileList = new List<DrasavoPackMeta>();
        
        DrasavoIndex.Initialize();

        if (!FilesManager.FileExists(FilePathLocation.miscPath + "FileIndex.rwindex"))
        {
            firstTimeIndexing = true;
            // The list file is written on the main thread before the worker starts, so
            // GetPacksForIndexing sees every pack on a first run.
            InitialBuildToIndexFile();
        }

        // Everything from here runs on the worker thread; main-thread work is queued through
        // ThreadDispatcher.
        loadIndexThread = new Thread(() =>
           {
               LoadIndexFile();
            });
        loadIndexThread.Start();

    }

    void LoadIndexFile()
    {
        if (FilesManager.FileExists(FilePathLocation.miscPath + "FileIndex.rwindex"))
        {


            ThreadDispatcher.AddTask(() => {
                PromptManager.TempPrompt("Loading index file...", 0);
            });

            DrasavoIndex.LoadIndex();

            ThreadDispatcher.AddTask(() => {
                PromptManager.TempPrompt("Index file loaded!", 0);
            });

            ThreadDispatcher.AddTask(() => {
                MapManagerUpgrade.UpdateRequiredMaps();
            });
        }

        // Runs whether or not an index file existed, so a first run still reaches queue
        // processing.
        IndexLoaded();
    }

    void IndexLoaded()
    {
        packsToIndex = GetPacksForIndexing();
        reindexedPacks = new List<DrasavoPackMeta>();

        ProcessQueue();
    }

    void ProcessQueue()
    {
        // Captured before the loop drains the queue, because afterwards Count is always zero.
        bool messageFlag = packsToIndex.Count > 0 || firstTimeIndexing || ConfigFileManager.GetVariable("IndexContentLibraryOnStartup", false);
        while (packsToIndex.Count > 0)
        {

            DrasavoPackMeta pack = packsToIndex.Dequeue();

            // Skips packs already rebuilt in this run, so a pack listed twice is indexed once
            // whenever Contains matches the two entries.
            if (!reindexedPacks.Contains(pack))
            {

                reindexedPacks.Add(pack);
                RebuildAllContentInFolder(pack);
            }
        }

        if (firstTimeIndexing || ConfigFileManager.GetVariable("IndexContentLibraryOnStartup", false))
        {
            // The pack with empty name and creator is the one the prompts label User Generated
            // Content.
            RebuildAllContentInFolder(new DrasavoPackMeta("", ""));
        }

        SaveIndex();
        if (messageFlag)
        {
            ThreadDispatcher.AddTask(() => {
                PromptManager.TempPrompt("All indexing complete!", 0);
            });
        }
    }

    void SaveIndex()
    {
        if (newIndexes)
        {
            ThreadDispatcher.AddTask(() => {
                PromptManager.TempPrompt("Saving index file...", 0);
            });
            DrasavoIndex.SaveIndex();
            ThreadDispatcher.AddTask(() => {
                PromptManager.TempPrompt("Index saved!", 0);
            });
        }

        // The list file is deleted even when nothing was saved, so the next start rebuilds nothing
        // unless the list is written again.
        FilesManager.DeleteFile(FilePathLocation.miscPath + "ToIndex", true);
    }

    void InitialBuildToIndexFile()
    {
        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacksIncludingDisabled(false))
        {
            toIndexFileList.Add(pack);
        }

        RebuildToIndexFile();
    }

    void RebuildToIndexFile()
    {
        string path = FilePathLocation.miscPath + "ToIndex";
        if (FilesManager.FileExists(path))
        {
            FilesManager.DeleteFile(path, true);
        }


        // Rewrites the whole list as one Name|Creator line for each pack still waiting.
        StreamWriter writer = new StreamWriter(path);

        foreach (DrasavoPackMeta pack in toIndexFileList)
        {
            writer.WriteLine(pack.Name + "|" + pack.Creator);

        }

        writer.Close();
    }

    Queue<DrasavoPackMeta> GetPacksForIndexing()
    {
        Queue<DrasavoPackMeta> toReturn = new Queue<DrasavoPackMeta>();

        string path = FilePathLocation.miscPath + "ToIndex";
        if (!File.Exists(path))
        {
            return toReturn;
        }

        string allPacksForIndexing = "";

        StreamReader reader = new StreamReader(path);
        string str;
        while ((str = reader.ReadLine()) != null)
        {
            // Lines shorter than two characters, and lines that do not split into exactly two
            // parts on '|', are skipped, so a name or creator containing '|' drops that pack.
            if (str.Length > 1)
            {


                string[] split = str.Split('|');
                if (split.Length == 2)
                {
                    DrasavoPackMeta meta = new DrasavoPackMeta(split[0], split[1]);
                    toReturn.Enqueue(meta);
                    allPacksForIndexing += meta + "\n";
                }
            }
        }

        reader.Close();

        ThreadDispatcher.AddTask(() => {
            Debug.Log(allPacksForIndexing);
        });

        return toReturn;
    }

    void RebuildAllContentInFolder(DrasavoPackMeta pack)
    {
        string folderPath = FilePathLocation.ReturnPackPath(pack.Creator,  pack.Name);

        ThreadDispatcher.AddTask(() => {
            PromptManager.TempPrompt("Indexing pack: " + (pack.Name == "" ? "User Generated Content" : (pack.Name + ", " + pack.Creator)), 0);
        });

        // Works on a copy of the index: entries whose path starts with the pack folder are dropped
        // and re-added from the .rwmeta files on disk, then the whole list is written back.
        List<DrasavoIndexItem> indexItems = DrasavoIndex.IndexCopy;
        List<DrasavoIndexItem> toRemove = new List<DrasavoIndexItem>();
        foreach(DrasavoIndexItem item in indexItems)
        {
            if(item.FullPath.StartsWith(folderPath))
            {
                toRemove.Add(item);
            }
        }

        for(int i = 0; i < toRemove.Count; i++)
        {
            indexItems.Remove(toRemove[i]);
        }

        string[] paths = FilesManager.FilesInAllSubDirectories(folderPath,"*.rwmeta").ToArray();
        foreach (string path in paths)
        {
            // Files under the pack's Saved/ subfolder are never indexed.
            if (!path.StartsWith(folderPath + "Saved/") && path.EndsWith(".rwmeta"))
            {
                object levelFile = FilesManager.LoadFile(path, false);
                if (levelFile is DrasavoBaseMeta)
                {
                    DrasavoBaseMeta meta = levelFile as DrasavoBaseMeta;

                    // Only metadata that is both allowed and stored in its expected location
                    // becomes an index entry; other files are silently left out.
                    if (DrasavoLibraryUpgrade.ContentIsAllowed(meta) && DrasavoLibraryUpgrade.ContentInCorrectLocation(path, meta))
                    {
                        DrasavoIndexItem item = new DrasavoIndexItem(meta, path);

                        indexItems.Add(item);
                    }
                }
            }
        }

        DrasavoIndex.SaveIndex(indexItems);
        newIndexes = true;

        // Removing the pack and rewriting the list after each pack is what lets an interrupted run
        // resume where it stopped.
        toIndexFileList.Remove(pack);
        RebuildToIndexFile();

        ThreadDispatcher.AddTask(() => {
            PromptManager.TempPrompt("Pack indexing complete: " + (pack.Name == "" ? "User Generated Content" : (pack.Name + ", " + pack.Creator)), 0);
        });
    }
}
