/*
 * Holds inspector references to a name input field and two dropdowns; its Initialize method has an
 * empty body.
 */
using UnityEngine;

public class ExtendedDisplayUI : MonoBehaviour
{
    public DrasavoInputField screenNameField;
    public DrasavoDropdown displayField, extendedScreenType;

    public void Initialize()
    {

    }
}
