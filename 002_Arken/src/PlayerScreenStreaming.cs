/*
 * Controls streaming of the player screen through Unity Render Streaming. StartStream makes sure a
 * local web server process exists and starts signaling, while StopStream stops signaling and
 * resets the video sender's transceivers. The setters pass resolution and frame rate to the
 * VideoStreamSender. isStreaming records whether the last start succeeded, and the static instance
 * points at the most recently awakened component.
 */
using System;
using System.Diagnostics;
using Unity.RenderStreaming;
using Unity.RenderStreaming.Signaling;
using UnityEngine;
using UnityEngine.UI;

public class PlayerScreenStreaming : MonoBehaviour
{
    public static PlayerScreenStreaming instance;
    public bool isStreaming;
    public SignalingManager signaling;
    public VideoStreamSender videoStream;
    public int framerate;
    public int resolutionDropdownVal;

    void Awake()
    {
        PlayerScreenStreaming.instance = this;
        this.isStreaming = false;
    }

    public void StopStream()
    {
        this.signaling.Stop();
        this.videoStream.ResetTrancievers();
        this.isStreaming = false;
    }

    public void StartStream()
    {

        try
        {
            // An exception from the server check or from signaling shows an alert and leaves
            // isStreaming false.
            this.EnsureWebServerRunning();

            this.signaling.Run(null, null);
            this.isStreaming = true;
        }
        catch (Exception)
        {
            PromptManager.AlertPrompt("Could not start the stream");
        }
    }

    void EnsureWebServerRunning()
    {
        // Any running process with that name is enough; otherwise a LaunchSoftware is created for
        // the executable under the streaming assets folder.
        if (Process.GetProcessesByName("DrasavoWebServer").Length == 0)
        {
            LaunchSoftware webServer = new LaunchSoftware("DrasavoWebServer", Application.streamingAssetsPath + "/StreamingWebserver/Windows/DrasavoWebServer.exe");
        }
    }

    public void SetStreamResolution(int sizeX, int sizeY)
    {
        videoStream.SetTextureSize(new Vector2Int(sizeX, sizeY));
    }

    public void SetStreamResolution(int dropdownVal)
    {
        resolutionDropdownVal = dropdownVal;

        // Values 0 to 3 pick 3840x2160, 1920x1080, 1280x720 and 1024x576. Any other value, for
        // example 7, reaches the default label and gets 1920x1080. The size is applied through the
        // static instance.
        switch(dropdownVal)
        {
            case 0: //Ultra HD 4K
                instance.SetStreamResolution(3840, 2160);
                break;
            default://1080p
            case 1:
                instance.SetStreamResolution(1920, 1080);
                break;
            case 2: //Standard HD 720p
                instance.SetStreamResolution(1280, 720);
                break;
            case 3: //Quarter HD 576p
                instance.SetStreamResolution(1024, 576);
                break;
        }
    }


    public void SetStreamFramerate(int val)
    {
        framerate = val;
        videoStream.SetFrameRate(val);
    }

    public void SetStreamFramerate(string val)
    {
        // Text that is not an integer, or an integer of 0 or less, leaves the frame rate
        // unchanged; "30" sets it to 30.
        if (!int.TryParse(val, out int v))
        {
            return;
        }

        if (v <= 0)
        {
            return;
        }

        SetStreamFramerate(v);
    }
}
