/// <summary>
/// Stores one die's outcome: its type, lowercased on construction so "D20" becomes "d20", and the
/// rolled number, which ToString prints as, for example, "d20: 14".
/// </summary>
[System.Serializable]
public class DiceResult
{
    private int _finalResult;
    private string _diceType;

    public DiceResult (string diceType, int result)
    {
        _diceType = diceType.ToLower();
        _finalResult = result;
    }

    public string DiceType
    {
        get
        {
            return _diceType;
        }
    }

    public int Result
    {
        get
        {
            return _finalResult;
        }
    }

    public override string ToString()
    {
        return _diceType + ": " + _finalResult;
    }
}
