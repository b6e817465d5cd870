using UnityEngine;

/// <summary>
/// Runs once on Start: every .rwmix under MyAssets becomes a .rwamb of the same name holding all
/// tracks of its sub-presets, then the mix is deleted.
/// </summary>
public class ConvertMixToAmbiencePreset : MonoBehaviour
{
    private void Start()
    {
        ProcessMixes(FilePathLocation.dataPath + "MyAssets/");
    }

    private void ProcessMixes(string folder)
    {
        foreach (string filePath in FilesManager.FilesInAllSubDirectories(folder, "*.rwmix"))
        {
            ConvertMix(new ContentItem(filePath, FilesManager.LoadFile(filePath)));
        }
    }

    private void ConvertMix(ContentItem m)
    {
        AmbienceMix mix = m.As<AmbienceMix>();
        AmbiencePreset ambi = new AmbiencePreset(mix.Name);
        foreach (AmbienceMix.AmbienceMixPreset sPre in mix.AllAmbience)
        {
            var aPre = FilesManager.LoadFileRelativePath(sPre.RelativePath) as AmbiencePreset;
            if (aPre == null)
            {
                return;
            }
            foreach (ContentItem ci in aPre.AllTracks)
            {
                ambi.AddTrack(ci);
            }
        }
        // Saved before the mix is deleted, so a failed save leaves the mix in place. Only the mix
        // goes: deleting it with its pair files would take the new preset beside it too.
        FilesManager.SaveFile(ambi, Utilities.ReplaceExtension(m.FullFilePath, ".rwamb"));
        FilesManager.DeleteFileNotPair(m.FullFilePath, false);
    }
}
