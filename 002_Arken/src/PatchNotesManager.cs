/*
 * Downloads release notes and indexes them by software name. Start creates an empty index and runs
 * a coroutine that fetches a list of "name|address" lines into software. It then downloads each
 * address in turn and splits the text into version notes under that name. OnPatchNotesLoaded fires
 * after the loop. Until loading finishes, the lookups return an empty list or null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PatchNotesManager : MonoBehaviour {
    /// <summary>
    /// A fixed pair of version label and note body.
    /// </summary>
    public class PatchNote {

        string _version;
        string _text;

        public PatchNote(string version, string text) {
            _version = version;
            _text = text;
        }

        public string Version { get { return _version; } }
        public string Text { get { return _text; }}
    }

    Dictionary<string, List<PatchNote>> patchNotes;

    public Dictionary<string, string> software = new Dictionary<string, string>();

    public event VoidEvent OnPatchNotesLoaded;

    void Start() {
        patchNotes = new Dictionary<string, List<PatchNote>>();
        
        StartCoroutine(GetPatchNotes());
    }

    /// <summary>
    /// Returns the stored list itself, so changing it alters the index. An unknown name gets a
    /// fresh empty list.
    /// </summary>
    public List<PatchNote> VersionsForSoftware(string software) {
        if (patchNotes.ContainsKey(software)) {
            return patchNotes[software];
        } else {
            return new List<PatchNote>();
        }
    }

    public PatchNote GetPatchForVersion(string software, string version) {
        if (!patchNotes.ContainsKey(software)) {
            return null;
        } else {
            foreach (var patchNote in patchNotes[software]) {
                if (patchNote.Version == version) {
                    return patchNote;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Notes are separated by runs of eight dashes; empty pieces are dropped and each piece is
    /// trimmed before parsing.
    /// </summary>
    void ParsePatchNotes(string software, string entirePatchNote) {
        string[] separator = new[] { "--------" };

        var patches = entirePatchNote.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (var patch in patches) {
            ParsePatch(software, patch.Trim());
        }
    }

    /// <summary>
    /// The first line is the version and the rest is the text. "1.2\nFixed X" gives version "1.2"
    /// and text "Fixed X"; a note with no newline becomes all version with empty text.
    /// </summary>
    void ParsePatch(string software, string note) {
        var firstIndexOfNewLine = note.IndexOf('\n');
        if (firstIndexOfNewLine < 0) {
            firstIndexOfNewLine = note.Length;
        }

        string version = note.Substring(0, firstIndexOfNewLine).Trim();
        string text = note.Substring(firstIndexOfNewLine, note.Length - firstIndexOfNewLine).Trim();

        PatchNote p = new PatchNote(version, text);

        if (!patchNotes.ContainsKey(software)) {
            patchNotes.Add(software, new List<PatchNote>());
        }

        patchNotes[software].Add(p);
    }

    IEnumerator GetPatchNotes() {
        Debug.Log("Getting patch notes");

        UnityWebRequest patchNoteLocations = new UnityWebRequest("https://quavobex.example/wp-content/plugins/Quavobex/GetPatchNoteLocations.php");
        patchNoteLocations.certificateHandler = new DownloaderNew.CCH();
        patchNoteLocations.downloadHandler = new DownloadHandlerBuffer();
        patchNoteLocations.SendWebRequest();

        while (!patchNoteLocations.isDone) {
            yield return null;
        }

        // If the list request fails, nothing is stored and OnPatchNotesLoaded is not raised.
        if (!string.IsNullOrEmpty(patchNoteLocations.error)) {
        } else {
            software = new Dictionary<string, string>();

            var lines = patchNoteLocations.downloadHandler.text.Split('\n');

            foreach (var line in lines) {
                var address = line.Split('|');

                // Lines with fewer than two fields are skipped and extra fields are ignored. A
                // repeated name makes Add throw, which ends the coroutine.
                if (address.Length < 2) {
                    continue;
                }

                software.Add(address[0], address[1]);
            }

            // Each download is awaited frame by frame before the next one starts. A failed
            // download is skipped and its software has no notes.
            foreach (var s in software.Keys) {
                UnityWebRequest patchNotes = new UnityWebRequest(software[s]);
                patchNotes.downloadHandler = new DownloadHandlerBuffer();
                patchNotes.certificateHandler = new DownloaderNew.CCH();
                patchNotes.SendWebRequest();
        
                while (!patchNotes.isDone) {
                    yield return null;
                }
        
                if (string.IsNullOrEmpty(patchNotes.error)) {
                    ParsePatchNotes(s, patchNotes.downloadHandler.text);
                    patchNotes.downloadHandler.Dispose();
                }
            }
                
            Debug.Log($"Got patch notes");
            // Raised after every address has been tried, whether or not each one succeeded.
            OnPatchNotesLoaded?.Invoke();
        }
    }
}
