using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>
    /// The content library: packs loaded from a data folder, content queried and loaded, files
    /// saved, content exported. Each test starts the engine afresh on a new data folder.
    /// </summary>
    public class LibraryTests : LibraryFolder
    {
        readonly string data;

        public LibraryTests() : base("arken-library")
        {
            data = FilePathLocation.dataPath;
        }

        static void Write(object o, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream f = new FileStream(path, FileMode.Create))
                new BinaryFormatter().Serialize(f, o);
        }

        /// <summary>A pack as the Launcher installs it: Packs/&lt;creator+name&gt;/&lt;name&gt;.rwmeta.</summary>
        string InstallPack(string name, string creator, bool official)
        {
            ArkenPackMeta meta = new ArkenPackMeta(name, creator);
            meta.SetOfficial(official);
            string dir = FilePathLocation.packsBasePath + creator + name + "/";
            Write(meta, dir + name + ".rwmeta");
            return dir;
        }

        /// <summary>A user note: its meta under MyAssets/Encyclopedia/Notes and the note file beside it.</summary>
        string UserNote(string name, bool withNoteFile = true)
        {
            string meta = FilePathLocation.ReturnNotesPath("", "") + name + ".rwmeta";
            Write(new ArkenNoteUpgradeMeta(name), meta);
            if (withNoteFile)
                File.WriteAllText(Utilities.ReplaceExtension(meta, ".rwnote"), "note");
            return meta;
        }

        static void RunFramesUntil(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
            {
                EngineHost.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
        }

        // library-1
        [Fact]
        public void StartingTheLibraryMakesTheDataFoldersAndLoadsThePacks()
        {
            InstallPack("Forest", "Ann", false);
            bool loaded = false;
            VoidEvent onLoaded = () => loaded = true;
            DrasavoLibraryUpgrade.OnAllPacksLoaded += onLoaded;
            try
            {
                DrasavoLibraryUpgrade.Initialize();
            }
            finally
            {
                DrasavoLibraryUpgrade.OnAllPacksLoaded -= onLoaded;
            }

            Assert.True(loaded);
            foreach (string dir in new[] { "Packs", "Export", "PackCreatorPacks", "Temp/Delete", "MyAssets/Encyclopedia/Notes", "MyAssets/Misc" })
                Assert.True(Directory.Exists(data + dir), dir);
            Assert.Equal(new[] { "Ann/Forest" }, DrasavoLibraryUpgrade.AllPacks().Select(p => p.Creator + "/" + p.Name));
        }

        [Fact]
        public void PacksThatAreUnauthorisedDisabledCorruptOrAmbiguousStayOutOfTheEnabledList()
        {
            InstallPack("Forest", "Ann", false);
            InstallPack("Castle", "Quavobex", true);
            string twoMetas = InstallPack("Swamp", "Bob", false);
            Write(new ArkenPackMeta("Other", "Bob"), twoMetas + "Other.rwmeta");
            Directory.CreateDirectory(FilePathLocation.packsBasePath + "Empty");
            Directory.CreateDirectory(FilePathLocation.packsBasePath + "AnnBroken");
            File.WriteAllText(FilePathLocation.packsBasePath + "AnnBroken/Broken.rwmeta", "not a pack");
            ConfigFileManager.SetConfigVariable("PackEnabled-Ann-Forest", false);

            DrasavoLibraryUpgrade.Initialize();

            // The official pack has no stamp for this user, so it is dropped altogether.
            Assert.Equal(new[] { "Forest" }, DrasavoLibraryUpgrade.AllPacksIncludingDisabled().Select(p => p.Name));
            Assert.Empty(DrasavoLibraryUpgrade.AllPacks());
            Assert.False(DrasavoLibraryUpgrade.PackEnabled(new ArkenPackMeta("Forest", "Ann")));
        }

        // library-3
        [Fact]
        public void ContentOfATypeIsScannedOnAThreadAndFiledOnTheNextFrame()
        {
            DrasavoLibraryUpgrade.Initialize();
            new GameObject("Library").AddComponent<DrasavoLibraryUpgrade>();
            string meta = UserNote("Goblin");
            string orphan = UserNote("Orphan", withNoteFile: false);
            List<string> loaded = new List<string>();
            ContentItemEvent onLoaded = c => loaded.Add(c.FilePath);
            DrasavoLibraryUpgrade.OnContentLoaded += onLoaded;
            try
            {
                DrasavoLibraryUpgrade.GetContentForType("note");
                RunFramesUntil(() => loaded.Count > 0 && !File.Exists(orphan));
            }
            finally
            {
                DrasavoLibraryUpgrade.OnContentLoaded -= onLoaded;
            }

            Assert.Equal(new[] { meta.Substring(data.Length) }, loaded);
            // A meta under MyAssets with no file beside it is moved to Temp/Delete while scanning.
            Assert.False(File.Exists(orphan));
            Assert.True(File.Exists(FilePathLocation.deletePath + "Orphan.rwmeta"));
            ContentItem found = Assert.Single(DrasavoLibraryUpgrade.GetContentForType("note"), c => c.FilePath.StartsWith("MyAssets/"));
            Assert.Equal("Goblin", ((ArkenNoteUpgradeMeta)found.Content).Name);
        }

        // library-9
        [Fact]
        public void TheContentLibraryWindowOpensOnTheHomeFolders()
        {
            DrasavoLibraryUpgrade.Initialize();
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            EngineHost.RunFrame();
            // The object references the start scene keeps: the window's path buttons are text buttons.
            new GameObject("References").AddComponent<GameObjectReference>().drasavoTextButton = Resources.Load<GameObject>("Prefabs/UI/DrasavoTextButton");

            GameObject window = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Windows/Content Library"), GameObject.FindGameObjectWithTag("MainMenuCanvas").transform) as GameObject;
            window.SetActive(true);
            EngineHost.RunFrames(3);
            ContentLibraryFileBrowser browser = window.GetComponent<ContentLibraryFileBrowser>();
            Func<string[]> folders = () => browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>()
                .Select(f => f.GetComponent<DrasavoTextImageButton>().Text).ToArray();

            Assert.Equal(new[] { "Content Packs", "User Content", "Deleted Content" }, folders());
        }

        // library-26
        [Fact]
        public void TagsOfLoadedContentAreCollectedByTypeAndDropWithTheirLastItem()
        {
            DrasavoLibraryUpgrade.Initialize();
            TagManager.Initialize();
            new GameObject("Library").AddComponent<DrasavoLibraryUpgrade>();
            ArkenNoteUpgradeMeta goblin = new ArkenNoteUpgradeMeta("Goblin");
            goblin.SetTags(new List<string> { "Undead", "Cave" });
            string meta = FilePathLocation.ReturnNotesPath("", "") + "Goblin.rwmeta";
            Write(goblin, meta);
            File.WriteAllText(Utilities.ReplaceExtension(meta, ".rwnote"), "note");
            string type = DrasavoLibraryUpgrade.ContentNiceType(goblin, meta);

            DrasavoLibraryUpgrade.GetContentForType("note");
            RunFramesUntil(() => TagManager.TagsForContentType(type).Count == 2);

            Assert.Equal(new[] { "Cave", "Undead" }, TagManager.TagsForContentType(type).Select(t => t.TagName).OrderBy(t => t));
            Assert.Equal(new[] { meta.Substring(data.Length) }, TagManager.GetTagForContentTypeAndName(type, "undead").Paths);
            TagManager.RemoveTag("Undead", meta.Substring(data.Length), type);
            Assert.Equal(new[] { "Cave" }, TagManager.TagsForContentType(type).Select(t => t.TagName));
        }

        // library-2
        [Fact]
        public void TheLegacyMapsFolderMovesIntoMyAssetsAndFinishedStepsAreSkipped()
        {
            DrasavoLibraryUpgrade.Initialize();
            foreach (string step in new[] { "WorldsUpgradedAgain", "LegacySoundscapeUpgraded", "LegacyNoteUpgrade", "LegacyCartographerUpgraded" })
                ConfigFileManager.SetConfigVariable(step, true);
            Directory.CreateDirectory(data + "Maps/Dungeons");
            File.WriteAllText(data + "Maps/Dungeons/Crypt.rwmap", "map");

            DrasavoLibraryUpgrade.UpgradeAllContent(true);

            Assert.True(File.Exists(FilePathLocation.ReturnMapBasePath("", "") + "Dungeons/Crypt.rwmap"));
            Assert.False(File.Exists(data + "Maps/Dungeons/Crypt.rwmap"));
        }

        // library-4
        [Fact]
        public void SavingWritesTheFileRaisesTheUpdateAndLoadsBack()
        {
            DrasavoLibraryUpgrade.Initialize();
            string path = FilePathLocation.ReturnNotesPath("", "") + "Dragon.rwmeta";
            string updated = null;
            StringEvent onUpdated = p => updated = p;
            FilesManager.OnFileUpdated += onUpdated;
            try
            {
                Assert.True(FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Dragon"), path));
            }
            finally
            {
                FilesManager.OnFileUpdated -= onUpdated;
            }

            Assert.Equal(path, updated);
            Assert.Equal("Dragon", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(path)).Name);
            Assert.Equal("Dragon", ((ArkenNoteUpgradeMeta)FilesManager.LoadFileDirect(path)).Name);
        }

        [Fact]
        public void EditsToPackContentAreSavedUnderThePacksSavedFolder()
        {
            string pack = InstallPack("Forest", "Ann", false);
            DrasavoLibraryUpgrade.Initialize();
            ArkenNoteUpgradeMeta meta = new ArkenNoteUpgradeMeta("Wolf");
            meta.SetPack("Forest");
            meta.SetCreator("Ann");

            FilesManager.SaveFile(meta, pack + "Encyclopedia/Notes/Wolf.rwmeta");

            Assert.True(File.Exists(pack + "Saved/Encyclopedia/Notes/Wolf.rwmeta"));
            Assert.False(File.Exists(pack + "Encyclopedia/Notes/Wolf.rwmeta"));
        }

        // library-5
        [Fact]
        public void DeletedContentMovesToTempDeleteWithItsPairAndIsRestoredToWhereItWas()
        {
            DrasavoLibraryUpgrade.Initialize();
            string meta = UserNote("Goblin");
            string notes = Path.GetDirectoryName(meta) + "/";

            FilesManager.DeleteFile(meta);

            Assert.False(File.Exists(meta));
            Assert.False(File.Exists(notes + "Goblin.rwnote"));
            string deleted = FilePathLocation.deletePath + "Goblin.rwmeta";
            Assert.True(File.Exists(FilePathLocation.deletePath + "Goblin.rwnote"));
            Assert.Equal(notes, ((ArkenBaseMeta)FilesManager.LoadFile(deleted)).PrevPathIfDeleted);

            FilesManager.RestoreFile(deleted);

            Assert.True(File.Exists(meta));
            Assert.True(File.Exists(notes + "Goblin.rwnote"));
            Assert.False(File.Exists(deleted));
        }

        [Fact]
        public void PackContentIsNotDeletedForAUserWhoIsNoAdmin()
        {
            string pack = InstallPack("Forest", "Ann", false);
            string meta = pack + "Encyclopedia/Notes/Wolf.rwmeta";
            Write(new ArkenNoteUpgradeMeta("Wolf"), meta);

            FilesManager.DeleteFile(meta);

            Assert.True(File.Exists(meta));
        }

        // library-22
        [Fact]
        public void ADisabledPackIsSavedInTheConfigAndItsContentReadsAsAbsent()
        {
            string pack = InstallPack("Forest", "Ann", false);
            ArkenNoteUpgradeMeta wolf = new ArkenNoteUpgradeMeta("Wolf");
            wolf.SetPack("Forest");
            wolf.SetCreator("Ann");
            string meta = pack + "Encyclopedia/Notes/Wolf.rwmeta";
            Write(wolf, meta);
            File.WriteAllText(pack + "Encyclopedia/Notes/Wolf.rwnote", "note");
            DrasavoLibraryUpgrade.Initialize();
            ArkenPackMeta forest = DrasavoLibraryUpgrade.AllPacks().Single();
            List<string> changed = new List<string>();
            StringStringEvent onChanged = (n, c) => changed.Add(c + "/" + n);
            DrasavoLibraryUpgrade.OnEnabledPackChanged += onChanged;
            try
            {
                DrasavoLibraryUpgrade.SetPackDisabled(forest);
                Assert.Null(DrasavoLibraryUpgrade.GetContentForFilepath(meta));
                DrasavoLibraryUpgrade.SetPackEnabled(forest);
            }
            finally
            {
                DrasavoLibraryUpgrade.OnEnabledPackChanged -= onChanged;
            }

            Assert.Equal(new[] { "Ann/Forest", "Ann/Forest" }, changed);
            Assert.True(ConfigFileManager.GetVariable("PackEnabled-Ann-Forest", false));
            Assert.Equal("Wolf", DrasavoLibraryUpgrade.GetContentForFilepath(meta).As<ArkenNoteUpgradeMeta>().Name);
        }

        // library-13
        [Fact]
        public void AnImportedImageBecomesATileFileWithItsMeta()
        {
            DrasavoLibraryUpgrade.Initialize();
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            EngineHost.RunFrame();
            string source = Path.Combine(root, "in", "Stone.png").Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            Texture2D image = new Texture2D(4, 2);
            File.WriteAllBytes(source, image.EncodeToPNG());
            string target = FilePathLocation.ReturnCartographerMediaPath("", "");
            bool done = false;
            VoidEvent onDone = () => done = true;
            FileImporter.OnContentImportComplete += onDone;
            try
            {
                FileImporter.instance.ImportContent(new List<string> { source }, false, Path.GetDirectoryName(source) + "/", target, "cartographer");
                RunFramesUntil(() => done);
            }
            finally
            {
                FileImporter.OnContentImportComplete -= onDone;
            }

            Assert.True(done);
            Assert.True(File.Exists(target + "Stone.rwfile"));
            ArkenTileMeta meta = (ArkenTileMeta)FilesManager.LoadFile(target + "Stone.rwmeta");
            Assert.Equal("Stone", meta.Name);
            Assert.NotNull(meta.Thumbnail);
        }

        // library-14
        [Fact]
        public void AnImportedUVTTFileBecomesAMapWithItsBackgroundAndWalls()
        {
            DrasavoLibraryUpgrade.Initialize();
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            EngineHost.RunFrame();
            string source = Path.Combine(root, "in", "Cave.dd2vtt").Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllText(source, "{\"format\": 0.3, \"resolution\": {\"map_origin\": {\"x\": 0, \"y\": 0}, \"map_size\": {\"x\": 2, \"y\": 1}, \"pixels_per_grid\": 2}, "
                + "\"line_of_sight\": [[{\"x\": 0, \"y\": 0}, {\"x\": 2, \"y\": 0}]], \"objects_line_of_sight\": [], \"portals\": [], \"lights\": [], "
                + "\"image\": \"" + Convert.ToBase64String(new Texture2D(4, 2).EncodeToPNG()) + "\"}");
            string maps = FilePathLocation.ReturnMapBasePath("", "");
            bool done = false;
            VoidEvent onDone = () => done = true;
            FileImporter.OnContentImportComplete += onDone;
            try
            {
                FileImporter.instance.ImportContent(new List<string> { source }, false, Path.GetDirectoryName(source) + "/", maps, "map");
                RunFramesUntil(() => done);
            }
            finally
            {
                FileImporter.OnContentImportComplete -= onDone;
            }

            ArkenMapUpgrade map = (ArkenMapUpgrade)FilesManager.LoadFile(maps + "Cave.rwmap");
            Assert.Equal(new[] { MapOptions.PlacementType.Single, MapOptions.PlacementType.Polygon }, map.AllTilesPlaced.Select(t => t._brushType).OrderBy(t => t).ToArray());
            Assert.Equal("Cave", ((ArkenMapMeta)FilesManager.LoadFile(maps + "Cave.rwmeta")).Name);
            Assert.True(File.Exists(FilePathLocation.ReturnCartographerMediaPath("", "") + "Cave/Cave_BGImage.rwfile"));
        }
    }
}
