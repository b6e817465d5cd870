/*
 * Describes an upgraded note: a name with empty pack and creator, plus aliases, a tooltip summary
 * and an icon. It is built bare or copied from an ArkenNoteUpgrade. It can also rewrite its icon
 * path when the note moves into a pack.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class ArkenNoteUpgradeMeta : ArkenBaseMeta
{
    public List<string> _aliases;
    private string _tooltipSummary;
    private ArkenNoteIcon _noteIcon;

    public ArkenNoteUpgradeMeta(string name) : base("", name, "")
    {
        _aliases = new List<string>();
        _tooltipSummary = "";
        _noteIcon = new ArkenNoteIcon();
    }

    public ArkenNoteUpgradeMeta(ArkenNoteUpgrade note) : base("", note.Name, "")
    {
        _aliases = new List<string>();
        // Aliases are copied into a new list, so later edits to the note's list do not reach this
        // meta.
        foreach (string a in note.Aliases)
        {
            _aliases.Add(a);
        }
        _tooltipSummary = note.TooltipSummary;
        _noteIcon = new ArkenNoteIcon();
        // Only the icon path is taken over, and only when it is non-empty; otherwise the new
        // default icon is kept.
        if (!string.IsNullOrEmpty(note.NoteIcon.IconPath))
        {
            _noteIcon.SetPath(note.NoteIcon.IconPath);
        }
    }


    public void SetTooltip(string tooltip)
    {
        _tooltipSummary = tooltip;
    }

    public string TooltipSummary => _tooltipSummary;
    public Texture2D NoteIconTex => _noteIcon.Icon;

    public void SetIcon(string iconPath)
    {
        _noteIcon.SetPath(iconPath);
    }

    public ArkenNoteIcon NoteIcon => _noteIcon;

    /// <summary>
    /// For a note moved into a pack: an icon under MyAssets/ now lies in Packs/&lt;packFolder&gt;/
    /// (packFolder is creator and pack name joined, as pack folders are named). Hue, saturation
    /// and brightness are kept.
    /// </summary>
    public void UpdateRelativePaths(string packFolder)
    {
        if (_noteIcon == null || _noteIcon.IconPath == null || !_noteIcon.IconPath.StartsWith("MyAssets/"))
        {
            return;
        }
        // These are read before SetPath and written back after it. For example,
        // "MyAssets/Icons/a.png" with packFolder "AnnWeather" becomes
        // "Packs/AnnWeather/Icons/a.png"; other paths are left unchanged.
        float hue = _noteIcon.Hue, sat = _noteIcon.Saturation, bri = _noteIcon.Brightness;
        _noteIcon.SetPath("Packs/" + packFolder + "/" + _noteIcon.IconPath.Substring("MyAssets/".Length));
        _noteIcon.SetHue(hue);
        _noteIcon.SetSaturation(sat);
        _noteIcon.SetBrightness(bri);
    }

    #region Data Conversion

    [OnDeserialized]
    public void EnsureVariablesExist(StreamingContext c)
    {
        // Fills the collections and the icon that older saved data leaves null.
        if (_tags == null)
        {
            _tags = new List<string>();
        }

        if (_aliases == null)
        {
            _aliases = new List<string>();
        }

        if(_noteIcon == null)
        {
            _noteIcon = new ArkenNoteIcon();
        }
    }

    #endregion
}
