/*
 * Shows the logged-in user's name and clears it on logout, reacting to AccountManager events and
 * to a login already in place at Start. When the name does not fit, a tooltip holding the full
 * name is added one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WelcomeText : MonoBehaviour
{
    void Start()
    {
        AccountManager.OnValidUserLogin += WelcomeUser;
        AccountManager.OnLogOut += LoggedOut;

        // This covers a login that finished before this subscription was made.
        if (AccountManager.validUser)
        {
            WelcomeUser(AccountManager.currentUser);
        }
    }

    void OnDestroy()
    {
        AccountManager.OnValidUserLogin -= WelcomeUser;
        AccountManager.OnLogOut -= LoggedOut;
    }

    void WelcomeUser(string user)
    {
        GetComponent<DrasavoText>().Text = user;
        StartCoroutine(TextCheck(user));
    }
    void LoggedOut()
    {
        GetComponent<DrasavoText>().Text = "";

        if (GetComponent<TooltipTextObject>())
        {
            // Removing the tooltip lets TextCheck add a fresh one for the next long name.
            Destroy(GetComponent<TooltipTextObject>());
        }
    }

    IEnumerator TextCheck(string user)
    {
        // Waits one frame before reading isTextTruncated, so the new text has been through a
        // frame's update first.
        yield return null;
        if (GetComponent<DrasavoText>().isTextTruncated)
        {
            gameObject.AddComponent<TooltipTextObject>().highlightText = user;
            GetComponent<DrasavoText>().raycastTarget = true;
        }
    }
}
