// Stand-in for the .NET Standard 2.1 string members of Unity's scripting runtime that .NET Framework 4.8 lacks (the char forms).
using System;

public static class NetStandardStringExtensions
{
    public static bool Contains(this string s, char value) { return s.IndexOf(value) >= 0; }
    public static bool EndsWith(this string s, char value) { return s.Length > 0 && s[s.Length - 1] == value; }
    public static string[] Split(this string s, char separator, StringSplitOptions options) { return s.Split(new[] { separator }, options); }
}
