/*
 * For admin accounts only, reads a file name from Banner.txt in the launcher folder and previews
 * that image or video on the banner objects. TestBanner runs at start and again whenever the
 * application regains focus, so editing Banner.txt changes the preview without a restart.
 */
using UnityEngine;
using System.IO;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Video;

public class BannerTesting : MonoBehaviour
{
    public GameObject blackFridayBannerImg;
    public DrasavoUIRawImage bannerImg;
    
    public GameObject blackFridayBannerVid;
    public VideoPlayer player;
    
    void Start()
    {
        TestBanner();   
    }

    void BannerFileCheck()
    {
        try
        {
            // Creates an empty Banner.txt when it is absent; any IO failure is ignored and the
            // preview is simply skipped.
            if (!FilesManager.FileExists(InstallLocationManager.LauncherPath + "/Banner.txt"))
            {
                File.Create(InstallLocationManager.LauncherPath + "/Banner.txt").Dispose();
            }
        }
        catch
        {
                
        }
    }

    void TestBanner()
    {
        if (!AccountManager.AdminUser)
        {
            return;
        }
        
        BannerFileCheck();

        // Both objects are hidden first, so emptying Banner.txt or pointing it at a missing file
        // clears the previous preview.
        blackFridayBannerImg.SetActive(false);
        blackFridayBannerVid.SetActive(false);
        
        try
        {
            // The whole file content is used as the file name as-is, so a trailing newline or
            // space makes File.Exists fail and nothing is shown.
            string banner = File.ReadAllText(InstallLocationManager.LauncherPath + "/Banner.txt");
            if (File.Exists(InstallLocationManager.LauncherPath + "/" + banner))
            {
                SetBanner(InstallLocationManager.LauncherPath + "/" + banner);
            }
            return;
        }
        catch
        {
            
        }
    }
    
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            TestBanner();
        }
    }

    void SetBanner(string file)
    {
        // Needs exactly one '.' in the full path: "C:/L/sale.png" splits into "C:/L/sale" and
        // "png", while a dot anywhere in a folder name yields three tokens and an early return.
        var tokens = file.Split('.');
        if (tokens.Length != 2)
        {
            return;
        }
        
        // Extensions other than jpg, png, mp4 and webm match no case and leave both objects
        // hidden.
        switch (tokens[1].ToLower())
        {
            case "jpg":
            case "png":
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(file));
                bannerImg.texture = t;
                blackFridayBannerImg.SetActive(true);
                break;
            case "mp4":
            case "webm":
                player.url = "file://" + file;
                player.Play();
                blackFridayBannerVid.SetActive(true);
                break;
        }
    }
}
