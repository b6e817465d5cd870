/*
 * Holds the state of one application window: name, window type, fullscreen and minimised flags,
 * screen index, position and size, plus a list of minimum sizes stored as SVector values. State
 * changes go through the Set methods. SetMinimised and CloseWindow raise events with the window as
 * the argument, so any listener can react. Equality and hashing depend only on the name and the
 * window type.
 */
#pragma warning disable CS1591

using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ArkenWindow
{
    string _name;
    bool _fullScreen;
    bool _minimised;
    int _screen;

    string _windowType;

    SVector3 _position;
    SVector2 _size;

    /// <summary>
    /// Holds one minimum size per UI size index. MinimumSize reads the entry at UISettings.UISize.
    /// </summary>
    List<SVector2> _minSize;

    public event DrasavoWindowEvent OnWindowClosed;
    public event DrasavoWindowEvent OnWindowMinimised;
    public event DrasavoWindowEvent OnWindowUnMinimised;

    #region Constructors
    /// <summary>
    /// Defaults to screen 1, origin and 1920 by 1080; _minSize stays null, so MinimumSize is zero
    /// for these windows.
    /// </summary>
    public ArkenWindow(string name, string wType)
    {
        _name = name;
        _minimised = false;
        _screen = 1;
        _position = new SVector3(Vector2.zero);
        _size = new SVector2(1920, 1080);
        _windowType = wType;
    }

    /// <summary>
    /// Copies each minSze entry into an SVector2 in list order, so entry i becomes the minimum size
    /// for UI size i.
    /// </summary>
    public ArkenWindow(string name, string wType, bool fullscreen, Vector3 position, Vector2 size, List<Vector2> minSze)
    {
        _name = name;
        _windowType = wType;
        _minimised = false;
        _fullScreen = fullscreen;
        _position = new SVector3(position);
        _size = new SVector2(size);
        _minSize = new List<SVector2>();
        foreach(Vector2 size1 in minSze)
        {
            _minSize.Add(new SVector2(size1));
        }
    }
    #endregion

    #region Get/Set
    public string WindowName { get { return _name; } }
    public void SetWindowName(string name) { _name = name; }

    public string WindowType { get { return _windowType; } }

    public bool IsMinimised { get { return _minimised; } }
    /// <summary>
    /// Raises the minimised event when set to true and the unminimised event when set to false,
    /// each only if it has subscribers. It fires even when the value is unchanged.
    /// </summary>
    public void SetMinimised(bool minimised)
    {
        _minimised = minimised;

        if (minimised && OnWindowMinimised != null)
        {
            OnWindowMinimised(this);
        }
        else if(!minimised && OnWindowUnMinimised != null)
        {
            OnWindowUnMinimised(this);
        }
    }

    public bool IsFullScreen { get { return _fullScreen; } }
    public void SetFullScreen(bool fullScreen) { _fullScreen = fullScreen; }

    public SVector3 Position { get { return _position; } }
    public void SetPosition(SVector3 position) { _position = position; }

    public SVector2 Size { get { return _size; } }
    public void SetSize(SVector2 size) { _size = size; }

    /// <summary>
    /// When the list exists, the entry at UISettings.UISize is used; for example, UISize 2 returns
    /// the third size passed to the constructor. The list needs an entry for every UI size index in
    /// use.
    /// </summary>
    public Vector2 MinimumSize { get { return _minSize == null ? Vector2.zero : _minSize[UISettings.UISize].ToVector2(); } }
    #endregion

    /// <summary>
    /// Only raises OnWindowClosed and leaves the window's own fields untouched, so what closing
    /// actually does is up to the subscribers.
    /// </summary>
    public void CloseWindow()
    {
        if (OnWindowClosed != null)
        {
            OnWindowClosed(this);
        }
    }

    public override string ToString()
    {
        return string.Format("Window - {0}: \nFullscreen: {1}\nPosition: {2}\nSize: {3}", _name, !_minimised, _position.ToVector3(), _size.ToVector2());
    }

    /// <summary>
    /// Two windows are equal when both name and window type match; position, size and flags are
    /// ignored. If either side is null, the result is true only when both are null.
    /// </summary>
    public static bool operator ==(DrasavoWindow a1, DrasavoWindow a2)
    {
        // If one is null, but not both, return false.
        if (((object)a1 == null) || ((object)a2 == null))
        {
            return object.Equals(a1, a2);
        }

        // Return true if the two windows share name and type
        return (a1._name == a2._name && a1._windowType == a2._windowType);
    }

    public static bool operator !=(DrasavoWindow a1, DrasavoWindow a2)
    {
        return !(a1 == a2);
    }

    /// <summary>
    /// Requires the same runtime type, then delegates to the == operator.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        DrasavoWindow c = (DrasavoWindow)obj;
        return this == c;
    }

    /// <summary>
    /// Hashes the joined name and type strings, so windows that are equal under == get the same
    /// hash.
    /// </summary>
    public override int GetHashCode()
    {
        return (_name + _windowType).GetHashCode();
    }
}
