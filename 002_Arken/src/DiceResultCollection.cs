/*
 * Groups the dice results of one roll with its modifier and the local time it was created. Results
 * are appended through AddResult, TotalResult sums them with the modifier, and DiceRolledString
 * summarises the roll in dice-count notation.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class DiceResultCollection
{
    List<DiceResult> _diceResults;
    int _modifier;
    string _timeStamp;

    public DiceResultCollection ()
    {
        _diceResults = new List<DiceResult>();
        // The timestamp is fixed at construction as a long time string, without a date.
        _timeStamp = System.DateTime.Now.ToLongTimeString();
    }

    public DiceResultCollection (int modifier)
    {
        _diceResults = new List<DiceResult>();
        _modifier = modifier;
        _timeStamp = System.DateTime.Now.ToLongTimeString();
    }

    public void AddResult(DiceResult r)
    {
        // Recreates the list if it is null, so adding never hits a null list.
        if (_diceResults == null)
            _diceResults = new List<DiceResult>();

        _diceResults.Add(r);
    }

    public void SetModifier (int mod)
    {
        _modifier = mod;
    }

    public int Modifier
    {
        get
        {
            return _modifier;
        }
    }

    public int TotalResult
    {
        get
        {
            // Results 3 and 5 with a modifier of -2 give 6. With no results, the total is just the
            // modifier.
            int total = 0;
            foreach (DiceResult d in _diceResults)
                total += d.Result;

            total += _modifier;
            return total;
        }
    }

    public string TimeStamp
    {
        get
        {
            return _timeStamp;
        }
    }

    public List<DiceResult> AllResults
    {
        get
        {
            return _diceResults;
        }
    }

    public List<DiceResult> ResultsForDiceType (string s)
    {
        List<DiceResult> tempDiceResults = new List<DiceResult>();

        foreach(DiceResult d in _diceResults)
        {
            // Exact, case-sensitive match. DiceResult stores types in lowercase, so pass lowercase
            // names.
            if (d.DiceType == s)
                tempDiceResults.Add(d);
        }

        return tempDiceResults;
    }

    public string DiceRolledString ()
    {
        string returnString = "";

        int d4Count = ResultsForDiceType("d4").Count;
        int d6Count = ResultsForDiceType("d6").Count;
        int d8Count = ResultsForDiceType("d8").Count;
        int d10Count = ResultsForDiceType("d10").Count;
        int d12Count = ResultsForDiceType("d12").Count;
        int d20Count = ResultsForDiceType("d20").Count;
        // Percentile results can be stored as "dpercentile100" or "d100", and the larger of the
        // two counts is used rather than their sum.
        int d100Count = Mathf.Max(ResultsForDiceType("dpercentile100").Count,
                                  ResultsForDiceType("d100").Count);

        if (d4Count > 0)
            returnString += string.Format("{0}d4 + ", d4Count);

        if (d6Count > 0)
            returnString += string.Format("{0}d6 + ", d6Count);

        if (d8Count > 0)
            returnString += string.Format("{0}d8 + ", d8Count);

        if (d10Count > 0)
            returnString += string.Format("{0}d10 + ", d10Count);

        if (d12Count > 0)
            returnString += string.Format("{0}d12 + ", d12Count);

        if (d20Count > 0)
            returnString += string.Format("{0}d20 + ", d20Count);

        if (d100Count > 0)
            returnString += string.Format("{0}d100 + ", d100Count);

        // A negative modifier carries its own minus, so the trailing "+ " is cut: two d6 with a
        // modifier of -2 give "2d6 -2", while a modifier of 3 gives "2d6 + 3".
        if (this.Modifier < 0)
            returnString = returnString.Substring(0, returnString.Length - 2);

        returnString += this.Modifier;

        return returnString;

    }

}
