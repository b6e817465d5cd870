/*
 * Records the export camera's view to an MP4 or GIF file for a fixed number of seconds. RecordMP4
 * or RecordGif sets the capture resolution and output path, then runs CaptureVideo. CaptureVideo
 * creates the recorder and inputs through StartRecording, counts timeRemaining down in 0.1-second
 * waits, disposes the inputs, takes the writing result, and raises OnVideoComplete with the path.
 * capturing stays true from StartRecording until that result is in.
 */
using NatSuite.Recorders;
using NatSuite.Recorders.Clocks;
using NatSuite.Recorders.Inputs;
using NatSuite.Recorders.Internal;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class VideoExport : MonoBehaviour
{
    private Vector2 captureResolution;
    public bool capturing;
    public float timeRemaining;

    private CameraInput cameraInput;
    private AudioInput audioInput;
    private NativeRecorder recorder;

    private string exportPath;

    private bool finishVideo;

    public event StringEvent OnVideoComplete;

    private void Start()
    {
        finishVideo = false;
        capturing = false;
    }

    /// <summary>
    /// The resolution is truncated to whole pixels and odd values are raised by one; for example,
    /// 1919.4 becomes 1919 and then 1920.
    /// </summary>
    public void StartRecording(string format)
    {
        finishVideo = false;

        int width = (int)captureResolution.x;
        int height = (int)captureResolution.y;

        //Fix any odd numbers to make them even makes the best practice for many file formats dealing with pixel arrays
        if (width % 2 != 0)
        {
            width += 1;
        }
        if (height % 2 != 0)
        {
            height += 1;
        }

        // The format string picks the recorder: MP4 at 30 frames per second, or GIF with a frame
        // interval of 1/15 or 1/10 second.
        if (format == "MP4")
        {
            recorder = new MP4Recorder(width, height,
                30,
                exportPath,
                44100,
                2,
                10_000_000,
                2,
                64000
            );
        } else if(format == "GIF15")
        {
            recorder = new GIFRecorder(width, height, 1/15f, exportPath);
        }
        else if(format == "GIF10")
        {
            recorder = new GIFRecorder(width, height, 1 / 10f, exportPath);
        }

        var clock = new RealtimeClock();
        cameraInput = new CameraInput(recorder, clock, CameraManagement.GetCamera(CameraManagement.Cameras.Export));
        if (format != "GIF")
        {
            audioInput = new AudioInput(recorder, clock, CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<AudioListener>());
        }
        capturing = true;
    }

    /// <summary>
    /// Fits the area's aspect ratio into 1920x1080: ratios below 16:9 get a height of 1080 and a
    /// width of 1080 times the ratio, and wider ones get a width of 1920. For example, a 4:3 area
    /// gives 1440x1080 and a 2:1 area gives 1920x960.
    /// </summary>
    public void RecordMP4(float seconds, Vector2 size, string path) {
        //Create a captureResolution that matches the overall size of the active export camera
        float ratio = size.x / size.y;
        if(ratio < 16f/9f)
        {
            // This may be limited by the width still
            captureResolution = new Vector2(1080 * ratio, 1080);
        } else
        {
            captureResolution = new Vector2(1920, 1920 / ratio);
        }

        exportPath = path;
        StartCoroutine(CaptureVideo(seconds, "MP4"));
    }

    /// <summary>
    /// Resolution is the area size times 100 divided by 2.56, so 25.6 by 12.8 becomes 1000 by 500;
    /// callers can yield on this coroutine to wait for the recording.
    /// </summary>
    public IEnumerator RecordGif(float seconds, Vector2 size, string path, string framerate)
    {
        //Create a captureResolution that matches the overall size of the active export camera
        Vector2 finalSize = size * 100f / 2.56f;
        captureResolution = finalSize;

        exportPath = path;

        yield return StartCoroutine(CaptureVideo(seconds, "GIF" + framerate));
    }

    private IEnumerator CaptureVideo(float seconds, string format)
    {
        timeRemaining = seconds;
        StartRecording(format);
        Debug.Log("Starting recording");
        // timeRemaining is updated after each 0.1-second wait, so a 1-second recording takes about
        // ten waits.
        for (float f = seconds; f > 0; f -= 0.1f)
        {
            yield return new WaitForSeconds(0.1f);
            timeRemaining = f;
        }
        timeRemaining = 0;
        Debug.Log("Stopping recording");
        cameraInput.Dispose();
        if (audioInput != null)
        {
            audioInput.Dispose();
        }
        var task = recorder.FinishWriting();
        yield return task;
        // Result blocks until writing completes, so capturing is cleared and OnVideoComplete fires
        // only after the recorder has finished.
        string result = task.Result;
        Debug.Log($"Finishing writing: {result}");
        PromptManager.TempPrompt("Processing video...", 1);
        capturing = false;

        if (OnVideoComplete != null)
        {
            OnVideoComplete(exportPath);
        }
        // The path is cleared only after listeners have received it.
        exportPath = "";

    }
}
