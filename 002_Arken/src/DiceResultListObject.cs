/*
 * Fills a detail panel for one DiceResultCollection: a time stamp, one line per die type listing
 * each result, and the modifier. A result equal to its type's maximum face is wrapped in <b>
 * rich-text tags. A d100 line shows d100 results when any exist, otherwise the sums of paired
 * percentile results. A type's section is shown only when its string is non-empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DiceResultListObject : MonoBehaviour
{
    public DrasavoText diceResultTimeText;

    public GameObject d4Section;
    public DrasavoText d4Text;
    public GameObject d6Section;
    public DrasavoText d6Text;
    public GameObject d8Section;
    public DrasavoText d8Text;
    public GameObject d10Section;
    public DrasavoText d10Text;
    public GameObject d12Section;
    public DrasavoText d12Text;
    public GameObject d20Section;
    public DrasavoText d20Text;
    public GameObject d100Section;
    public DrasavoText d100Text;

    public DrasavoText modifierText;

    public void Initialize(DiceResultCollection r)
    {
        diceResultTimeText.Text = "[" + r.TimeStamp + "]";
        string d4string = "", d6String = "", d8String = "", d10String = "",
            d12String = "", d20String = "", d100String = "";

        // d4s
        foreach (DiceResult res in r.ResultsForDiceType("d4"))
        {
            if(res.Result == 4)
            {
                // A maximum roll is followed by a comma with no space. For example, d4 results 2,
                // 4, 1 build "2, <b>4</b>,1, ".
                d4string += "<b>" + res.Result + "</b>,";
            }
            else
            {
                d4string += res.Result + ", ";
            }
        }
        // d6s
        foreach (DiceResult res in r.ResultsForDiceType("d6"))
        {
            if (res.Result == 6)
            {
                d6String += "<b>" + res.Result + "</b>,";
            }
            else
            {
                d6String += res.Result + ", ";
            }
        }
        // d8s
        foreach (DiceResult res in r.ResultsForDiceType("d8"))
        {
            if (res.Result == 8)
            {
                d8String += "<b>" + res.Result + "</b>,";
            }
            else
            {
                d8String += res.Result + ", ";
            }
        }
        // d10s
        foreach (DiceResult res in r.ResultsForDiceType("d10"))
        {
            if (res.Result == 10)
            {
                d10String += "<b>" + res.Result + "</b>,";
            }
            else
            {
                d10String += res.Result + ", ";
            }
        }
        // d12s
        foreach (DiceResult res in r.ResultsForDiceType("d12"))
        {
            if (res.Result == 12)
            {
                d12String += "<b>" + res.Result + "</b>,";
            }
            else
            {
                d12String += res.Result + ", ";
            }
        }
        // d20s
        foreach (DiceResult res in r.ResultsForDiceType("d20"))
        {
            if (res.Result == 20)
            {
                d20String += "<b>" + res.Result + "</b>,";
            }
            else
            {
                d20String += res.Result + ", ";
            }
        }
        // d100s
        if (r.ResultsForDiceType("d100").Count > 0)
        {
            // Results recorded as "d100", as Roll2D records them, are listed as they are.
            // Percentile pairing below happens only when there are none.
            foreach (DiceResult res in r.ResultsForDiceType("d100"))
            {
                if (res.Result == 100)
                {
                    d100String += "<b>" + res.Result + "</b>,";
                }
                else
                {
                    d100String += res.Result + ", ";
                }
            }
        }
        else
        {
            // The i-th dpercentile100 result is added to the i-th dpercentile10 result, for
            // example 30 and 7 give 37. The dpercentile10 list must hold at least as many entries
            // as dpercentile100.
            List<DiceResult> percentile = r.ResultsForDiceType("dpercentile100");
            List<DiceResult> percentile10 = r.ResultsForDiceType("dpercentile10");
            for(int i = 0; i < percentile.Count; i++)
            {
                int result = percentile[i].Result + percentile10[i].Result;
                // Only a combined total of exactly 100 is bolded.
                if (result == 100)
                {
                    d100String += "<b>" + result + "</b>,";
                }
                else
                {
                    d100String += result + ", ";
                }
            }
        }

        // Zero and positive modifiers get an explicit plus: 0 shows "Modifier: +0" and 3 shows
        // "+3". Negatives already carry their minus sign.
        if (r.Modifier >= 0)
        {
            modifierText.Text = "Modifier: +" + r.Modifier;
        }
        else
        {
            modifierText.Text = "Modifier: " + r.Modifier;
        }


        // A type with no results hides its whole section, so the "d4: " prefix set below is never
        // seen alone.
        d4Section.SetActive(!string.IsNullOrEmpty(d4string));
        d6Section.SetActive(!string.IsNullOrEmpty(d6String));
        d8Section.SetActive(!string.IsNullOrEmpty(d8String));
        d10Section.SetActive(!string.IsNullOrEmpty(d10String));
        d12Section.SetActive(!string.IsNullOrEmpty(d12String));
        d20Section.SetActive(!string.IsNullOrEmpty(d20String));
        d100Section.SetActive(!string.IsNullOrEmpty(d100String));

        d4Text.Text = "d4: " + d4string;
        d6Text.Text = "d6: " + d6String;
        d8Text.Text = "d8: " + d8String;
        d10Text.Text = "d10: " + d10String;
        d12Text.Text = "d12: " + d12String;
        d20Text.Text = "d20: " + d20String;
        d100Text.Text = "d100: " + d100String;
    }
}
