/*
 * Colours a window header button by its role: on enable it switches on the colour override of the
 * DrasavoImageButton on the same object, then sets that button's default colour from the
 * UISettings value for Close, Link, Maximise or Minimise.
 */
using UnityEngine;

public class DrasavoWindowHeaderButton : MonoBehaviour
{
    public enum WindowType { Close, Maximise, Minimise, Link }
    public WindowType myWindowType;

    private void OnEnable()
    {
        // The override and colour are reapplied on every enable, so a changed myWindowType or
        // UISettings colour takes effect the next time the object is enabled.
        GetComponent<DrasavoImageButton>().SetColourOverride(true);

        switch (myWindowType)
        {
            case WindowType.Close:
                GetComponent<DrasavoImageButton>().SetDefaultColour(UISettings.DrasavoWindowCloseBtn);
                break;
            case WindowType.Link:
                GetComponent<DrasavoImageButton>().SetDefaultColour(UISettings.DrasavoWindowLinkBtn);
                break;
            case WindowType.Maximise:
                GetComponent<DrasavoImageButton>().SetDefaultColour(UISettings.DrasavoWindowMaximiseBtn);
                break;
            case WindowType.Minimise:
                GetComponent<DrasavoImageButton>().SetDefaultColour(UISettings.DrasavoWindowMinimiseBtn);
                break;
        }
    }
}
