/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldStatBlockDarkVigil : DrasavoNoteField
{
    public ArkenNoteFieldStatBlockDarkVigil(string name) : base(name) { }
}
