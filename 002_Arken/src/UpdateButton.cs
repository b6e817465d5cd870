/*
 * Shows a per-product update button only while UpdateManager reports an update for mySoftware.
 * Start applies the initial state and subscribes to the available and complete events. OnEnable
 * also reads the availableUpdates table directly, so a button enabled after the event still picks
 * up a pending update. SoftwareUpdate turns the button, its image and its tooltip on, and
 * SoftwareUpdateComplete turns them off. Update also hides the image unless the product is
 * installed. StartUpdate queues the product, except for the launcher, which first asks through a
 * yes/no prompt.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateButton : MonoBehaviour
{
    public string mySoftware;
    DrasavoUIImage myImg;    

    public IUnderstandPrompt prompt;

    private bool updateAvailable;

    void Start()
    {        
        // OnEnable runs before Start, so if it already found a pending update, updateAvailable is
        // true here and the button stays shown.
        GetComponent<Button>().interactable = updateAvailable;

        if (GetComponent<DrasavoUIImage>() != null)
        {
            GetComponent<DrasavoUIImage>().enabled = updateAvailable;
        }
        else
        {
            GetComponent<DrasavoButton>().targetGraphic.enabled = updateAvailable;
        }
        
        // myImg is cached only here. If the object has no image component, Update falls back to
        // the TextButton graphic.
        myImg = GetComponent<DrasavoUIImage>();

        UpdateManager.OnSoftwareUpdateAvailable += SoftwareUpdate;
        UpdateManager.OnSoftwareUpdateComplete += SoftwareUpdateComplete;

        // Deactivating here stops Update. The subscriptions above stay live, and SoftwareUpdate
        // turns the object back on.
        gameObject.SetActive(updateAvailable);
    }

    void OnDestroy()
    {
        UpdateManager.OnSoftwareUpdateAvailable -= SoftwareUpdate;
        UpdateManager.OnSoftwareUpdateComplete -= SoftwareUpdateComplete;
    }

    void Update()
    {
        if (myImg != null)
        {
            // This is re-evaluated each frame, so the image also hides if the product is
            // uninstalled while an update is still pending.
            myImg.enabled = InstallLocationManager.IsInstalled(mySoftware) && updateAvailable;
        }
        else if (GetComponent<TextButton>() != null)
        {
            GetComponent<TextButton>().targetGraphic.enabled = InstallLocationManager.IsInstalled(mySoftware) && updateAvailable;
        }
    }

    void OnEnable()
    {
        // Check if there's a live update available
        if (UpdateManager.availableUpdates != null && UpdateManager.availableUpdates.ContainsKey(mySoftware))
        {
            SoftwareUpdate(mySoftware, UpdateManager.availableUpdates[mySoftware]);
        }
    }

    void SoftwareUpdate(string product, string version)
    {
        // A null or empty version is ignored, so it can never show the button.
        if (product == mySoftware && !string.IsNullOrEmpty(version))
        {
            // Then we set the button as active
            if (GetComponent<Button>() != null)
            {
                GetComponent<Button>().interactable = true;
            }

            if (GetComponent<DrasavoUIImage>() != null)
            {
                GetComponent<DrasavoUIImage>().enabled = true;
            }

            if (GetComponent<TextButton>() != null)
            {
                GetComponent<TextButton>().targetGraphic.enabled = true;
            }

            if (GetComponent<TooltipTextObject>() != null)
            {
                GetComponent<TooltipTextObject>().highlightText = "Update available!";
            }

            updateAvailable = true;
            // Reactivating an inactive object fires OnEnable, which may call this method again for
            // the same entry. That second call repeats the same settings and, with the object now
            // active, goes no further.
            gameObject.SetActive(true);
        }
    }

    void SoftwareUpdateComplete(string product)
    {
        if (product == mySoftware)
        {
            // Then we set the button as inactive
            if (GetComponent<Button>() != null)
            {
                GetComponent<Button>().interactable = false;
            }

            if (GetComponent<DrasavoUIImage>() != null)
            {
                GetComponent<DrasavoUIImage>().enabled = false;
            }

            if (GetComponent<TextButton>() != null)
            {
                GetComponent<TextButton>().targetGraphic.enabled = false;
            }

            if (GetComponent<TooltipTextObject>() != null)
            {
                GetComponent<TooltipTextObject>().highlightText = "No updates available";
            }

            // The object stays active, and Update hides its image from the next frame because
            // updateAvailable is now false.
            updateAvailable = false;
        }
    }

    public void StartUpdate()
    {
        Debug.Log("Attempting update for software: " + mySoftware);
        if (mySoftware == "QuavobexLauncher")
        {
            // The launcher's own update is not queued here. The prompt's answer goes to
            // UpdateManager.LauncherPatchUpdateResponse.
            PromptManager.YesNoPrompt("Your Launcher will close and open the patching tool.\nWould you like to continue the update?", UpdateManager.LauncherPatchUpdateResponse);
        }
        else
        {
            UpdateManager.AddSoftware(mySoftware);
            // Clearing the flag hides the image on the next Update, even before the update
            // finishes.
            updateAvailable = false;
        }
    }

    void ConfirmStartUpdate(bool confirm)
    {
        if (confirm)
        {
            UpdateManager.AddSoftware(mySoftware);
            updateAvailable = false;
        }
    }   
}
