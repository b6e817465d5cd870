using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

/// <summary>
/// General string, path and time helpers shared by every part. ReplaceExtension and
/// CapitalizeFirstLetter are also called as string extensions: those forms are in
/// UtilitiesExtension, because `using static Utilities` does not bring extension methods in by
/// their plain name.
/// </summary>
public static class Utilities
{
    /// <summary>
    /// Characters Windows refuses in a file name. The set is fixed, not taken from the running OS,
    /// so a name made on one system is valid on the others.
    /// </summary>
    private static readonly char[] illegalFilenameCharacters = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

    private static int loadNo = 0;

    /// <summary>
    /// A new number on every read, used to keep temporary file names apart. Safe across loader
    /// threads.
    /// </summary>
    public static int LoadNo
    {
        get { return Interlocked.Increment(ref loadNo); }
    }

    /// <summary>
    /// Swaps the extension of the last path element; the extension may be given with or without
    /// its dot. A path with no extension gets one added. For example "Maps/a.rwmeta" with
    /// ".rwfile" or "rwfile" gives "Maps/a.rwfile". Dots in folder names are left alone.
    /// </summary>
    public static string ReplaceExtension(string path, string extension)
    {
        if (path == null)
        {
            return null;
        }

        if (extension == null)
        {
            extension = "";
        }
        else if (extension.Length > 0 && extension[0] != '.')
        {
            extension = "." + extension;
        }

        int lastSeparator = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
        int lastDot = path.LastIndexOf('.');

        if (lastDot > lastSeparator)
        {
            return path.Substring(0, lastDot) + extension;
        }

        return path + extension;
    }

    /// <summary>
    /// Removes every character that is not allowed in a file name, including path separators, so
    /// two names that differ only in such characters give the same file name.
    /// </summary>
    public static string AllowableFilenameString(string name)
    {
        return FilterCharacters(name, false);
    }

    /// <summary>
    /// Like AllowableFilenameString but keeps '/' and '\' so a relative folder path stays a path.
    /// </summary>
    public static string AllowableFolderPathString(string path)
    {
        return FilterCharacters(path, true);
    }

    private static string FilterCharacters(string s, bool keepSeparators)
    {
        if (string.IsNullOrEmpty(s))
        {
            return "";
        }

        StringBuilder sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            if (c < ' ')
            {
                continue;
            }

            if (keepSeparators && (c == '/' || c == '\\'))
            {
                sb.Append(c);
                continue;
            }

            if (Array.IndexOf(illegalFilenameCharacters, c) >= 0)
            {
                continue;
            }

            sb.Append(c);
        }

        return sb.ToString();
    }

    /// <summary>
    /// True when the name can be used as a file or folder name here and on Windows: no illegal or
    /// control characters, and no trailing space or dot.
    /// </summary>
    public static bool LegalStringForOS(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        if (name.IndexOfAny(illegalFilenameCharacters) >= 0 || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
        {
            return false;
        }

        foreach (char c in name)
        {
            if (c < ' ')
            {
                return false;
            }
        }

        return !name.EndsWith(" ") && !name.EndsWith(".");
    }

    /// <summary>
    /// "m:ss", or "h:mm:ss" from one hour up. Negative times count as 0. For example 75 gives
    /// "1:15" and 3725 gives "1:02:05".
    /// </summary>
    public static string GetTimeStringForSeconds(double seconds)
    {
        long total = seconds > 0 ? (long)Math.Floor(seconds) : 0;
        long hours = total / 3600;
        long minutes = (total % 3600) / 60;
        long secs = total % 60;

        if (hours > 0)
        {
            return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
        }

        return string.Format("{0}:{1:00}", minutes, secs);
    }

    /// <summary>
    /// Hours and minutes in words, e.g. 3725 gives "1 hr 2 min"; under an hour only minutes are
    /// shown ("2 min"). With includeSeconds the seconds follow ("1 hr 2 min 5 sec").
    /// </summary>
    public static string GetTimeStringHrMinForSeconds(double seconds, bool includeSeconds)
    {
        long total = seconds > 0 ? (long)Math.Floor(seconds) : 0;
        long hours = total / 3600;
        long minutes = (total % 3600) / 60;
        long secs = total % 60;

        string s = hours > 0 ? hours + " hr " + minutes + " min" : minutes + " min";

        if (includeSeconds)
        {
            s += " " + secs + " sec";
        }

        return s;
    }

    /// <summary>
    /// How many times c occurs in text; a null text has none.
    /// </summary>
    public static int NoOfCharactersInText(string text, char c)
    {
        if (text == null)
        {
            return 0;
        }

        int count = 0;
        foreach (char t in text)
        {
            if (t == c)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// The deepest folder holding every given file, with forward slashes and a trailing slash.
    /// For example "a/x/1.rwmap" and "a/y/2.rwmap" give "a/", and a single file gives its own
    /// folder. Folders are compared whole, so "a/xy/1" and "a/xz/2" give "a/". No files, or files
    /// with nothing in common, give "".
    /// </summary>
    public static string LongestCommonDirectory(IEnumerable<string> files)
    {
        List<string> common = null;

        if (files == null)
        {
            return "";
        }

        foreach (string file in files)
        {
            if (file == null)
            {
                continue;
            }

            string[] parts = file.Replace('\\', '/').Split('/');
            // The last element is the file name, so only the folders before it take part.
            int folderCount = parts.Length - 1;

            if (common == null)
            {
                common = new List<string>();
                for (int i = 0; i < folderCount; i++)
                {
                    common.Add(parts[i]);
                }
                continue;
            }

            int shared = 0;
            while (shared < common.Count && shared < folderCount && common[shared] == parts[shared])
            {
                shared++;
            }
            common.RemoveRange(shared, common.Count - shared);
        }

        if (common == null || common.Count == 0)
        {
            return "";
        }

        return string.Join("/", common.ToArray()) + "/";
    }

    /// <summary>
    /// Upper-cases the first character and leaves the rest as it is, e.g. "forest path" gives
    /// "Forest path".
    /// </summary>
    public static string CapitalizeFirstLetter(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        return char.ToUpper(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Starts the program through the shell asking for administrator rights. A refused or failed
    /// start is logged, not thrown.
    /// </summary>
    public static void RunAsAdmin(string path)
    {
        try
        {
            ProcessStartInfo info = new ProcessStartInfo(path);
            info.UseShellExecute = true;
            info.Verb = "runas";
            Process.Start(info);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Could not start " + path + " as administrator: " + e.Message);
        }
    }
}
