/*
 * Drives two sliders and two text labels that make up one progress display, reached through the
 * static instance set in Awake. The bar setters pass each value on to listeners through events.
 * DownloadProgress turns byte counts into a bottom-bar value and a detail line showing percent,
 * sizes and a transfer speed sampled about once per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarManager : MonoBehaviour
{
    public static ProgressBarManager instance;

    public Slider topBar;
    public Slider bottomBar;

    public DrasavoText mainTextLeft;
    public DrasavoText detailTextRight;

    public event FloatEvent OnBottomBarUpdated;
    public event FloatEvent OnTopBarUpdated;

    long _lastSize;
    int _downloadSpeed;

    System.DateTime _lastTime = System.DateTime.UtcNow;

    void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        ResetBars();
    }

    /// <summary>
    /// Both bars run from 0 to 1, so the setters and DownloadProgress expect fractions.
    /// </summary>
    public void ResetBars()
    {
        topBar.value = 0;
        topBar.maxValue = 1;

        bottomBar.value = 0;
        bottomBar.maxValue = 1;

        mainTextLeft.Text = "";
        detailTextRight.Text = "";
    }

    public void BarsComplete()
    {
        topBar.value = 1;
        bottomBar.value = 1;
    }

    public void SetTopBar(float val)
    {
        topBar.value = val;

        if (OnTopBarUpdated != null)
        {
            OnTopBarUpdated.Invoke(val);
        }
    }

    public void SetBottomBar(float val)
    {
        bottomBar.value = val;

        if (OnBottomBarUpdated != null)
        {
            OnBottomBarUpdated.Invoke(val);
        }
    }

    public void SetMainText(string text, bool logText = true)
    {
        if (logText)
        {
            Debug.Log("Main text set: " + text);
        }
        mainTextLeft.Text = text;
    }

    public void SetDetailText(string text, bool logText = true)
    {
        if (logText)
        {
            Debug.Log("Detail text set: " + text);
        }    
        detailTextRight.Text = text;
    }

    public void DownloadProgress(long currentFileSize, long totalFileSize, float percentage)
    {
        // The speed is recalculated at most once a second, and the last value is shown in between.
        // For example, 3,000,000 bytes over 1.5 s gives 2,000,000 B/s. The first sample is
        // measured from component creation with a starting size of 0.
        if (_lastTime.AddSeconds(1) <= System.DateTime.UtcNow)
        {
            _downloadSpeed = (int)((currentFileSize - _lastSize) / System.DateTime.UtcNow.Subtract(_lastTime).TotalSeconds);
            _lastSize = currentFileSize;
            _lastTime = System.DateTime.UtcNow;
        }

        SetBottomBar(percentage);
        // A percentage of 0.456 shows as "45%". Logging is turned off so that each progress update
        // does not write to the log.
        SetDetailText(((int)(percentage * 100)).ToString() + "% - (" + MHLab.PATCH.Utilities.Utility.FormatSizeBinary(currentFileSize, 2) + "/" + MHLab.PATCH.Utilities.Utility.FormatSizeBinary(totalFileSize, 2) + ") @ " + MHLab.PATCH.Utilities.Utility.FormatSizeBinary(_downloadSpeed, 2) + "/s", false);
    }
}
