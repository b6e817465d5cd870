/*
 * Shows the local short time in a text component. It checks on every EverythingManager update and
 * rewrites the text only when the formatted string has changed.
 */
using UnityEngine;

public class ClockScript : MonoBehaviour
{
    DrasavoText myText;
    string currentTime = "";

    private void Start()
    {
        myText = GetComponent<DrasavoText>();

        EverythingManager.OnUpdate += CheckTime;
        CheckTime();
    }

    void CheckTime()
    {
        string t = System.DateTime.Now.ToShortTimeString();

        if (currentTime != t)
        {
            currentTime = t;
            myText.Text = currentTime;
        }
    }
}
