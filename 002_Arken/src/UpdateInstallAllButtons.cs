/*
 * Keeps the update-all and install-all buttons, their counters and their tooltips in step with
 * UpdateManager and pack authorization. If Start runs offline, both buttons are disabled with zero
 * counts. Online, Update polls the update count each frame and rewrites the tooltip only when the
 * count changes, while CheckInstallButton recounts installable packs whenever packs are
 * authorized. Install-all disables its button and hands a coroutine to RunCoroutine, which queues
 * one pack per frame behind a loadbar prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpdateInstallAllButtons : MonoBehaviour
{
    public DrasavoButton installAllBtn;
    public DrasavoButton updateAllBtn;

    public DrasavoText updateCount;
    public DrasavoText installCount;

    /// <summary>
    /// Holds the last count written to the tooltip. Because it starts at zero, a first poll of zero
    /// writes nothing and leaves the Start tooltip in place.
    /// </summary>
    int oldUpdateCount;

    void Start()
    {
        if (!NetworkTest.connected)
        {
            updateAllBtn.interactable = false;
            updateCount.text = "0";
            updateAllBtn.GetComponent<TooltipTextObject>().SetHighlightText("Can not update - offline mode");

            installAllBtn.interactable = false;
            installCount.text = "0";
            installAllBtn.GetComponent<TooltipTextObject>().SetHighlightText("Can not install - offline mode");
        }

        oldUpdateCount = 0;

        PackAuthManager.OnPacksAuthorized += CheckInstallButton;
        PackAuthManager.OnPacksAuthorizedOnline += CheckInstallButton;

        // Runs once now, since authorization events raised before this subscription are not
        // delivered to it.
        CheckInstallButton();
    }

    private void Update()
    {
        if (NetworkTest.connected)
        {
            int count = UpdateManager.NoOfAvailableUpdates();

            // While the LauncherPatcher is queued the button is disabled, but the count label
            // keeps its last value.
            if (count > 0 && !UpdateManager.softwareQueue.Contains("LauncherPatcher"))
            {
                updateAllBtn.interactable = true;
                updateCount.text = count.ToString();
            }
            else
            {
                updateAllBtn.interactable = false;
            }

            // For example, going from 2 to 3 updates rewrites the label and sets the tooltip to
            // "Update 3 packs", while staying at 3 writes nothing.
            if (oldUpdateCount != count)
            {
                SetNewUpdateCount(count);
                oldUpdateCount = count;
            }
        }
    }

    void SetNewUpdateCount(int count)
    {
        updateCount.text = count.ToString();
        updateAllBtn.GetComponent<TooltipTextObject>().SetHighlightText((count > 0) ? ("Update " + count.ToString() + " packs") : "No updates available");
    }

    void CheckInstallButton()
    {
        Debug.Log("Network connected: " + NetworkTest.connected);

        if (!NetworkTest.connected)
        {
            // Offline, the install button keeps the disabled state that Start gave it.
            return;
        }

        int availableUpdates = 0;
        foreach (PackInfo pack in PackInfoManager.instance.allPacks)
        {
            // A pack counts only if it is authenticated, not installed and not already in the
            // install queue.
            if (PackAuthManager.PackAuthenticated(pack.Identifier) && !InstallLocationManager.PackInstalled(pack.Identifier, pack.Name) && !UpdateManager.installQueue.Contains(pack.Identifier))
            {
                availableUpdates++;
            }
        }

        installAllBtn.interactable = (availableUpdates > 0);
        installCount.Text = availableUpdates.ToString();
        installAllBtn.GetComponent<TooltipTextObject>().SetHighlightText((installAllBtn.interactable == true) ? ("Install " + availableUpdates.ToString() + " packs") : "No installs available");
    }

    public void UpdateAllAvailablePacks()
    {
        UpdateManager.UpdateAll();
    }

    public void InstallAllAvailablePacks()
    {
        // We need to do this over time for some reason
        installAllBtn.interactable = false;
        // The button stays disabled until CheckInstallButton runs again on an authorization event.
        RunCoroutine.instance.RunNewCoroutine(InstallAllPacksOverTime());        
    }

    IEnumerator InstallAllPacksOverTime()
    {
        // Get the list of uninstalled packs
        List<PackInfo> allPacksToInstall = new List<PackInfo>();
        foreach (PackInfo pack in PackInfoManager.instance.allPacks)
        {
            // This list does not check installQueue, so it can include packs that
            // CheckInstallButton left out of its count.
            if (PackAuthManager.PackAuthenticated(pack.Identifier) && !InstallLocationManager.PackInstalled(pack.Identifier, pack.Name))
            {
                allPacksToInstall.Add(pack);
            }
        }

        // Setup loadbar
        PromptManager.LoadbarPrompt("Adding packs to install queue...", allPacksToInstall.Count);

        // Go through the queue and run stuff
        foreach(PackInfo pack in allPacksToInstall)
        {
            // Yielding after each pack spreads the work so that ten packs take ten frames and the
            // loadbar advances in between.
            UpdateManager.AddSoftwareToInstall(pack.Identifier);            
            PromptManager.AdvanceLoadbar(1);

            // Wait for a frame
            yield return null;
        }

        // Close the loadbar after completion
        PromptManager.CloseLoadbar();
    }
}
