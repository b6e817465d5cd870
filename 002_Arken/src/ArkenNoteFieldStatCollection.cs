/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldStatCollection : DrasavoNoteField
{
    public ArkenNoteFieldStatCollection(string name) : base(name) { }
}
