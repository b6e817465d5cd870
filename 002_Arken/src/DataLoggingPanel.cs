/*
 * A toggle for sending anonymous usage data: each time the panel is enabled the toggle shows the
 * inverse of the saved opt-out flag, and Apply saves the negated toggle state and shows a matching
 * alert.
 */
using UnityEngine;
using UnityEngine.UI;

public class DataLoggingPanel : MonoBehaviour
{
    public Toggle optInToggle;

    void OnEnable()
    {
        optInToggle.isOn = !SendAnalytics.OptedOut;        
    }

    public void Apply()
    {
        SendAnalytics.OptOut(!optInToggle.isOn);
        if (optInToggle.isOn)
        {
            PromptManager.AlertPrompt("You are now sending anonymous usage data to Quavobex");
        }
        else
        {
            PromptManager.AlertPrompt("You are no longer sending anonymous usage data to Quavobex");
        }
    }
}
