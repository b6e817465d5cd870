/*
 * Coordinates shutdown. A quit request asks for confirmation and offers to save an unsaved map;
 * then ContinueQuit raises OnQuitting, clears temporary files, saves the index, unloads the map,
 * closes helper software and disconnects the touch client. It then waits for the condemner
 * transform to empty before calling Application.Quit. OnApplicationQuit cancels any quit that did
 * not come through this path and sends it into the same prompts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;


public class Quit : MonoBehaviour
{
    public static Quit instance;

    /// <summary>
    /// Set only once the user has agreed or HardQuit was called; OnApplicationQuit lets the quit
    /// through only when it is set.
    /// </summary>
    bool quitPressed;
    public static  bool quitting;
    public static event VoidEvent OnQuitting;

    public Transform condemner;

    private void Awake()
    {
        instance = this;
    }

    public void QuitApp()
    {
        PromptManager.YesNoPrompt("Would you like to exit the Quavobex Toolkit?", ConfirmQuit);
    }

    public void HardQuit()
    {
        quitPressed = true;
        ContinueQuit();
    }

    void ConfirmQuit(bool val)
    {
        if (val)
        {
            // Set before any save prompt so that the final Application.Quit is not cancelled again
            // by OnApplicationQuit.
            quitPressed = true;

            if (MapManagerUpgrade.CurrentMap != null)
            {
                if (MapManagerUpgrade.CurrentMap.UnsavedChanges)
                {
                    PromptManager.YesNoPrompt("Your map " + MapManagerUpgrade.CurrentMap.Name + " has unsaved changes!\nWould you like to save before exiting?", UnsavedCangesConfirm);
                }
                else
                {
                    ContinueQuit();
                }
            }
            else
            {
                ContinueQuit();
            }
        }
    }

    void ContinueQuit()
    {
        Debug.Log("Confirming quit");
        quitting = true;
        OnQuitting?.Invoke();
        PromptManager.TempPrompt("Quitting...", 5);

        // After a bad start all cleanup is skipped and the app quits at once.
        if (LaunchTest.flagBadStart)
        {
            QuitApplication();
            return;
        }

        foreach (string directory in Directory.GetDirectories(FilePathLocation.tempPath))
        {

            FilePathLocation.RecursiveDelete(directory);
        }

        foreach (string file in Directory.GetFiles(FilePathLocation.tempPath))
        {
            // A temp file that cannot be deleted is left behind without stopping the quit.
            try
            {
                File.Delete(file);
            }
            catch
            {

            }
        }

        DrasavoIndex.SaveIndex();
        VideoThumbnailGenerator.instance.ToolkitQuitting();
        MapManagerUpgrade.ClearMap();
        MapManagerUpgrade.UnloadMap();


        LaunchSoftware.CloseSoftware("DrasavoWebServer");

        TouchClientConnectionManager.DisconnectTouchClient();

        ConfigFileManager.WriteConfigVariables();

        // Exit waits until every child of condemner is gone, checking once per frame.
        StartCoroutine(QuitWhenCondemnerEmpty());
    }

    IEnumerator QuitWhenCondemnerEmpty()
    {
        while(condemner.childCount > 0)
        {
            yield return null;
        }

        QuitApplication();
    }

    void UnsavedCangesConfirm(bool save)
    {
        if (save)
        {
            // Subscribing before starting the save lets the quit continue when the save-end event
            // fires; MapSaved unsubscribes so it continues only once.
            MapManagerUpgrade.OnMapSavedEnd += MapSaved;
            MapManagerUpgrade.instance.SaveSelectedMap();
        }
        else
        {
            ContinueQuit();
        }
    }

    void MapSaved(DrasavoMapUpgrade map)
    {
        MapManagerUpgrade.OnMapSavedEnd -= MapSaved;
        ContinueQuit();
    }

    void QuitApplication()
    {
        Application.Quit();
    }

    void OnApplicationQuit()
    {
        if (!quitPressed && !LaunchTest.flagBadStart)
        {
            Application.CancelQuit();
            QuitApp();
        }
    }
}
