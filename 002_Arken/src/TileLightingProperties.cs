/*
 * Stores a tile's light: on or off, color, radii, field of view, direction, intensity, and flags
 * for flicker, darkness, fog and updating. The color is kept as three floats rather than a Color.
 * Color and intensity changes raise OnLightingColorUpdated, and the other setters that notify go
 * through LightUpdated and OnLightingPropertiesUpdated. Serialization hooks give older saved data
 * usable defaults.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class TileLightingProperties
{
    // Booleans
    public bool _hasLight;
    public bool _visibleThroughFog; // Whether will show in fog unrevealed (mainly darkness)
    public bool _flicker;
    public bool _darkness;
    public bool _lightUpdates = true;

    // Integers
    public int _qualitySetting;

    //Color
    public float _lightR;   //red light value
    public float _lightG;   //green light value
    public float _lightB;   //blue light value

    // List<float>
    public List<float> _lightRadius;

    // Events
    [field: NonSerialized] public event VoidEvent OnLightingPropertiesUpdated;
    [field: NonSerialized] public event VoidEvent OnLightingColorUpdated;

    public int _fov;

    public float _lightIntensity;

    public int _lightDirection;

    public TileLightingProperties()
    {
        _hasLight = false;
        // Starts with a single radius; CopyLightingProperties builds a new list so that copies do
        // not share it.
        _lightRadius = new List<float> { 12.799999f };
        _lightR = 0.341f;
        _lightG = 0.318f;
        _lightB = 0.071f;
        _fov = 360;
        _visibleThroughFog = false;
        _flicker = false;
        _darkness = false;
        _lightUpdates = true;
        _lightIntensity = 1;
        _lightDirection = 0;
    }

    public void CopyLightingProperties(TileLightingProperties other)
    {
        _hasLight = other._hasLight;
        _lightRadius = new List<float>();
        foreach (float f in other._lightRadius)
            _lightRadius.Add(f);
        _lightR = other._lightR;
        _lightG = other._lightG;
        _lightB = other._lightB;
        _visibleThroughFog = other._visibleThroughFog;
        _flicker = other._flicker;
        _darkness = other._darkness;
        _qualitySetting = other._qualitySetting;
        _fov = other._fov;
        _lightUpdates = other._lightUpdates;
        _lightIntensity = other._lightIntensity;
        _lightDirection = other._lightDirection;
    }

    /// <summary>
    /// Alpha is always 1, and the private setter ignores any assignment.
    /// </summary>
    public Color LightColor
    {
        get
        {
            return new Color(_lightR, _lightG, _lightB, 1);
        }

        private set { }
    }

    public void SetLightColor(Color c)
    {
        _lightR = c.r;
        _lightG = c.g;
        _lightB = c.b;

        if (OnLightingColorUpdated != null)
            OnLightingColorUpdated();
    }

    // Flicker (CALLED BY UI)
    public void SetFlicker(bool value)
    {
        // Flicker changes raise no event.
        _flicker = value;
    }

    // Darkness (CALLED BY UI)
    public void SetDarkness(bool value)
    {
        _darkness = value;

        // The darkness, quality, FOV, direction and update setters all notify through
        // LightUpdated.
        LightUpdated();
    }

    // Quality (CALLED BY UI)
    public void SetQuality(int val)
    {
        _qualitySetting = val;

        LightUpdated();
    }

    // FOV (CALLED BY UI)
    public void SetFOV(int val)
    {
        _fov = val;

        LightUpdated();
    }

    public int FOV
    {
        get
        {
            // Stored values outside 2 to 360 are clamped on read: 0 reads as 2 and 400 reads as
            // 360.
            return Mathf.Clamp(_fov, 2, 360);
        }
    }

    public void SetLightDirection(int val)
    {
        _lightDirection = val;
        LightUpdated();
    }

    public int LightDirection
    {
        get
        {
            return _lightDirection;
        }
    }

    public void SetLightIntensity(float val)
    {
        // Intensity goes out on the color event, not the properties event.
        _lightIntensity = val;

        if (OnLightingColorUpdated != null)
            OnLightingColorUpdated();
    }
    

    public void SetLightUpdates(bool val)
    {
        _lightUpdates = val;

        LightUpdated();
    }

    public void LightUpdated()
    {
        if (OnLightingPropertiesUpdated != null)
            OnLightingPropertiesUpdated();
    }

    #region Backwards compatibility (<1.400)
    /// <summary>
    /// Runs before stored fields are filled in, so data saved without these fields keeps these
    /// values, while any stored value overwrites them.
    /// </summary>
    [OnDeserializing]
    public void SetCorrectDefaults(StreamingContext context)
    {
        _lightUpdates = true;
        _qualitySetting = 0;
        _darkness = false;
        _fov = 360;
        _lightIntensity = 1;
    }

    [OnDeserialized]
    public void FixBrokenValues(StreamingContext context)
    {
        // Guard against the possibility of 0 being the fov.
        if (_fov < 2)
        {
            // A loaded FOV below 2 becomes 360, a full circle, rather than the 2 that the getter
            // would clamp it to.
            _fov = 360;
        }
    }
    #endregion
}
