/*
 * Holds a table of named paper sizes as width by height in inches, covering A-series, B-series and
 * US/ANSI sizes. Initialize fills the table, and GetSizeForPaper and PaperTypes read it.
 * Initialize must run before either lookup, because the dictionary is created only there.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * 
 * Class to hold paper sizes: 
 * both A papers
 * B and ANSI papers 
 */
public class PageSize
{
    /// <summary>
    /// Stays null until Initialize runs; calling Initialize again replaces it with a fresh table.
    /// </summary>
    static Dictionary<string, Vector2> pageSizes;


    public static void Initialize()
    {
        SetPaperSizes();
    }

    /// <summary>
    /// Unknown names fall through to zero, so callers get (0, 0) rather than an exception;
    /// Vector3.zero converts to a Vector2 here.
    /// </summary>
    public static Vector2 GetSizeForPaper(string paperType)
    {
        if (pageSizes.ContainsKey(paperType))
        {
            return pageSizes[paperType];
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Returns a new list copied from the keys, so changes to it do not touch the table.
    /// </summary>
    public static List<string> PaperTypes()
    {
        List<string> types = new List<string>();
        foreach (string str in pageSizes.Keys)
        {
            types.Add(str);
        }

        return types;
    }

    #region Setup Paper Sizes
    static void SetPaperSizes()
    {
        pageSizes = new Dictionary<string, Vector2>();
        APaper();
        BPaper();
        ANSIPaper();
    }

    static void APaper()
    {
        // This size is added only if the user is an admin at the moment Initialize runs.
        if(AccountManager.AdminUser)
        {
            pageSizes.Add("Commercial Print", new Vector2(23f, 32.7f));
        }
        
        // Keys must stay unique, because Dictionary.Add throws on a duplicate.
        pageSizes.Add("4A0", new Vector2(66.2f, 93.6f));
        pageSizes.Add("2A0", new Vector2(46.8f, 66.2f));
        pageSizes.Add("A0", new Vector2(33.1f, 46.8f));
        pageSizes.Add("A1", new Vector2(23.4f, 33.1f));
        pageSizes.Add("A2", new Vector2(16.5f, 23.4f));
        pageSizes.Add("A3", new Vector2(11.7f, 16.5f));
        pageSizes.Add("A4", new Vector2(8.3f, 11.7f));
        pageSizes.Add("A5", new Vector2(5.8f, 8.3f));
        pageSizes.Add("A6", new Vector2(4.1f, 5.8f));
    }

    static void BPaper()
    {
        pageSizes.Add("B0", new Vector2(39.4f, 55.7f));
        pageSizes.Add("B1", new Vector2(27.8f, 39.4f));
        pageSizes.Add("B2", new Vector2(19.7f, 27.8f));
        pageSizes.Add("B3", new Vector2(13.9f, 19.7f));
        pageSizes.Add("B4", new Vector2(9.8f, 13.9f));
        pageSizes.Add("B5", new Vector2(6.9f, 9.8f));
        pageSizes.Add("B6", new Vector2(4.9f, 6.9f));
    }

    static void ANSIPaper()
    {
        // Letter and ANSI A share a size, as do Tabloid and ANSI B, and Ledger is Tabloid turned
        // sideways; they all remain separate entries.
        pageSizes.Add("Letter", new Vector2(8.5f, 11));
        pageSizes.Add("Legal", new Vector2(8.5f, 14));
        pageSizes.Add("Tabloid", new Vector2(11, 17));
        pageSizes.Add("Ledger", new Vector2(17, 11));
        pageSizes.Add("ANSI A", new Vector2(8.5f, 11));
        pageSizes.Add("ANSI B", new Vector2(11, 17));
        pageSizes.Add("ANSI C", new Vector2(17, 22));
        pageSizes.Add("ANSI D", new Vector2(22, 34));
        pageSizes.Add("ANSI E", new Vector2(34, 44));
    }
    #endregion
}
