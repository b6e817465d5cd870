/*
 * Whenever enabled, shows the roller's current above-UI and duration settings without firing the
 * toggle's handler, and forwards slider changes to the roller to store.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiceSettingsPanel : MonoBehaviour
{
    public DrasavoCheckbox diceRollAboveUIToggle;
    public DrasavoSlider diceDurationSlider;

    void OnEnable()
    {
        SetCorrectValues();
    }

    void SetCorrectValues()
    {
        diceRollAboveUIToggle.SetIsOnWithoutNotify(DiceRoller.instance.DiceRollAboveUI);
        diceDurationSlider.value = DiceRoller.instance.DiceDuration;
    }

    public void SetDiceDuration(float val)
    {
        DiceRoller.instance.SetDiceDuration(val);
    }
}
