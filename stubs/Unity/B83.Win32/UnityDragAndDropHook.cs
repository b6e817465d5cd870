// Stand-in for the B83.Win32 drag-and-drop hook: files dropped on the window, here queued by a test or run.
using System.Collections.Generic;

namespace B83.Win32
{
    public struct POINT
    {
        public int x;
        public int y;

        public POINT(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public delegate void DroppedFilesEvent(List<string> aPathNames, POINT aDropPoint);

    /// <summary>
    /// No window hook exists. Drops queued with QueueDrop reach OnDroppedFiles at once while the
    /// hook is installed, otherwise when it is next installed.
    /// </summary>
    public static class UnityDragAndDropHook
    {
        public static event DroppedFilesEvent OnDroppedFiles;

        static bool installed;
        static readonly Queue<KeyValuePair<List<string>, POINT>> drops = new Queue<KeyValuePair<List<string>, POINT>>();

        public static void InstallHook()
        {
            installed = true;
            Deliver();
        }

        public static void UninstallHook()
        {
            installed = false;
        }

        /// <summary>Stand-in only: files dropped at a window point.</summary>
        public static void QueueDrop(List<string> paths, POINT position)
        {
            drops.Enqueue(new KeyValuePair<List<string>, POINT>(new List<string>(paths), position));
            Deliver();
        }

        static void Deliver()
        {
            while (installed && drops.Count > 0)
            {
                KeyValuePair<List<string>, POINT> drop = drops.Dequeue();
                DroppedFilesEvent handler = OnDroppedFiles;
                if (handler != null)
                {
                    handler(drop.Key, drop.Value);
                }
            }
        }
    }
}
