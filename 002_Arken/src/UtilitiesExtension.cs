/// <summary>
/// The string extension forms of Utilities helpers, e.g. path.ReplaceExtension(".rwnote") and
/// tag.CapitalizeFirstLetter(). Each forwards to Utilities.
/// </summary>
public static class UtilitiesExtension
{
    public static string ReplaceExtension(this string path, string extension)
    {
        return Utilities.ReplaceExtension(path, extension);
    }

    public static string CapitalizeFirstLetter(this string s)
    {
        return Utilities.CapitalizeFirstLetter(s);
    }
}
