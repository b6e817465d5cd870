/*
 * Raises the static OnNewFolder event on each Clicked call, for any listeners.
 */
using UnityEngine;

public class NewFolderButton : MonoBehaviour
{
    public static event VoidEvent OnNewFolder;

    public void Clicked()
    {
        OnNewFolder?.Invoke();
    }
}
