/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class ArkenNoteFieldControllable : DrasavoNoteField
{
    public ArkenNoteFieldControllable(string name) : base(name) { }
}
