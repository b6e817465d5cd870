/// <summary>
/// Marks the note's map tokens as listeners (the map hears from their position) while active.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldListener : DrasavoNoteField
{
	private bool _listenerActive;

	[field: System.NonSerialized]
	public event VoidEvent OnListenerActiveChanged;

	public ArkenNoteFieldListener() : base("")
	{
		_listenerActive = true;
	}

	public ArkenNoteFieldListener(DrasavoNoteFieldListener other) : base(other.Name)
	{
		_listenerActive = other._listenerActive;
	}

	public bool ListenerActive
	{
		get { return _listenerActive; }
	}

	public void SetListenerActive(bool val)
	{
		_listenerActive = val;
		OnListenerActiveChanged?.Invoke();
	}
}
