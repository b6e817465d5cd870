/*
 * Shows whether a stored account token is valid and whether an external player process is running.
 * The token is saved through AccountManager, whose token-valid event makes this panel redraw the
 * status. The process check reruns on enable and on every application focus change.
 */
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class SyrinscapePanel : MonoBehaviour
{
    public TMP_InputField syrinscapeTokenField;
    public DrasavoText syrinscapeTokenStatus;
    public DrasavoText syrinscapePlayerStatus;
    public GameObject readyTextObj;
    
    bool playerOpen;

    void Start()
    {
        AccountManager.OnSyrinscapeTokenValid += SetTokenValid;
    }

    void OnEnable()
    {
        syrinscapeTokenField.text = AccountManager.SyrinscapeToken;
        SetTokenValid(AccountManager.ValidSyrinscapeToken);
        GetOnlinePlayerStatus();
    }
    
    void OnApplicationFocus(bool focus)
    {
        GetOnlinePlayerStatus();
    }

    public void SetSyrinscapeToken(string token)
    {
        AccountManager.SetSyrinscapeToken(token);

        if (string.IsNullOrEmpty(token))
        {
            // These interim messages stay until the validity handler redraws the status.
            syrinscapeTokenStatus.text = "<color=#9F9F9F>NO TOKEN ENTERED</color>";
        }
        else
        {
            syrinscapeTokenStatus.text = "<color=#9F9F9F>CHECKING TOKEN...</color>";
        }
    }

    void SetTokenValid(bool valid)
    {
        // The flag passed in is ignored; the status is re-read from AccountManager.
        UpdateSyrinscapeStatus();
    }

    void UpdateSyrinscapeStatus()
    {
        if (string.IsNullOrEmpty(AccountManager.SyrinscapeToken))
        {
            syrinscapeTokenStatus.text = "No token entered";
        }
        else
        {
            if (AccountManager.ValidSyrinscapeToken)
            {
                syrinscapeTokenStatus.text = "Token valid";
            }
            else
            {
                syrinscapeTokenStatus.text = "Token Invalid";
            }
        }
    }

    void GetOnlinePlayerStatus()
    {
        readyTextObj.SetActive(false);
        
        // Matches by exact process name; any running instance counts.
        playerOpen = Process.GetProcessesByName("Syrinscape Online Player").Length != 0;

        if (playerOpen)
        {
            syrinscapePlayerStatus.text = "Online Player running";

            // The ready text needs both a running player and a valid token.
            if (AccountManager.ValidSyrinscapeToken)
            {
                readyTextObj.SetActive(true);
            }
        }
        else
        {
            syrinscapePlayerStatus.text = "Online Player not running";
        }
    }
}
