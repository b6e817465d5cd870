using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One history entry: shows the dice rolled and their total, can expand into a per-die breakdown,
/// and can reroll the same dice.
/// </summary>
public class DiceResultCollectionObject : MonoBehaviour
{
    public DrasavoTextImageButton myText;
    public TextMeshProUGUI diceValueText;

    DiceResultCollection myResult;
    GameObject diceResultList;
    

    public void Initialize(int val, DiceResultCollection r)
    {
        myResult = r;
        myText.Text = "["+r.DiceRolledString()+"]: ";
        diceValueText.text = myResult.TotalResult+"";
        
    }

    /// <summary>
    /// The button works as a toggle: if the breakdown is already open, it is destroyed instead of
    /// opened again.
    /// </summary>
    public void ToggleDetailedResults()
    {
        if(diceResultList != null)
        {
            Destroy(diceResultList);
            return;
        }
        GameObject obj = Instantiate(Resources.Load("Prefabs/UI/Dice/DiceResultList"), transform.parent) as GameObject;
        obj.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1); // so it is directly under this result
        obj.GetComponent<DiceResultListObject>().Initialize(myResult);
        diceResultList = obj;
        // The parent layout is refreshed one frame later, so it makes room for the new child.
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    /// <summary>
    /// Rebuilds the die counts from this result and rolls them again with the same modifier.
    /// </summary>
    public void RerollDice()
    {
        // Create a new dict with our myResult values
        Dictionary<string, int> d = new Dictionary<string, int>
        {
            { "d4",0 },
            { "d6",0 },
            { "d8",0 },
            { "d10",0 },
            { "d12",0 },
            { "d20",0 },
            { "d100",0 }
        };
        // Set our dict equal to the values from myResult
        foreach(DiceResult res in myResult.AllResults)
        {
            // A 3D d100 is stored as two percentile results, so only the 100 half is counted, as
            // one d100. The 10 half is skipped to avoid counting it twice.
            if (res.DiceType.ToString().Contains("percentile"))
            {
                // this is dealt with by the d100 anyway
                if (res.DiceType.ToString().Contains("100"))
                {
                    d["d100"]++;
                }
            }
            else
            {
                // Other types are used as keys directly. A type outside the seven listed keys
                // would throw.
                d[res.DiceType]++;
            }
            
        }
        // Set the dice roller values
        DiceRoller.instance.SetDiceVals(d);

        // Roll again
        DiceRoller.instance.Roll(myResult.Modifier);
    }
}
