/*
 * Starts an external program from a file path and stops a running program by name. Launch failures
 * are written to the Unity log and shown to the user in an alert prompt naming the software.
 */
using System.Diagnostics;
public class LaunchSoftware {
	/// <summary>
	/// The constructor only calls Launch; the instance keeps no state of its own.
	/// </summary>
	public LaunchSoftware(string software, string path) {
		Launch(software, path);
	}
	
	public static void Launch(string software, string path){
		EnsureExecutePrivileges(software,path);
		Process p = new Process();
		try {
			p.StartInfo.FileName = path;
			// Turning shell execution off makes the process start directly from the executable at
			// the given path.
			p.StartInfo.UseShellExecute = false;
			p.Start();

			UnityEngine.Debug.Log("Process Started: "+p.StartInfo.FileName);			
		}
	catch(System.Exception e) {
		UnityEngine.Debug.Log("Error trying to start webserver!");
		UnityEngine.Debug.Log(e.Message);
		UnityEngine.Debug.Log(e.StackTrace);
		PromptManager.AlertPrompt("Count not start the software: "+software);
	}
	}

	private static void EnsureExecutePrivileges(string appName, string path){
	}

    public static void CloseSoftware(string software) {
        Process[] processes = Process.GetProcessesByName(software);
        if (processes.Length == 0) {
            // Software isn't running, so return
            return;
        }
        // Only the first process returned for that name is killed; any other processes with the
        // same name keep running.
        processes[0].Kill();
    }
	
}
