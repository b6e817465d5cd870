// Stand-in for the 3D dice asset (DeterministicDiceRoller, DeterministicDice; global namespace): dice with real random results, no physics.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AddDice puts a die on the table; NormalRoll rolls every die not yet rolled, each reporting its
/// type name and a uniformly random face through OnDiceRollComplete before NormalRoll returns.
/// dPercentile100 shows 0-90 in tens and dPercentile10 shows 1-10, so a pair sums to 1-100.
/// ResetList clears the table.
/// </summary>
public class DeterministicDiceRoller : MonoBehaviour
{
    public enum DiceType
    {
        d4,
        d6,
        d8,
        d10,
        d12,
        d20,
        dPercentile100,
        dPercentile10
    }

    static readonly System.Random random = new System.Random();
    readonly List<DeterministicDice> dice = new List<DeterministicDice>();

    public bool AreDiceOnScreen { get { return dice.Count > 0; } }

    public DeterministicDice AddDice(DiceType type, bool collidable)
    {
        DeterministicDice die = new GameObject(type.ToString()).AddComponent<DeterministicDice>();
        die.type = type;
        die.collidable = collidable;
        dice.Add(die);
        return die;
    }

    public void ResetList()
    {
        foreach (DeterministicDice die in dice)
        {
            if (die != null) die.gameObject.SetActive(false);
        }
        dice.Clear();
    }

    public void NormalRoll()
    {
        foreach (DeterministicDice die in dice.ToArray())
        {
            if (die != null && !die.rolled)
            {
                die.Roll(Face(die.type));
            }
        }
    }

    static int Face(DiceType type)
    {
        lock (random)
        {
            switch (type)
            {
                case DiceType.d4: return random.Next(1, 5);
                case DiceType.d6: return random.Next(1, 7);
                case DiceType.d8: return random.Next(1, 9);
                case DiceType.d10: return random.Next(1, 11);
                case DiceType.d12: return random.Next(1, 13);
                case DiceType.dPercentile100: return random.Next(0, 10) * 10;
                case DiceType.dPercentile10: return random.Next(1, 11);
                default: return random.Next(1, 21);
            }
        }
    }
}

public class DeterministicDice : MonoBehaviour
{
    public enum diceTypeList
    {
        d4,
        d6,
        d8,
        d10,
        d12,
        d20,
        dPercentile100,
        dPercentile10
    }

    /// <summary>(type name, face) once the die has settled.</summary>
    public event Action<string, int> OnDiceRollComplete;

    internal DeterministicDiceRoller.DiceType type;
    internal bool collidable;
    internal bool rolled;

    internal void Roll(int face)
    {
        rolled = true;
        Action<string, int> handler = OnDiceRollComplete;
        if (handler != null)
        {
            handler(type.ToString(), face);
        }
    }
}
