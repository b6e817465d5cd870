// Stand-in for the MHLab PATCH asset's ZIPCompressor: zip extraction through SharpZipLib.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace MHLab.PATCH.Compression.ZIP
{
    public static class ZIPCompressor
    {
        /// <summary>
        /// Raised with the zip file's path once ExtractZipFile has written all its entries.
        /// </summary>
        public static event Action<string> OnUnzipComple;

        /// <summary>
        /// Extracts every entry into destination, creating folders and overwriting files. An empty
        /// password means none. Entries that would land outside destination are refused.
        /// </summary>
        public static void ExtractZipFile(string file, string password, string destination)
        {
            Directory.CreateDirectory(destination);
            FastZip zip = new FastZip();
            zip.Password = string.IsNullOrEmpty(password) ? null : password;
            zip.CreateEmptyDirectories = true;
            zip.ExtractZip(file, destination, FastZip.Overwrite.Always, null, null, null, true);

            Action<string> handler = OnUnzipComple;
            if (handler != null)
            {
                handler(file);
            }
        }
    }
}
