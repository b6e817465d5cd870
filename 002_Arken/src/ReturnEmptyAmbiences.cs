/*
 * Space starts a coroutine that loads every .rwamb ambience preset under a base path built from
 * fixed arguments. It logs the name and file of each preset whose track list is empty, and logs
 * once the scan is complete.
 */
using System.Collections;
using UnityEngine;

public class ReturnEmptyAmbiences : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            base.StartCoroutine(this.GetListOfEmptyAmbiences());
        }
    }

    private IEnumerator GetListOfEmptyAmbiences()
    {
        string basePathForType = FilesManager.GetBasePathForType("Belveto", "Quavobex", "ambience preset");
        foreach (string text in FilesManager.FilesInAllSubDirectories(basePathForType, "*.rwamb"))
        {
            AmbiencePreset ambiencePreset = FilesManager.LoadFile(text, false) as AmbiencePreset;
            if (ambiencePreset.AllTracks.Count == 0)
            {
                Debug.Log("Empty preset: " + ambiencePreset.Name + " -- " + text);
            }
            // One file per frame, so a large folder does not block a single frame.
            yield return null;
        }
        Debug.Log("Complete!");
        yield break;
    }
}
