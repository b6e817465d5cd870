/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteField5eSpellBlock : DrasavoNoteField
{
    public ArkenNoteField5eSpellBlock(string name) : base(name) { }
}
