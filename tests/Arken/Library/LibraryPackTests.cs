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

        // library-24: the installed custom packs as the Launcher's pack store lists them
        [Fact]
        public void InstalledCustomPacksAreListedAsCommunityPacksAndBrokenOnesNamed()
        {
            using (var run = new LauncherRun(online: false))
            {
                foreach (var pack in new[] { new ArkenPackMeta("Forest", "Ann"), new ArkenPackMeta("Castle", "Quavobex") })
                {
                    DrasavoImage image = new DrasavoImage();
                    image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
                    pack.SetImage(image);
                    pack.SetOfficial(pack.Creator == "Quavobex");
                    Directory.CreateDirectory(InstallLocationManager.PacksBasePath + pack.Creator + pack.Name);
                    using (FileStream f = File.Create(InstallLocationManager.PacksBasePath + pack.Creator + pack.Name + "/" + pack.Name + ".rwmeta"))
                        new BinaryFormatter().Serialize(f, pack);
                }
                Directory.CreateDirectory(InstallLocationManager.PacksBasePath + "BobBroken");
                File.WriteAllText(InstallLocationManager.PacksBasePath + "BobBroken/Broken.rwmeta", "not a pack");
                PackInfo[] listed = null;
                PackInfoArrayEvent onListed = packs => listed = packs;
                PackInfoManager.OnCustomPackInfoReturned += onListed;
                try
                {
                    PackInfoManager.instance.GetAllCustomPacks();
                }
                finally
                {
                    PackInfoManager.OnCustomPackInfoReturned -= onListed;
                }

                Assert.Equal(new[] { "Ann/Forest" }, System.Linq.Enumerable.Select(listed, p => p.Creator + "/" + p.Name));
                Assert.True(listed[0].Custom);
                Assert.Contains("BobBroken", Object.FindObjectOfType<AlertPrompt>().promptText.Text);
            }
        }
    }
}
