// Stand-in for the MHLab PATCH asset's FileManager: deleting a folder with everything in it.
using System.IO;

namespace MHLab.PATCH
{
    public static class FileManager
    {
        /// <summary>
        /// Deletes the folder and its contents, read-only files included; a missing folder is left
        /// alone.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(f, FileAttributes.Normal);
            }
            Directory.Delete(path, true);
        }
    }
}
