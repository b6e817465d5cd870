/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteField5eItemBlock : DrasavoNoteField
{
    public ArkenNoteField5eItemBlock(string name) : base(name) { }
}
