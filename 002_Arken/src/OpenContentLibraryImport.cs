/*
 * Resets the content library browser's starting folder to empty values, then opens the "Content
 * Library" window.
 */
using UnityEngine;

public class OpenContentLibraryImport : MonoBehaviour
{
    public void Open()
    {
        ContentLibraryFileBrowser.SetStartingFolder("", "", "");
        GetComponent<OpenWindow>().Open("Content Library");
    }
}
