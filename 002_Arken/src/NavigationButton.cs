/*
 * Re-raises back and forward presses as events; each method does nothing when no handler is
 * subscribed.
 */
using UnityEngine;

public class NavigationButton : MonoBehaviour
{
    public event VoidEvent OnBackPressed;
    public event VoidEvent OnForwardPressed;

    public void Back()
    {
        if (OnBackPressed != null)
        {
            OnBackPressed();
        }
    }

    public void Forward()
    {
        if (OnForwardPressed != null)
        {
            OnForwardPressed();
        }
    }
}
