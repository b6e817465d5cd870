/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldHLine : DrasavoNoteField
{
    public ArkenNoteFieldHLine(string name) : base(name) { }
}
