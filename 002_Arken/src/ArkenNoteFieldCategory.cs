/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldCategory : DrasavoNoteField
{
    public ArkenNoteFieldCategory(string name) : base(name) { }
}
