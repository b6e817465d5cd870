/*
 * Keeps the shortcut links in one static ordered list, which is loaded from a file in Awake or
 * started empty, and is saved back to that file after every add or remove. Changes come from
 * direct calls or from right-click menu commands, and each change raises OnUpdateShortcuts. The
 * static members read content, so Awake must have run before they are used.
 */
using System;
using UnityEngine;


public class T3ShortcutManager : MonoBehaviour
{
    private static KVPOrderedList<string> content;
    public static event VoidEvent OnUpdateShortcuts;

    void Awake()
    {
        if (FilesManager.FileExists(FilePathLocation.miscPath + "T2Shortcuts.rwbar"))
        {
            content = FilesManager.LoadFile(FilePathLocation.miscPath + "T2Shortcuts.rwbar", false) as KVPOrderedList<string>;

        }
        else
        {
            content = new KVPOrderedList<string>();

        }
        RightClickButton2.OnButtonPressed += ProcessRCM;

    }

    /// <summary>
    /// Both command strings are checked, and each one carries the link as its data.
    /// </summary>
    static void ProcessRCM(RightClickProperty r)
    {
        if (r.Command == "T3 - Remove from quick access")
        {
            RemoveButton(r.Data.As<string>());
        }
        if (r.Command == "T3 - Add to quick access")
        {
            AddButton(r.Data.As<string>());
        }
    }

    public static KVPOrderedList<string> Shortcuts
    {
        get
        {
            return content;
        }
    }

    /// <summary>
    /// A null or empty link is ignored: nothing is saved and no event is raised.
    /// </summary>
    public static void AddButton(string contentLink)
    {
        if (string.IsNullOrEmpty(contentLink))
        {
            return;
        }

        content.AddEntry(contentLink);

        FilesManager.SaveFile(content, FilePathLocation.miscPath + "T2Shortcuts.rwbar");

        if (OnUpdateShortcuts != null)
        {
            OnUpdateShortcuts();
        }
    }

    public static void RemoveButton(string contentLink)
    {
        if (string.IsNullOrEmpty(contentLink))
        {
            return;
        }

        content.RemoveEntry(contentLink);

        FilesManager.SaveFile(content, FilePathLocation.miscPath + "T2Shortcuts.rwbar");

        if (OnUpdateShortcuts != null)
        {
            OnUpdateShortcuts();
        }

    }

    public static bool ButtonExists(string contentLink)
    {
        if (string.IsNullOrEmpty(contentLink))
        {
            return false;
        }

        return content.Contains(contentLink);
    }

    /// <summary>
    /// Removes the link if it is already present and adds it otherwise, so toggling the same link
    /// twice adds it and then removes it.
    /// </summary>
    public static void ToggleButton(string contentLink)
    {
        if (ButtonExists(contentLink))
        {
            RemoveButton(contentLink);
            return;
        }
        AddButton(contentLink);
    }
}
