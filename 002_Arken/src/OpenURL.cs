/*
 * Opens the inspector-set url through Application.OpenURL when GoToURL is invoked.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour
{

    public string url;

    public void GoToURL()
    {
        Application.OpenURL(url);
    }
}
