/*
 * Switches the password field between hidden and plain text. It forces a label redraw so the
 * change shows at once, and sets the button's toggled look to match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Quavobex.UI;

public class ShowHidePassword : MonoBehaviour
{
    public ArkenInputField passField;

    bool showPassword = false;

    public void TogglePasswordField()
    {
        showPassword = !showPassword;

        passField.contentType = showPassword ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
        passField.ForceLabelUpdate();

        GetComponent<ArkenButton>().toggledOn = showPassword;
        GetComponent<ArkenButton>().RefreshButton();
    }
}
