/// <summary>
/// Lets the note's map tokens be moved by touch, alone or together with the other grouped tokens.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldControllable : DrasavoNoteField
{
	private bool _touchControl;
	private bool _controlGrouped;

	public ArkenNoteFieldControllable() : base("")
	{
		_touchControl = true;
		_controlGrouped = false;
	}

	public ArkenNoteFieldControllable(DrasavoNoteFieldControllable other) : base(other.Name)
	{
		_touchControl = other._touchControl;
		_controlGrouped = other._controlGrouped;
	}

	public bool TouchControl
	{
		get { return _touchControl; }
	}

	public void SetTouchControl(bool val)
	{
		_touchControl = val;
	}

	public bool ControlGrouped
	{
		get { return _controlGrouped; }
	}

	public void SetControlGrouped(bool val)
	{
		_controlGrouped = val;
	}
}
