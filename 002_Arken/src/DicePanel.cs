/*
 * Holds the dice counts and modifier the user has chosen, mirrors them into the panel's fields,
 * and hands them to the shared DiceRoller when a roll is requested. Per-type setters, called for
 * example by DicePanelDiceUI, update diceVals, keep counts at zero or above, and then call
 * SetCorrectValues. SetCorrectValues rewrites every field and raises OnDiceColourChangeRequired so
 * the dice buttons recolour. While enabled, the panel listens to DiceRoller: a finished roll
 * rebuilds the result list from AllRolls, a started roll refreshes the layout, and each
 * EverythingManager update shows or hides the clear-3D-dice button. DiceRoller.instance must exist
 * before the panel is enabled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DicePanel : MonoBehaviour
{
    public DrasavoText d4Count;
    public DrasavoText d6Count;
    public DrasavoText d8Count;
    public DrasavoText d10Count;
    public DrasavoText d12Count;
    public DrasavoText d20Count;
    public DrasavoText d100Count;

    public DrasavoInputField modifier;

    public GameObject modifierPlusText;
    public DrasavoCheckbox roll3DToggle;
    public DrasavoCheckbox playersSeeDiceRoll;

    public GameObject clear3DDiceBtn;

    List<DeterministicDice> diceObjects = new List<DeterministicDice>();

    private int noOfDiceComplete;
    private int noOfDiceTotal;
 
    public Transform diceResults;

    public event VoidEvent OnDiceColourChangeRequired;

    /// <summary>
    /// Dice counts keyed by the same strings DicePanelDiceUI uses as diceType, plus the roll
    /// modifier. Roll passes the whole dictionary to DiceRoller.SetDiceVals. Counts stay at 0 or
    /// more, while the modifier may be negative.
    /// </summary>
    public Dictionary<string,int> diceVals = new Dictionary<string, int> {
        { "d4", 0 },
        { "d6", 0 },
        { "d8", 0 },
        { "d10", 0 },
        { "d12", 0 },
        { "d20", 0 },
        { "d100", 0 },
        { "modifier", 0 }
    };

    private void OnEnable()
    {
        // Syncs the fields and toggles from diceVals and DiceRoller before subscribing, so the
        // panel opens showing current values.
        SetCorrectValues();

        DiceRoller.instance.OnDiceRollComplete += ShowValues;
        DiceRoller.instance.OnDiceRollStarted += RefreshDicePanel;
        EverythingManager.OnUpdate += ManualUpdate;

        // Rebuilds the history at once, because rolls that finished while the panel was disabled
        // triggered no ShowValues call.
        ShowValues();
    }

    private void OnDisable()
    {
        EverythingManager.OnUpdate -= ManualUpdate;
        DiceRoller.instance.OnDiceRollComplete -= ShowValues;
        DiceRoller.instance.OnDiceRollStarted -= RefreshDicePanel;
    }

    void ManualUpdate()
    {
        // Runs on every EverythingManager.OnUpdate while enabled, keeping the button visible only
        // while DiceRoller reports dice on screen.
        clear3DDiceBtn.SetActive(DiceRoller.instance.AreDiceOnScreen);
    }

    void RefreshDicePanel()
    {
        // Refreshes the layout only when 3D rolling is on, deferring it one frame through
        // UIUtilities. It is reached both from DiceRoller.OnDiceRollStarted and directly from
        // Roll.
        if (roll3DToggle.isOn)
            UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }

    public void Roll ()
    {
        // The modifier comes from the input field's text, not from diceVals. Text that doesn't
        // parse, such as "abc" or an empty field, rolls with a modifier of 0.
        if (!int.TryParse(modifier.text, out int mod))
            mod = 0;

        DiceRoller.instance.SetDiceVals(diceVals);
        DiceRoller.instance.Roll(mod);

        RefreshDicePanel();
    }

    void ShowValues ()
    {
        // Empties diceResults, then walks AllRolls from its last index down to 0, creating one
        // result object per roll and passing it that index.
        UIUtilities.ClearButtons(diceResults);

        for (int i = DiceRoller.instance.AllRolls.Count - 1; i >= 0; i--)
        {
            CreateDiceRollCollectionObject(i, DiceRoller.instance.AllRolls[i]);
        }
    }

    void CreateDiceRollCollectionObject (int val, DiceResultCollection r)
    {
        // Loads the prefab from Resources on each call and parents it under diceResults. The
        // prefab must carry a DiceResultCollectionObject component, or the Initialize call fails.
        GameObject diceCO = Instantiate(Resources.Load("Prefabs/UI/Dice/DiceResultCollectionObject"), diceResults) as GameObject;
        diceCO.GetComponent<DiceResultCollectionObject>().Initialize(val, r);
    }

    void SetCorrectValues()
    {
        d4Count.Text = diceVals["d4"].ToString();
        d6Count.Text = diceVals["d6"].ToString();
        d8Count.Text = diceVals["d8"].ToString();
        d10Count.Text = diceVals["d10"].ToString();
        d12Count.Text = diceVals["d12"].ToString();
        d20Count.Text = diceVals["d20"].ToString();
        d100Count.Text = diceVals["d100"].ToString();

        modifier.text = diceVals["modifier"].ToString();

        // The plus sign shows only for a modifier of zero or more, since a negative number prints
        // its own minus: 3 shows with the plus, -2 without it.
        modifierPlusText.SetActive(diceVals["modifier"] >= 0);

        playersSeeDiceRoll.SetIsOnWithoutNotify(DiceRoller.instance.PlayersSeeDice);
        roll3DToggle.SetIsOnWithoutNotify(DiceRoller.instance.DiceRoll3D);

        OnDiceColourChangeRequired?.Invoke();
    }

    public void SetPlayersSeeDice (bool val)
    {
        DiceRoller.instance.SetPlayersSeeDice(val);
    }

    public void ClearAllDice()
    {
        // Replaces the dictionary with a new one that holds every key at 0, the modifier included,
        // rather than zeroing the old instance.
        diceVals = new Dictionary<string, int>
        {
            { "d4", 0 },
            { "d6", 0 },
            { "d8", 0 },
            { "d10", 0 },
            { "d12", 0 },
            { "d20", 0 },
            { "d100", 0 },
            { "modifier", 0 }
        };

        SetCorrectValues();

        OnDiceColourChangeRequired?.Invoke();
    }

    public void Clear3DDice()
    {
        DiceRoller.instance.RemoveOnScreenDice();
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }

    public void SetDiceRoll3D (bool val)
    {
        DiceRoller.instance.SetDiceRoll3D(val);
    }

    public void SetDiceRollAboveUI(bool val)
    {
        DiceRoller.instance.SetRollAboveUI(val);
    }

    public void ClearDiceHistory()
    {
        DiceRoller.instance.ClearAllDiceRolls();
    }

    public void SetD4Value (string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        // Negative input is clamped to 0, so "-3" sets d4 to 0, and text that fails to parse
        // returns early and leaves the count unchanged. The other SetDxValue methods follow the
        // same pattern.
        val = Mathf.Clamp(val, 0, int.MaxValue);

        diceVals["d4"] = val;

        SetCorrectValues();
    }

    public void SetD4ValueRelative(int val)
    {
        diceVals["d4"] += val;
        // Clamping after the add keeps the count non-negative: 0 + (-1) gives -1, which is stored
        // as 0. The other relative setters do the same.
        diceVals["d4"] = Mathf.Clamp(diceVals["d4"], 0, int.MaxValue);

        SetCorrectValues();
    }

    public void SetD6Value(string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        val = Mathf.Clamp(val, 0, int.MaxValue);

        diceVals["d6"] = val;

        SetCorrectValues();
    }

    public void SetD6ValueRelative(int val)
    {
        diceVals["d6"] += val;
        diceVals["d6"] = Mathf.Clamp(diceVals["d6"], 0, int.MaxValue);

        SetCorrectValues();
    }

    public void SetD8Value(string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        val = Mathf.Clamp(val, 0, int.MaxValue);

        diceVals["d8"] = val;

        SetCorrectValues();
    }

    public void SetD8ValueRelative(int val)
    {
        diceVals["d8"] += val;
        diceVals["d8"] = Mathf.Clamp(diceVals["d8"], 0, int.MaxValue);

        SetCorrectValues();
    }

    public void SetD10Value(string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        val = Mathf.Clamp(val, 0, int.MaxValue);

        diceVals["d10"] = val;

        SetCorrectValues();
    }

    public void SetD10ValueRelative(int val)
    {
        diceVals["d10"] += val;
        diceVals["d10"] = Mathf.Clamp(diceVals["d10"], 0, int.MaxValue);

        SetCorrectValues();
    }

    public void SetD12Value(string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        val = Mathf.Clamp(val, 0, int.MaxValue);

        diceVals["d12"] = val;

        SetCorrectValues();
    }

    public void SetD12ValueRelative(int val)
    {
        diceVals["d12"] += val;
        diceVals["d12"] = Mathf.Clamp(diceVals["d12"], 0, int.MaxValue);

        SetCorrectValues();
    }

    public void SetD20Value(string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        val = Mathf.Clamp(val, 0, int.MaxValue);

        diceVals["d20"] = val;

        SetCorrectValues();
    }

    public void SetD20ValueRelative(int val)
    {
        diceVals["d20"] += val;
        diceVals["d20"] = Mathf.Clamp(diceVals["d20"], 0, int.MaxValue);

        SetCorrectValues();
    }

    public void SetD100Value(string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        val = Mathf.Clamp(val, 0, int.MaxValue);

        diceVals["d100"] = val;

        SetCorrectValues();
    }

    public void SetD100ValueRelative(int val)
    {
        diceVals["d100"] += val;
        diceVals["d100"] = Mathf.Clamp(diceVals["d100"], 0, int.MaxValue);

        SetCorrectValues();
    }

    public void SetModifierValue(string value)
    {
        if (!int.TryParse(value, out int val))
            return;

        // Unlike the dice counts, the modifier isn't clamped, so negative values such as "-2" are
        // kept.
        diceVals["modifier"] = val;

        SetCorrectValues();
    }

    public void SetModifierValueRelative(int val)
    {
        diceVals["modifier"] += val;

        SetCorrectValues();
    }
}
