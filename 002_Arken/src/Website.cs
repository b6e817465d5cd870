/// <summary>
/// The content type of a web link (a path containing "://") when it is dragged or dropped; only
/// its Type is used.
/// </summary>
public class Website
{
}
