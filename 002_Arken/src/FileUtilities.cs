using System.IO;
using UnityEngine;

public class FileUtilities
{
    public static void RecursiveDelete(string path, bool removeFolder)
    {
        //Delete all subdirectories except the protected ones
        foreach (string dirPath in Directory.GetDirectories(path))
        {
            string directoryName = new DirectoryInfo(dirPath).Name;
            // Substring match: any folder whose name contains Maps, SoundscapePresets or BACKUP is
            // kept whole, at any depth.
            if (!directoryName.Contains("Maps") && !directoryName.Contains("SoundscapePresets") && !directoryName.Contains("BACKUP"))
            {
                RecursiveDelete(dirPath, true);
            }
        }

        //Delete all the files
        foreach (string filePath in Directory.GetFiles(path))
        {
            FileInfo file = new FileInfo(filePath);

            // Attributes are reset first because File.Delete fails on read-only files.
            file.Attributes = FileAttributes.Normal;
            File.Delete(filePath);            
        }

        //Delete the top
        if (removeFolder)
        {
            // A non-recursive delete needs the folder empty, so a folder still holding a kept subfolder stays.
            if (Directory.GetFileSystemEntries(path).Length == 0)
                Directory.Delete(path);
        }
    }
}
