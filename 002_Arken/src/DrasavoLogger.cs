/*
 * Writes Unity log messages to a text file, keeping the logs of two earlier runs, and reports the
 * first exception. Initialize rotates the old files, hooks Application.logMessageReceived and
 * writes a header, and LogEvent then appends each message. The first exception that is not a
 * socket or out-of-memory error queues an error prompt, plays a sound, uploads a trimmed copy of
 * the log and fires OnErrorOccured. After that, errorOccurred stops any further reports.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class DrasavoLogger : MonoBehaviour
{
    /// <summary>
    /// Once this is true, later exceptions are still written to the file but no longer prompt or
    /// upload.
    /// </summary>
    public static bool errorOccurred;

    private string logFilePath;

    private static DrasavoLogger instance;

    public static event VoidEvent OnErrorOccured;

    public void Initialize()
    {
        instance = this;

        // The log files live in the parent folder of LocalPath.
        logFilePath = new DirectoryInfo(FilePathLocation.LocalPath).Parent.FullName + "/";

        PreparePreviousLogFiles();

        Application.logMessageReceived += LogEvent;

        // Opening without append truncates the file, so each run starts a fresh log with this
        // header.
        StreamWriter w = new StreamWriter(logFilePath + "/Arkenlog.txt");
        bool osx = false;
        w.Write("DrasavoLog - MastersToolkit " + (osx ? "OSX" : "PC") + " v" + UpdateVersionText.GetToolkitVersion
            + " - " + AccountManager.currentUser + " - " + DateTime.Now.ToString() + "\r\nData path:" + FilePathLocation.dataPath + "\n");
        w.Write("--------\r\n");

        w.Close();
    }

    /// <summary>
    /// Prev2 is deleted, Prev1 moves to Prev2 and the current log moves to Prev1. Running these
    /// steps in any other order would overwrite a file before it was saved.
    /// </summary>
    private void PreparePreviousLogFiles()
    {
        //Delete old old log
        if (FilesManager.FileExists(logFilePath + "DrasavoLog-Prev2.txt"))
        {
            FilesManager.DeleteNonQuavobexFile(logFilePath + "DrasavoLog-Prev2.txt");
        }

        //If prev 1 exists copy to prev 2
        if (FilesManager.FileExists(logFilePath + "DrasavoLog-Prev1.txt"))
        {
            File.WriteAllText(logFilePath + "DrasavoLog-Prev2.txt", File.ReadAllText(logFilePath + "DrasavoLog-Prev1.txt"));
            FilesManager.DeleteNonQuavobexFile(logFilePath + "DrasavoLog-Prev1.txt");
        }

        //if current exists copy to prev 1
        if (FilesManager.FileExists(logFilePath + "Arkenlog.txt"))
        {
            File.WriteAllText(logFilePath + "DrasavoLog-Prev1.txt", File.ReadAllText(logFilePath + "Arkenlog.txt"));
            FilesManager.DeleteNonQuavobexFile(logFilePath + "Arkenlog.txt");
        }
    }

    public static void LogCustomEvent(string text, string stackTrace = "", LogType t = LogType.Log)
    {
        // Initialize must have run first, or instance is null.
        instance.LogEvent(text, stackTrace, t);
    }


    private void LogEvent(string text, string stackTrace, LogType t)
    {
        // The file is opened and closed for each message, so every line reaches disk before the
        // next one.
        StreamWriter w = new StreamWriter(logFilePath + "Arkenlog.txt", true);
        w.Write(Utilities.GetTimeStringForSeconds(Time.timeSinceLevelLoad) + ": " + t.ToString() + ": " + text + "\r\n");

        // Error, Assert and Exception entries also get the stack trace, with its newlines
        // converted to CRLF.
        if (t != LogType.Log && t != LogType.Warning) //Log stack trace if not log or warning
        {
            w.Write(" - " + stackTrace.Replace("\n", "\r\n"));
        }

        w.Dispose();
        w.Close();

        if (t == LogType.Exception && !errorOccurred && !Quit.quitting)
        {
            // Socket exceptions are written to the file but trigger no prompt or upload and leave
            // errorOccurred false.
            if (text.Contains("SocketException"))
                return;

            if (text.Contains("Out of memory"))
            {
                // Out of memory gets a fixed message and returns before errorOccurred is set, so a
                // later exception can still prompt and upload.
                ThreadDispatcher.AddTask(
                    () => PromptManager.ErrorPrompt("Your computer is out of memory!", stackTrace));
                return;
            }

            ThreadDispatcher.AddTask(
                () => PromptManager.ErrorPrompt(text, stackTrace));
            errorOccurred = true;

            UISoundManager.PlaySound(UISoundManager.SoundType.Error, transform.position.x, 1);


            StartLogUpload();
            OnErrorOccured?.Invoke();
        }

    }


    public void StartLogUpload()
    {
        // A timestamped copy in LocalPath is trimmed and sent, which leaves the live log
        // untouched.
        string newLogFileName = FilePathLocation.LocalPath + "DrasavoLog-" + DateTime.UtcNow.ToString("dd-MM-yyyy-hh-mm-ss") + ".txt";
        File.Copy(logFilePath + "Arkenlog.txt", newLogFileName);
        if (File.Exists(newLogFileName))
            StartCoroutine(NewLogUpload(newLogFileName));
    }

    System.Collections.IEnumerator NewLogUpload(string logFile)
    {

        string[] lines = File.ReadAllLines(logFile);

        if (lines.Length > 100)
        {
            string append = lines[0] + "\n" + lines[1] + "\n" + lines[2] + "\n";// Keeps the first 3 lines before the start of the crash

            for (int i = lines.Length - 100; i < lines.Length; i++)
            {
                append += lines[i] + "\n";
            }
            
            File.WriteAllText(logFile, append);
        }


        UnityEngine.Debug.Log("Starting Log upload");
        yield return new WaitForSeconds(.1f);

        WWWForm form = new WWWForm();// The form to send along with our request
        form.AddField("username", AccountManager.currentUser);
        form.AddField("softwareSrc", "Toolkit");
        form.AddField("version", UpdateVersionText.GetToolkitVersion);
        // The form carries the user, the source and the version alongside the log bytes.
        form.AddBinaryData("File", File.ReadAllBytes(logFile));

        UnityEngine.Debug.Log("Log file length: " + File.ReadAllBytes(logFile).Length);

        UnityWebRequest upload = UnityWebRequest.Post("https://logs.example/wp-content/plugins/ErrorLogs/UploadErrroLog.php", form);


        yield return upload.SendWebRequest();

        // Only connection errors are logged here. Every outcome then prints the response text and
        // disposes the request.
        if (upload.result == UnityWebRequest.Result.ConnectionError)
        {
            UnityEngine.Debug.Log("error: " + upload.error);

        }

        UnityEngine.Debug.Log("Upload result: " + upload.downloadHandler.text);


        UnityEngine.Debug.Log("Log upload finished");
        UnityEngine.Debug.Log("File deleted");
        upload.Dispose();
    }

}
