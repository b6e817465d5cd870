/*
 * Stores what a tile blocks (light, vision, sound, movement), its one-way settings and a collider
 * mode, all behind a master blocking switch. The effective getters AND each flag with the switch,
 * while the UI getters return the raw flag, so turning the switch off keeps the checkbox state.
 * Some setters ask OverlayManager to redraw overlays; the light, vision, sound, movement and
 * collider setters do not.
 */
using System;

[Serializable]
public class TileBlockingProperties
{
    // Booleans
    public bool _blockingEnabled = false;
    public bool _light = false;
    public bool _vision = false;
    public bool _sound = false;
    public bool _movement = false;
    public bool _oneWay = false;
    public bool _oneWayDirection = false;
    public bool _toggleable = false;

    public int _colliderMode = 0;

    /// <summary>
    /// Repeats the field initializers, so either way a new tile blocks nothing.
    /// </summary>
    public TileBlockingProperties()
    {
        // Booleans
        _blockingEnabled = false;
        _light = false;
        _vision = false;
        _sound = false;
        _movement = false;
        _oneWay = false;
        _oneWayDirection = false;
        _toggleable = false;

        _colliderMode = 0;
    }

    /// <summary>
    /// Copies all nine values without refreshing overlays.
    /// </summary>
    public void CopyBlockingProperties (TileBlockingProperties other)
    {
        // Booleans
        _blockingEnabled = other._blockingEnabled;
        _light = other._light;
        _vision = other._vision;
        _sound = other._sound;
        _movement = other._movement;
        _oneWay = other._oneWay;
        _oneWayDirection = other._oneWayDirection;
        _toggleable = other._toggleable;

        _colliderMode = other._colliderMode;
    }

    #region BOOL
    public void SetBlockingEnabled(bool val)
    {
        _blockingEnabled = val;

        // Only toggleable tiles redraw overlays when the switch flips; other tiles change it
        // without a redraw.
        if (_toggleable)
            OverlayManager.instance.RefreshOverlays();
    }

    public bool BlockingEnabled
    {
        get
        {
            return _blockingEnabled;
        }
    }

    public bool BlocksAnything
    {
        get
        {
            // True only with the switch on and at least one kind set: movement alone with the
            // switch on gives true, and every kind set with the switch off gives false.
            return (_light || _vision || _sound || _movement) && _blockingEnabled;
        }
    }

    public bool Light
    {
        get
        {
            // For example, with _light true and blocking disabled, Light is false and UILight is
            // true.
            return _light && _blockingEnabled;
        }
    }

    public bool UILight
    {
        get
        {
            return _light;
        }
    }

    public void SetLightBlocking(bool val)
    {
        _light = val;
    }

    public bool Vision
    {
        get
        {
            return _vision && _blockingEnabled;
        }
    }

    public bool UIVision
    {
        get
        {
            return _vision;
        }
    }

    public void SetVisionBlocking(bool val)
    {
        _vision = val;
    }

    public bool Sound
    {
        get
        {
            return _sound && _blockingEnabled;
        }
    }

    public bool UISound
    {
        get
        {
            return _sound;
        }
    }

    public void SetSoundBlocking(bool val)
    {
        _sound = val;
    }

    public bool Movement
    {
        get
        {
            return _movement && _blockingEnabled;
        }
    }

    public bool UIMovement
    {
        get
        {
            return _movement;
        }
    }

    public void SetMovementBlocking(bool val)
    {
        _movement = val;
    }

    /// <summary>
    /// One-way state ignores the master switch, unlike the four blocking kinds.
    /// </summary>
    public bool OneWay
    {
        get
        {
            return _oneWay;
        }
    }

    public void SetOneWayBlocking(bool val)
    {
        _oneWay = val;

        // OverlayManager.instance must exist before this setter and the direction and toggleable
        // setters run, as none of them checks for null.
        OverlayManager.instance.RefreshOverlays();
    }

    public bool OneWayDirection
    {
        get
        {
            return _oneWayDirection;
        }
    }

    public void SetOneWayDirection(bool val)
    {
        _oneWayDirection = val;

        OverlayManager.instance.RefreshOverlays();
    }

    public bool Toggleable
    {
        get
        {
            return _toggleable;
        }
    }

    public void SetToggleable(bool val)
    {
        _toggleable = val;

        OverlayManager.instance.RefreshOverlays();
    }
    #endregion

    #region INT
    public int ColliderMode
    {
        get
        {
            return _colliderMode;
        }
    }

    public void SetColliderMode(int val)
    {
        _colliderMode = val;
    }
    #endregion
}
