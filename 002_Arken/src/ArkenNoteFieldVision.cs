/*
 * Holds one note field's vision settings: distance, field of view, direction, heading colour, and
 * flags for activation, dark vision, night vision and working while hidden. Every setter except
 * SetHeadingColor raises OnVisionStatusChanged after storing its value. Dark vision and night
 * vision exclude each other, because switching one on clears the other. The class is serializable
 * but the event is not, and an OnDeserializing hook presets FOV and direction so that streams
 * without those fields still load with 360 and 0.
 */
using UnityEngine;
using System.Runtime.Serialization;

[System.Serializable]
public class ArkenNoteFieldVision : ArkenNoteField {
    private float _visionDistance;
    private int _visionFOV;
    private bool _visionActivated;
    /// <summary>
    /// May be null; HeadingColor then falls back to the default heading colour instead of
    /// dereferencing it.
    /// </summary>
    private SVector3 _headingColour = null;
    private bool _darkVisionEffect;
    private bool _nightVisionEffect;
    private int _direction;
    private bool _visionWorksWhileHidden;
    
    [field: System.NonSerialized]
    public event VoidEvent OnVisionStatusChanged;
    
    /// <summary>
    /// Defaults are an empty name, distance 5, a full 360 field of view, vision on, the default
    /// heading colour and direction 0; dark vision, night vision and working while hidden all start
    /// false.
    /// </summary>
    public ArkenNoteFieldVision() : base("") {
        _visionDistance = 5f;
        _visionFOV = 360;
        _visionActivated = true;
        _headingColour = SVector3.FromColor(NoteDefaultValues._visionFieldHeadingDefaultColor);
        _direction = 0;
        _visionWorksWhileHidden = false;
    }

    /// <summary>
    /// Copies every setting, but the heading colour SVector3 reference is assigned, so both
    /// instances share that object. Event subscribers are not carried over.
    /// </summary>
    public ArkenNoteFieldVision(ArkenNoteFieldVision other) : base(other.Name) {
        _visionDistance = other._visionDistance;
        _visionFOV = other._visionFOV;
        _visionActivated = other._visionActivated;
        _headingColour = other._headingColour;
        _darkVisionEffect = other._darkVisionEffect;
        _nightVisionEffect = other._nightVisionEffect;
        _direction = other._direction;
        _visionWorksWhileHidden = other._visionWorksWhileHidden;
    }

    public bool VisionActivated {
        get { return _visionActivated; }
    }

    public void SetVisionActivated(bool activated) {
        _visionActivated = activated;

        if(OnVisionStatusChanged != null) {
            OnVisionStatusChanged();
        }
    }

    public bool VisionWorksWhileHidden {
        get { return _visionWorksWhileHidden; }
    }

    public void SetVisionWorksWhileHidden(bool activated) {
        _visionWorksWhileHidden = activated;

        if (OnVisionStatusChanged != null) {
            OnVisionStatusChanged();
        }
    }

    public bool DarkVision {
        get { return _darkVisionEffect; }
    }

    /// <summary>
    /// Turning dark vision on clears night vision, while turning it off leaves night vision
    /// unchanged; SetNightVision mirrors this.
    /// </summary>
    public void SetDarkVision(bool activated) {
        _darkVisionEffect = activated;

        if(activated) {
            _nightVisionEffect = false;
        }

        if (OnVisionStatusChanged != null) {
            OnVisionStatusChanged();
        }
    }

    public bool NightVision {
        get { return _nightVisionEffect; }
    }

    public void SetNightVision(bool activated) {
        _nightVisionEffect = activated;

        if (activated) {
            _darkVisionEffect = false;
        }

        if (OnVisionStatusChanged != null) {
            OnVisionStatusChanged();
        }
    }

    public float VisionDistance {
        get { return _visionDistance; }
    }

    /// <summary>
    /// Scales the stored distance by 2.56, so the default 5 gives 12.8.
    /// </summary>
    public float VisionDistanceSquares {
        get { return _visionDistance * 2.56f; }
    }

    public void SetVisionDistance(float distance) {
        _visionDistance = distance;

        if(OnVisionStatusChanged != null) {
            OnVisionStatusChanged();
        }
    }

    public int VisionFOV {
        get { return _visionFOV; }
    }

    public void SetVisionFOV(int value) {
        _visionFOV = value;

        if (OnVisionStatusChanged != null) {
            OnVisionStatusChanged();
        }
    }

    public int VisionDirection {
        get { return _direction; }
    }

    public void SetVisionDirection(int value) {
        _direction = value;

        if (OnVisionStatusChanged != null) {
            OnVisionStatusChanged();
        }
    }

    public Color HeadingColor {
        get { 
            if(_headingColour == null) {
                return NoteDefaultValues._visionFieldHeadingDefaultColor;
            }

            return _headingColour.ToColor; 
        }
    }

    /// <summary>
    /// Unlike the other setters, this one raises no OnVisionStatusChanged.
    /// </summary>
    public void SetHeadingColor(Color c) {
        _headingColour = SVector3.FromColor(c);
    }

    /// <summary>
    /// Runs before any fields are read from the stream, so stored values overwrite these presets
    /// and only data without them keeps 360 and 0.
    /// </summary>
    [OnDeserializing]
    private void FixLegacy(StreamingContext context) {
        _visionFOV = 360;
        _direction = 0;
    }
}
