/*
 * Drives one content-pack tile in the launcher. Initialize fills in the art, name, version and the
 * delete, update, install and purchase buttons from the static auth, install and update managers.
 * It then subscribes to UpdateManager's static events so the tile follows the pack through queued,
 * started and completed updates; because every tile hears those events, each handler first
 * compares the event's identifier with myInfo.Identifier. Pack art comes from memory, from a jpg
 * cache under the application data folder that is checked against the remote size, or from a
 * download that refills that cache. OnDisable and OnDestroy drop every subscription, and a
 * confirmed delete re-runs Initialize once the content is gone.
 */
using extOSC;                       //Open Sound Control
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;            //For formatting video player
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.EventSystems;

public class PackUI : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Set by Initialize and read by every handler, which compare incoming identifiers against it,
    /// so Initialize must run before any event can reach the tile.
    /// </summary>
    private PackInfo myInfo;
    public DrasavoText packName;
    public DrasavoText packVersion;
    /// <summary>
    /// Initialize gives this image its own material instance, so greyscale and effect values set on
    /// it affect only this tile.
    /// </summary>
    public RawImage myPackArt;
    /// <summary>
    /// Its colour encodes update progress: white while queued, blue while running, green once
    /// complete.
    /// </summary>
    public Image packUpdateStatus;

    /// <summary>
    /// Looked up by tag in Initialize; supplies current version strings and the browser download
    /// URLs.
    /// </summary>
    private Launcher launcher;

    public GameObject packUpdateButton;
    public GameObject packInstallButton;
    public GameObject packDeleteButton;
    public GameObject packPurchaseButton;

    public GameObject packUpdatingAnimation;

    /// <summary>
    /// These mirror ProgressBarManager's top and bottom bars, but only between UpdateStarted and
    /// UpdateComplete for this pack.
    /// </summary>
    public Slider topSlider;
    public Slider bottomSlider;

    // The pack represented by this UI
    public void Initialize(PackInfo info)
    {
        try
        {
            myInfo = info;
            // If no object carries the "Launcher" tag, FindGameObjectWithTag returns null and
            // GetComponent throws; the catch below logs and rethrows.
            launcher = GameObject.FindGameObjectWithTag("Launcher").GetComponent<Launcher>();

            // Start a new material for the pack art so that effects are only applied to this pack
            myPackArt.material = Instantiate(myPackArt.material);

            // Greyscale status
            float startingGreyscale = 1.0f;
            // The first matching test wins. An installed pack gets 0 (full colour), an
            // authenticated but uninstalled one gets 0.75, and anything else gets 1 (fully grey).
            // A pack that is both installed and authenticated therefore gets 0.
            if (InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name))
            {
                startingGreyscale = 0.0f;
            }
            else if (PackAuthManager.PackAuthenticated(myInfo.Identifier))
            {
                startingGreyscale = 0.75f;
            }
            myPackArt.material.SetFloat("_GrayscaleAmount", startingGreyscale);

            bool itemValid = PackAuthManager.ItemIsValid(myInfo.Identifier);

            // Art is taken from the first available source: the texture already held in PackInfo,
            // then the cached jpg named after the identifier, then a fresh download.
            if (info._packImage != null)
            {
                myPackArt.texture = info._packImage;
                myPackArt.color = Color.white;
            }
            else if (File.Exists(Application.dataPath + "/PackImagesNew/" + info.Identifier + ".jpg"))
            {
                // The 4x4 size is only a placeholder, because LoadImage resizes the texture to the
                // decoded jpg. Apply then uploads the pixels.
                Texture2D packImage = new Texture2D(4, 4);
                var imageBytes = File.ReadAllBytes(Application.dataPath + "/PackImagesNew/" + info.Identifier + ".jpg");
                packImage.LoadImage(imageBytes);
                packImage.Apply();

                myPackArt.texture = packImage;
                myPackArt.color = Color.white;

                // The cached copy may be stale, so the tile listens for the queue's size report
                // and asks it to check this identifier. PackImageSizeFound downloads again when
                // the sizes differ.
                PackImageQueue.OnFileSizeFound += PackImageSizeFound;
                PackImageQueue.instance.AddURLToTest(myInfo.Identifier);
            }
            else
            {
                // Download pack image
                StartCoroutine(DownloadPackImage());
            }

            // Pack name/version
            packName.Text = info.Name;
            // Truncation is only known after layout, so the tooltip check runs in a coroutine a
            // frame later.
            StartCoroutine(TextCheck());

            // Custom packs show their creator instead of a version. Other packs show "-Invalid
            // Pack-" when the item is not valid, "v" plus the launcher's current version when one
            // is known, and an empty label otherwise.
            if (info.Custom)
            {
                packVersion.Text = info.Creator;
            }
            else
            {
                if (!itemValid)
                {
                    packVersion.Text = "-Invalid Pack-";
                }
                else if (!string.IsNullOrEmpty(launcher.GetCurrentVersion(myInfo.Identifier)))
                {
                    packVersion.Text = "v" + launcher.GetCurrentVersion(myInfo.Identifier);
                }
                else
                {
                    packVersion.Text = "";
                }
            }

            // The delete button also appears when the pack folder exists even though PackInstalled
            // reports false, so leftover files can still be removed.
            packDeleteButton.SetActive(InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name) || Directory.Exists(InstallLocationManager.PackPath(myInfo.Identifier)));
            // Update and install both require an authenticated pack and a network connection.
            // Install additionally requires that the pack is not yet installed.
            packUpdateButton.SetActive(PackAuthManager.PackAuthenticated(info.Identifier) && UpdateManager.UpdateAvailable(myInfo.Identifier) && NetworkTest.connected);
            packInstallButton.SetActive(PackAuthManager.PackAuthenticated(info.Identifier) && !InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name) && NetworkTest.connected);
            // The purchase button is only touched for packs outside the allowed product list that
            // have a store URL; otherwise it keeps whatever active state it already had. Inside
            // this branch it shows only while the pack is unauthenticated.
            if (!PackAuthManager.GetAllowedProducts().ToList().Contains(myInfo.Identifier) && !string.IsNullOrEmpty(myInfo.StoreURL))
            {
                packPurchaseButton.GetComponent<OpenURL>().url = myInfo.StoreURL;
                packPurchaseButton.SetActive(!PackAuthManager.PackAuthenticated(info.Identifier));
            }

            // This catches up with queue state that existed before the handlers below are
            // subscribed. Queued runs before started, so a pack already being updated ends up blue
            // with its progress bars showing.
            if (UpdateManager.softwareQueue.Contains(myInfo.Identifier) || UpdateManager.installQueue.Contains(myInfo.Identifier))
            {
                UpdateQueued(myInfo.Identifier, "");
            }
            if (UpdateManager.currentSoftware == myInfo.Identifier)
            {
                UpdateStarted(myInfo.Identifier);
            }

            // These are removed again in OnDestroy, which OnDisable also calls.
            UpdateManager.OnSoftwareUpdateAvailable += UpdateAvailable;
            UpdateManager.OnSoftwareUpdateComplete += UpdateComplete;
            UpdateManager.OnSoftwareUpdateQueued += UpdateQueued;
            UpdateManager.OnSoftwareUpdateStarted += UpdateStarted;
        }
        catch (Exception e)
        {
            // Diagnostics are logged and the exception is rethrown, so the caller still sees the
            // failure.
            Debug.Log("Pack UI error!");
            Debug.Log("Stack trace: " + e.StackTrace);

            Debug.Log("Pack info: " + info);

            Debug.Log("My pack art: " + myPackArt);
            Debug.Log("File exists? " + InstallLocationManager.PackPath(myInfo.Identifier) + info.Name + ".rwmeta --- " + File.Exists(InstallLocationManager.PackPath(myInfo.Identifier) + info.Name + ".rwmeta"));

            Debug.Log("Pack name text: " + packName);
            Debug.Log("Launcher: " + launcher);
            Debug.Log("Pack version: " + launcher.GetCurrentVersion(myInfo.Identifier));
            Debug.Log("Pack delete button: " + packDeleteButton);
            Debug.Log("Pack update button: " + packUpdateButton);
            Debug.Log("Pack purchase button: " + packPurchaseButton);

            throw e;
        }

        StartCoroutine(TestGreyscaleAmount());
    }

    private IEnumerator TestGreyscaleAmount()
    {
        yield return new WaitForSeconds(2.0f);
    }

    /// <summary>
    /// The size event is static and shared by every tile, so reports for other identifiers are
    /// ignored.
    /// </summary>
    private void PackImageSizeFound(string identifier, long size)
    {
        if (identifier != myInfo.Identifier)
            return;

        // Any exception here, such as the cached jpg no longer existing when Length is read, is
        // swallowed and the current art stays.
        try
        {
            FileInfo fileInfo = new FileInfo(Application.dataPath + "/PackImagesNew/" + myInfo.Identifier + ".jpg");

            if (size != fileInfo.Length)
            {
                // size is different, file needs to be redownloaded
                StartCoroutine(DownloadPackImage());
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Downloads the pack image
    /// </summary>
    /// <returns></returns>
    private IEnumerator DownloadPackImage()
    {
        // Spaces in the identifier are escaped as %20 so the request URL stays well formed.
        string url = "https://content.example/StoreContent/Pack%20Images%20Square/" + myInfo.Identifier + ".jpg";
        url = url.Replace(" ", "%20");
        Debug.Log("Downloading content: " + url);

        WWW www = new WWW(url);

        // The coroutine resumes when the request finishes. On error it only logs, and the tile
        // keeps whatever texture it already had.
        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture2D packImage = new Texture2D(4, 4);
            www.LoadImageIntoTexture(packImage);
            packImage.Apply();

            string directory = Application.dataPath + "/PackImagesNew/";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The raw downloaded bytes replace the cache, so the cached file's length matches the
            // server size that PackImageSizeFound compares against.
            if (File.Exists(directory + myInfo.Identifier + ".jpg"))
                File.Delete(directory + myInfo.Identifier + ".jpg");

            File.WriteAllBytes(directory + myInfo.Identifier + ".jpg", www.bytes);

            myPackArt.texture = packImage;
            myPackArt.color = Color.white;
        }
    }

    private IEnumerator TextCheck()
    {
        yield return null;
        // A truncated name gets a tooltip with the full text, and raycastTarget is enabled so the
        // label can receive pointer events.
        if (packName.isTextTruncated)
        {
            packName.gameObject.AddComponent<TooltipTextObject>().highlightText = packName.text;
            packName.raycastTarget = true;
        }
    }

    public PackInfo MyPack
    {
        get
        {
            return myInfo;
        }
    }

    void OnDisable()
    {
        // A disabled tile therefore drops all subscriptions and does not regain them when
        // re-enabled; only another Initialize call subscribes again.
        OnDestroy();
    }

    void OnDestroy()
    {
        UpdateManager.OnSoftwareUpdateAvailable -= UpdateAvailable;
        UpdateManager.OnSoftwareUpdateQueued -= UpdateQueued;
        UpdateManager.OnSoftwareUpdateStarted -= UpdateStarted;
        UpdateManager.OnSoftwareUpdateComplete -= UpdateComplete;
        PackImageQueue.OnFileSizeFound -= PackImageSizeFound;
        FilesManager.OnContentDeleted -= ContentDeleted;

        // ProgressBarManager.instance is dereferenced here, so it must still exist whenever a tile
        // is disabled or destroyed.
        ProgressBarManager.instance.OnTopBarUpdated -= UpdateTopBar;
        ProgressBarManager.instance.OnBottomBarUpdated -= UpdateBottomBar;
    }

    //Update greyscale if app foregrounded
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            if (myPackArt != null)
            {
                // When focus returns, the install state is checked again and _EffectAmount is set
                // to 0 for an installed pack and 1 otherwise.
                myPackArt.material.SetFloat("_EffectAmount", InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name) ? 0 : 1);
            }
        }
    }

    void UpdateAvailable(string software, string version)
    {
        if (software == myInfo.Identifier)
        {
            // Unlike Initialize, this also shows the update button for an authenticated pack that
            // is not installed at all, provided the network is connected.
            packUpdateButton.SetActive(PackAuthManager.PackAuthenticated(myInfo.Identifier) && (UpdateManager.UpdateAvailable(myInfo.Identifier) || !InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name)) && NetworkTest.connected);
        }
    }

    void UpdateQueued(string software, string version)
    {
        if (software != myInfo.Identifier)
            return;

        packUpdateStatus.color = Color.white;
        packUpdateStatus.gameObject.SetActive(true);
        // The update button stays hidden while the pack waits in the queue.
        packUpdateButton.SetActive(false);
    }

    void UpdateStarted(string software)
    {
        if (software != myInfo.Identifier)
            return;

        packUpdateStatus.color = Color.blue;
        packUpdateStatus.gameObject.SetActive(true);

        packUpdatingAnimation.SetActive(true);
        packUpdateButton.SetActive(false);

        //Start progress bars
        topSlider.gameObject.SetActive(true);
        bottomSlider.gameObject.SetActive(true);
        // The sliders are seeded from the manager's current values before subscribing, so they
        // don't sit at stale values until the next bar event arrives.
        UpdateTopBar(ProgressBarManager.instance.topBar.value);
        UpdateBottomBar(ProgressBarManager.instance.bottomBar.value);

        ProgressBarManager.instance.OnTopBarUpdated += UpdateTopBar;
        ProgressBarManager.instance.OnBottomBarUpdated += UpdateBottomBar;
    }

    private void UpdateTopBar(float val)
    {
        topSlider.value = val;
    }

    private void UpdateBottomBar(float val)
    {
        bottomSlider.value = val;
    }

    void UpdateComplete(string software)
    {
        if (software != myInfo.Identifier)
            return;

        Debug.Log("Update complete called!");

        // The version label is rebuilt from the freshly installed version. The update button here
        // ignores the network state, unlike in Initialize and UpdateAvailable.
        packVersion.text = "v" + launcher.GetCurrentVersion(myInfo.Identifier);
        packDeleteButton.SetActive(InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name));
        packUpdateButton.SetActive((UpdateManager.UpdateAvailable(myInfo.Identifier) || !InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name)) && PackAuthManager.PackAuthenticated(software));
        if (myPackArt != null)
        {
            // A fresh material instance is made before the effect value changes, again keeping the
            // change local to this tile.
            myPackArt.material = Instantiate(myPackArt.material);
            myPackArt.material.SetFloat("_EffectAmount", InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name) ? 0 : 1);
        }
        packUpdateStatus.color = Color.green;

        packUpdatingAnimation.SetActive(false);

        //stop the bars and remove function
        topSlider.gameObject.SetActive(false);
        bottomSlider.gameObject.SetActive(false);

        // Progress tracking stops here; UpdateStarted subscribes again for the next run.
        ProgressBarManager.instance.OnTopBarUpdated -= UpdateTopBar;
        ProgressBarManager.instance.OnBottomBarUpdated -= UpdateBottomBar;
    }

    public void Install()
    {
        // Custom packs are never installed through this path.
        if (myInfo.Custom)
            return;

        if (!InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name))
        {
            // The pack folder is created before queuing, so the install has a target directory.
            if (!Directory.Exists(InstallLocationManager.PackPath(myInfo.Identifier)))
            {
                Directory.CreateDirectory(InstallLocationManager.PackPath(myInfo.Identifier));
            }

            UpdateManager.AddSoftwareToInstall(myInfo.Identifier);
        }

        // The install button is hidden even when the pack was already installed and nothing was
        // queued.
        packInstallButton.SetActive(false);
    }

    public void UpdatePack()
    {
        //remove this pack and add the new one
        if (myInfo.Custom)
            return;

        // When no update is available, nothing is queued and a short-lived prompt tells the user
        // so.
        if (UpdateManager.UpdateAvailable(myInfo.Identifier))
        {
            UpdateManager.AddSoftware(myInfo.Identifier);

            packUpdateButton.SetActive(false);
        }
        else
        {
            PromptManager.TempPrompt("No updates available for this pack", 1.0f);
        }
    }

    public void DeletePack()
    {
        // The delete only proceeds after the user answers yes; ConfirmDelete receives the answer.
        PromptManager.YesNoPrompt("Would you like to delete " + myInfo.Name + "?", ConfirmDelete);
    }

    private void ConfirmDelete(bool confirm)
    {
        if (confirm)
        {
            // ContentDeleted is subscribed before the threaded delete starts, so its completion
            // cannot be missed. UpdateComplete is dropped until Initialize subscribes it again.
            FilesManager.OnContentDeleted += ContentDeleted;

            FilesManager.DeleteContentThreaded(myInfo.Identifier);

            UpdateManager.OnSoftwareUpdateComplete -= UpdateComplete;
        }
    }

    private void ContentDeleted(string content)
    {
        // The gameObject comparison uses Unity's destroyed-object null check. A match unsubscribes
        // first, then re-runs Initialize so the tile reflects the deleted state.
        if (content == myInfo.Identifier && gameObject != null)
        {
            FilesManager.OnContentDeleted -= ContentDeleted;

            Initialize(myInfo);
        }
    }

    /// <summary>
    /// Clicks are ignored for unauthenticated packs and for packs that are already installed. Of
    /// the remaining clicks, only single clicks are handled: a right click opens a menu with a
    /// browser download, and a left click queues an install.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        //Block clicks if auth isn't approved
        if (!PackAuthManager.PackAuthenticated(MyPack.Identifier))
        {
            return;
        }

        // block if pack already installed
        if (InstallLocationManager.PackInstalled(MyPack.Identifier, MyPack.Name))
        {
            return;
        }

        // If single click
        if (eventData.clickCount == 1)
        {
            // If right click
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // Build list of buttons for menu
                RightClickMenu2 menu = UIUtilities.RightClickMenu("Content pack");

                // The property's command string must match the one RCMPressed compares against.
                menu.SetCustomButton("Download in browser", new RightClickProperty("Direct download"));

                // The button event is static and shared, so this handler is removed when the menu
                // closes or after any button press.
                RightClickButton2.OnButtonPressed += RCMPressed;
                menu.OnMenuClosed += RCMClosed;

            } // If left click
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                // if not installed, do that
                if (!InstallLocationManager.PackInstalled(myInfo.Identifier, myInfo.Name))
                {
                    // Install button
                    Install();
                }
                else if (UpdateManager.UpdateAvailable(myInfo.Identifier))
                {
                    // Update button
                    UpdatePack();
                }
            }
        }
    }

    private void RCMClosed()
    {
        RightClickButton2.OnButtonPressed -= RCMPressed;
    }
    /// <summary>
    /// Any menu press ends this subscription. Only "Direct download" acts: it hands the pack's
    /// entry in launcher.BuildsDirectoryURL to Process.Start, which lets the operating system open
    /// it.
    /// </summary>
    private void RCMPressed(RightClickProperty p)
    {
        // Direct download (browser)
        if (p.Command == "Direct download")
        {
            System.Diagnostics.Process.Start(launcher.BuildsDirectoryURL[myInfo.Identifier]);
        }

        RightClickButton2.OnButtonPressed -= RCMPressed;
    }
}
