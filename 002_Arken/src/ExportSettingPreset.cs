/*
 * Holds a named export preset with a DPI and the file types it allows, fixed at construction.
 */
using System.Collections.Generic;

public class ExportSettingPreset
{
    string _name;

    int _DPI;
    List<string> _allowedFileTypes;

    public ExportSettingPreset(string name, int dpi, List<string> allowedFileTypes)
    {
        _name = name;

        _DPI = dpi;

        // Copying the list keeps later edits to the caller's list out of the preset, though
        // AllowedFileTypes hands out this copy itself.
        _allowedFileTypes = new List<string>();
        foreach (string s in allowedFileTypes)
            _allowedFileTypes.Add(s);
    }

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public int DPI
    {
        get
        {
            return _DPI;
        }
    }

    public List<string> AllowedFileTypes
    {
        get
        {
            return _allowedFileTypes;
        }
    }
}
