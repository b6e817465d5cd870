/*
 * Makes one die-type button on the dice panel: left click adds a die, shift with left click opens
 * a prompt to type the count, and right click removes one. Each action calls the matching
 * DicePanel setter. The button colours itself from DicePanel.diceVals and recolours whenever the
 * panel raises OnDiceColourChangeRequired, which it does after every count change. diceType must
 * be one of the diceVals keys.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DicePanelDiceUI : MonoBehaviour, IPointerClickHandler
{
    public DicePanel dicePanel;

    public string diceType;

    public DrasavoText diceCountText;
    public DrasavoUIImage diceCountBorder;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Left and right clicks are checked separately, and other buttons, such as the middle one,
        // do nothing.
        if(eventData.button == PointerEventData.InputButton.Left)
        {
            // InputManager.ShiftHeld is read at click time, so holding shift switches a left click
            // from +1 to the typed-value prompt.
            if (InputManager.ShiftHeld)
                SetDiceValueDirectly();
            else
                IncrememtDice();
        }

        if (eventData.button == PointerEventData.InputButton.Right)
            DecrementDice();
    }

    private void OnEnable()
    {
        // Subscribes, then colours at once so the button matches counts that changed while it was
        // disabled.
        dicePanel.OnDiceColourChangeRequired += SetCorrectColours;
        SetCorrectColours();
    }

    private void OnDisable()
    {
        dicePanel.OnDiceColourChangeRequired -= SetCorrectColours;
    }

    void SetCorrectColours ()
    {
        // A count above 0 marks the die as selected: d6 at 2 shows the selected colour, and at 0
        // the light colour. diceType must be a diceVals key, or this lookup throws
        // KeyNotFoundException.
        bool setColorToSelected = dicePanel.diceVals[diceType] > 0;

        // The button's toggle state and the count's border and text colour all follow the same
        // flag.
        GetComponent<DrasavoButton>().toggledOn = setColorToSelected;
        GetComponent<DrasavoButton>().RefreshButton();

        diceCountBorder.color = setColorToSelected ? UISettings.UISelectedColor : UISettings.UILightColor;
        diceCountText.color = setColorToSelected ? UISettings.UISelectedColor : UISettings.UILightColor;
    }

    void IncrememtDice ()
    {
        // Case order doesn't matter in C#, so "d100" still matches its own case. Any string other
        // than the listed ones, "d20" included, falls to default and changes the d20 count.
        switch (diceType)
        {
            case "d4":
                dicePanel.SetD4ValueRelative(1);
                break;
            case "d6":
                dicePanel.SetD6ValueRelative(1);
                break;
            case "d8":
                dicePanel.SetD8ValueRelative(1);
                break;
            case "d10":
                dicePanel.SetD10ValueRelative(1);
                break;
            case "d12":
                dicePanel.SetD12ValueRelative(1);
                break;
            default:
                dicePanel.SetD20ValueRelative(1);
                break;
            case "d100":
                dicePanel.SetD100ValueRelative(1);
                break;
        }
    }

    void DecrementDice()
    {
        switch (diceType)
        {
            case "d4":
                dicePanel.SetD4ValueRelative(-1);
                break;
            case "d6":
                dicePanel.SetD6ValueRelative(-1);
                break;
            case "d8":
                dicePanel.SetD8ValueRelative(-1);
                break;
            case "d10":
                dicePanel.SetD10ValueRelative(-1);
                break;
            case "d12":
                dicePanel.SetD12ValueRelative(-1);
                break;
            default:
                dicePanel.SetD20ValueRelative(-1);
                break;
            case "d100":
                dicePanel.SetD100ValueRelative(-1);
                break;
        }
    }

    void SetDiceValueDirectly()
    {
        // The prompt starts with the count text now displayed and sends the entry to the absolute
        // setter, which ignores non-integers and clamps negatives to 0. Unmatched types again go
        // to d20.
        switch (diceType)
        {
            case "d4":
                PromptManager.InputPrompt("Set number of " + diceType + " dice to roll", dicePanel.SetD4Value, dicePanel.d4Count.Text, TMP_InputField.ContentType.IntegerNumber);
                break;
            case "d6":
                PromptManager.InputPrompt("Set number of " + diceType + " dice to roll", dicePanel.SetD6Value, dicePanel.d6Count.Text, TMP_InputField.ContentType.IntegerNumber);
                break;
            case "d8":
                PromptManager.InputPrompt("Set number of " + diceType + " dice to roll", dicePanel.SetD8Value, dicePanel.d8Count.Text, TMP_InputField.ContentType.IntegerNumber);
                break;
            case "d10":
                PromptManager.InputPrompt("Set number of " + diceType + " dice to roll", dicePanel.SetD10Value, dicePanel.d10Count.Text, TMP_InputField.ContentType.IntegerNumber);
                break;
            case "d12":
                PromptManager.InputPrompt("Set number of " + diceType + " dice to roll", dicePanel.SetD12Value, dicePanel.d12Count.Text, TMP_InputField.ContentType.IntegerNumber);
                break;
            default:
                PromptManager.InputPrompt("Set number of " + diceType + " dice to roll", dicePanel.SetD20Value, dicePanel.d20Count.Text, TMP_InputField.ContentType.IntegerNumber);
                break;
            case "d100":
                PromptManager.InputPrompt("Set number of " + diceType + " dice to roll", dicePanel.SetD100Value, dicePanel.d100Count.Text, TMP_InputField.ContentType.IntegerNumber);
                break;
        }
    }
}
