/*
 * Opens the content library window through WindowManager, for use as a button handler.
 */
using UnityEngine;

public class OpenContentLibrary : MonoBehaviour
{
    public void Open()
    {
        WindowManager.OpenWindow("Content Library", "content library");
    }
}
