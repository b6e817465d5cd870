using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class ImportPackTests
    {
        [Fact] // launcher-46: an .arkenpack file imported is unzipped through the data folder's Temp into its MyAssets
        public void ImportedPackLandsInMyAssets()
        {
            using (var run = new LauncherRun(online: false))
            {
                string content = Path.Combine(run.Folder, "CastleContent");
                Directory.CreateDirectory(Path.Combine(content, "Maps"));
                File.WriteAllText(Path.Combine(content, "Maps", "castle.rwmap"), "castle");
                string pack = Path.Combine(run.Folder, "Castle.arkenpack");
                new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(pack, content, true, null);

                run.Get<global::Launcher>().ImportPack(pack);
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>() != null));
                Assert.Equal("Packs imported successfully!", Object.FindObjectOfType<AlertPrompt>().promptText.Text);
                Assert.Equal("castle", File.ReadAllText(Path.Combine(InstallLocationManager.QuavobexDataPath, "MyAssets", "Maps", "castle.rwmap")));
                Assert.False(Directory.Exists(Path.Combine(InstallLocationManager.QuavobexDataPath, "Temp", "Castle")));
            }
        }
    }
}
