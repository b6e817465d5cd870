/*
 * Fetches a pipe-separated banner description whenever the network is up, caches the named image
 * or video file in Application.dataPath, shows it on the matching object, and lets the user hide
 * that banner permanently. Start and every later connectivity-true event run GetBannerState, which
 * parses five fields and hands off to SetBannerVideo or SetBannerImage. The bannerName field is
 * shared state: GetBannerState sets it, and ConfirmCloseBanner reads it to build the "Banner-"
 * config key. The right-click menu subscribes to a static button event and unsubscribes after the
 * first command arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.Video;
using UnityEngine.EventSystems;

public class BannerManager : MonoBehaviour
{
    public GameObject bannerObjImg;
    public GameObject bannerObjVideo;
    string bannerName;
    
    // Start is called before the first frame update
    void Start()
    {
        // Subscribing before the connected check means a later reconnect also triggers a fetch,
        // not just the state at startup.
        NetworkTest.OnNetworkConnectivity += CheckBannerState;
        if (NetworkTest.connected)
        {
            StartCoroutine(GetBannerState());
        }
    }

    void OnDestroy()
    {
        // Removes the static subscription so connectivity events stop reaching this object after
        // it is destroyed.
        NetworkTest.OnNetworkConnectivity -= CheckBannerState;
    }

    void CheckBannerState(bool networkConnected)
    {
        if (networkConnected)
        {
            StartCoroutine(GetBannerState());
        }
    }

    IEnumerator GetBannerState()
    {
        UnityWebRequest bannerFile = new UnityWebRequest("https://www.dropbox.com/scl/fi/PLACEHOLDER/BannerState.txt?rlkey=YOUR_RLKEY&dl=1");
        bannerFile.downloadHandler = new DownloadHandlerBuffer();
        bannerFile.certificateHandler = new DownloaderNew.CCH();
        bannerFile.SendWebRequest();
        // Polls isDone once per frame until the request finishes.
        while (!bannerFile.isDone)
        {
            yield return null;
        }

        // Any transport error silently stops here, and both banner objects keep whatever active
        // state they already had.
        if (!string.IsNullOrEmpty(bannerFile.error))
        {
            yield break;
        }

        if (string.IsNullOrEmpty(bannerFile.downloadHandler.text))
        {
            yield break;
        }

        // Fields in order: [0] banner name, [1] local cache file name, [2] load type ("V" selects
        // video, anything else image), [3] download address, [4] click link. For example,
        // "Spring|clip.mp4|V|A|B" caches clip.mp4 downloaded from A, plays it as video, and opens
        // B on click.
        var bannerState = bannerFile.downloadHandler.text.Split('|');

        // Exactly five fields are required, so a '|' inside any field makes the line unusable and
        // nothing is shown.
        if (bannerState.Length != 5)
        {
            yield break;
        }

        bannerName = bannerState[0];
        string bannerType = bannerState[1];
        string bannerLoadType = bannerState[2];
        string bannerFileName = bannerState[3];
        string bannerURL = bannerState[4];
        
        // A false value stored under "Banner-<name>" (written by ConfirmCloseBanner) suppresses
        // this banner on every later run.
        if (!ConfigFileManager.GetVariable("Banner-" + bannerName, true))
        {
            yield break;
        }
        
        if (bannerLoadType == "V" )
        {
            StartCoroutine(SetBannerVideo(bannerType, bannerFileName, bannerURL));
        }
        else
        {
            StartCoroutine(SetBannerImage(bannerType, bannerFileName, bannerURL));
        }        
    }

    public void CloseBanner()
    {
        PromptManager.YesNoPrompt("Closing this banner will hide it forever.\nWould you like to close it?", ConfirmCloseBanner);
    }

    /// <summary>
    /// Declining the prompt changes nothing; accepting stores the flag that GetBannerState checks
    /// and hides both banner objects.
    /// </summary>
    void ConfirmCloseBanner(bool val)
    {
        if (!val)
        {
            return;
        }
        
        ConfigFileManager.SetConfigVariable("Banner-" + bannerName, false);
        bannerObjImg.SetActive(false);
        bannerObjVideo.SetActive(false);
    }

    /// <summary>
    /// The fileName argument receives field [1] and path receives field [3], so path is the address
    /// that gets downloaded.
    /// </summary>
    IEnumerator SetBannerVideo(string fileName, string path, string url)
    {
        // Keeps only the final path segment, so the cache file always lands directly in
        // Application.dataPath; "a/b/clip.mp4" becomes "clip.mp4".
        fileName = Path.GetFileName(fileName);
        // The download happens only when no cached copy exists, so an existing file with the same
        // name is reused unchanged on later runs.
        if (!File.Exists(Application.dataPath + "/" + fileName))
        {
            UnityWebRequest banner = new UnityWebRequest(path);
            banner.certificateHandler = new DownloaderNew.CCH();
            banner.downloadHandler = new DownloadHandlerBuffer();
            banner.SendWebRequest();
            while (!banner.isDone)
            {
                yield return null;
            }

            // Only a missing or empty body stops the step; in that case nothing is written and the
            // banner stays hidden.
            if (banner.downloadHandler.data == null)
            {
                yield break;
            }

            if (banner.downloadHandler.data.Length == 0)
            {
                yield break;
            }

            File.WriteAllBytes(Application.dataPath + "/" + fileName, banner.downloadHandler.data);
        }

        bannerObjVideo.GetComponent<VideoPlayer>().url = "file://" + Application.dataPath + "/" + fileName;
        bannerObjVideo.GetComponent<VideoPlayer>().Play();
        bannerObjVideo.GetComponent<OpenURL>().url = url;
        bannerObjVideo.SetActive(true);
    }
    
    IEnumerator SetBannerImage(string fileName, string path, string url)
    {
        // Same caching rules as SetBannerVideo: the file name is taken from field [1], downloaded
        // from field [3] only if absent, and the click link comes from field [4].
        fileName = Path.GetFileName(fileName);
        if (!File.Exists( Application.dataPath + "/" + fileName))
        {
            UnityWebRequest banner = new UnityWebRequest(path);
            banner.certificateHandler = new DownloaderNew.CCH();
            banner.downloadHandler = new DownloadHandlerBuffer();
            banner.SendWebRequest();
            while (!banner.isDone)
            {
                yield return null;
            }

            if (banner.downloadHandler.data == null)
            {
                yield break;
            }

            if (banner.downloadHandler.data.Length == 0)
            {
                yield break;
            }

            File.WriteAllBytes(Application.dataPath + "/" + fileName, banner.downloadHandler.data);
        }

        // The 4x4 size is only an initial size; LoadImage resizes the texture to the decoded
        // image's dimensions.
        Texture2D t = new Texture2D(4, 4);
        t.LoadImage(File.ReadAllBytes(Application.dataPath + "/" + fileName));
        bannerObjImg.GetComponent<RawImage>().texture = t;
        bannerObjImg.GetComponent<OpenURL>().url = url;
        bannerObjImg.SetActive(true);
    }

    public void BannerRightclicked(PointerEventData p)
    {
        // Only the right mouse button opens the options menu; other buttons are ignored here.
        if (p.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 m = UIUtilities.RightClickMenu("Banner options");
            m.SetCustomButton("Go to banner link", new RightClickProperty("Activate Banner"));
            m.SetCustomButton("Don't show this banner again", new RightClickProperty("Hide Banner"));

            // The handler is attached on every right-click and removed in ProcessRightClickCommand
            // after the next button press.
            RightClickButton2.OnButtonPressed += ProcessRightClickCommand;
        }
    }

    void ProcessRightClickCommand(RightClickProperty p)
    {
        if (p.Command == "Activate Banner")
        {
            // Opens the link of whichever banner object is active, checking the image before the
            // video.
            if (bannerObjImg.activeSelf)
            {
                bannerObjImg.GetComponent<OpenURL>().GoToURL();
            }
            else if (bannerObjVideo.activeSelf)
            {
                bannerObjVideo.GetComponent<OpenURL>().GoToURL();
            }
        }
        else if (p.Command == "Hide Banner")
        {
            // Hiding goes through the same confirmation prompt as the close button.
            CloseBanner();
        }

        // Unsubscribes whatever the command was, so other menus' button presses are not handled
        // here afterwards.
        RightClickButton2.OnButtonPressed -= ProcessRightClickCommand;
    }
}
