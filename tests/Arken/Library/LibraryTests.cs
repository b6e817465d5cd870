/*
 * Checks the library's file rules with no window open: which installed packs Initialize lets in,
 * what a save writes and announces, and where edits to pack content go. Pack metas are written
 * straight to disk with BinaryFormatter, and Initialize runs after the files are in place so that
 * it reads them.
 */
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
    /// The content library's rules: the packs it loads and files saved. Each test starts the
    /// engine afresh on a new data folder.
    /// </summary>
    public class LibraryTests : LibraryFolder
    {
        public LibraryTests() : base("arken-library")
        {
        }

        /// <summary>
        /// Serializes straight to disk, bypassing FilesManager, so no update event is raised.
        /// Missing folders are made first.
        /// </summary>
        static void Write(object o, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream f = new FileStream(path, FileMode.Create))
                new BinaryFormatter().Serialize(f, o);
        }

        /// <summary>A pack as the Launcher installs it: Packs/&lt;creator+name&gt;/&lt;name&gt;.rwmeta.</summary>
        string InstallPack(string name, string creator, bool official)
        {
            // The folder is the creator then the name, with nothing between them: a pack named
            // Forest goes to <creator>Forest/Forest.rwmeta.
            ArkenPackMeta meta = new ArkenPackMeta(name, creator);
            meta.SetOfficial(official);
            string dir = FilePathLocation.packsBasePath + creator + name + "/";
            Write(meta, dir + name + ".rwmeta");
            return dir;
        }

        // The packs the start leaves out
        [Fact]
        public void PacksThatAreUnauthorisedDisabledCorruptOrAmbiguousStayOutOfTheEnabledList()
        {
            // One pack of each kind: a non-official pack that the config then disables, an
            // official one, a folder holding two metas, an empty folder and a meta that does not
            // deserialize.
            InstallPack("Forest", "Ann", false);
            InstallPack("Castle", "Quavobex", true);
            string twoMetas = InstallPack("Swamp", "Bob", false);
            Write(new ArkenPackMeta("Other", "Bob"), twoMetas + "Other.rwmeta");
            Directory.CreateDirectory(FilePathLocation.packsBasePath + "Empty");
            Directory.CreateDirectory(FilePathLocation.packsBasePath + "AnnBroken");
            File.WriteAllText(FilePathLocation.packsBasePath + "AnnBroken/Broken.rwmeta", "not a pack");
            // Pack switches are keyed PackEnabled-<creator>-<name> and must be set before
            // Initialize reads them.
            ConfigFileManager.SetConfigVariable("PackEnabled-Ann-Forest", false);

            DrasavoLibraryUpgrade.Initialize();

            // The official pack has no stamp for this user, so it is dropped altogether.
            Assert.Equal(new[] { "Forest" }, DrasavoLibraryUpgrade.AllPacksIncludingDisabled().Select(p => p.Name));
            // Forest is listed but disabled and every other pack is left out, so the enabled list
            // is empty.
            Assert.Empty(DrasavoLibraryUpgrade.AllPacks());
            Assert.False(DrasavoLibraryUpgrade.PackEnabled(new ArkenPackMeta("Forest", "Ann")));
        }

        [Fact]
        public void SavingWritesTheFileRaisesTheUpdateAndLoadsBack()
        {
            DrasavoLibraryUpgrade.Initialize();
            string path = FilePathLocation.ReturnNotesPath("", "") + "Dragon.rwmeta";
            string updated = null;
            // OnFileUpdated is static, so the handler is removed in finally to keep it from firing
            // in later tests.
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
            // Both load paths, the normal one and the direct one, must give the saved name back.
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

            // Saved to the pack's own path, the file is redirected under the pack's Saved folder
            // with the same relative path, and the installed location gets nothing.
            FilesManager.SaveFile(meta, pack + "Encyclopedia/Notes/Wolf.rwmeta");

            Assert.True(File.Exists(pack + "Saved/Encyclopedia/Notes/Wolf.rwmeta"));
            Assert.False(File.Exists(pack + "Encyclopedia/Notes/Wolf.rwmeta"));
        }
    }
}
