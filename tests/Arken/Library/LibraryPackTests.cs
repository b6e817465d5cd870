using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Crosstales.FB;
using ICSharpCode.SharpZipLib.Zip;
using Tests.Arken.Launcher;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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
                FileBrowser.QueueResult(pack);
                ExecuteEvents.Execute(GameObject.Find("ImportCustomPack"), new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);

                string notes = InstallLocationManager.QuavobexDataPath + "MyAssets/Encyclopedia/Notes/";
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>() != null));
                Assert.Equal("Goblin", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(notes + "Goblin.rwmeta")).Name);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(notes + "Goblin.rwnote"));
            }
        }

        /// <summary>
        /// A tile of the Launcher's pack store for that pack, as the store's creator row makes it (the start builds no
        /// pack store; the object holding the Launcher carries the scene's "Launcher" tag the tile looks for).
        /// </summary>
        static PackUI PackTile(LauncherRun run, PackInfo info)
        {
            run.Get<global::Launcher>().gameObject.tag = "Launcher";
            var tile = new GameObject("Pack").AddComponent<PackUI>();
            tile.packName = new GameObject("Name").AddComponent<DrasavoText>();
            tile.packVersion = new GameObject("Version").AddComponent<DrasavoText>();
            tile.myPackArt = new GameObject("Art").AddComponent<RawImage>();
            tile.packInstallButton = new GameObject("Install");
            tile.packUpdateButton = new GameObject("Update");
            tile.packDeleteButton = new GameObject("Delete");
            tile.packPurchaseButton = new GameObject("Purchase", typeof(OpenURL));
            tile.Initialize(info);
            return tile;
        }

        // library-24: PackUI's delete
        [Fact]
        public void DeletingAPackFromItsTileRemovesItsFolderOnceConfirmed()
        {
            using (var run = new LauncherRun(online: false))
            {
                string pack = InstallLocationManager.PackPath("AnnForest");
                Directory.CreateDirectory(pack + "Tiles");
                File.WriteAllText(pack + "Forest.rwmeta", "");
                PackUI tile = PackTile(run, new PackInfo("Forest", "Ann", "AnnForest", true, new Texture2D(2, 2)));
                Assert.True(tile.packDeleteButton.activeSelf);

                tile.DeletePack();
                Object.FindObjectOfType<YesNoPrompt>().AnswerPrompt(true);

                Assert.True(run.RunUntil(() => !tile.packDeleteButton.activeSelf));
                Assert.False(Directory.Exists(pack));
            }
        }

        // library-24: PackUI's install and update stay behind the licence
        [Fact]
        public void AnUnlicensedPacksTileShowsItsDownloadedArtButRefusesToInstall()
        {
            using (var run = new LauncherRun())
            {
                string art = Path.Combine(run.ServerData, "files", "content.example", "StoreContent", "Pack Images Square", "QuavobexCastle.jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(art));
                File.WriteAllBytes(art, new Texture2D(8, 4).EncodeToJPG());
                run.SignIn();
                PackUI tile = PackTile(run, new PackInfo("Castle", "Quavobex", "QuavobexCastle"));

                Assert.True(run.RunUntil(() => tile.myPackArt.texture != null));
                Assert.Equal(8, tile.myPackArt.texture.width);
                Assert.False(tile.packInstallButton.activeSelf);
                Assert.False(tile.packUpdateButton.activeSelf);
                ExecuteEvents.Execute(tile.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 }, ExecuteEvents.pointerClickHandler);
                Assert.False(Directory.Exists(InstallLocationManager.PackPath("QuavobexCastle")));
                Assert.DoesNotContain("QuavobexCastle", UpdateManager.installQueue);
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
