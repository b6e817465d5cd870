/// <summary>
/// Serializable container holding an ordered string list, with no behaviour.
/// </summary>
[System.Serializable]
public class ArkenBarFolder
{
    private KVPOrderedList<string> content;
}
