/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldIcon : DrasavoNoteField
{
    public ArkenNoteFieldIcon(string name) : base(name) { }
}
