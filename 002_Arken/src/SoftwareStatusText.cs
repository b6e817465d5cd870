/*
 * Every frame, picks a status message and colour for one software and writes them as a TMP
 * rich-text colour tag. While the launcher is busy, the order is: being processed now, queued for
 * update, queued for install, then the known version, then an install hint. When idle, a fixed
 * pack name is checked first. If it is valid, the message is the install hint, "checking for
 * updates", the version, or "No version found".
 */
using Quavobex.Launcher;
using TMPro;
using UnityEngine;

namespace Quavobex.Launcher { }

public class SoftwareStatusText : MonoBehaviour
{
    public string software;
    public TextMeshProUGUI myText, trialSoftwareText;
    public Launcher launcher;

    /// <summary>
    /// Hex colours are inserted into the colour tags.
    /// </summary>
    string updateColor = "#00A4FF";
    string versionColor = "#FFFFFF";
    string errorColor = "#FF0000";
    public GameObject feedbackForm;

    void Start()
    {
        // Update overwrites this message on the first frame, so it is shown only until then.
        if (!InstallLocationManager.IsInstalled(software))
        {
            SetText("Click below to install", updateColor);
        }
    }

    private void Update()
    {
        if (launcher.LauncherBusy)
        {
            if (launcher.CurrentSoftwareThread == software)
            {
                SetText("UPDATING", updateColor);
            }
            else if (UpdateManager.softwareQueue.Contains(software))
            {
                SetText("Queued", updateColor);
            }
            else if (UpdateManager.installQueue.Contains(software))
            {
                SetText("Install Queued", updateColor);
            }
            else if (launcher.GetCurrentVersion(software) != null)
            {
                SetText("v" + launcher.GetCurrentVersion(software), versionColor);
            }
            else
            {
                SetText("Click PLAY to install", updateColor);
            }
        }
        else
        {
            // This checks the fixed "MastersToolkit" item, not the software field.
            if (!PackAuthManager.ItemIsValid("MastersToolkit"))
            {
                SetText("Not currently active", updateColor);

                // This message replaces "Not currently active" within the same frame.
                // trialSoftwareText only has to be assigned, because the text is written to
                // myText.
                if (!PackAuthManager.TrialHasBeenActivated(software) && trialSoftwareText != null)
                {
                    SetText("Click PLAY to start trial", updateColor);
                }
            }
            else
            {
                if (!InstallLocationManager.IsInstalled(software))
                {
                    SetText("Click PLAY to install", updateColor);
                }
                else if (UpdateManager.testQueue.Contains(software))
                {
                    SetText("Checking for updates", updateColor);
                }
                else if (launcher.GetCurrentVersion(software) != null)
                {
                    SetText("v" + launcher.GetCurrentVersion(software), versionColor);
                }
                else
                {
                    SetText("No version found", versionColor);
                }
            }
        }
    }

    void SetText(string text, string color)
    {
        // SetText("Queued", "#00A4FF") writes "<color=#00A4FF>Queued</color>".
        myText.text = string.Format("<color={0}>{1}</color>", color, text);
    }
}
