/*
 * Binds the quality panel's dropdowns, input fields and slider to saved config values and to
 * setters in MapOptions, FogOfWarOptions and MapActionManager, and shows a live framerate readout.
 * Start loads the saved values with the listeners detached, so loading doesn't re-apply them, then
 * attaches them. OnEnable and OnDisable attach and detach the same listeners. They also start or
 * stop a coroutine that recalculates the framerate every quarter second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QualitySettingsPanel : MonoBehaviour
{
    /// <summary>
    /// A framerate below this is shown yellow at best, even when the target framerate is low.
    /// </summary>
    const int minFrameRate = 24;

    public DrasavoText frameRateText;
    public DrasavoDropdown imageQualityDropdown;
    public DrasavoDropdown fogQualityDropdown;
    public DrasavoDropdown lightingQualityDropdown;
    public DrasavoDropdown renderModeDropdown;

    public DrasavoInputField framerateInput;
    public DrasavoInputField undoRedoSizeInput;

    public DrasavoSlider thumbnailPlacementThreshold;

    /// <summary>
    /// Handle of the readout coroutine. Unsubscribe stops the coroutine but leaves this field set.
    /// </summary>
    Coroutine frameRateCoroutine;
    void Start()
    {
        // Unity runs OnEnable before Start, so the listeners that OnEnable added are removed here
        // before the saved values are assigned.
        Unsubscribe();
        imageQualityDropdown.value = ConfigFileManager.GetVariable("ImageQuality", 3);
        fogQualityDropdown.value = ConfigFileManager.GetVariable("FogOfWarQuality", 1);
        lightingQualityDropdown.value = ConfigFileManager.GetVariable("LightingQuality", 1);
        renderModeDropdown.value = ConfigFileManager.GetVariable("RenderMode", 0);

        framerateInput.text = ConfigFileManager.GetVariable("MaxFramerate", 60).ToString();
        undoRedoSizeInput.text = ConfigFileManager.GetVariable("UndoRedoQueueSize", 100).ToString();

        thumbnailPlacementThreshold.value = ConfigFileManager.GetVariable("ThumbnailPlacementThreshold", 0f);
        Resubscribe();
    }

    private void OnEnable()
    {
        Resubscribe();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    void Unsubscribe()
    {
        imageQualityDropdown.onValueChanged.RemoveListener(SetImageQuality);
        fogQualityDropdown.onValueChanged.RemoveListener(SetFogQuality);
        lightingQualityDropdown.onValueChanged.RemoveListener(SetLightingQuality);
        renderModeDropdown.onValueChanged.RemoveListener(SetRenderMode);

        framerateInput.onEndEdit.RemoveListener(SetMaxFramerate);
        undoRedoSizeInput.onEndEdit.RemoveListener(SetUndoRedoQueueSize);

        thumbnailPlacementThreshold.onValueChanged.RemoveListener(SetThumbnailPlacementThreshold);
        if (frameRateCoroutine != null)
        {
            StopCoroutine(frameRateCoroutine);
        }
    }

    void Resubscribe()
    {
        CalculateFramerate();
        imageQualityDropdown.onValueChanged.AddListener(SetImageQuality);
        fogQualityDropdown.onValueChanged.AddListener(SetFogQuality);
        lightingQualityDropdown.onValueChanged.AddListener(SetLightingQuality);
        renderModeDropdown.onValueChanged.AddListener(SetRenderMode);

        framerateInput.onEndEdit.AddListener(SetMaxFramerate);
        undoRedoSizeInput.onEndEdit.AddListener(SetUndoRedoQueueSize);

        thumbnailPlacementThreshold.onValueChanged.AddListener(SetThumbnailPlacementThreshold);

        // A non-null handle may point to a coroutine that was already stopped. Every coroutine on
        // this component is stopped before a new readout starts, so only one readout runs.
        if (frameRateCoroutine == null)
        {
            frameRateCoroutine = StartCoroutine(FramerateUpdate());
        } 
        else
        {
            StopAllCoroutines();
            frameRateCoroutine = StartCoroutine(FramerateUpdate());
        }
    }

    IEnumerator FramerateUpdate()
    { 
        while (true)
        {
            CalculateFramerate();
            yield return new WaitForSeconds(0.25f);
        }
    }

    void CalculateFramerate()
    {
        // Gives an instantaneous rate from the last frame's duration; for example, 0.02 s gives
        // 50.0.
        float framerate = 1f / Time.deltaTime;
        frameRateText.Text = framerate.ToString("F1");
        // The thresholds use integer division of the target. At a target of 60, below 15 is red
        // and below 30 is yellow. At Unity's uncapped value of -1, red never shows and yellow
        // shows only below minFrameRate.
        if (framerate < Application.targetFrameRate / 4)
        {
            frameRateText.color = UISettings.DrasavoRed;
        }
        else if (framerate < Application.targetFrameRate / 2 || framerate < minFrameRate)
        {
            frameRateText.color = UISettings.DrasavoYellow;
        }
        else
        {
            frameRateText.color = UISettings.DrasavoGreen;
        }
    }

    public void SetImageQuality(int val)
    {
        MapOptions.SetImageQuality(val);
    }

    public void SetFogQuality(int val)
    {
        FogOfWarOptions.SetFogQuality(val);
    }

    public void SetLightingQuality(int val)
    {
        MapOptions.SetLightingQuality(val);
    }

    public void SetRenderMode(int val)
    {
        MapOptions.SetRenderMode(val);
    }

    public void SetMaxFramerate(string val)
    {
        if (string.IsNullOrEmpty(val))
        {
            return;
        }
        if (int.TryParse(val, out int i))
        {
            // Values under 10 are raised to 10. vSync is turned off so the target framerate takes
            // effect, and the input is rewritten to show the clamped value.
            i = Mathf.Max(i, 10);
            Application.targetFrameRate = i;
            QualitySettings.vSyncCount = 0;
            ConfigFileManager.SetConfigVariable("MaxFramerate", i);
            framerateInput.text = i.ToString();
        }
    }

    public void SetUndoRedoQueueSize(string val)
    {
        if (string.IsNullOrEmpty(val))
        {
            return;
        }
        // Non-numeric text is ignored and the field is left as typed.
        if (int.TryParse(val, out int i))
        {
            MapActionManager.SetUndoRedoQueueLimit(i);
        } 
    }

    public void SetThumbnailPlacementThreshold(float val)
    {
        MapOptions.SetThumbnailPlacementThreshold(val);
    }

    public void ClearUndoRedoQueue()
    {
        MapActionManager.ClearUndoRedoQueue();
    }
}
