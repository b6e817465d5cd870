/*
 * Redeems a code typed by the user. The button is enabled only while the field has text and no
 * request is running. RedeemCode checks the input, sets the busy flag and starts a coroutine that
 * posts the user name and code as a form. The reply is turned into status text, and a successful
 * reply authorises a pack. The busy flag and button are reset after either a network error or a
 * reply.
 */
using Quavobex;
using Quavobex.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class RedeemCodePanel : MonoBehaviour
{
    public ArkenInputField codeRedeemField;
    public ArkenButton redeemCodeBtn;
    public ArkenText codeRedeemStatusText;

    /// <summary>
    /// Set in RedeemCode and cleared at the end of the coroutine. It blocks a second request and
    /// keeps the button disabled while typing.
    /// </summary>
    bool redeemingCode;

    public void RedeemCodeTextFieldValueChanged(string val)
    {
        redeemCodeBtn.interactable = !string.IsNullOrEmpty(val) && !redeemingCode;
    }

    public void RedeemCode()
    {
        if (redeemingCode)
            return;

        string Key = codeRedeemField.text;

        if (string.IsNullOrEmpty(Key))
        {
            codeRedeemStatusText.Text = "You must enter a code";
            return;
        }

        redeemingCode = true;
        codeRedeemStatusText.Text = "Redeeming code...";

        StartCoroutine(RedeemCustomCode(Key));
    }

    private IEnumerator RedeemCustomCode(string softwareKey)
    {
        redeemCodeBtn.interactable = false;

        WWWForm form = new WWWForm();
        form.AddField("username", AccountManager.currentUser);
        form.AddField("softwarekey", softwareKey);
        form.AddField("key", "YOUR_API_KEY");

        // The using block disposes the request once its result has been read.
        using (UnityWebRequest www = UnityWebRequest.Post("https://store.example/wp-content/plugins/keys/RegisterKey.php", form))
        {
            www.SetRequestHeader("User-Agent", "DefaultBrowser");

            yield return www.SendWebRequest();

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
                codeRedeemStatusText.Text = "An error occurred trying to redeem this code";
            }
            else
            {
                // The comparison is against the whole reply text after "<br/>" is turned into
                // newlines. Any extra characters send a reply to the default branch.
                string response = www.downloadHandler.text.Replace("<br/>", "\n");
                var result = "";
                switch (response)
                {
                    case "E1":
                        result = "Your username does not seem to exist!\nPlease contact the developers";
                        break;
                    case "E2":
                        result = "This is not a valid code!";
                        break;
                    case "E3":
                        result = "This key has already been claimed!";
                        break;
                    case "E4":
                        result = "An error occurred redeeming this key!";
                        break;
                    default:
                        // A success reply is split on '|'. For "abc|Some Pack", "abc" is
                        // authorised and "Code redeemed: Some Pack!" is shown. A reply with no '|'
                        // counts as an error, and segments after the second are ignored.
                        var splitString = response.Split('|');
                        if (splitString.Length == 1)
                        {
                            result = "An error occurred redeeming this key!";
                        }
                        else
                        {
                            result = "Code redeemed: " + splitString[1] + "!";
                            // The pack is added first, then listeners are told, then the pack list
                            // is refreshed.
                            PackAuthManager.AddAllowedPack(splitString[0]);
                            PackAuthManager.instance.CallPacksAuthorized();
                            PackAuthManager.instance.Refresh();
                        }
                        break;
                }

                codeRedeemStatusText.Text = result;
                Debug.Log("Response: " + response);
            }
        }

        // This runs after either branch, so a failed request also unlocks the panel.
        redeemingCode = false;
        redeemCodeBtn.interactable = true;
    }
}
