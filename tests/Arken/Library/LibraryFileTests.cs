using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>Renaming, duplicating and folder operations on user content, and the settings file.</summary>
    public class LibraryFileTests : LibraryFolder
    {
        public LibraryFileTests() : base("arken-libfiles")
        {
            DrasavoLibraryUpgrade.Initialize();
        }

        string UserNote(string name)
        {
            string meta = FilePathLocation.ReturnNotesPath("", "") + name + ".rwmeta";
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta(name), meta);
            FilesManager.SaveFile(new ArkenNoteUpgrade(name), Utilities.ReplaceExtension(meta, ".rwnote"));
            return meta;
        }

        // library-6
        [Fact]
        public void RenamingMovesTheFileAndItsPairAndDuplicatingKeepsBoth()
        {
            string meta = UserNote("Goblin");
            string dir = Path.GetDirectoryName(meta).Replace('\\', '/') + "/";
            List<string> renamed = new List<string>();
            StringStringEvent onRenamed = (from, to) => renamed.Add(Path.GetFileName(to));
            FilesManager.OnFileRenamed += onRenamed;
            try
            {
                Assert.Equal(dir + "Orc.rwmeta", FilesManager.RenameFile(meta, "Orc"));
            }
            finally
            {
                FilesManager.OnFileRenamed -= onRenamed;
            }

            Assert.False(File.Exists(meta));
            Assert.False(File.Exists(dir + "Goblin.rwnote"));
            Assert.True(File.Exists(dir + "Orc.rwnote"));
            Assert.Equal("Orc", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(dir + "Orc.rwmeta")).Name);
            Assert.Contains("Orc.rwmeta", renamed);

            FilesManager.DuplicateFile(dir + "Orc.rwmeta", "Troll");

            Assert.True(File.Exists(dir + "Orc.rwmeta"));
            Assert.True(File.Exists(dir + "Troll.rwnote"));
            Assert.Equal("Troll", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(dir + "Troll.rwmeta")).Name);
        }

        // library-7
        [Fact]
        public void RenamingAFolderMovesItsContent()
        {
            Tests.Arken.Notes.NotesScene.Prompts();
            string notes = FilePathLocation.ReturnNotesPath("", "");
            Directory.CreateDirectory(notes + "Monsters");
            File.WriteAllText(notes + "Monsters/Wolf.rwnote", "note");

            FilesManager.RenameFolder(notes + "Monsters/");
            TextEntryPrompt prompt = UnityEngine.Object.FindObjectOfType<TextEntryPrompt>();
            prompt.textInput.text = "Beasts";
            prompt.AnswerPrompt();

            Assert.True(File.Exists(notes + "Beasts/Wolf.rwnote"));
            Assert.False(File.Exists(notes + "Monsters/Wolf.rwnote"));
        }

        // library-30
        [Fact]
        public void SettingsAreWrittenToTheConfigFileAndReadBack()
        {
            ConfigFileManager.SetConfigVariable("ContentLibrarySize", 3);
            ConfigFileManager.SetConfigVariable("ShowHidden", true);
            ConfigFileManager.WriteConfigVariables();

            ConfigFileManager.Initialize();

            Assert.True(ConfigFileManager.ConfigFileExists());
            Assert.Equal(3, ConfigFileManager.GetVariable("ContentLibrarySize", 0));
            Assert.True(ConfigFileManager.GetVariable("ShowHidden", false));
            Assert.Equal("x", ConfigFileManager.GetVariable("Missing", "x"));
        }

        // library-29
        [Fact]
        public void ThumbnailsKeepTheAspectWithTheLongerSideAtTheLimit()
        {
            Assert.Equal(new Vector3(200, 100, 0.1f), GenerateThumbnail.ThumbnailSize(2000, 1000, 200));
            Assert.Equal(new Vector3(50, 200, 0.2f), GenerateThumbnail.ThumbnailSize(250, 1000, 200));
            Assert.Equal(new Vector3(120, 80, 0), GenerateThumbnail.ThumbnailSize(120, 80, 200));
        }
    }
}
