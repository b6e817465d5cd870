/*
 * Singleton that rolls dice either at once with Unity's random generator (2D) or by spawning
 * physical dice through a DeterministicDiceRoller (3D), and keeps the history of finished rolls.
 * Callers fill per-type counts with SetDiceVals and call Roll, which picks the mode from a stored
 * setting. Both Roll paths reset the counts afterwards. In 3D, each die reports through
 * DiceRollComplete. The roll is recorded, prompted and announced only once all dice have reported,
 * and a timer then clears them. Display settings are read from the config in Awake and written
 * back by the setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiceRoller : MonoBehaviour
{
    public static DiceRoller instance;

    /// <summary>
    /// If a Roll3D has more dice than this (a d100 counts as two), the second AddDice argument is
    /// false for every die of that roll. At 20 or fewer it is true.
    /// </summary>
    private const int MAX_NO_OF_COLLIDABLE_DICE = 20;

    public DeterministicDiceRoller roller3D;

    // 3D roll variables
    List<DeterministicDice> diceObjects;
    /// <summary>
    /// noOfDiceComplete and noOfDiceTotal belong to the running 3D roll, which finishes when they
    /// become equal.
    /// </summary>
    int noOfDiceComplete;
    int noOfDiceTotal;
    float diceDurationAfterRollComplete;

    /// <summary>
    /// Non-null only while a 3D roll is running. Add3DDice uses this to decide whether to join that
    /// roll or start a new one.
    /// </summary>
    DiceResultCollection currentRoll;

    List<DiceResultCollection> diceRollList;

    public event VoidEvent OnDiceRollStarted;
    public event VoidEvent OnDiceRollComplete;

    bool rollAboveUI;
    bool roll3D;
    public RectTransform belowUIRoll;
    public RectTransform aboveUIRoll;
    public RectTransform rollerCanvas;

    bool playersSeeDice;

    // the object that displays if the players can see the dice roll results
    public GameObject playerDiceScreen;

    void Awake()
    {
        // Other scripts reach the roller through this static field, so the most recent Awake wins.
        instance = this;

        diceRollList = new List<DiceResultCollection>();
        rollAboveUI = ConfigFileManager.GetVariable("DiceRollAboveUI", true);
        diceDurationAfterRollComplete = ConfigFileManager.GetVariable("DiceDuration", 5.0f);
        playersSeeDice = ConfigFileManager.GetVariable("DicePlayerVisible", true);
        roll3D = ConfigFileManager.GetVariable("DiceRoll3D", true);

        playerDiceScreen.SetActive(playersSeeDice);

        // The roller canvas is parented under aboveUIRoll or belowUIRoll by setting.
        // SetRollAboveUI repeats this when the setting changes.
        rollerCanvas.SetParent(rollAboveUI ? aboveUIRoll : belowUIRoll);

        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    void ProcessHotkey(string hkey)
    {
        // Names must match exactly, and unknown names do nothing. Roll2D keys roll one die at once
        // whatever the 3D setting.
        switch (hkey)
        {
            case "Roll3D - d4":
                Add3DDice(DeterministicDiceRoller.DiceType.d4);
                break;
            case "Roll3D - d6":
                Add3DDice(DeterministicDiceRoller.DiceType.d6);
                break;
            case "Roll3D - d8":
                Add3DDice(DeterministicDiceRoller.DiceType.d8);
                break;
            case "Roll3D - d10":
                Add3DDice(DeterministicDiceRoller.DiceType.d10);
                break;
            case "Roll3D - d12":
                Add3DDice(DeterministicDiceRoller.DiceType.d12);
                break;
            case "Roll3D - d20":
                Add3DDice(DeterministicDiceRoller.DiceType.d20);
                break;
            case "Roll3D - d100":
                // For dPercentile100, Add3DDice produces a pair of percentile dice in both of its
                // branches.
                Add3DDice(DeterministicDiceRoller.DiceType.dPercentile100);
                break;
            case "Roll2D - d4":
                RollSingle2DDice("d4");
                break;
            case "Roll2D - d6":
                RollSingle2DDice("d6");
                break;
            case "Roll2D - d8":
                RollSingle2DDice("d8");
                break;
            case "Roll2D - d10":
                RollSingle2DDice("d10");
                break;
            case "Roll2D - d12":
                RollSingle2DDice("d12");
                break;
            case "Roll2D - d20":
                RollSingle2DDice("d20");
                break;
            case "Roll2D - d100":
                RollSingle2DDice("d100");
                break;
            case "Clear 3D dice":
                RemoveOnScreenDice();
                break;
        }
    }

    /// <summary>
    /// Returns the live list, not a copy. ClearAllDiceRolls swaps in a new list, so a reference
    /// kept earlier still holds the old rolls.
    /// </summary>
    public List<DiceResultCollection> AllRolls
    {
        get
        {
            return diceRollList;
        }
    }

    /// <summary>
    /// The keys must be exactly these seven strings. Roll2D, Roll3D and NoOfDiceToRoll index them
    /// directly, and a missing key throws KeyNotFoundException.
    /// </summary>
    Dictionary<string, int> diceVals = new Dictionary<string, int>
        {
            {"d4",0 },{ "d6",0 },{ "d8",0 },{ "d10",0 },{ "d12",0 },{ "d20",0 },{ "d100",0 }
        };

    public void SetDiceVals(Dictionary<string,int> vals)
    {
        // The dictionary is kept as given, not copied, so it must contain all seven keys.
        diceVals = vals;
    }
    public void ResetDiceVals()
    {
        diceVals = new Dictionary<string, int>
        {
            { "d4",0 },
            { "d6",0 },
            { "d8",0 },
            { "d10",0 },
            { "d12",0 },
            { "d20",0 },
            { "d100",0 }
        };
    }

    /// <summary>
    /// The mode comes from roll3D at call time. The counts must already be set.
    /// </summary>
    public void Roll(int modifier) 
    {
        if(roll3D)
            Roll3D(modifier);
        else
            Roll2D(modifier);
    }

    /// <summary>
    /// Rolls every die in diceVals at once and records the result immediately; diceVals is
    /// reset afterwards, as in the 3D path.
    /// </summary>
    public void Roll2D(int modifier)
    {
        DiceResultCollection res = new DiceResultCollection(modifier);
        // Integer Random.Range excludes its upper bound, so each bound is the face count plus one:
        // Range(1,5) yields 1 to 4.
        for (int i = 0; i < diceVals["d4"]; i++)
        {
            int val = UnityEngine.Random.Range(1,5);
            res.AddResult(new DiceResult("d4", val));
        }
        for (int i = 0; i < diceVals["d6"]; i++)
        {
            int val = UnityEngine.Random.Range(1, 7);
            res.AddResult(new DiceResult("d6", val));
        }
        for (int i = 0; i < diceVals["d8"]; i++)
        {
            int val = UnityEngine.Random.Range(1, 9);
            res.AddResult(new DiceResult("d8", val));
        }
        for (int i = 0; i < diceVals["d10"]; i++)
        {
            int val = UnityEngine.Random.Range(1, 11);
            res.AddResult(new DiceResult("d10", val));
        }
        for (int i = 0; i < diceVals["d12"]; i++)
        {
            int val = UnityEngine.Random.Range(1, 13);
            res.AddResult(new DiceResult("d12", val));
        }
        for (int i = 0; i < diceVals["d20"]; i++)
        {
            int val = UnityEngine.Random.Range(1, 21);
            res.AddResult(new DiceResult("d20", val));
        }
        // In 2D a d100 is a single value from 1 to 100 stored as "d100", not a percentile pair.
        for (int i = 0; i < diceVals["d100"]; i++)
        {
            int val = UnityEngine.Random.Range(1, 101);
            res.AddResult(new DiceResult("d100", val));
        }

        diceRollList.Add(res);

        Debug.Log("2D Dice result: " + res.TotalResult);
        PromptManager.DicePrompt(res);
        if(OnDiceRollComplete != null)
        {
            OnDiceRollComplete();
        }
        // The next Roll starts from zero unless SetDiceVals is called again.
        ResetDiceVals();
        
    }

    public void RollSingle2DDice(String diceType)
    {
        // A single die has modifier 0 and leaves diceVals untouched, so counts prepared for a
        // pending Roll survive.
        DiceResultCollection res = new DiceResultCollection(0);

        switch(diceType)
        {
            case "d4":
                res.AddResult(new DiceResult("d4", UnityEngine.Random.Range(1, 5)));
                break;
            case "d6":
                res.AddResult(new DiceResult("d6", UnityEngine.Random.Range(1, 7)));
                break;
            case "d8":
                res.AddResult(new DiceResult("d8", UnityEngine.Random.Range(1, 9)));
                break;
            case "d10":
                res.AddResult(new DiceResult("d10", UnityEngine.Random.Range(1, 11)));
                break;
            case "d12":
                res.AddResult(new DiceResult("d12", UnityEngine.Random.Range(1, 13)));
                break;
            // Any unmatched string rolls a d20. The position of default among the cases does not
            // affect matching.
            default:
                res.AddResult(new DiceResult("d20", UnityEngine.Random.Range(1, 21)));
                break;
            case "d100":
                res.AddResult(new DiceResult("d100", UnityEngine.Random.Range(1, 101)));
                break;
        }

        diceRollList.Add(res);

        PromptManager.DicePrompt(res);
        if (OnDiceRollComplete != null)
        {
            OnDiceRollComplete();
        }

    }

    int NoOfDiceToRoll
    {
        get
        {
            // A d100 counts twice because Roll3D spawns two percentile dice for it. For example, 3
            // d6 and 2 d100 give 3 + 4 = 7.
            return diceVals["d4"] + diceVals["d6"] + diceVals["d8"] + diceVals["d10"] + diceVals["d12"] + diceVals["d20"] + (diceVals["d100"] * 2);
        }
    }

    public void Roll3D(int modifier)
    {
        if (OnDiceRollStarted != null)
        {
            OnDiceRollStarted();
        }

        // Clears dice left on screen and stops a pending RemoveDice, so the old timer cannot clear
        // the new dice.
        roller3D.ResetList();
        StopAllCoroutines();
        diceObjects = new List<DeterministicDice>();

        // The count is read once, so every die in this roll gets the same AddDice flag. For
        // example, 21 dice make all of them pass false.
        int numberOfDice = NoOfDiceToRoll;

        for (int i = 0; i < diceVals["d4"]; i++)
        {
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.d4, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
        }
        for (int i = 0; i < diceVals["d6"]; i++)
        {
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.d6, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
        }
        for (int i = 0; i < diceVals["d8"]; i++)
        {
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.d8, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
        }
        for (int i = 0; i < diceVals["d10"]; i++)
        {
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.d10, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
        }
        for (int i = 0; i < diceVals["d12"]; i++)
        {
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.d12, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
        }
        for (int i = 0; i < diceVals["d20"]; i++)
        {
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.d20, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
        }
        for (int i = 0; i < diceVals["d100"]; i++)
        {
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.dPercentile100, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
            diceObjects.Add(roller3D.AddDice(DeterministicDiceRoller.DiceType.dPercentile10, numberOfDice <= MAX_NO_OF_COLLIDABLE_DICE));
        }

        

        for (int i = 0; i < diceObjects.Count; i++)
            diceObjects[i].OnDiceRollComplete += DiceRollComplete;

        // The counters and currentRoll are set before NormalRoll starts the dice, so completions
        // are counted against this roll.
        noOfDiceComplete = 0;
        // With no dice the total is 0 and no completion ever arrives, so currentRoll stays set and
        // later Add3DDice calls join it.
        noOfDiceTotal = diceObjects.Count;
        currentRoll = new DiceResultCollection(modifier);
        roller3D.NormalRoll();
    }

    public void Add3DDice(DeterministicDiceRoller.DiceType diceType)
    {
        // While a 3D roll runs, new dice join it with the flag true. The total grows so completion
        // waits for them too.
        if(currentRoll != null)
        {
            DeterministicDice rolling = roller3D.AddDice(diceType, true);
            diceObjects.Add(rolling);
            rolling.OnDiceRollComplete += DiceRollComplete;
            noOfDiceTotal++;
            if (diceType == DeterministicDiceRoller.DiceType.dPercentile100)
            {
                DeterministicDice percentile = roller3D.AddDice(DeterministicDiceRoller.DiceType.dPercentile10, true);
                diceObjects.Add(percentile);
                percentile.OnDiceRollComplete += DiceRollComplete;
                noOfDiceTotal++;
            }
            roller3D.NormalRoll();
        }
        else
        {
            // Any type not listed here, including dPercentile10, starts a d20 roll. The other
            // counts are none, as every finished roll resets them.
            switch (diceType)
        {
            case DeterministicDiceRoller.DiceType.d4:
                diceVals["d4"] = 1;
                break;
            case DeterministicDiceRoller.DiceType.d6:
                diceVals["d6"] = 1;
                break;
            case DeterministicDiceRoller.DiceType.d8:
                diceVals["d8"] = 1;
                break;
            case DeterministicDiceRoller.DiceType.d10:
                diceVals["d10"] = 1;
                break;
            case DeterministicDiceRoller.DiceType.d12:
                diceVals["d12"] = 1;
                break;
            default:
                diceVals["d20"] = 1;
                break;
            case DeterministicDiceRoller.DiceType.dPercentile100:
                diceVals["d100"] = 1;
                break;
        }
        // Starts a fresh roll with modifier 0 from the single count just set.
        Roll3D(0);
        }
            
        
    }

    void DiceRollComplete(string diceType, int val)
    {
        // Each value is added to currentRoll as its die finishes. The roll is recorded only when
        // the count reaches the total.
        noOfDiceComplete++;
        Debug.Log("Dice roll complete! " + diceType + " -- " + noOfDiceComplete + "/" + noOfDiceTotal);
        currentRoll.AddResult(new DiceResult(diceType,val));
        if(noOfDiceComplete == noOfDiceTotal)
        {
            diceRollList.Add(currentRoll);
            PromptManager.DicePrompt(currentRoll);
            // Clearing currentRoll ends the roll, so the next Add3DDice starts a new one instead
            // of joining.
            currentRoll = null;
            if(OnDiceRollComplete != null)
            {
                OnDiceRollComplete();
            }
            
            ResetDiceVals();
            // Dice stay visible for diceDurationAfterRollComplete seconds, 5 by default, before
            // RemoveDice clears them.
            StartCoroutine(RemoveDice());
        }
    }

    IEnumerator RemoveDice()
    {
        yield return new WaitForSeconds(diceDurationAfterRollComplete);
        RemoveOnScreenDice();
    }

    public void RemoveOnScreenDice()
    {
        roller3D.ResetList();
    }

    public void ClearAllDiceRolls()
    {
        // The history is replaced, and OnDiceRollComplete is raised so listeners refresh even
        // though nothing was rolled.
        diceRollList = new List<DiceResultCollection>();
        RemoveOnScreenDice();
        if (OnDiceRollComplete != null)
        {
            OnDiceRollComplete();
        }
    }

    public bool AreDiceOnScreen
    {
        get
        {
            return roller3D.AreDiceOnScreen;
        }
    }

    public void SetRollAboveUI(bool val)
    {
        // Each setter applies its change at once and stores it under the same config key that
        // Awake reads.
        rollAboveUI = val;
        ConfigFileManager.SetConfigVariable("DiceRollAboveUI", val);
        rollerCanvas.SetParent(rollAboveUI ? aboveUIRoll : belowUIRoll);
    }

    public bool DiceRollAboveUI
    {
        get
        {
            return rollAboveUI;
        }
    }

    public void SetDiceDuration(float val)
    {
        diceDurationAfterRollComplete = val;
        ConfigFileManager.SetConfigVariable("DiceDuration", val);
    }

    public float DiceDuration
    {
        get
        {
            return diceDurationAfterRollComplete;
        }
    }

    public void SetDiceRoll3D(bool val)
    {
        // Affects only later Roll calls. A 3D roll already running continues.
        roll3D = val;
        ConfigFileManager.SetConfigVariable("DiceRoll3D", val);
    }

    public bool DiceRoll3D
    {
        get
        {
            return roll3D;
        }
    }

    public void SetPlayersSeeDice(bool val)
    {
        playersSeeDice = val;
        playerDiceScreen.SetActive(val);
        ConfigFileManager.SetConfigVariable("DicePlayerVisible", val);
    }

    public bool PlayersSeeDice
    {
        get
        {
            return playersSeeDice;
        }
    }
}
