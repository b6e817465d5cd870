// Stand-in for the CustomisableWindows asset's Dropdown: MapOptions names it in a using alias and uses nothing of it.
namespace CustomisableWindows
{
    public class Dropdown
    {
    }
}
