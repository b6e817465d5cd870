/*
 * Fills one row of the update queue for a software ID and lets the user cancel it. Initialize
 * picks a PackInfo and an image: five IDs get fixed entries and bundled textures. Any other ID is
 * looked up through PackInfoManager, and its image comes from the pack itself, from a cached JPG
 * under PackImagesNew, or from a download that is then written to that cache. The version argument
 * chooses between an updating row with a version label and an installing row named through
 * IDNiceText. After Initialize subscribes to OnSoftwareUpdateStarted, the cancel control is hidden
 * once this ID starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpdateQueueButton : MonoBehaviour
{
    PackInfo pack;

    public DrasavoUIRawImage image;
    public DrasavoText versionText;

    public GameObject updatingText;
    public GameObject installingText;
    public GameObject cancelText;

    /// <summary>
    /// Kept apart from pack because Update, UpdateStarted and Cancel use the ID even when the
    /// lookup returned no pack.
    /// </summary>
    private string myID;
    
    public void Initialize(string ID, string version)
    {
        Debug.Log("Initializing");
        myID = ID;
        
        if (ID == "LauncherPatcher")
        {
            pack = new PackInfo("LauncherPatcher", "", "MastersLauncherPatcherToolkit");
            image.texture = Resources.Load("Textures/LauncherPatcher") as Texture2D;
        }
        else if (ID == "MastersToolkit")
        {
            pack = new PackInfo("MastersToolkit", "", "MastersToolkit");
            image.texture = Resources.Load("Textures/Masters toolkit") as Texture2D;
        }
        else if (ID == "MastersToolkitTest")
        {
            pack = new PackInfo("MastersTookitTest", "", "MastersToolkitTest");
            image.texture = Resources.Load("Textures/Beta version") as Texture2D;
        }
        else if (ID == "MTTouchClient")
        {
            pack = new PackInfo("MTTouchClient", "", "MTTouchClient");
            image.texture = Resources.Load("Textures/MT Touch Client") as Texture2D;
        }
        else if (ID == "Belveto")
        {
            pack = new PackInfo("Belveto", "Quavobex", "Belveto");
            image.texture = Resources.Load("Textures/Belveto") as Texture2D;
        }
        else
        {
            pack = PackInfoManager.instance.GetPackForIdentifier(ID);

            // With no pack found, setup stops here, leaving no texture, no row text and no
            // OnSoftwareUpdateStarted subscription.
            if (pack == null)
                return;

            // A pack whose Creator matches the fixed creator string and that already holds an
            // image uses that image directly.
            if (pack.Creator == "Quavobex" && pack._packImage != null)
            {
                image.texture = pack._packImage;
                image.color = Color.white;
            }
            else if (System.IO.File.Exists(Application.dataPath + "/PackImagesNew/" + pack.Identifier + ".jpg"))
            {
                // The 4x4 size is only a starting point, because LoadImage resizes the texture to
                // the file's dimensions.
                Texture2D tempTex = new Texture2D(4, 4);
                tempTex.LoadImage(System.IO.File.ReadAllBytes(Application.dataPath + "/PackImagesNew/" + pack.Identifier + ".jpg"));
                tempTex.Apply();

                image.texture = tempTex;
                image.color = Color.white;
            }
            else
            {
                StartCoroutine(DownloadPackImage());
            }
        }

        // The literal "install" marks a fresh install, and any other value is shown as the target
        // version.
        if (version != "install")
        {
            Debug.Log("SETTING VERSION TEXT: " + version);
            versionText.Text = version;
            updatingText.SetActive(true);
            installingText.SetActive(false);
        }
        else
        {
            installingText.SetActive(true);
            // IDNiceText reads pack, so this relies on pack having been set above.
            installingText.GetComponent<DrasavoText>().Text = "Installing " + IDNiceText;
            updatingText.SetActive(false);
        }

        UpdateManager.OnSoftwareUpdateStarted += UpdateStarted;
        Debug.Log("Update started subscribed");
    }

    string IDNiceText
    {
        get
        {
            Debug.Log("Pack name: " + pack.Name);

            // Maps three known names to display labels and shows any other name as it is.
            switch (pack.Name)
            {
                case "MastersToolkit":
                    return "Quavobex Toolkit";
                case "MastersToolkitTest":
                    return "Toolkit Beta";
                case "MTTouchClient":
                    return "Touch Client";

                default:
                    return pack.Name;
            }
        }
    }

    IEnumerator DownloadPackImage()
    {
        string url = "https://content.example/StoreContent/Pack%20Images%20Square/" + pack.Identifier + ".jpg";
        // Spaces in the identifier become %20, so an identifier "Pack One" ends the path with
        // Pack%20One.jpg.
        url = url.Replace(" ", "%20");
        WWW www = new WWW(url);

        yield return www;
        
        if (!string.IsNullOrEmpty(www.error))
        {
            // On a download error only a log line is written, and the row keeps whatever texture
            // it had.
            Debug.Log(www.error);
        }
        else
        {
            Texture2D tempTex = new Texture2D(4, 4);
            www.LoadImageIntoTexture(tempTex);
            tempTex.Apply();

            if (!System.IO.Directory.Exists(Application.dataPath + "/PackImagesNew/"))
            {
                // The cache folder is created on first use so that WriteAllBytes has somewhere to
                // write.
                System.IO.Directory.CreateDirectory(Application.dataPath + "/PackImagesNew/");
            }
            // The image is re-encoded as JPG, so the next Initialize for this pack takes the
            // File.Exists branch instead of downloading.
            System.IO.File.WriteAllBytes(Application.dataPath + "/PackImagesNew/" + pack.Identifier + ".jpg", tempTex.EncodeToJPG());
            image.texture = tempTex;
        }
    }

    void UpdateStarted(string update)
    {
        Debug.Log("----Update started; " + update);
        
        // The null check lets rows without a cancel control ignore this event.
        if (update == myID && cancelText != null)
        {
            cancelText.SetActive(false);
        }
    }

    void Update()
    {
        // A version text under three characters is refilled each frame from availableUpdates for
        // myID, once it has one (an install row has none until its install completes).
        if (versionText.text.Length < 3 && UpdateManager.availableUpdates.ContainsKey(myID))
        {
            versionText.Text = UpdateManager.availableUpdates[myID];
        }
    }

    private void OnDestroy()
    {
        UpdateManager.OnSoftwareUpdateStarted -= UpdateStarted;
    }

    public void Cancel()
    {
        // The row is not removed here. UpdateQueue destroys it when a cancel or completion event
        // arrives for this ID.
        UpdateManager.RemoveSoftware(myID);
    }
}
