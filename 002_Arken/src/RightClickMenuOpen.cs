/// <summary>
/// Set while a right-click menu (or a note formatting button) has the pointer, so text fields
/// losing focus to it keep their formatting controls bound.
/// </summary>
public static class RightClickMenuOpen
{
    public static bool RCMenuOpen = false;
}
