/*
 * Pressing Space downloads every URL listed one per line in the files text asset and writes each
 * as a JPEG into a fixed folder. Each URL first gets a HEAD request only to read Content-Length
 * for progress logs. Every press starts an independent coroutine whose counter starts again at
 * zero, so a second run writes over the same file names.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

public class DownloadAllPackImages : MonoBehaviour
{
    public TextAsset files;
    
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            StartCoroutine(DownloadFiles());   
        }
    }

    IEnumerator DownloadFiles()
    {
        string folder = "E:\\QUAVOBEX_PATCH\\_PACK IMAGES\\Square";
        // Splits on '\n' only, so a trailing newline produces a final empty entry, which is still
        // requested and ends in the error branch.
        var l = files.text.Split('\n');
        int imgCount = 0;
        foreach (string s in l)
        {
            string downloadLocation = s;
            Debug.Log("Downloading content: " + downloadLocation);
            var request = UnityWebRequest.Head(s);
            request.certificateHandler = new DownloaderNew.CCH();
            yield return request.SendWebRequest();
            // Null when the server sends no Content-Length, in which case the progress log shows
            // nothing after the slash.
            var response = request.GetResponseHeader("Content-Length");
            request.Dispose();
            WWW www = new WWW(downloadLocation);
            while(!www.isDone)
            {
                Debug.Log("Download state: " + www.bytesDownloaded + "/" + response + " -- " + www.progress);
                yield return null;
            }

            yield return www;
            Debug.Log("Download state: " + www.bytesDownloaded + "/" + response + " -- " + www.progress);
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
            }
            else
            {
                // LoadImageIntoTexture resizes the texture to the downloaded image, which is then
                // re-encoded as JPEG whatever its source format.
                Texture2D tex = new Texture2D(4, 4);
                www.LoadImageIntoTexture(tex);
                tex.Apply();
                // The counter advances only on success, so failures leave no gaps: if lines one
                // and three succeed and line two fails, the files are 0.jpg and 1.jpg.
                File.WriteAllBytes(folder+"/" + imgCount++ + ".jpg", tex.EncodeToJPG());
                // Frees each texture after it is saved so textures do not pile up across many
                // downloads.
                Destroy(tex);
                Debug.Log("Download complete!");
                yield return null;
            }
        }
        
        Debug.Log("All downloads complete! :D");
    }
}
