using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Crosstales.FB;
using ICSharpCode.SharpZipLib.Zip;
using Tests.Arken.Launcher;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>Packs handled from the Launcher.</summary>
    public class LibraryPackTests
    {
        // library-23
        [Fact]
        public void AnImportedArkenpackPutsItsContentUnderMyAssets()
        {
            using (var run = new LauncherRun(online: false))
            {
                string pack = Path.Combine(run.Folder, "Goblins.arkenpack");
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(pack)))
                {
                    zip.PutNextEntry(new ZipEntry("Encyclopedia/Notes/Goblin.rwmeta"));
                    new BinaryFormatter().Serialize(zip, new ArkenNoteUpgradeMeta("Goblin"));
                    zip.PutNextEntry(new ZipEntry("Encyclopedia/Notes/Goblin.rwnote"));
                    zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
                ImportCustomPackButton button = new GameObject("ImportPack").AddComponent<ImportCustomPackButton>();

                FileBrowser.QueueResult(pack);
                button.SelectFile();

                string notes = InstallLocationManager.QuavobexDataPath + "MyAssets/Encyclopedia/Notes/";
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>() != null));
                Assert.Equal("Goblin", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(notes + "Goblin.rwmeta")).Name);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(notes + "Goblin.rwnote"));
            }
        }
    }
}
