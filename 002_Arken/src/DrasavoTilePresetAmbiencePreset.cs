/*
 * Describes the ambience settings a tile preset adds to its content link: locational sound, radius
 * and falloff radius, volume, playback while hidden, and an active-time window from 0 to 1. The
 * settings are read-only properties over serialized fields, equality uses only inherited fields,
 * and a deserializing hook restores the active-time defaults.
 */
using System;

[Serializable]
public class DrasavoTilePresetAmbiencePreset : DrasavoTilePresetContentLink
{
    private bool _locational = true;
    private float _radius = 12.8f;
    private float _falloffRadius = 25.6f;
    private float _volume = 1f;
    private bool _playWhenHidden = true;
    private float _activeTimeMin = 0;
    private float _activeTimeMax = 1;

    public DrasavoTilePresetAmbiencePreset(ContentItem content): base(content)
    {
        // The tint starts as the map's default icon colour stored under the "AmbiencePreset" key.
        _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["AmbiencePreset"]);
    }

    public bool Locational => _locational;

    public float Radius => _radius;

    public float FalloffRadius => _falloffRadius;

    public float Volume => _volume;

    public bool PlayWhileHidden => _playWhenHidden;

    public float ActiveTimeMin => _activeTimeMin;

    public float ActiveTimeMax => _activeTimeMax;

    public static bool operator ==(DrasavoTilePresetAmbiencePreset s1, DrasavoTilePresetAmbiencePreset s2)
    {
        if (s1 is null)
        {
            return s2 is null;
        }

        if (s2 is null)
        {
            return false;
        }

        // Only inherited fields are compared; radius, volume and the other ambience settings are
        // ignored, so presets that differ only there count as equal.
        return s1._name == s2._name
               && s1._tileName == s2._tileName
               && s1._tilePack == s2._tilePack
               && s1._tileCreator == s2._tileCreator
               && s1._tileType == s2._tileType
               && s1._category == s2._category
               && s1._sortingOrder == s2._sortingOrder
               && s1._position == s2._position;
    }

    public static bool operator !=(DrasavoTilePresetAmbiencePreset s1, DrasavoTilePresetAmbiencePreset s2)
    {
        return (s1 == s2) == false;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        // Accepts a plain DrasavoTilePresetBase as well as this exact type; any other subclass is
        // never equal.
        if (obj.GetType() != GetType() && obj.GetType() != typeof(DrasavoTilePresetBase))
        {
            return false;
        }

        if (obj.GetType() == typeof(DrasavoTilePresetBase))
        {
            // Casting both sides picks the base type's == operator, because operators bind by
            // static type.
            return ((DrasavoTilePresetBase)this) == ((DrasavoTilePresetBase)obj);
        }

        return this == (DrasavoTilePresetAmbiencePreset)obj;
    }

    [System.Runtime.Serialization.OnDeserializing]
    public void EnsureDefaultVariablesInherited(System.Runtime.Serialization.StreamingContext context)
    {
        // This runs before stored values are read, so data that lacks these fields keeps the
        // window at 0 to 1.
        _activeTimeMin = 0;
        _activeTimeMax = 1;
    }
}
