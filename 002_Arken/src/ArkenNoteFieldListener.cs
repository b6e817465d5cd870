/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldListener : DrasavoNoteField
{
    public ArkenNoteFieldListener(string name) : base(name) { }
}
