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
    }
}
