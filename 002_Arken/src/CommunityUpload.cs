/*
 * Uploads the open map's .rwmap file to an FTP server from a UI panel. OnEnable clears the accept
 * checkbox and keeps the upload button off, and SetAccept turns the button on only while it
 * receives true. StartMapUpload checks the map file on disk before it starts the UploadMap
 * coroutine, which copies the file in 1 KB chunks, one chunk per frame.
 */
using System.Collections;
using System.IO;
using System.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class CommunityUpload : MonoBehaviour
{
    public ArkenText statusText;
    public ArkenSlider progressSlider;
    public TextButton uploadButton;
    public ArkenCheckbox acceptCheckbox;
    public void OnEnable()
    {
        // Acceptance is cleared each time the panel opens, so the button stays off until SetAccept
        // receives true again.
        acceptCheckbox.isOn = false;
        if (MapManagerUpgrade.CurrentMap == null)
        {
            statusText.Text = "No map currently open";
            uploadButton.interactable = false;
            return;
        }
        statusText.Text = "";
        uploadButton.interactable = false;
    }
    public void SetAccept(bool val)
    {
        uploadButton.interactable = val;
    }
    public void StartMapUpload()
    {
        // The existence check uses the content's full path, but the upload reads the same path
        // with its extension replaced by .rwmap.
        if (File.Exists(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath))
        {
            StartCoroutine(UploadMap(MapManagerUpgrade.CurrentMapMeta.Name, Utilities.ReplaceExtension(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath, ".rwmap")));
            return;
        }
        PromptManager.AlertPrompt("Upload failed! File could not be found");
    }
    private IEnumerator UploadMap(string map, string path)
    {
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://maps.example/Maps/" + map + ".rwmap");
        request.Method = WebRequestMethods.Ftp.UploadFile;
        request.Credentials = new NetworkCredential(LoginInformation.UploadUsername, LoginInformation.UploadPassword);
        using (Stream ftpStream = request.GetRequestStream())
        {
            using (Stream fileStream = File.OpenRead(path))
            {
                // A yield follows each written chunk, so a 10,240-byte file takes 10 frames to
                // send and the frame loop keeps running between writes.
                byte[] buffer = new byte[1024];
                while (true)
                {
                    int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    ftpStream.Write(buffer, 0, bytesRead);
                    yield return null;
                }
            }
        }
    }
}
