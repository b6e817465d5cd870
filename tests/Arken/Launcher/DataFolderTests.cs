using System.IO;
using Crosstales.FB;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class DataFolderTests
    {
        [Fact] // launcher-17: a new data folder picked and the library moved into it
        public void MovedLibraryIsInTheNewFolder()
        {
            using (var run = new LauncherRun(online: false))
            {
                string old = InstallLocationManager.QuavobexDataPath;
                Directory.CreateDirectory(Path.Combine(old, "MyAssets"));
                File.WriteAllText(Path.Combine(old, "MyAssets", "map.rwmeta"), "map");
                string moved = Path.Combine(run.Folder, "NewData");
                InstallationSettingsPanel panel = run.Get<InstallationSettingsPanel>();
                panel.gameObject.SetActive(true);

                FileBrowser.QueueResult(moved);
                panel.MoveLibrary();
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<YesNoPrompt>() != null));
                Object.FindObjectOfType<YesNoPrompt>().AnswerPrompt(true);
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>() != null));
                Assert.Equal(moved + "/", InstallLocationManager.QuavobexDataPath);
                Assert.Equal("map", File.ReadAllText(Path.Combine(moved, "MyAssets", "map.rwmeta")));
                Assert.Equal(moved + "/", panel.contentLibraryText.text);
            }
        }
    }
}
