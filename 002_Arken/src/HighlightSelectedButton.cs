/*
 * Keeps one button in the allbuttons group highlighted, and then lets an attached SwapTabs
 * component change tabs. Unlike ButtonSelectionHighlight, each type changes only one thing. Text
 * and TextOrange recolour only the child TextMeshPro label, and Panel and Tab recolour only the
 * Image. The off colours are applied to every listed button before the on colour goes to this one,
 * so this button can also appear in allbuttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighlightSelectedButton : MonoBehaviour
{
    public Button[] allbuttons;
    public bool startActive;
    public enum ButtonType
    {
        Panel,
        Tab,
        Text,
        TextOrange
    }
    public ButtonType myType;

    private void Start()
    {
        // Start runs the same handler as a click, so a startActive button both highlights itself
        // and triggers SwapTab once when the scene starts.
        GetComponent<Button>().onClick.AddListener(ButtonPressed);

        if (startActive)
        {
            ButtonPressed();
        }
    }

    private void ButtonPressed()
    {
        foreach (var item in allbuttons)
        {
            if(myType == ButtonType.Text)
            {
                item.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = DrasavoColor.TextOffColor;
            }
            else if (myType == ButtonType.TextOrange)
            {
                item.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = DrasavoColor.TabOffColor;
            }
            else
            {
                // Panel and Tab are the only types that reach this branch: Panel uses
                // ButtonOffColor and Tab uses TabOffColor.
                item.GetComponent<Image>().color = myType == ButtonType.Panel ? DrasavoColor.ButtonOffColor : DrasavoColor.TabOffColor;
            }
        }

        if (myType == ButtonType.Text)
        {
            GetComponentInChildren<TMPro.TextMeshProUGUI>().color = DrasavoColor.TextOnColor;
        }
        else if (myType == ButtonType.TextOrange)
        {
            GetComponentInChildren<TMPro.TextMeshProUGUI>().color = DrasavoColor.TabOnColor;
        }
        else
        {
            GetComponent<Image>().color = myType == ButtonType.Panel ? DrasavoColor.ButtonOnColor : DrasavoColor.TabOnColor;
        }

        // SwapTab is called only after the colours are updated, and only when this GameObject
        // carries a SwapTabs component.
        if(GetComponent<SwapTabs>())
        {
            //Call function if tab
            GetComponent<SwapTabs>().SwapTab();
        }
    }
}
