/*
 * Stores a tile's drop shadow settings. Strength, size, distance, direction and sun following each
 * have a flag that uses the current map's value instead. The effective getters read
 * MapManagerUpgrade.CurrentMap when that flag is set, and the UI getters return the tile's own
 * value. Two offset vectors are cached and not saved: RefreshDropShadowVector rebuilds them from
 * the effective values, and DropShadowDirectionVector returns whichever one applies.
 */
using UnityEngine;

[System.Serializable]
public class TileDropShadowProperties
{
    public bool _shadowActive;

    public bool _shadowStrengthUsesMapDefault;
    public float _shadowStrength;

    public bool _shadowSizeUsesMapDefault;
    public float _shadowSize;

    public bool _shadowDistanceUsesMapDefault;
    public float _shadowDistance;

    public bool _shadowDirectionUsesMapDefault;
    public int _shadowDirection;

    public bool _followsSunUsesMapDefault;
    public bool _dropShadowsFollowSun;

    /// <summary>
    /// These stay at zero after loading until RefreshDropShadowVector runs, because they are not
    /// serialized.
    /// </summary>
    [System.NonSerialized] Vector2 _dropShadowDirectionVector;
    [System.NonSerialized] Vector2 _followSunVector;

    public TileDropShadowProperties()
    {
        // All five values default to the map's settings, so the tile's own numbers below only
        // apply once a flag is cleared.
        _shadowActive = true;

        _shadowStrengthUsesMapDefault = true;
        _shadowStrength = 1f;

        _shadowDirectionUsesMapDefault = true;
        _shadowDirection = 1;

        _shadowSizeUsesMapDefault = true;
        _shadowSize = 1.05f;

        _shadowDistanceUsesMapDefault = true;
        _shadowDistance = 0.075f;

        _followsSunUsesMapDefault = true;
        _dropShadowsFollowSun = false;
    }

    public void CopyDropShadowProperties(TileDropShadowProperties other)
    {
        _shadowActive = other._shadowActive;

        _shadowStrengthUsesMapDefault = other._shadowStrengthUsesMapDefault;
        _shadowStrength = other._shadowStrength;

        _shadowSizeUsesMapDefault = other._shadowSizeUsesMapDefault;
        _shadowSize = other._shadowSize;

        _shadowDistanceUsesMapDefault = other._shadowDistanceUsesMapDefault;
        _shadowDistance = other._shadowDistance;

        _shadowDirectionUsesMapDefault = other._shadowDirectionUsesMapDefault;
        _shadowDirection = other._shadowDirection;

        _followsSunUsesMapDefault = other._followsSunUsesMapDefault;
        _dropShadowsFollowSun = other._dropShadowsFollowSun; 

        // Copying the cached vectors lets the copy use the source's offsets without refreshing
        // first.
        _dropShadowDirectionVector = other._dropShadowDirectionVector;
        _followSunVector = other._followSunVector;
    }

    public bool ShadowActive
    {
        get
        {
            return _shadowActive;
        }
    }

    public bool ShadowSizeUsesMapDefault
    {
        get
        {
            return _shadowSizeUsesMapDefault;
        }
    }

    public float ShadowSize
    {
        get
        {
            // This getter and the other effective getters read CurrentMap without a null check
            // whenever their map flag is set.
            if (_shadowSizeUsesMapDefault)
                return MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowSize;

            return _shadowSize;
        }
    }

    /// <summary>
    /// Returns the tile's own size even while the map value is in use, so the UI can show the
    /// stored override.
    /// </summary>
    public float ShadowSizeUI
    {
        get
        {
            return _shadowSize;
        }
    }

    public bool ShadowDistanceMapDefault
    {
        get
        {
            return _shadowDistanceUsesMapDefault;
        }
    }

    public float ShadowDistance
    {
        get
        {
            if (_shadowDistanceUsesMapDefault)
                return MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowDistance;

            return _shadowDistance;
        }
    }

    public float ShadowDistanceUI
    {
        get
        {
            return _shadowDistance;
        }
    }

    public bool ShadowStrengthUsesMapDefault
    {
        get
        {
            return _shadowStrengthUsesMapDefault;
        }
    }

    public float ShadowStrength
    {
        get
        {
            if (_shadowStrengthUsesMapDefault)
                return MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowStrength;

            return _shadowStrength;
        }
    }

    public float ShadowStrengthUI
    {
        get
        {
            return _shadowStrength;
        }
    }

    public bool ShadowDirectionUsesMapDefault
    {
        get
        {
            return _shadowDirectionUsesMapDefault;
        }
    }

    public int ShadowDirection
    {
        get
        {
            if (_shadowDirectionUsesMapDefault)
                return MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowDirectionValue;

            return _shadowDirection;
        }
    }

    public int ShadowDirectionUI
    {
        get
        {
            return _shadowDirection;
        }
    }

    public bool ShadowFollowSunUsesMapDefault
    {
        get
        {
            return _followsSunUsesMapDefault;
        }
    }

    public bool FollowsSun
    {
        get
        {
            if (_followsSunUsesMapDefault)
                return MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowFollowsSun;

            return _dropShadowsFollowSun;
        }
    }

    public bool FollowsSunUI
    {
        get
        {
            return _dropShadowsFollowSun;
        }
    }


    public void RefreshDropShadowVector()
    {
        // Starts from straight up, scaled to the distance, and rotates it by the negated
        // direction; with distance 0.075 and direction 0 the offset is (0, 0.075).
        _dropShadowDirectionVector = MathUtilities.RotateVector(Vector2.up * ShadowDistance, -ShadowDirection);
        // The sun vector is only rebuilt when the tile follows the sun; otherwise it keeps its
        // last value, which the getter does not read.
        if (FollowsSun)
            UpdateFollowSunVector();
    }

    /// <summary>
    /// Rebuilds only the sun offset, so it can be called on its own when AmbientLight.timeOfDay
    /// moves. It starts from pointing left at the shadow distance and turns 180 per unit of
    /// timeOfDay, with the sign set by the northern-hemisphere setting: timeOfDay 0.5 turns it by
    /// -90 there and by +90 otherwise.
    /// </summary>
    public void UpdateFollowSunVector()
    {
        // Set the values for dropShadow (needed incase this tile follows the sun)
        
        if (MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowFollowsSunNorthernHemisphere)
            _followSunVector = MathUtilities.RotateVector(Vector2.left * ShadowDistance, -180 * AmbientLight.timeOfDay);
        else
            _followSunVector = MathUtilities.RotateVector(Vector2.left * ShadowDistance, 180 * AmbientLight.timeOfDay);
    }


    public Vector2 DropShadowDirectionVector
    {
        get
        {
            // Following the sun takes precedence over the fixed direction.
            if (FollowsSun)
                return _followSunVector;

            return _dropShadowDirectionVector;
        }
    }
}
