/*
 * Shows the selected creator name. The value lives in a static field, so it is shared by every
 * instance and outlasts any single header, which is what lets ReInitialize redraw it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CreatorHeader : MonoBehaviour
{
    public ArkenText selectedCreatorText;

    private static string myCreator;

    public void Initialize(string creator)
    {
        selectedCreatorText.Text = creator;
        myCreator = creator;
    }

    public void ReInitialize()
    {
        Initialize(myCreator);
    }

    public string Creator
    {
        get { return myCreator; }
    }

    public void ClearCreator()
    {
        myCreator = null;
    }

}
