/*
 * Tests the Launcher's installation settings that change the files on disk. In one test, the
 * library is moved to a folder picked through a queued file browser result. In the other, the
 * toggles write config keys, and two delete buttons each act only after a yes/no prompt is
 * confirmed. Both tests pump frames with RunUntil until the prompt or the file change appears,
 * because the moves and deletes finish over several frames.
 */
using System.IO;
using Crosstales.FB;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class DataFolderTests
    {
        [Fact] // A new data folder picked and the library moved into it
        public void MovedLibraryIsInTheNewFolder()
        {
            using (var run = new LauncherRun(online: false))
            {
                string old = InstallLocationManager.QuavobexDataPath;
                // Puts one known file in the current library so that its arrival in the new folder
                // can be checked after the move.
                Directory.CreateDirectory(Path.Combine(old, "MyAssets"));
                File.WriteAllText(Path.Combine(old, "MyAssets", "map.rwmeta"), "map");
                string moved = Path.Combine(run.Folder, "NewData");
                InstallationSettingsPanel panel = run.Get<InstallationSettingsPanel>();
                run.OpenPage("t1Settings", "t2SettingsInstallation");

                // The file browser is not opened; the next folder pick returns this path instead.
                FileBrowser.QueueResult(moved);
                run.Click("MoveLibrary");
                // Moving asks for confirmation first; Answer replies yes, and the alert shown
                // afterwards marks the end of the move.
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<YesNoPrompt>() != null));
                LauncherRun.Answer();
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>() != null));
                // The stored data path and the panel's label both end with a forward slash, even
                // though Path.Combine returned the path without one.
                Assert.Equal(moved + "/", InstallLocationManager.QuavobexDataPath);
                Assert.Equal("map", File.ReadAllText(Path.Combine(moved, "MyAssets", "map.rwmeta")));
                Assert.Equal(moved + "/", panel.contentLibraryText.text);
            }
        }

        [Fact] // The installation settings' toggles set the config keys; Belveto deleted and the data folder cleared, each once confirmed
        public void InstallationSettingsSetConfigAndDelete()
        {
            using (var run = new LauncherRun(online: false))
            {
                // PackPath and the data path end with a separator, so the plain string
                // concatenations below form paths inside those folders.
                string data = InstallLocationManager.QuavobexDataPath, belveto = InstallLocationManager.PackPath("Belveto");
                Directory.CreateDirectory(belveto);
                File.WriteAllText(belveto + "Belveto.rwmeta", "");
                File.WriteAllText(data + "notes.txt", "");
                InstallationSettingsPanel panel = run.Get<InstallationSettingsPanel>();
                run.OpenPage("t1Settings", "t2SettingsInstallation");

                Assert.True(panel.autoInstallToolkit.isOn);
                Click(panel.autoInstallToolkit.gameObject);
                // The default given as the second argument (true) would be returned if the key
                // were missing, so reading false proves that the click wrote the key.
                Assert.False(ConfigFileManager.GetVariable("AutoInstallToolkit", true));
                // Only the toolkit toggle was clicked; the Belveto key reads true even though its
                // default here is false.
                Assert.True(ConfigFileManager.GetVariable("AutoInstallBelveto", false));

                Click(panel.transform.Find("DeleteBelveto").gameObject);
                Confirm(run);
                Assert.True(run.RunUntil(() => !Directory.Exists(belveto)));
                Click(panel.transform.Find("DeleteQuavobexDataFolder").gameObject);
                Confirm(run);
                // Clearing the data folder is seen through the removal of the file written above.
                Assert.True(run.RunUntil(() => !File.Exists(data + "notes.txt")));
                // Only the contents are removed; the data folder itself stays in place.
                Assert.True(Directory.Exists(data));
            }
        }

        /// <summary>Answers the open yes/no prompt "yes" and runs until it has closed.</summary>
        static void Confirm(LauncherRun run)
        {
            // The prompt is captured before answering, so the wait below can watch that particular
            // instance.
            YesNoPrompt prompt = Object.FindObjectOfType<YesNoPrompt>();
            LauncherRun.Answer();
            // A destroyed Unity object compares equal to null, so this waits until the prompt has
            // been destroyed.
            run.RunUntil(() => prompt == null);
        }

        /// <summary>
        /// Sends a left click through the event system to the object's click handler, the same path
        /// a real mouse click takes.
        /// </summary>
        static void Click(GameObject g)
        {
            ExecuteEvents.Execute(g, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
        }
    }
}
