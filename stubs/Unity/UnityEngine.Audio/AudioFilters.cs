// Stand-in for UnityEngine.AudioReverbFilter and AudioReverbPreset: the filter's parameters held as set; nothing is filtered.
namespace UnityEngine
{
    public enum AudioReverbPreset
    {
        Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, CarpetedHallway, Hallway,
        StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe, Underwater, Drugged, Dizzy, Psychotic, User
    }

    /// <summary>
    /// Holds the reverb parameters, starting from the values the project's own default preset
    /// (DrasavoReverbPreset) uses. Choosing a preset records it; the presets' parameter values are
    /// Unity's own data and are not reproduced here, so the parameters keep their values.
    /// </summary>
    public sealed class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
        public float dryLevel { get; set; }
        public float room { get; set; }
        public float roomHF { get; set; }
        public float roomLF { get; set; }
        public float decayTime { get; set; } = 3.53f;
        public float decayHFRatio { get; set; } = 0.907f;
        public float reflectionsLevel { get; set; } = -10000f;
        public float reflectionsDelay { get; set; }
        public float reverbLevel { get; set; }
        public float reverbDelay { get; set; } = 0.04f;
        public float hfReference { get; set; } = 5000f;
        public float lfReference { get; set; } = 347f;
        public float diffusion { get; set; } = 100f;
        public float density { get; set; } = 100f;
    }
}
