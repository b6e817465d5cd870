// Stand-in for the SimpleFileBrowser asset: its load dialog, answered as the Crosstales.FB stand-in's dialogs are (the next queued paths, else cancelled).
namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        /// <summary>No dialog is shown: the next queued paths go to onSuccess; with none queued, onCancel runs.</summary>
        public static void ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel)
        {
            Crosstales.FB.FileBrowser.Instance.OpenFilesAsync(paths =>
            {
                if (paths != null && paths.Length > 0) onSuccess(paths);
                else if (onCancel != null) onCancel();
            }, "Load", null, null, false, new string[0]);
        }
    }
}
