/*
 * Listens for windows being opened and adds one taskbar button per new window under the holder,
 * passing on the window's name and type.
 */
using UnityEngine;
using UnityEngine.UI;

public class Taskbar : MonoBehaviour
{
    public Transform holder;
    
    void Start ()
    {
        WindowManager.OnWindowOpened += CreateWindowButton;
    }

    void CreateWindowButton (string window, string wType)
    {
        GameObject go = Instantiate(Resources.Load("Prefabs/UI/Windows/TaskbarWindowButton"), holder) as GameObject;
        go.GetComponent<TaskbarWindowButton>().Initialize(window, wType);
    }
}
