/*
 * Holds frame-range and playback-rate fields for a tile effect, with an update event that is
 * raised only through TriggerUpdate, and lists the effect kinds.
 */
using System;

public class TileEffectProperties
{
    // Booleans
    public bool _triggered = false;

    [NonSerialized] public bool _paused;

    // Integers
    public int _currentFrame = 0;

    // Floats
    public float _framesPerSecond = 30.0f;

    public float _noOfFrames = 0.0f;
    public float _startFrame = 0.0f;
    public float _endFrame = 0.0f;

    // Events
    [field: NonSerialized] public event VoidEvent OnAnimationValuesUpdated;

    public TileEffectProperties() { }

    /// <summary>
    /// The end frame starts at the full count, giving a range of 0 to noOfFrames.
    /// </summary>
    public TileEffectProperties(float noOfFrames)
    {
        _noOfFrames = noOfFrames;
        _endFrame = noOfFrames;
    }

    public void TriggerUpdate()
    {
        if (OnAnimationValuesUpdated != null)
            OnAnimationValuesUpdated();
    }

    [FlagsAttribute]
    public enum Effects
    {
        Shake = 0,
        Rotate = 1,
        Scroll = 2,
        Float = 3
    }
}
