/*
 * Downloads one file from a URL into a folder, resuming a partial file, drives the shared progress
 * bar, and passes the local path to a callback when done. Download starts the DownloadContent
 * coroutine, which first sends a HEAD request for Content-Length and then compares it with the
 * bytes already on disk. If the sizes are equal it finishes at once, a shorter file is resumed
 * with a Range header and an appending file handler, and a missing file starts fresh. A transfer
 * that ends short restarts the coroutine from the top. A finished one goes through
 * DownloadComplete, which waits until the file can be opened before calling the callback.
 */
using MHLab.PATCH.Compression.ZIP;
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public class DownloaderNew : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the component that woke last; InstallerNew reaches the downloader through
    /// it.
    /// </summary>
    public static DownloaderNew instance;

    private StringEvent OnFileDownloaded = null;
    /// <summary>
    /// Raised with the byte count from the HEAD response only when something has subscribed; the
    /// null check skips it otherwise.
    /// </summary>
    private LongEvent OnFileDownloadSizeFound = null;
    private FloatEvent OnFileDownloadProgress = null;

    void Awake()
    {
        instance = this;
    }

    public void Download(string url, string destFolder, Action<string> downloadedFileAction, bool showProgress = true)
    {
        StartCoroutine(DownloadContent(url, destFolder, downloadedFileAction, showProgress));
    }
    /// <summary>
    /// Every restart of this coroutine re-reads the file length on disk, so bytes already written
    /// are kept rather than fetched again.
    /// </summary>
    IEnumerator DownloadContent(string url, string destFolder, Action<string> downloadedFileAction, bool showProgress)
    {
        Debug.Log("Download starting");
        Debug.Log("Download URL: " + url);
        ProgressBarManager.instance.SetTopBar(0.2f);
        ProgressBarManager.instance.SetMainText("Getting file size...");
        string size;
        {
            // A HEAD request fetches only the headers, so the size is known before any body is
            // sent; useHttpContinue off drops the Expect: 100-continue handshake.
            UnityWebRequest uwr = UnityWebRequest.Head(url);
            uwr.useHttpContinue = false;
            yield return uwr.SendWebRequest();
            size = uwr.GetResponseHeader("Content-Length");
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("Error: Could not connect to server!");
                Debug.Log("Network error: " + uwr.error);
                ProgressBarManager.instance.SetMainText("Network error connecting to server");
                Launcher.instance.SetAnvilAnimation(false);
                // Only URLs under the first host prefix are retried, once, under the second
                // prefix. The rewritten URL no longer matches, so a second failure just ends with
                // the error text already shown.
                if (url.StartsWith("https://cdn.example/"))
                {
                    StartCoroutine(DownloadContent(url.Replace("https://cdn.example/", "https://storage.example/contentserver/"), destFolder, downloadedFileAction, showProgress));
                    yield break;
                }
                yield break;
            }
            // This byte count drives every later branch: 0 means an empty file, and comparing it
            // with the length on disk chooses fresh, resumed or already complete.
            long sizeInBytes = long.Parse(size);
            Debug.Log("File size: " + sizeInBytes.ToString());
            if (OnFileDownloadSizeFound != null)
                OnFileDownloadSizeFound(sizeInBytes);
            ProgressBarManager.instance.SetMainText("File size acquired!");
            ProgressBarManager.instance.SetTopBar(0.3f);
            uwr.Dispose();
        }

        Debug.Log("Download data created!");

        // Set up download
        long downloadSize = long.Parse(size);

        string fileName = Path.GetFileName(url);
        destFolder = destFolder.Replace("file:///", "").Replace("file://", "");
        string downloadingTo = Path.Combine(destFolder, fileName);
        // Collapses doubled slashes but keeps a leading pair, e.g. "C:/x//y/a.zip" becomes
        // "C:/x/y/a.zip", while "//srv/dl/a.zip" stays "//srv/dl/a.zip".
        downloadingTo = (downloadingTo.StartsWith("//") ? "/" : "") + downloadingTo.Replace("//", "/");

        Debug.Log("Dest folder: " + destFolder);
        Debug.Log("Download to: " + downloadingTo);

        Debug.Log("Starting download");

        long currentBytes = 0;

        // An existing file's length counts as the bytes already downloaded.
        if (File.Exists(downloadingTo))
        {
            Debug.Log("File already exists: " + downloadingTo);
            FileInfo fileInfo = new FileInfo(downloadingTo);
            currentBytes = fileInfo.Length;
            fileInfo = null;
        }

        ProgressBarManager.instance.SetMainText("Downloading " + Path.GetFileName(url));
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            if (currentBytes > 0)
            {
                // Asks the server only for the missing tail, e.g. 400 bytes on disk gives
                // "bytes=400-".
                request.SetRequestHeader("Range", "bytes=" + currentBytes + "-");
            }
            yield return new WaitForSeconds(0.5f);
            DownloadHandlerFile handler = null;
            Debug.Log(currentBytes + " -- " + size);
            bool exception = false;
            // Fresh download: the handler overwrites the file. If creating it throws, the file is
            // deleted after a one-second pause and creation is tried once more. A second failure
            // only logs and leaves handler null.
            if (currentBytes == 0 && long.Parse(size) > 0)
            {
                try
                {
                    handler = new DownloadHandlerFile(downloadingTo, false);
                }
                catch
                {
                    Debug.Log("Download attempt failed");
                    exception = true;
                }
                if (exception)
                {
                    yield return new WaitForSeconds(1f);
                    if (File.Exists(downloadingTo))
                    {
                        File.Delete(downloadingTo);
                    }
                    try
                    {
                        handler = new DownloadHandlerFile(downloadingTo, false);
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Could not create file!");
                        Debug.Log("Exception type: " + e.GetType());
                        Debug.Log("Inner exception: " + e.InnerException);
                        Debug.Log("Exception message: " + e.Message);
                        Debug.Log("Exception data:");
                        foreach (object key in e.Data.Keys)
                        {
                            Debug.Log("Key: " + key + ", val: " + e.Data[key]);
                        };
                        Debug.Log("Stack trace: " + e.StackTrace);
                    }
                }
            }
            else
            {
                // With zero-length content an empty file is created, so with no file present
                // before, both sizes are 0 and the equality check below finishes without sending
                // anything.
                if (long.Parse(size) == 0)
                {
                    if (!File.Exists(downloadingTo))
                        File.Create(downloadingTo).Dispose();
                }
                // The on-disk length equals Content-Length, so the request is dropped unsent and
                // the file goes straight to DownloadComplete.
                if (currentBytes == long.Parse(size))
                {
                    ProgressBarManager.instance.SetMainText("Download complete!");
                    ProgressBarManager.instance.SetTopBar(0.5f);
                    Debug.Log("Download complete!");
                    request.Abort();
                    request.Dispose();
                    StartCoroutine(DownloadComplete(downloadedFileAction, downloadingTo));
                    yield break;
                }
                try
                {
                    // Append mode keeps the partial bytes and writes the ranged response after
                    // them.
                    handler = new DownloadHandlerFile(downloadingTo, true);
                }
                catch (Exception e)
                {
                    Debug.Log("Could not create file!");
                    Debug.Log("Exception type: " + e.GetType());
                    Debug.Log("Inner exception: " + e.InnerException);
                    Debug.Log("Exception message: " + e.Message);
                    Debug.Log("Exception data:");
                    foreach (object key in e.Data.Keys)
                    {
                        Debug.Log("Key: " + key + ", val: " + e.Data[key]);
                    };
                    Debug.Log("Stack trace: " + e.StackTrace);
                }
            }

            // Both creation attempts failed; nothing is sent and the callback never runs.
            if (handler == null)
            {
                ProgressBarManager.instance.SetMainText("Could not create file!");
                Launcher.instance.SetAnvilAnimation(false);
                request.Dispose();
                yield break;
            }

            yield return new WaitForSeconds(2f);

            request.downloadHandler = handler;
            request.useHttpContinue = false;
            // With these flags, disposing the request also disposes the file handler and any
            // certificate or upload handler.
            request.disposeCertificateHandlerOnDispose = true;
            request.disposeDownloadHandlerOnDispose = true;
            request.disposeUploadHandlerOnDispose = true;

            Debug.Log("Starting download!");
            // The send is not awaited here; the loop below polls isDone once per frame.
            request.SendWebRequest();
            Launcher.instance.OnLog("Downloading...", "");
            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.DataProcessingError)
            {
                Debug.Log("Error: Could not reach server");
                Debug.Log("Network error: " + request.error);
                ProgressBarManager.instance.BarsComplete();
                ProgressBarManager.instance.SetMainText("Network Error!");
                ProgressBarManager.instance.SetDetailText(request.error);
                Launcher.instance.SetAnvilAnimation(false);
            }
            else
            {
                long currentDownloadValue = 0;
                long prevDownloadValue = 0;
                long downloadSizeChange = 0;
                while (!request.isDone)
                {
                    yield return null;
                    if (showProgress)
                    {
                        // Scales the request's own progress over the remaining bytes, e.g. 400 of
                        // 1000 already on disk and progress 0.5 gives 0.5*600+400 = 700 bytes,
                        // shown as 0.7.
                        long progress = (long)(request.downloadProgress * (downloadSize - currentBytes)) + currentBytes;
                        currentDownloadValue = progress;
                        float rawPercent = (float)progress / (float)downloadSize;
                        ProgressBarManager.instance.DownloadProgress(progress, downloadSize, rawPercent);
                        Debug.Log("Download progress: " + request.downloadProgress);
                        Debug.Log("Downloaded bytes: " + progress + "/" + downloadSize);
                        downloadSizeChange = (progress - prevDownloadValue);
                        prevDownloadValue = progress;
                    }
                }
                if (request.isDone)
                {
                    if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.DataProcessingError)
                    {
                        Debug.Log("Error: Could not reach server");
                        Debug.Log("Network error: " + request.error);
                        ProgressBarManager.instance.BarsComplete();
                        ProgressBarManager.instance.SetMainText("Network Error!");
                        ProgressBarManager.instance.SetDetailText(request.error);
                        Launcher.instance.SetAnvilAnimation(false);
                        request.Dispose();
                        yield break;
                    }
                    // A transfer that ended below full progress restarts the coroutine, and
                    // because the partial file now exists the restart resumes from its length
                    // through Range.
                    if (request.downloadProgress < 1 || downloadSizeChange > ((prevDownloadValue - currentDownloadValue) * 10))
                    {
                        Debug.Log("Download size change: " + downloadSizeChange + " -- " + prevDownloadValue + " -- " + currentDownloadValue);
                        StartCoroutine(DownloadContent(url, destFolder, downloadedFileAction, showProgress));
                        yield break;
                    }
                    ProgressBarManager.instance.SetMainText("Download complete!");
                    ProgressBarManager.instance.SetTopBar(0.5f);
                    Debug.Log("Download complete!");
                    request.Dispose();
                    StartCoroutine(DownloadComplete(downloadedFileAction, downloadingTo));
                }
            }
        }
    }

    /// <summary>
    /// Polls once a second until the file opens for read and write without an IOException, so the
    /// callback gets the file only after other handles on it are released. It keeps looping for as
    /// long as the open fails.
    /// </summary>
    private IEnumerator DownloadComplete(Action<string> downloadedFileAction, string downloadingTo)
    {
        bool wait = true;
        while (wait)
        {
            yield return new WaitForSeconds(1f);
            try
            {
                Stream stream = new FileStream(downloadingTo, FileMode.Open);
                stream.Close();
                wait = false;
            }
            catch (IOException)
            {
                ProgressBarManager.instance.SetDetailText("Waiting for OS to end file lock");
                wait = true;
            }
        }
        if (downloadedFileAction != null)
            downloadedFileAction(downloadingTo);
    }

    /// <summary>
    /// Accepts a server certificate only when X509Chain.Build succeeds for it under the default
    /// chain policy; any exception while parsing or building counts as rejection.
    /// </summary>
    public class CCH : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            try
            {
                using (X509Certificate2 certificate = new X509Certificate2(certificateData))
                using (X509Chain chain = new X509Chain())
                {
                    return chain.Build(certificate);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
