/*
 * Tests pack import end to end. Each test zips BinaryFormatter-serialized metas or presets into a
 * pack file and queues its path as the file browser's next answer. It then left-clicks the import
 * button through the EventSystem and pumps frames until the success prompt appears. Finally it
 * reads the installed files back from the pack folder to check how the import rewrote them. The
 * Engine collection keeps these tests from running in parallel with the job tests, which share
 * that collection.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class ImportPackTests
    {
        [Fact] // A pack file picked with the Launcher's import button is unzipped through <data>/Temp, its metas tagged as the pack's, and moved to Packs/<creator><name>
        public void ImportedPackIsTaggedAndMovedToItsPackFolder()
        {
            using (var run = new LauncherRun(online: false))
            {
                // The meta takes the name first and the creator second. The install folder joins
                // creator and name with no separator, which gives the key passed to PackPath
                // below.
                var packMeta = new ArkenPackMeta("Castle", "Ann");
                DrasavoImage image = new DrasavoImage();
                image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
                packMeta.SetImage(image);
                // The pack is marked official here so that the assertion on the installed meta can
                // show the import clears the flag.
                packMeta.SetOfficial(true);
                string pack = Path.Combine(run.Folder, "Castle.rwpack");
                // The using block closes the zip, writing its central directory, before the import
                // opens the file.
                using (var zip = new ZipOutputStream(File.Create(pack)))
                {
                    zip.PutNextEntry(new ZipEntry("Castle.rwmeta"));
                    new BinaryFormatter().Serialize(zip, packMeta);
                    zip.PutNextEntry(new ZipEntry("Songs/March.rwmeta"));
                    // This song names a different pack and creator. After import it must carry the
                    // importing pack's creator and name instead.
                    new BinaryFormatter().Serialize(zip, new ArkenSongMeta(new Song("Old Pack", "March", "Bob")));
                    // A file holding a type no pack file holds: the import leaves it unread.
                    zip.PutNextEntry(new ZipEntry("Songs/Drum.rwmeta"));
                    new BinaryFormatter().Serialize(zip, new Stranger());
                }

                // The counter is static, so it is reset just before the import. Serializing a
                // Stranger above never raises it, so any count afterwards comes from reading
                // during the import.
                Stranger.built = 0;
                // The answer is queued in advance, so the button's file dialog returns this path
                // without any input.
                Crosstales.FB.FileBrowser.QueueResult(pack);
                ExecuteEvents.Execute(run.Get<ImportCustomPackButton>().gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
                // Import runs across frames. RunUntil pumps frames and reports whether the
                // condition came true.
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>() != null));

                AlertPrompt done = Object.FindObjectOfType<AlertPrompt>();
                Assert.Equal("Packs imported successfully!", done.promptText.Text);
                LauncherRun.Click(done.transform.Find("OK").gameObject);
                // Unity's overloaded == treats a destroyed object as null, so this waits until OK
                // has destroyed the prompt.
                Assert.True(run.RunUntil(() => done == null));
                string folder = InstallLocationManager.PackPath("AnnCastle");
                // The meta was written with the official flag set, and it comes back cleared.
                Assert.False(((ArkenPackMeta)Read(folder + "Castle.rwmeta")).Official);
                var song = (ArkenSongMeta)Read(folder + "Songs/March.rwmeta");
                Assert.Equal("Ann/Castle", song.Creator + "/" + song.Pack);
                // The extraction folder under the data path's Temp is removed once the import
                // finishes.
                Assert.False(Directory.Exists(InstallLocationManager.QuavobexDataPath + "/Temp/Castle"));
                // Zero means the entry holding an unknown type was never deserialized.
                Assert.Equal(0, Stranger.built);
            }
        }

        [Fact] // A preset in the pack that places a Belveto tile still names Belveto as its tile's pack and creator; the pack's own preset is tagged as the pack's
        public void APresetOfABelvetoTileKeepsBelvetoAsItsTilesPack()
        {
            using (var run = new LauncherRun(online: false))
            {
                var packMeta = new ArkenPackMeta("Castle", "Ann");
                DrasavoImage image = new DrasavoImage();
                image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
                packMeta.SetImage(image);
                string pack = Path.Combine(run.Folder, "Castle.rwpack");
                using (var zip = new ZipOutputStream(File.Create(pack)))
                {
                    zip.PutNextEntry(new ZipEntry("Castle.rwmeta"));
                    new BinaryFormatter().Serialize(zip, packMeta);
                    zip.PutNextEntry(new ZipEntry("Presets/Cobbles.rwfile"));
                    // This preset's tile comes from the official creator's built-in pack, and that
                    // tagging survives the import.
                    new BinaryFormatter().Serialize(zip, new ArkenTilePresetTileable(new DrasavoTilePresetBase("Cobbles", "Belveto", "Quavobex", DrasavoTile.TileType.Object)));
                    zip.PutNextEntry(new ZipEntry("Presets/Moat.rwfile"));
                    // This preset's tile names another pack, and the import retags it with the
                    // importing pack's creator and name.
                    new BinaryFormatter().Serialize(zip, new ArkenTilePresetTileable(new DrasavoTilePresetBase("Moat", "Old Pack", "Bob", DrasavoTile.TileType.Object)));
                }

                Crosstales.FB.FileBrowser.QueueResult(pack);
                ExecuteEvents.Execute(run.Get<ImportCustomPackButton>().gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
                // Matching the exact success text keeps a different prompt, such as an error, from
                // ending the wait.
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<AlertPrompt>()?.promptText.Text == "Packs imported successfully!"));

                string folder = InstallLocationManager.PackPath("AnnCastle");
                var cobbles = (ArkenTilePresetTileable)Read(folder + "Presets/Cobbles.rwfile");
                Assert.Equal("Quavobex/Belveto", cobbles.TileCreator + "/" + cobbles.TilePack);
                var moat = (ArkenTilePresetTileable)Read(folder + "Presets/Moat.rwfile");
                Assert.Equal("Ann/Castle", moat.TileCreator + "/" + moat.TilePack);
            }
        }

        /// <summary>A plain type that no pack or library file holds; counts the reads that build one.</summary>
        [System.Serializable]
        public class Stranger
        {
            /// <summary>
            /// Static, so it counts across all instances and every read; the first test resets it
            /// before importing.
            /// </summary>
            public static int built;

            /// <summary>
            /// BinaryFormatter calls this once it has rebuilt each instance, so only
            /// deserialization raises the count.
            /// </summary>
            [System.Runtime.Serialization.OnDeserialized]
            void Built(System.Runtime.Serialization.StreamingContext context) { built++; }
        }

        /// <summary>
        /// Deserializes the single object graph stored in an installed file; callers cast it to the
        /// type they expect.
        /// </summary>
        static object Read(string file)
        {
            using (FileStream f = File.OpenRead(file)) return new BinaryFormatter().Deserialize(f);
        }
    }
}
