/*
 * On start, deletes every .txt file in the persistent data folder unless its lowercased path
 * contains output_log.
 */
using System.IO;
using UnityEngine;

public class ClearOldLogs : MonoBehaviour
{
    private void Start() {
        foreach(string logFile in Directory.GetFiles(Application.persistentDataPath, "*.txt")) {
            if(!logFile.ToLower().Contains("output_log")) {
                File.Delete(logFile);
            }
        }
    }
}
