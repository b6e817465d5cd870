/*
 * When Ctrl is held and Space is pressed, posts userName, key (as the softwarekey field) and a
 * fixed key field to the licensing registration endpoint. The reply is logged with every <br/>
 * turned into a newline; on failure the error is logged instead. Start does nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class TestKeyRegistration : MonoBehaviour
{
    public string userName;
    public string key;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Ctrl must be held in the same frame that Space goes down, and each such press starts
        // another request.
        if (Input.GetKeyDown(KeyCode.Space) && InputManager.CtrlHeld)
        {
            StartCoroutine(RegisterKey());
        }
    }

    IEnumerator RegisterKey()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", userName);
        form.AddField("softwarekey", key);
        form.AddField("key", "YOUR_API_KEY");
        using (var www = UnityWebRequest.Post("https://store.example/wp-content/plugins/licensing/RegisterKey.php", form))
        {
            www.SetRequestHeader("User-Agent", "DefaultBrowser");
            www.certificateHandler = new DownloaderNew.CCH();
            yield return www.SendWebRequest();

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                // A reply of "ok<br/>done" is logged as two lines.
                string outText = www.downloadHandler.text.Replace("<br/>", "\n");
                Debug.Log("Response: " + outText);
            }
        }
    }
}
