using System.Text;

/// <summary>
/// Shared text state and random identifiers.
/// </summary>
public static class StringUtilities
{
    /// <summary>
    /// Formatted text copied inside the program (e.g. a note field link), offered by Paste in the
    /// note text menus. Null when nothing has been copied.
    /// </summary>
    public static DrasavoTextString Clipboard;

    private const string IdCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    private static readonly System.Random random = new System.Random();

    /// <summary>
    /// Letters and digits picked at random, e.g. a 16-character id for a FoundryVTT export.
    /// </summary>
    public static string GenerateRandomString(int length)
    {
        StringBuilder sb = new StringBuilder(length);

        lock (random)
        {
            for (int i = 0; i < length; i++)
            {
                sb.Append(IdCharacters[random.Next(IdCharacters.Length)]);
            }
        }

        return sb.ToString();
    }
}
