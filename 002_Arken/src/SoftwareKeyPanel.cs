/*
 * Submits a software key for the current account and shows the server's verdict. ValidateKey
 * starts SendKey, which posts the key together with the username, and ShowResult maps the reply
 * text to a message. Only "SUCCESS" runs KeySuccessful, which grants two pack entries through
 * PackAuthManager and hides the panel after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SoftwareKeyPanel : MonoBehaviour
{
    public InputField keyInput;
    public Text statusText;

    public void ValidateKey()
    {
        StartCoroutine(SendKey());
    }

    private void ShowResult(string result)
    {
        // Matching is exact and case-sensitive; any other text, including whatever body a failed
        // request leaves, gets the generic message.
        switch (result)
        {
            case "NO KEY":
                statusText.text = "That is not a valid key";
                statusText.color = Color.red;
                break;
            case "USED KEY":
                statusText.text = "That key is already in use";
                statusText.color = Color.red;
                break;
            case "SUCCESS":
                statusText.text = "Key confirmed!";
                statusText.color = Color.green;
                StartCoroutine(KeySuccessful());
                break;
            default:
                statusText.text = "Something went wrong on our end";
                statusText.color = Color.red;
                break;
        }
    }

    private IEnumerator SendKey()
    {
        WWWForm form = new WWWForm();
        form.AddField("key", "YOUR_API_KEY");
        form.AddField("mode", "validate");
        form.AddField("username", AccountManager.currentUser);
        form.AddField("keyCode", keyInput.text);
        using (UnityWebRequest www = UnityWebRequest.Post("https://accounts.example/key-manager.php", form))
        {
            www.chunkedTransfer = false;
            www.SetRequestHeader("User-Agent", "DefaultBrowser");
            yield return www.SendWebRequest();
            // A transport error is only logged, and ShowResult still runs on the response body.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
            }
            ShowResult(www.downloadHandler.text);
        }
    }

    private IEnumerator KeySuccessful(){
        // The items are granted before the wait, so authorisation is already in place while the
        // confirmation shows.
        PackAuthManager.AddAuthorisedItems(new string[] {"MastersToolkit", "Essentials"});
        yield return new WaitForSeconds(0.5f);
        this.gameObject.SetActive(false);
    }
}
