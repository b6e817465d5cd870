/*
 * Returns 1 to diceVal inclusive, because Random.Range excludes its upper bound.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleDice : MonoBehaviour
{

    int Roll(int diceVal)
    {
        return Random.Range(1, diceVal + 1);
    }
}
