/*
 * Installs the latest build: clears the target folder, hands the build archive URL to
 * DownloaderNew, unzips the downloaded file on a worker thread, deletes the archive and reports
 * completion to UpdateManager. Control passes by callbacks. FileDownloaded receives the path from
 * the downloader, UnzipFile runs on a new thread and subscribes OnUnzipComplete to ZIPCompressor,
 * and from there the work is queued back with ThreadDispatcher.AddTask. The archive delete is
 * tried twice, and whether it succeeds or not the chain ends in UnzippingCompleted and
 * CompleteUnzipping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MHLab.PATCH.Settings;
using UnityEngine;
using MHLab.PATCH.Compression.ZIP;

public class InstallerNew : MonoBehaviour
{
    public static InstallerNew instance;
    private StringEvent OnUnzippingCompleted = null;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Returns 0 as soon as the download coroutine has started, not when installation ends. The
    /// codes 2, 3 and 1 map caught exceptions by exact message text, and 3 also shows a prompt to
    /// fetch the pack through the browser.
    /// </summary>
    public int InstallLatestBuild(string pathToInstall)
    {
        Debug.Log("PATH: " + pathToInstall);
        Debug.Log("Checking...Checking for remote service!");
        ProgressBarManager.instance.ResetBars();
        string fileName = Path.GetFileName(SettingsManager.BUILDS_DOWNLOAD_URL);
        try
        {
            ProgressBarManager.instance.SetTopBar(0.1f);
            ProgressBarManager.instance.SetMainText("Clearing existing files...");
            pathToInstall = pathToInstall.Replace('\\', '/');
            if (Directory.Exists(pathToInstall))
            {
                // A single top-level file ending in "zip" is kept, so the downloader can resume a
                // partial archive. A lone non-zip file or several files remove the whole folder,
                // and a folder with no top-level files is left as it is.
                var files = Directory.GetFiles(pathToInstall).Length;
                if (files == 1)
                {
                    if (!Directory.GetFiles(pathToInstall)[0].ToLower().EndsWith("zip"))
                        DeleteRecursiveFolder(pathToInstall);
                }
                else if (files > 1)
                    DeleteRecursiveFolder(pathToInstall);
            }
            else
            {
                // Runs only when the folder is missing; it creates the folder's parent through
                // FilesManager.CreateDirectory.
                FilesManager.CreateDirectory(Path.GetDirectoryName(pathToInstall));
            }
            DownloaderNew.instance.Download(SettingsManager.BUILDS_DOWNLOAD_URL, pathToInstall, FileDownloaded);
            Debug.Log("File processed!");
        }
        catch (Exception ex)
        {
            Debug.Log("Exception! " + ex.Message + "\n" + ex.StackTrace);
            if (ex.Message == "Your hard drive is full!")
                return 2;
            if (ex.Message == "A network error occurred!")
            {
                PromptManager.AlertPrompt("An error occurred trying to download this pack from our server\n" +
                                          "<link=" + SettingsManager.BUILDS_DOWNLOAD_URL +">Click here to download it through your browser</link>" +
                                          "\nAfter downloading, import the pack using the Import Pack button on the bottom right");
                return 3;
            }
            return 1;
        }
        return 0;
    }

    private void FileDownloaded(string file)
    {
        try
        {
            Debug.Log("File downloaded! " + file);
            Debug.Log("Extracting contents");
            ProgressBarManager.instance.SetMainText("Download complete!");

            // Routes the delete-failure path to UnzippingCompleted; each call adds one more
            // handler.
            OnUnzippingCompleted += UnzippingCompleted;

            // Extraction runs on a new thread, so frames keep running; the archive's own folder is
            // the target.
            Thread tUnzip = new Thread(() =>
            {
                UnzipFile(file, Path.GetDirectoryName(file));
            });
            tUnzip.Start();
        }
        catch (Exception ex)
        {
            Debug.Log("Unzipping error: " + ex.Message);
        }
    }
    private void UnzipFile(string file, string folder)
    {
        try
        {
            // ExtractZipFile is called on the worker thread, so UI changes are queued through
            // ThreadDispatcher.AddTask.
            ThreadDispatcher.AddTask(() => {
                ProgressBarManager.instance.SetMainText("Extracting contents...");
                ProgressBarManager.instance.SetDetailText("");
                ProgressBarManager.instance.SetTopBar(0.7f);
                Launcher.instance.OnLog("Extracting pack", "Pack is extracting");
            });
            // Subscribed before extraction starts so the completion is not missed; on an exception
            // it is unsubscribed again below so a later run gets no leftover handler.
            ZIPCompressor.OnUnzipComple += OnUnzipComplete;
            ZIPCompressor.ExtractZipFile(file, "", folder);
        }
        catch (Exception ex)
        {
            ZIPCompressor.OnUnzipComple -= OnUnzipComplete;
            ThreadDispatcher.AddTask(() => {
                Debug.Log("Unzipping error!");
                Debug.Log(ex.Message);
                Debug.Log(ex.StackTrace);
                ProgressBarManager.instance.BarsComplete();
                ProgressBarManager.instance.SetMainText("Extraction error!");
            });
        }
    }

    private void OnUnzipComplete(string file)
    {
        // Unsubscribes first so each run handles exactly one completion; StartCoroutine and the UI
        // are reached only through the dispatcher queue.
        ZIPCompressor.OnUnzipComple -= OnUnzipComplete;
        ThreadDispatcher.AddTask(() =>
        {
            ProgressBarManager.instance.SetMainText("Deleting file: " + file);
            ProgressBarManager.instance.SetDetailText("");
            StartCoroutine(DeleteDownload(file));
        });
    }

    private IEnumerator DeleteDownload(string file)
    {
        yield return new WaitForSeconds(3.5f);
        DeleteDownloadMethod(file, false);
    }

    /// <summary>
    /// At most two attempts: a failed first delete retries after one second, and a failed second
    /// one goes to DeleteDownloadFailed, which still finishes the install. Every path ends in
    /// UnzippingCompleted.
    /// </summary>
    private void DeleteDownloadMethod(string file, bool hasRetried)
    {
        try
        {
            File.Delete(file);
            StartCoroutine(DeleteDownloadSucceeded(file));
        }
        catch (Exception ex)
        {
            Debug.Log("Delete download failed: " + ex.Message + "\n" + ex.StackTrace);
            if (!hasRetried)
                StartCoroutine(DeleteDownloadRetry(file));
            else
                StartCoroutine(DeleteDownloadFailed(file));
        }
    }

    private IEnumerator DeleteDownloadRetry(string file)
    {
        ProgressBarManager.instance.SetMainText("Could not delete temp files. Trying again...");
        ProgressBarManager.instance.SetDetailText("");
        yield return new WaitForSeconds(1f);
        ProgressBarManager.instance.SetDetailText("Waiting for OS to end file lock");
        DeleteDownloadMethod(file, true);
    }

    private IEnumerator DeleteDownloadFailed(string file)
    {
        ProgressBarManager.instance.SetMainText("Could not delete temp files. Continuing...");
        ProgressBarManager.instance.SetDetailText("");
        yield return new WaitForSeconds(2.5f);
        // Goes through the event that FileDownloaded subscribed to UnzippingCompleted, so it runs
        // once per subscription; the direct call covers the case where nothing is subscribed.
        if (OnUnzippingCompleted != null)
        {
            OnUnzippingCompleted(file);
        }
        else
        {
            Debug.Log("Nothing subscribed to UnzipComplete");
            UnzippingCompleted(file);
        }
    }

    private IEnumerator DeleteDownloadSucceeded(string file)
    {
        ProgressBarManager.instance.SetMainText("Temp files deleted");
        ProgressBarManager.instance.SetDetailText("");
        yield return new WaitForSeconds(1f);
        Debug.Log("Temp files deleted! Unzipping complete calling");
        UnzippingCompleted(file);
    }

    private void UnzippingCompleted(string file)
    {
        Debug.Log("Unzipping completed called!");
        StartCoroutine(CompleteUnzipping(file));
    }

    private IEnumerator CompleteUnzipping(string file)
    {
        yield return new WaitForSeconds(0.5f);
        Debug.Log("Contents extracted! " + Path.GetDirectoryName(file));
        ProgressBarManager.instance.SetMainText("Content extracted!");
        ProgressBarManager.instance.SetTopBar(0.8f);
        yield return new WaitForSeconds(1f);
        // Final step: reports the selected software as installed to UpdateManager.
        UpdateManager.InstallComplete(SettingsManager.SELECTED_SOFTWARE);
    }

    /// <summary>
    /// Depth first: subfolders are removed before this folder's files, then the folder itself.
    /// Attributes are reset to Normal so read-only files can also be deleted.
    /// </summary>
    private void DeleteRecursiveFolder(string pFolderPath)
    {
        foreach (string folder in Directory.GetDirectories(pFolderPath))
        {
            DeleteRecursiveFolder(folder);
        }

        foreach (string file in Directory.GetFiles(pFolderPath))
        {
            FileInfo fileInfo = new FileInfo(Path.Combine(pFolderPath, file));
            fileInfo.Attributes = FileAttributes.Normal;
            File.Delete(fileInfo.FullName);
        }

        Directory.Delete(pFolderPath);
    }
}
