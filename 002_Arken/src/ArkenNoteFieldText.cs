/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldText : DrasavoNoteField
{
    public ArkenNoteFieldText(string name) : base(name) { }
}
