/*
 * Displays a dice roll's total and the dice rolled, and fades itself out when cleared.
 * ClearNotification subscribes ManualUpdate to EverythingManager.OnUpdate once, guarded by
 * subscribed. ManualUpdate then lowers the canvas group alpha until it reaches zero, unsubscribes
 * and destroys the object.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DicePrompt : MonoBehaviour
{
    DiceResultCollection myDiceRoll;
    public DrasavoText diceResultText;
    public DrasavoText diceRolledText;
    public CanvasGroup g;
    bool fade;
    bool subscribed;

    public void Initialize(DiceResultCollection diceRoll)
    {
        myDiceRoll = diceRoll;
        fade = false;
        subscribed = false;

        diceResultText.Text = "Dice roll result: " + myDiceRoll.TotalResult.ToString();
        diceRolledText.Text = myDiceRoll.DiceRolledString();
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    public void ClearNotification()
    {
        if (!subscribed)
        {
            subscribed = true;
            fade = true;
            EverythingManager.OnUpdate += ManualUpdate;
        }
    }

    public void OpenDiceHistory()
    {
        InputManager.ExternalHotkeyPress("Menu - Live Play - Dice");
    }

    void ManualUpdate()
    {
        if (fade)
        {
            // Drops by three alpha units per second, so a fade from full opacity takes about a
            // third of a second.
            g.alpha -= Time.deltaTime * 3f;
        }

        if (g.alpha <= 0f)
        {
            EverythingManager.OnUpdate -= ManualUpdate;
            subscribed = false;
            Destroy(gameObject);
        }
    }
}
