/*
 * Turns the buttons in allbuttons into a single-selection group. A click, or Start when
 * startActive is set, first paints every listed button in its off colour and then paints this
 * button in ButtonOnColor. Panel buttons use ButtonOffColor as the off colour, while Tab and Text
 * use TabOffColor. Text buttons also recolour their child label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSelectionHighlight : MonoBehaviour
{
    public Button[] allbuttons;
    public bool startActive;
    public enum ButtonType
    {
        Panel,
        Tab,
        Text
    }
    public ButtonType myType;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(ButtonPressed);

        if (startActive)
        {
            ButtonPressed();
        }
    }

    private void ButtonPressed()
    {
        // If this button is itself in allbuttons, it is reset here and then switched on below, so
        // the off pass has to run first.
        foreach (var item in allbuttons)
        {
            if(myType == ButtonType.Text)
            {
                item.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = DrasavoColor.TabOffColor;
            }

            // This runs for every type, including Text, so a Text button gets both its label and
            // its Image set to TabOffColor.
            item.GetComponent<Image>().color = myType == ButtonType.Panel ? DrasavoColor.ButtonOffColor : DrasavoColor.TabOffColor;
        }

        if (myType == ButtonType.Text)
        {
            GetComponentInChildren<TMPro.TextMeshProUGUI>().color = DrasavoColor.ButtonOnColor;
        }

        // The selected button's Image always gets ButtonOnColor, whatever myType is.
        GetComponent<Image>().color = DrasavoColor.ButtonOnColor;
    }
}
