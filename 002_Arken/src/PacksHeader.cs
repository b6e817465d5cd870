/*
 * Shows the selected pack as "name, by creator", e.g. "Caves, by c". Pack and creator are static,
 * so they are shared by every header: ReInitialize can redraw them after recreation, and
 * ClearPacks resets them for all instances.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PacksHeader : MonoBehaviour
{
    public ArkenText packNameText;

    private static string myPack;
    private static string myCreator;
    public void Initialize(string packName, string packCreator)
    {
        packNameText.Text = packName+", by "+packCreator;
        myPack = packName;
        myCreator = packCreator;
    }

    public void ReInitialize()
    {
        Initialize(myPack,myCreator);
    }

    public string Pack
    {
        get { return myPack; }
    }

    public string Creator
    {
        get { return myCreator; }
    }

    public void ClearPacks()
    {
        myPack = null;
        myCreator = null;
    }
}
