/*
 * Repair queues this panel's software identifier with UpdateManager; CreateBackups renames each
 * immediate subfolder of a path by appending _BACKUP.
 */
using UnityEngine;
using System.IO;

public class OptionsPanel : MonoBehaviour
{
    public string software;
    public string softwareNiceName;

    void Start(){
        
    }

    public void Repair(){
        UpdateManager.AddSoftware(software);
    }

    void CreateBackups(string path){
        var dirs = System.IO.Directory.GetDirectories(path);

        foreach(var dir in dirs){
            System.IO.Directory.Move(dir, dir + "_BACKUP");
        }
    }
}
