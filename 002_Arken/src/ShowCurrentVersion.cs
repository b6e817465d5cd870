/*
 * Shows the installed version of one software as textStart followed by "v" or "version " and the
 * version. The label refreshes at start, on window focus, and on launcher, uninstall and
 * update-complete events. Updates naming another software are ignored.
 */
using UnityEngine;
using TMPro;

public class ShowCurrentVersion : MonoBehaviour
{
    public Launcher launcher;
    public string textStart;
    public string software;
    public bool shortVersion;

    ArkenText myText;

    public ToolkitSettings tks;

    private void Awake()
    {
        myText = GetComponent<ArkenText>();

        launcher.OnSoftwareComplete += UpdateValue;

        if (tks != null)
        {
            tks.OnUninstall += UpdateValue;
        }

        UpdateManager.OnSoftwareUpdateComplete += UpdateValue;
    }

    private void OnDestroy()
    {
        UpdateManager.OnSoftwareUpdateComplete -= UpdateValue;
    }

    private void Start()
    {
        UpdateValue(software);
    }

    void OnApplicationFocus(bool focus)
    {
        UpdateValue(software);
    }

    /// <summary>
    /// This overload lets events that carry no software name refresh the label.
    /// </summary>
    void UpdateValue()
    {
        UpdateValue(software);
    }

    void UpdateValue(string softwareName)
    {
        // Unity's overloaded null check treats destroyed objects as null, so events arriving after
        // destruction stop here.
        if(gameObject == null)
            return;

        if(myText == null)
            return;

        if (softwareName != software)
            return;

        if (launcher == null)
            return;

        string version = launcher.GetCurrentVersion(software);

        if(string.IsNullOrEmpty(version))
        {
            myText.Text = "";
            return;
        }

        // Example: textStart "Installed " and version "1.2" give "Installed v1.2" when
        // shortVersion is set, and "Installed version 1.2" otherwise.
        myText.Text = textStart + (shortVersion ? "v" : "version ") + version;
    }
}
