/// <summary>
/// Adds a Set Tags entry with the changetagsselected command, then a divider, to the given menu.
/// </summary>
public class RightClickOptionsBaseMeta {
    public static void RightClickOptions(RightClickMenu2 rc)
    {
        rc.SetCustomButton("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
        rc.AddDivider();
    }
}
