/// <summary>
/// Carries one right-click menu entry: a command string that handlers match on, plus an optional
/// tooltip, an attached ContentItem, and multi-select, checked and interactive flags. Every
/// constructor turns a null command into an empty string, so Command is never null and checks such
/// as value.Command == "..." are safe without a null test. Fields a constructor does not set keep
/// their defaults: false or null. Checked, MultiSelectable and Interactive can be changed later
/// through their setters, while the command and the data stay fixed.
/// </summary>
public class RightClickProperty
{
    private string _command;
    private string _tooltip;
    private bool _multiSelectable;
    private bool _checked;
    private ContentItem _data;
    /// <summary>
    /// No constructor touches this field, so it stays true until SetInteractive(false) is called.
    /// </summary>
    private bool _interactive = true;

    public RightClickProperty(string command)
    {
        _command = command;
        if (command == null) _command = "";
        _tooltip = null;
        _data = null;
    }
    public RightClickProperty(string command, bool multiSelectable)
    {
        _command = command;
        if (_command == null) _command = "";
        _tooltip = null;
        _multiSelectable = multiSelectable;
        _checked = false;
    }
    public RightClickProperty(string command, ContentItem data, string tooltip = null)
    {
        _command = command;
        if (command == null) _command = "";
        _tooltip = tooltip;
        _data = data;
    }
    public RightClickProperty(string command, ContentItem data, string tooltip, bool multiSelectable)
    {
        _command = command;
        if (command == null) _command = "";
        _data = data;
        _multiSelectable = multiSelectable;
        _checked = false;
    }
    public RightClickProperty(string command, ContentItem data, string tooltip, bool multiSelectable, bool check)
    {
        _command = command;
        if (command == null) _command = "";
        _data = data;
        _multiSelectable = multiSelectable;
        _checked = check;
    }
    public RightClickProperty(string command, ContentItem data, bool multiSelectable)
    {
        _command = command;
        if (command == null) _command = "";
        _data = data;
        _multiSelectable = multiSelectable;
    }
    /// <summary>
    /// The form called with useContentAsIcon: (38 "add effect" entries). Nothing reads the flag,
    /// so it is not kept; the entry is the (command, data) one. The tooltip parameter only keeps
    /// this form apart from (command, data, multiSelectable).
    /// </summary>
    public RightClickProperty(string command, ContentItem data, bool useContentAsIcon, string tooltip = null) : this(command, data, tooltip)
    {
    }
    public RightClickProperty(string command, string tooltip)
    {
        _command = command;
        if (command == null) _command = "";
        _tooltip = tooltip;
    }
    public RightClickProperty(string command, string tooltip, bool multiSelectable)
    {
        _command = command;
        if (command == null) _command = "";
        _tooltip = tooltip;
        _multiSelectable = multiSelectable;
    }

    /// <summary>
    /// Command and Data have empty private setters, so even inside the class an assignment through
    /// them changes nothing.
    /// </summary>
    public string Command { get { return _command; } private set { } }
    public string Tooltip { get { return _tooltip; } }
    public bool MultiSelectable { get { return _multiSelectable; } }
    public void SetMultiSelectable(bool val) { _multiSelectable = val; }
    public bool Checked { get { return _checked; } }
    public bool Interactive { get { return _interactive; } }
    public void SetCheckValue(bool value) { _checked = value; }
    public void SetInteractive(bool value) { _interactive = value; }
    public ContentItem Data { get { return _data; } private set { } }

    public override string ToString()
    {
        // With no data, ?. yields null, and concatenation treats it as empty. For example, the
        // result is "Assign Hotkey: ".
        return _command + ": " + _data?.ToString();
    }
}
