using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

        // Two packs picked at once are imported one after the other
        [Fact]
        public void TwoPacksPickedAtOnceBothLandUnderPacks()
        {
            using (var run = new LauncherRun(online: false))
            {
                FileBrowser.QueueResult(PackZip(run, "Fen"), PackZip(run, "Bog"));
                Click(GameObject.Find("ImportCustomPack"));

                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>()?.promptText.Text == "Packs imported successfully!"));
                Assert.True(File.Exists(InstallLocationManager.PackPath("AnnFen") + "Fen.rwmeta"));
                Assert.True(File.Exists(InstallLocationManager.PackPath("AnnBog") + "Bog.rwmeta"));
            }
        }

        // A badly packaged zip (no files at its top) does not stop the next pack; the queue takes the
        // last picked first, so Bad is imported before Vale
        [Fact]
        public void APackPickedWithABadlyPackagedOneStillLandsUnderPacks()
        {
            using (var run = new LauncherRun(online: false))
            {
                string bad = Path.Combine(run.Folder, "Bad.zip");
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(bad)))
                {
                    zip.PutNextEntry(new ZipEntry("Inner/Bad.rwmeta"));
                    zip.Write(new byte[] { 1 }, 0, 1);
                }
                FileBrowser.QueueResult(PackZip(run, "Vale"), bad);
                Click(GameObject.Find("ImportCustomPack"));

                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>()?.promptText.Text == "Packs imported successfully!"));
                Assert.True(File.Exists(InstallLocationManager.PackPath("AnnVale") + "Vale.rwmeta"));
            }
        }

        // A zip whose top meta is damaged ends its import like one holding no pack, so the pack picked with it is imported
        [Fact]
        public void APackPickedWithOneWhoseMetaIsDamagedStillLandsUnderPacks()
        {
            using (var run = new LauncherRun(online: false))
            {
                string bad = Path.Combine(run.Folder, "Torn.zip");
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(bad)))
                {
                    zip.PutNextEntry(new ZipEntry("Torn.rwmeta"));
                    zip.Write(new byte[] { 1 }, 0, 1);
                }
                FileBrowser.QueueResult(PackZip(run, "Vale"), bad);
                Click(GameObject.Find("ImportCustomPack"));

                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>()?.promptText.Text == "Packs imported successfully!"));
                Assert.True(File.Exists(InstallLocationManager.PackPath("AnnVale") + "Vale.rwmeta"));
            }
        }

        // A zip with files at its top but no pack meta ends its import, so a pack picked next is imported
        [Fact]
        public void APackPickedAfterAZipHoldingNoPackIsImportedAndListed()
        {
            using (var run = new LauncherRun(online: false))
            {
                string art = Path.Combine(run.Folder, "Art.zip");
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(art)))
                    foreach (string name in new[] { "a.png", "b.png", "readme.txt" })
                    {
                        zip.PutNextEntry(new ZipEntry(name));
                        zip.Write(new byte[] { 1 }, 0, 1);
                    }
                FileBrowser.QueueResult(art);
                Click(GameObject.Find("ImportCustomPack"));
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<LoadBarPrompt>()?.statusText.Text.StartsWith("Pack was not packaged correctly!") == true));

                FileBrowser.QueueResult(PackZip(run, "Vale"));
                Click(GameObject.Find("ImportCustomPack"));
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>()?.promptText.Text == "Packs imported successfully!"));
                Assert.Equal(new[] { "Vale" }, Tiles(run, "Community Packs").Select(t => t.MyPack.Name));
            }
        }

        // After a restart: a pack imported beside two an earlier run left under Packs/ leaves all three listed
        [Fact]
        public void APackImportedAfterARestartLeavesThePacksOnDiskListed()
        {
            using (var run = new LauncherRun(online: false, prepare: folder => { LeavePack(folder, "Bog", "Ann"); LeavePack(folder, "Dune", "Ann"); }))
            {
                Assert.Equal(2, Tiles(run, "Community Packs").Count);
                FileBrowser.QueueResult(PackZip(run, "Vale"));
                Click(GameObject.Find("ImportCustomPack"));

                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>()?.promptText.Text == "Packs imported successfully!"));
                Assert.Equal(new[] { "Bog", "Dune", "Vale" }, Tiles(run, "Community Packs").Select(t => t.MyPack.Name));
            }
        }

        /// <summary>A zip of Ann's pack of the name, its meta (with an image) at the top, as the Launcher imports it.</summary>
        static string PackZip(LauncherRun run, string name)
        {
            var meta = new ArkenPackMeta(name, "Ann");
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
            meta.SetImage(image);
            string pack = Path.Combine(run.Folder, name + ".zip");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(pack)))
            {
                zip.PutNextEntry(new ZipEntry(name + ".rwmeta"));
                new BinaryFormatter().Serialize(zip, meta);
            }
            return pack;
        }

        /// <summary>
        /// Packs a former run left in the Launcher's data folder: Ann's own Forest pack (with its Tiles folder), an
        /// official Quavobex pack, and Bob's pack whose meta is broken.
        /// </summary>
        static void LeavePacks(string folder)
        {
            LeavePack(folder, "Forest", "Ann");
            LeavePack(folder, "Castle", "Quavobex");
            string packs = Path.Combine(folder, "QuavobexData", "Packs");
            Directory.CreateDirectory(Path.Combine(packs, "BobBroken"));
            File.WriteAllText(Path.Combine(packs, "BobBroken", "Broken.rwmeta"), "not a pack");
            // A meta holding a type no pack file holds, beside the pack's own: named as broken, never read into that type.
            // (The start's un-authentication reads a folder only when it holds one meta, so only the list reads this one.)
            var odd = new ArkenPackMeta("Odd", "Carl");
            odd.SetOfficial(true);
            Directory.CreateDirectory(Path.Combine(packs, "CarlOdd"));
            using (FileStream f = File.Create(Path.Combine(packs, "CarlOdd", "Odd.rwmeta")))
                new BinaryFormatter().Serialize(f, odd);
            using (FileStream f = File.Create(Path.Combine(packs, "CarlOdd", "Extra.rwmeta")))
                new BinaryFormatter().Serialize(f, new ImportPackTests.Stranger());
            ImportPackTests.Stranger.built = 0;
        }

        /// <summary>A pack of that creator a former run left under Packs/ (with its Tiles folder); Quavobex's is official.</summary>
        static void LeavePack(string folder, string name, string creator)
        {
            var pack = new ArkenPackMeta(name, creator);
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
            pack.SetImage(image);
            pack.SetOfficial(creator == "Quavobex");
            string dir = Path.Combine(folder, "QuavobexData", "Packs", creator + name);
            Directory.CreateDirectory(Path.Combine(dir, "Tiles"));
            using (FileStream f = File.Create(Path.Combine(dir, name + ".rwmeta")))
                new BinaryFormatter().Serialize(f, pack);
        }

        static void Click(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 }, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// The tiles the Launcher's pack store shows under the creator's row once the owned products are known,
        /// the row opened by a click where it is closed (its arrow turned).
        /// </summary>
        static List<PackUI> Tiles(LauncherRun run, string creator)
        {
            ContentPackPanel store = run.Get<ContentPackPanel>();
            Assert.True(run.RunUntil(() => NetworkTest._testedConnection && (bool)typeof(PackAuthManager).GetField("productsKnown", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)));
            EngineHost.RunFrames(3);
            PackCreatorUI row = null;
            Assert.True(run.RunUntil(() => (row = store.holder.GetComponentsInChildren<PackCreatorUI>().FirstOrDefault(r => r.myButton.Text == creator)) != null));
            if (row.openArrow.localEulerAngles.z > 45)
                Click(row.myButton.gameObject);
            EngineHost.RunFrames(5);
            return store.holder.GetComponentsInChildren<PackUI>().Where(t => creator == "Community Packs" ? t.MyPack.Custom : t.MyPack.Creator == creator).ToList();
        }

        // The store lists the own packs as community packs (the official one not), names the broken one;
        // a pack's tile deletes it once confirmed
        [Fact]
        public void OwnPacksAreListedAsCommunityPacksAndDeletedFromTheirTileOnceConfirmed()
        {
            using (var run = new LauncherRun(online: false, prepare: LeavePacks))
            {
                List<PackUI> tiles = Tiles(run, "Community Packs");

                Assert.Equal(new[] { "Ann/Forest" }, tiles.Select(t => t.MyPack.Creator + "/" + t.MyPack.Name));
                Assert.Contains("BobBroken", Object.FindObjectOfType<AlertPrompt>().promptText.Text);
                Assert.Contains("CarlOdd", Object.FindObjectOfType<AlertPrompt>().promptText.Text);
                Assert.Equal(0, ImportPackTests.Stranger.built);
                PackUI forest = tiles[0];
                Assert.Equal("Ann", forest.packVersion.Text);
                GameObject delete = forest.transform.Find("Delete").gameObject;
                Assert.True(delete.activeSelf);

                Click(delete);
                LauncherRun.Answer();

                Assert.True(run.RunUntil(() => !delete.activeSelf));
                Assert.False(Directory.Exists(InstallLocationManager.PackPath("AnnForest")));
                Assert.True(Directory.Exists(InstallLocationManager.PackPath("QuavobexCastle")));
            }
        }

        // An official pack not owned shows its downloaded art and its store page, and refuses to install
        [Fact]
        public void AnUnlicensedPacksTileShowsItsDownloadedArtButRefusesToInstall()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                File.AppendAllText(Path.Combine(folder, "ServerData", "store-packs.txt"), "the castle|QuavobexCastle|Castle|Quavobex|https://store.example/castle\n");
                string art = Path.Combine(folder, "ServerData", "files", "content.example", "StoreContent", "Pack Images Square", "QuavobexCastle.jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(art));
                File.WriteAllBytes(art, new Texture2D(8, 4).EncodeToJPG());
            }))
            {
                run.SignIn();
                Assert.True(run.RunUntil(() => PackAuthManager.productsKnownOnline));
                PackUI tile = Tiles(run, "Quavobex").Single(t => t.MyPack.Identifier == "QuavobexCastle");

                Assert.True(run.RunUntil(() => tile.myPackArt.texture != null));
                Assert.Equal(8, tile.myPackArt.texture.width);
                Assert.False(tile.packInstallButton.activeSelf);
                Assert.False(tile.packUpdateButton.activeSelf);
                Assert.True(tile.packPurchaseButton.activeSelf);
                Assert.Equal("https://store.example/castle", tile.packPurchaseButton.GetComponent<OpenURL>().url);
                Click(tile.gameObject);
                Assert.False(Directory.Exists(InstallLocationManager.PackPath("QuavobexCastle")));
                Assert.DoesNotContain("QuavobexCastle", UpdateManager.installQueue);
            }
        }
    }
}
