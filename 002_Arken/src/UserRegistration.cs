/*
 * Runs the sign-up panel: it checks email, username and password, posts them as a form to the
 * script at phpPath, and on success stores the returned account data in AccountManager and
 * switches to the main menu. Start hides the panel at once for a user who is already valid. Update
 * adds Tab order between the fields and submits on Enter. ProcessRegistration checks the input,
 * RegisterAttempt sends it, ProcessResult reads the reply text and RegistrationSuccessful
 * finishes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using TMPro;

public class UserRegistration : MonoBehaviour
{
    public GameObject loginPanel;
    public GameObject mainMenuPanel;
    public GameObject toolkitPanel;
    public string phpPath = "https://accounts.example/wp-content/plugins/register/RegisterUser.php";

    public ArkenInputField username;
    public ArkenInputField password;
    public ArkenInputField email;
    public ArkenText statusText;

    private string pw;

    void Start()
    {
        if (AccountManager.validUser)
        {
            mainMenuPanel.SetActive(true);
            toolkitPanel.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Tab moves from email to username to password and Shift+Tab moves back; Tab from password
        // and Shift+Tab from email do nothing here.
        if (Input.GetKeyDown(KeyCode.Tab) && email.isFocused)
        {
            if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                username.Select();
        }
        else if (Input.GetKeyDown(KeyCode.Tab) && username.isFocused)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                email.Select();
            else
                password.Select();
        }
        else if (Input.GetKeyDown(KeyCode.Tab) && password.isFocused)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                username.Select();
        }


        // Enter submits whenever it is pressed, whichever element has focus.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            ProcessRegistration();
    }

    public void ProcessRegistration()
    {
        // Checks run in order and stop at the first failure, e.g. email "a@b", username "user1"
        // and password "abcde" fail on length, since 5 is under 6.
        if (string.IsNullOrEmpty(email.text))
        {
            statusText.text = "You must enter an email address!";
            return;
        }

        if (email.text.IndexOf('@') == -1)
        {
            statusText.text = "An email must have an @ symbol!";
            return;
        }

        if (string.IsNullOrEmpty(username.text))
        {
            statusText.text = "You must enter a username!";
            return;
        }

        if (string.IsNullOrEmpty(password.text))
        {
            statusText.text = "You must enter a password!";
            return;
        }

        if (password.text.Length < 6)
        {
            statusText.text = "Your password must have at least 6 characters!";
            return;
        }
        
        pw = password.text;
        StartCoroutine(RegisterAttempt());
    }

    private IEnumerator RegisterAttempt()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username.text);
        form.AddField("userpass", password.text);
        form.AddField("useremail", email.text);
        // A fixed key field goes with every request beside the user's three fields.
        form.AddField("key", "YOUR_REGISTRATION_KEY");
        using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
        {
            // Chunked transfer off makes the form go out with a Content-Length header.
            www.chunkedTransfer = false;
            www.SetRequestHeader("User-Agent", "DefaultBrowser");
            statusText.text = "Registering...";
            yield return www.SendWebRequest();
            // A transport error shows a message; an empty reply or "-1" only logs, so the status
            // stays on "Registering...".
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("ERROR! " + www.error);
                statusText.text = "Error reaching registration script";
            }
            else if (string.IsNullOrEmpty(www.downloadHandler.text) || www.downloadHandler.text == "-1")
            {
                Debug.Log("An error occurred!");
                yield break;
            }
            else
            {
                ProcessResult(www.downloadHandler.text);
            }
        }
    }

    private void ProcessResult(string data)
    {
        // Known failure replies are matched by exact text; any other reply is treated as success.
        if (data == "Sorry, that username already exists!")
        {
            statusText.text = "Error: Username already exists!";
            return;
        }

        if (data == "Sorry, that email address is already used!")
        {
            statusText.text = "Error: Email already exists!";
            return;
        }

        if (data == "0")
        {
            statusText.text = "Error: Registration failed!";
            return;
        }

        StartCoroutine(RegistrationSuccessful(data));
    }

    private IEnumerator RegistrationSuccessful(string username)
    {
        statusText.Text = "Registration successful!\nWelcome to the forge!";
        statusText.color = new Color32(38, 141, 79, 255);
        yield return new WaitForSeconds(1.5f);
        // The reply is split on '|' and its first two parts are trimmed, e.g. "user1 | abc" gives
        // "user1" and "abc".
        string[] data = username.Split('|');
        AccountManager.SetUser(data[0].Trim(), data[1].Trim());
        statusText.text = "...";
        // The status text and color go back to their defaults before the panels swap.
        statusText.color = UISettings.UILightColor;
        mainMenuPanel.SetActive(true);
        toolkitPanel.SetActive(true);
        gameObject.SetActive(false);
    }
}
