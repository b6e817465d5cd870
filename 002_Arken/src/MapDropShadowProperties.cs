using UnityEngine;

[System.Serializable]
/// <summary>
/// Holds the drop shadow properties of a map object (MapObject, MapObjectUpgrade)
/// </summary>
public class MapDropShadowProperties
{
    bool _dropShadowsEnabled;
    /// <summary>
    /// These field defaults only apply to paths that skip the constructor; the constructor sets
    /// strength to 0.36 instead of 0.5 and turns on hemisphere following.
    /// </summary>
    int _dropShadowDirection = 215;
    float _dropShadowSize = 1.05f;
    float _dropShadowDistance = 0.075f;
    float _dropShadowStrength = 0.5f;
    bool _dropShadowFollowsSun = true;
    bool _dropShadowFollowsSunNorthernHemisphere;

    /// <summary>
    /// Initialize the values needed to something noraml
    /// </summary>
    public MapDropShadowProperties()
    {
        _dropShadowsEnabled = true;
        _dropShadowDirection = 215;
        _dropShadowSize = 1.05f;
        _dropShadowDistance = 0.075f;
        _dropShadowStrength = 0.36f;
        _dropShadowFollowsSun = true;
        _dropShadowFollowsSunNorthernHemisphere = true;
    }

    /// <summary>
    /// Set if drop shadows should be enabled
    /// </summary>
    public void SetDropShadowEnabled(bool val)
    {
        _dropShadowsEnabled = val;
    }

    /// <summary>
    /// Returns if drop shadows are enabled
    /// </summary>
    public bool DropShadowsEnabled => _dropShadowsEnabled;

    /// <summary>
    /// Set the direction of the drop shadow relative to the current sun direction
    /// </summary>
    public void SetDropShadowDirection(int dir)
    {
        _dropShadowDirection = dir;
    }

    /// <summary>
    /// Set the size of the drop shadow relative to the parent object
    /// </summary>
    public void SetDropShadowSize(float size)
    {
        _dropShadowSize = size;
    }

    /// <summary>
    /// Set the distance of the drop shadow from the parent object
    /// </summary>
    public void SetDropShadowDistance(float distance)
    {
        _dropShadowDistance = distance;
    }

    /// <summary>
    /// Returns the direction of the drop shadow relative to the current sun direction
    /// </summary>
    public int DropShadowDirectionValue => _dropShadowDirection;

    /// <summary>
    /// Returns the distance of the drop shadow from the parent object
    /// </summary>
    public float DropShadowDistance => _dropShadowDistance;

    /// <summary>
    /// Returns the size of the drop shadow relative to the parent object
    /// </summary>
    public float DropShadowSize => _dropShadowSize;

    /// <summary>
    /// Set the opacity of the drop shadow
    /// </summary>
    public void SetDropShadowStrength(float val)
    {
        _dropShadowStrength = val;
    }

    /// <summary>
    /// Returns the opacity of the drop shadow
    /// </summary>
    public float DropShadowStrength => _dropShadowStrength;

    /// <summary>
    /// Set if the drop shadow should follow the sun in terms of direction
    /// </summary>
    public void SetDropShadowFollowsSun(bool val)
    {
        _dropShadowFollowsSun = val;
    }

    /// <summary>
    /// Returns if the drop shadow should follow the sun in terms of direction
    /// </summary>
    public bool DropShadowFollowsSun => _dropShadowFollowsSun;

    /// <summary>
    /// Set if the drop shadow should follow the hemisphere bias of the current sun
    /// </summary>
    public void SetDropShadowFollowsSunNorthernHemisphere(bool val)
    {
        _dropShadowFollowsSunNorthernHemisphere = val;
    }

    /// <summary>
    /// Returns if the drop shadow should follow the hemisphere bias of the current sun
    /// </summary>
    public bool DropShadowFollowsSunNorthernHemisphere => _dropShadowFollowsSunNorthernHemisphere;


    /// <summary>
    /// Runs before deserialized data is written, so an older save lacking the enabled flag loads
    /// with shadows on instead of the bool default of false.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    void SetDefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        _dropShadowsEnabled = true;
    }
}
