// Stand-in for Crosstales File Browser (Crosstales.FB): file and folder dialogs answered from a queue a test or run fills.
using System;
using System.Collections.Generic;

namespace Crosstales.FB
{
    /// <summary>
    /// A file type filter shown by a dialog: a name and its extensions.
    /// </summary>
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    /// <summary>
    /// No dialog is shown. Each dialog takes the next answer queued with QueueResult; with nothing
    /// queued it is cancelled: the async forms call back with null, SaveFile returns null. Callbacks
    /// run before the call returns.
    /// </summary>
    public class FileBrowser
    {
        static FileBrowser instance;
        static readonly Queue<string[]> results = new Queue<string[]>();

        public static FileBrowser Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FileBrowser();
                }
                return instance;
            }
        }

        /// <summary>
        /// Stand-in only: the paths the next dialog answers with.
        /// </summary>
        public static void QueueResult(params string[] paths)
        {
            lock (results)
            {
                results.Enqueue(paths ?? new string[0]);
            }
        }

        public bool AllowSyncCalls { get; set; }

        static string[] NextResult()
        {
            lock (results)
            {
                return results.Count > 0 ? results.Dequeue() : null;
            }
        }

        public void OpenFilesAsync(Action<string[]> cb, string title, string directory, string defaultName, bool multiselect, params ExtensionFilter[] extensions)
        {
            string[] paths = NextResult();
            if (paths != null && !multiselect && paths.Length > 1)
            {
                paths = new[] { paths[0] };
            }
            cb(paths);
        }

        public void OpenFilesAsync(Action<string[]> cb, string title, string directory, string defaultName, bool multiselect, params string[] extensions)
        {
            OpenFilesAsync(cb, title, directory, defaultName, multiselect, new ExtensionFilter[0]);
        }

        public void OpenFoldersAsync(Action<string[]> cb, string title, string directory, bool multiselect)
        {
            string[] paths = NextResult();
            if (paths != null && !multiselect && paths.Length > 1)
            {
                paths = new[] { paths[0] };
            }
            cb(paths);
        }

        public void OpenFoldersAsync(Action<string[]> cb, bool multiselect)
        {
            OpenFoldersAsync(cb, "", "", multiselect);
        }

        public string SaveFile(string defaultName, string extension)
        {
            string[] paths = NextResult();
            return paths != null && paths.Length > 0 ? paths[0] : null;
        }
    }
}
