using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Writes zip archives (.arkenpack) from lists of files grouped by the folder they go in.
/// </summary>
public static class ZipUtil
{
    /// <summary>
    /// Creates (or replaces) zipFile. Each key is a folder inside the archive, each value the files
    /// to place in it under their own names; null entries, missing files and repeated entries are
    /// skipped.
    /// </summary>
    public static void Zip(string zipFile, Dictionary<string, List<string>> filesByFolder)
    {
        using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFile)))
        {
            HashSet<string> written = new HashSet<string>();
            foreach (KeyValuePair<string, List<string>> folder in filesByFolder)
            {
                string dir = folder.Key.Replace('\\', '/').Trim('/');
                foreach (string file in folder.Value)
                {
                    if (string.IsNullOrEmpty(file) || !File.Exists(file))
                        continue;
                    string entryName = (dir.Length > 0 ? dir + "/" : "") + Path.GetFileName(file);
                    if (!written.Add(entryName))
                        continue;
                    zip.PutNextEntry(new ZipEntry(entryName) { DateTime = File.GetLastWriteTime(file) });
                    using (FileStream source = File.OpenRead(file))
                    {
                        source.CopyTo(zip);
                    }
                    zip.CloseEntry();
                }
            }
        }
    }
}
