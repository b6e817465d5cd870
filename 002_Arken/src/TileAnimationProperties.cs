/*
 * Holds a tile's animation playback settings as public fields that callers read and write
 * directly, plus one event that tells listeners about changes.
 */
using System;

[Serializable]
public class TileAnimationProperties
{
    // Booleans
    public bool _playing = true;
    public bool _triggered = false;
    public bool _destroyAfterOnePlay = false;
    public bool _delay = false;
    public bool _deactivateOnDelay = false;
    /// <summary>
    /// Pause state is not saved with the tile, though CopyAnimationProperties copies it between
    /// live instances.
    /// </summary>
    [NonSerialized] public bool _paused;

    // Integers
    public int _currentFrame = 0;
    public int _ghostTileFrame = 0;

    // Floats
    public float _framesPerSecond = 30.0f;

    public float _noOfFrames = 0.0f;
    public float _startFrame = 0.0f;
    public float _endFrame = 0.0f;

    public float _delayTime = 0.0f;
    public float _delayVariance = 0.0f;

    // Events
    [field: NonSerialized] public event VoidEvent OnAnimationValuesUpdated;

    public TileAnimationProperties() { }

    /// <summary>
    /// The end frame starts at the frame count, so the range begins as 0 to noOfFrames, for example
    /// 0 to 24 for 24 frames.
    /// </summary>
    public TileAnimationProperties(float noOfFrames)
    {
        _noOfFrames = noOfFrames;
        _endFrame = noOfFrames;
    }

    public void CopyAnimationProperties(TileAnimationProperties other)
    {
        _playing = other._playing;
        _currentFrame = other._currentFrame;
        _framesPerSecond = other._framesPerSecond;
        _noOfFrames = other._noOfFrames;
        _triggered = other._triggered;
        _startFrame = other._startFrame;
        _endFrame = other._endFrame;
        _destroyAfterOnePlay = other._destroyAfterOnePlay;
        _delay = other._delay;
        _delayTime = other._delayTime;
        _delayVariance = other._delayVariance;
        _deactivateOnDelay = other._deactivateOnDelay;
        _ghostTileFrame = other._ghostTileFrame;
        _paused = other._paused;
    }

    /// <summary>
    /// Writing the fields raises nothing; this is the only way the update event fires.
    /// </summary>
    public void TriggerUpdate()
    {
        if (OnAnimationValuesUpdated != null)
            OnAnimationValuesUpdated();
    }
}
