/*
 * Installs the Win32 drag-and-drop hook when this component starts and removes it when the
 * component is destroyed.
 */
using B83.Win32;
using UnityEngine;

public class FileDragDropInitializer : MonoBehaviour
{
    void Start()
    {
        Debug.Log("Installing hook!");
        UnityDragAndDropHook.InstallHook();
        Debug.Log("Hook installed");
    }
    void OnDestroy()
    {
        UnityDragAndDropHook.UninstallHook();
    }
}
