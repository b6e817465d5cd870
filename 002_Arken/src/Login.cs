/*
 * Drives the login screen: it checks that both fields are filled, posts them as a form to phpPath
 * and turns the reply into a status message. Return/Enter in Update or a UI call enters
 * AttemptLogin, which starts the LoginAttempt coroutine. Its reply goes to GetLoginResult, and any
 * reply other than an error or "-2" goes on to LoginSuccessful, which stores the account and swaps
 * this panel for loadingPanel. If a user is already valid at Start, the panel hides itself at
 * once.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Login : MonoBehaviour
{

    public DrasavoInputField userName;

    public DrasavoInputField userPass;

    public DrasavoText statusText;

    public GameObject loadingPanel;

    /// <summary>
    /// Endpoint that receives the username, userpass and key fields; the plain-text reply decides
    /// the outcome in GetLoginResult.
    /// </summary>
    public string phpPath = "https://accounts.example/software-auth.php";

    public string userOverride;

    void Start()
    {
        // An already valid account skips the form entirely: the loading panel is shown and this
        // object is hidden.
        if (AccountManager.validUser)
        {
            Debug.Log("Pack Athenenticated: " + PackAuthManager.PackAuthenticated("MastersToolkit"));
            loadingPanel.SetActive(true);
            this.gameObject.SetActive(false);
        }
    }

    public void AttemptLogin()
    {
        statusText.text = "ATTEMPTING LOGIN";
        statusText.color = UISettings.UILightColor;
        // On an empty field ValidateFields has already replaced the status text with the reason,
        // so no request is sent.
        if (ValidateFields())
        {
            StartCoroutine(LoginAttempt());
        }
    }

    void Update()
    {   
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab moves from the name field to the selectable below it, and Shift+Tab moves from
            // the password field to the one above; other Tab presses are left to the default
            // navigation.
            if (userName.isFocused)
            {
                userName.FindSelectableOnDown().Select();
            }
            else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (userPass.isFocused)
                {
                    userPass.FindSelectableOnUp().Select();
                }
            }
        }
        // Every Enter press calls AttemptLogin again, so repeated presses start another request
        // while an earlier one may still be pending.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AttemptLogin();
        }
    }

    bool ValidateFields()
    {
        if (userName.text.Length == 0)
        {
            statusText.text = "Username cannot be empty!";
            return false;
        }
        if (userPass.text.Length == 0)
        {
            statusText.text = "Password can not be empty!";
            return false;
        }
        return true;
    }

    /// <summary>
    /// isError covers transport failures and empty or "-1" bodies, "-2" means wrong credentials,
    /// and any other text counts as success and is passed on whole.
    /// </summary>
    void GetLoginResult(string result, bool isError = false)
    {
        if (isError)
        {
            statusText.Text = "Connection issue";
            statusText.color = new Color32(200, 31, 16, 255);       
            Debug.Log("Login Error: " + result);
            return;
        }
        if (result == "-2")
        {
            statusText.Text = "Incorrect username or password";
            statusText.color = new Color32(200, 31, 16, 255);
            return;
        }
        statusText.Text = "Welcome to the forge!";
        statusText.color = new Color32(38, 141, 79, 255);
        StartCoroutine(LoginSuccessful(result));
    }

    IEnumerator LoginAttempt()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", userName.text);
        form.AddField("userpass", userPass.text);
        form.AddField("key", "YOUR_API_KEY");
        Debug.Log("Sending request: " + userName.text);
        using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
        {
            www.chunkedTransfer = false;
            www.SetRequestHeader("User-Agent", "DefaultBrowser");
            yield return www.SendWebRequest();
            // Transport errors are checked first; an empty body or "-1" is also reported as a
            // connection issue rather than as bad credentials.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("error: " + www.error);
                GetLoginResult(www.error, true);
            }   
            else if(string.IsNullOrEmpty(www.downloadHandler.text) || www.downloadHandler.text == "-1"){
                Debug.Log("error: " + www.downloadHandler.text);
                GetLoginResult("Something has gone wrong" , true);
            }
            else
            {
                GetLoginResult(www.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Lets registration use the same success path; the argument must have the same pipe-separated
    /// form as a login reply.
    /// </summary>
    public void RegistrationSuccessful(string username)
    {
        StartCoroutine(LoginSuccessful(username));
    }

    IEnumerator LoginSuccessful(string username)
    {
        // The half-second wait keeps the welcome message visible before the panel is hidden.
        yield return new WaitForSeconds(0.5f);

		// The reply is split on '|': trimmed field 0 becomes the first SetUser argument and
		// trimmed field 1 the second, so "ana | x1" gives "ana" and "x1"; the text must contain at
		// least one '|'.
		if (string.IsNullOrEmpty(userOverride)) {
            AccountManager.SetUser(username.Split('|')[0].Trim(), username.Split('|')[1].Trim());
        } else {
            AccountManager.SetUser(username.Split('|')[0].Trim(), username.Split('|')[1].Trim());
        }
        statusText.text = "...";
        statusText.color = UISettings.UILightColor;
        loadingPanel.SetActive(true);
        
        this.gameObject.SetActive(false);
    }
}
