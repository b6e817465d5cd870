/*
 * Lets a UI event press another DrasavoButton by invoking its onClick listeners.
 */
using UnityEngine;

public class InvokeOtherButton : MonoBehaviour {

    public DrasavoButton btn;
    public void PressOtherButton()
    {
        btn.onClick.Invoke();
    }
}
