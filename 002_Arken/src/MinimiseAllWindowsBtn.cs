/*
 * Button hook that minimises and hides every registered window at once.
 */
using UnityEngine;

public class MinimiseAllWindowsBtn : MonoBehaviour
{
    public void Minimise()
    {
        WindowManager.MinimiseAllWindows();
    }
}
