using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class UninstallTests
    {
        [Fact] // Uninstall asks first; confirmed, the install folder's files and its stored path are gone
        public void ConfirmedUninstallDeletesTheInstallAndItsPath()
        {
            using (var run = new LauncherRun(online: false))
            {
                string install = InstallLocationManager.SoftwarePath("MastersToolkit");
                Directory.CreateDirectory(install);
                File.WriteAllText(Path.Combine(install, "MastersToolkit.exe"), "");
                PlayerPrefs.SetString("MastersToolkitPath", install);

                // Its gear on the Toolkit screen, which hides itself unless the Toolkit is licensed or on trial (never here).
                run.Get<ToolkitSettings>().Uninstall();
                EngineHost.RunFrame();
                LauncherRun.Answer();
                EngineHost.RunFrames(2);
                Assert.False(File.Exists(Path.Combine(install, "MastersToolkit.exe")));
                Assert.False(PlayerPrefs.HasKey("MastersToolkitPath"));
                Assert.NotNull(Object.FindObjectOfType<AlertPrompt>());
            }
        }
    }
}
