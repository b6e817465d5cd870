using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Notes
{
    [Collection("Engine")]
    public class NoteTests
    {
        static string CreateFromTemplate(string template, string name)
        {
            string folder = FilePathLocation.ReturnNotesPath("", "");
            CreateNewNotePanel panel = NotesViews.Build<CreateNewNotePanel>("NewNotePanel").GetComponent<CreateNewNotePanel>();
            panel.Initialize(folder);
            EngineHost.RunFrame();
            panel.presetHolder.GetComponentsInChildren<NotePresetButton>().First(b => b.myButton.Text == template).Selected();
            panel.nameField.text = name;
            panel.ConfirmNewNote();
            return folder + name + ".rwnote";
        }

        static StandaloneNoteWindow OpenWindow(string path)
        {
            GameObject window = Object.Instantiate(Resources.Load("Prefabs/UI/Windows/NoteWindow"), new GameObject("Canvas", typeof(RectTransform)).transform) as GameObject;
            StandaloneNoteWindow w = window.GetComponent<StandaloneNoteWindow>();
            w.Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(path, false));
            EngineHost.RunFrames(5);
            return w;
        }

        static void Answer(string text)
        {
            TextEntryPrompt prompt = Object.FindObjectOfType<TextEntryPrompt>();
            prompt.textInput.text = text;
            prompt.AnswerPrompt();
            EngineHost.RunFrame();
        }

        // notes-3: a note from the 5e Character template is written with its meta; loaded again it has the template's fields.
        [Fact]
        public void NewNoteFromTemplate_WritesNoteAndMeta()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();

            string path = CreateFromTemplate("5e Character", "Goblin Boss");

            Assert.True(File.Exists(Path.ChangeExtension(path, ".rwmeta")));
            ArkenNoteUpgrade note = Assert.IsType<ArkenNoteUpgrade>(FilesManager.LoadFile(path));
            Assert.Equal("Goblin Boss", note.Name);
            Assert.Equal(new[] { typeof(ArkenNoteFieldIcon), typeof(ArkenNoteFieldStatBlock5e) }, note.Fields.GetFields.Ordered.Select(f => f.Value.GetType()));
            Assert.Equal("5e Character", ConfigFileManager.GetVariable("DefaultNoteTemplate", ""));
        }

        // Rules of notes-3: no note without a name; an existing note is only replaced when the overwrite is confirmed.
        [Fact]
        public void NewNote_NeedsName_AsksBeforeOverwrite()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            string folder = FilePathLocation.ReturnNotesPath("", "");
            CreateNewNotePanel panel = NotesViews.Build<CreateNewNotePanel>("NewNotePanel").GetComponent<CreateNewNotePanel>();
            panel.Initialize(folder);
            panel.ConfirmNewNote();
            Assert.Empty(Directory.GetFiles(folder));

            string path = CreateFromTemplate("Adventure note", "Keep");
            CreateFromTemplate("Empty note", "Keep");
            Object.FindObjectOfType<YesNoPrompt>().AnswerPrompt(false);
            Assert.Single(((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.AllFields);
            EngineHost.RunFrame();
            CreateFromTemplate("Empty note", "Keep");
            Object.FindObjectOfType<YesNoPrompt>().AnswerPrompt(true);
            Assert.Empty(((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.AllFields);
        }

        // notes-38: legacy notes are written beside the selected world, read back by their meta, and converted (with their world) by the content upgrade.
        [Fact]
        public void LegacyNote_SavedLoadedAndUpgraded()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            string legacyWorld = FilePathLocation.dataPath + "Worlds/Old World/Old World.rwmeta";
            Directory.CreateDirectory(Path.GetDirectoryName(legacyWorld));
            FilesManager.SaveFile(new World("Old World"), legacyWorld);
            WorldManager.SelectWorld(new ContentItem(legacyWorld, FilesManager.LoadFile(legacyWorld), false));
            NoteManager.Initialize();

            ArkenNoteMeta meta = NoteManager.CreateNote("Bandit Camp", NoteManager.GetNoteType("Detailed Quest", NoteType.Categories.Quest), new NoteHierarchyCategory("Act 1", NoteType.Categories.Quest));

            Assert.True(File.Exists(FilePathLocation.dataPath + "Worlds/Old World/Notes/Quest/Bandit Camp.rwmeta"));
            DrasavoNote note = Assert.IsType<DrasavoNoteQuest>(NoteManager.LoadNote(meta));
            Assert.Equal("Bandit Camp", note.Name);
            // The map tiles' upgrade (maps part) is done; the upgrade the first start offers converts the notes.
            ConfigFileManager.SetConfigVariable("LegacyCartographerUpgraded", true);
            DrasavoLibraryUpgrade.UpgradeAllContent(true);

            ArkenNoteUpgrade upgraded = Assert.IsType<ArkenNoteUpgrade>(FilesManager.LoadFile(FilePathLocation.ReturnNotesPath("", "") + "Old World/Act 1/Bandit Camp.rwnote"));
            Assert.Equal("Bandit Camp", upgraded.Name);
            Assert.True(File.Exists(FilePathLocation.ReturnWorldsPath("", "") + "Old World.rworld"));
        }

        // notes-1/notes-2: a note opened in the note window shows each field's UI under its root folder.
        [Fact]
        public void OpenNote_ShowsItsFields()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            string path = CreateFromTemplate("Adventure note", "Harbour");

            StandaloneNoteWindow w = OpenWindow(path);

            Assert.Equal("Harbour", w.noteNameText.Text);
            Assert.NotNull(w.contentHolder.GetComponentInChildren<ArkenNoteFieldUICategory>());
            Assert.Equal("Note text", w.GetComponentInChildren<DrasavoNoteFieldUIText>().fieldName.Text);
        }

        // notes-11, notes-10: locking is saved in the note; undo brings back the note before a change, redo the change.
        [Fact]
        public void LockIsSaved_UndoRestoresFields()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            string path = CreateFromTemplate("Adventure note", "Tower");
            StandaloneNoteWindow w = OpenWindow(path);

            w.TriggerUndoPoint();
            w.BaseCategory.AddHorizontalLineField();
            w.SaveNote();
            Assert.Equal(2, ((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.GetFields.Count);
            w.Undo();
            Assert.Single(((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.GetFields.Ordered);
            w.Redo();
            Assert.Equal(2, ((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.GetFields.Count);

            w.ToggleNoteLock();
            Assert.True(w.Locked);
            Assert.True(((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Locked);
        }

        // notes-4: the open note's layout is saved as a named template and offered when the next note is made; deleted, its file goes.
        [Fact]
        public void NoteLayout_SavedAsTemplate()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            StandaloneNoteWindow w = OpenWindow(CreateFromTemplate("5e Spell", "Fireball"));

            w.CreateNotePreset();
            Answer("My Spell");

            ArkenNoteUpgrade template = (ArkenNoteUpgrade)FilesManager.LoadFile(FilePathLocation.ReturnNotePresetsPath("", "") + "My Spell.rwnp");
            Assert.IsType<ArkenNoteField5eSpellBlock>(template.Fields.AllFields.Single());
            string path = CreateFromTemplate("My Spell", "Frostbolt");
            Assert.IsType<ArkenNoteField5eSpellBlock>(((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.AllFields.Single());

            Object.FindObjectsOfType<NotePresetButton>().First(b => b.myButton.Text == "My Spell").Delete();
            Object.FindObjectOfType<YesNoPrompt>().AnswerPrompt(true);
            Assert.False(File.Exists(FilePathLocation.ReturnNotePresetsPath("", "") + "My Spell.rwnp"));
        }

        // notes-6, notes-12: the hover text goes to the note and its meta; a rename moves the files and the window follows.
        [Fact]
        public void HoverTextAndRename()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            string path = CreateFromTemplate("Adventure note", "Old Mill");
            StandaloneNoteWindow w = OpenWindow(path);

            w.ChangeHoverText();
            Answer("A ruined mill");
            w.StartNoteRename();
            Answer("Haunted Mill");

            string renamed = Path.GetDirectoryName(path).Replace('\\', '/') + "/Haunted Mill.rwnote";
            Assert.False(File.Exists(path));
            Assert.Equal(renamed, w.MyNoteContent.FullFilePath);
            ArkenNoteUpgrade note = (ArkenNoteUpgrade)FilesManager.LoadFile(renamed);
            Assert.Equal("Haunted Mill", note.Name);
            Assert.Equal("A ruined mill", note.TooltipSummary);
            Assert.Equal("A ruined mill", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(Path.ChangeExtension(renamed, ".rwmeta"))).TooltipSummary);
        }

        // notes-13: aliases added in the alias panel are saved in the note and its meta; a repeated one is refused; a removed one goes.
        [Fact]
        public void Aliases_SavedInNoteAndMeta()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            string path = CreateFromTemplate("Empty note", "Captain Vex");
            StandaloneNoteWindow w = OpenWindow(path);

            w.ChangeAliases();
            NoteAliasPanel panel = Object.FindObjectOfType<NoteAliasPanel>();
            foreach (string alias in new[] { "Vex", "The Captain", "Vex" })
            {
                panel.nameField.text = alias;
                panel.AddAlias();
            }
            panel.RemoveAlias("The Captain");
            panel.Close();

            Assert.Equal(new[] { "Vex" }, ((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Aliases);
            Assert.Equal(new[] { "Vex" }, ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(Path.ChangeExtension(path, ".rwmeta")))._aliases);
            Assert.Equal("Vex; ", w.noteAliasText.Text);
        }

        /// <summary>In a fresh notes scene, a note from the empty template holding one rollable table, "NAME table"; returns its path.</summary>
        static string RollableTableNote(string name)
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            string path = CreateFromTemplate("Empty note", name);
            ArkenNoteUpgrade note = (ArkenNoteUpgrade)FilesManager.LoadFile(path);
            note.Fields.AddRollableTableField(name + " table");
            FilesManager.SaveFile(note, path);
            return path;
        }

        // notes-26: rows added in the table's UI are saved; a roll shows its value and the row holding it.
        [Fact]
        public void RollableTable_AddRowsAndRoll()
        {
            string path = RollableTableNote("Loot");
            var table = OpenWindow(path).GetComponentInChildren<global::Arken.ContentContainers.ArkenNoteFieldUIRollableTable>();

            table.noOfRowsInput.text = "2";
            table.AddRow();
            table.Roll();

            ArkenNoteFieldRollableTable saved = (ArkenNoteFieldRollableTable)((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.AllFields.Single();
            Assert.Equal(new[] { 1, 2, 3 }, saved.Rows.Select(r => r.To));
            Assert.Matches("^Value: [1-3]\nEnter outcome here$", table.rollValueText.Text);
        }

        // Rules of notes-26: a widened row pushes the next rows on; a roll highlights the one row holding its value; an empty table says so.
        [Fact]
        public void RollableTable_RangesStayInSequence_OneRowHighlighted()
        {
            string path = RollableTableNote("Weather");
            var table = OpenWindow(path).GetComponentInChildren<global::Arken.ContentContainers.ArkenNoteFieldUIRollableTable>();
            table.noOfRowsInput.text = "2";
            table.AddRow();
            var rows = table.GetComponentsInChildren<global::Arken.ContentContainers.ArkenNoteFieldUIRollableTableRow>();

            rows[0].SetTo("3");
            table.Roll();

            ArkenNoteFieldRollableTable saved = (ArkenNoteFieldRollableTable)((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Fields.AllFields.Single();
            Assert.Equal(new[] { 4, 5 }, saved.Rows.Skip(1).Select(r => r.From));
            Assert.Equal(new[] { 3, 4, 5 }, saved.Rows.Select(r => r.To));
            int value = int.Parse(table.rollValueText.Text.Split('\n')[0].Substring("Value: ".Length));
            var lit = Assert.Single(rows, r => r.highlightImage.activeSelf);
            Assert.InRange(value, lit.Row.From, lit.Row.To);
            foreach (var row in rows)
                row.RemoveRow();
            table.Roll();
            Assert.Equal("Table has no rows", table.rollValueText.Text);
        }

        // notes-31: the index file keeps each indexed meta; loaded again it gives the same items.
        [Fact]
        public void Index_SavedAndLoaded()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            CreateFromTemplate("Empty note", "Goblin Boss");
            string indexed = Assert.Single(DrasavoIndex.Index).FullPathRelative;

            DrasavoIndex.SaveIndex(DrasavoIndex.IndexCopy);
            DrasavoIndex.Initialize();
            DrasavoIndex.LoadIndex();

            Assert.Equal(indexed, Assert.Single(DrasavoIndex.Index).FullPathRelative);
        }

        // notes-36: a world's description and the picture picked for it are saved in its .rworld; the selected world is selected again at start.
        [Fact]
        public void World_DescriptionSaved_SelectionRestored()
        {
            string dir = NotesScene.Fresh();
            ContentItem world = NotesScene.NewWorld("Eldoria");
            SelectedWorldPanel panel = NotesViews.Build<SelectedWorldPanel>("SelectedWorldPanel").GetComponent<SelectedWorldPanel>();
            File.WriteAllBytes(dir + "Map.png", new Texture2D(3, 2).EncodeToPNG());
            Crosstales.FB.FileBrowser.QueueResult(dir + "Map.png");

            panel.Initialize(world);
            panel.DescriptionChanged("Islands of the west");
            panel.SelectWorldImage();
            EngineHost.RunFrames(2);
            WorldManager.SelectWorld(NotesScene.NewWorld("Other"));
            WorldManager.SelectWorld(world);
            WorldManager.Initialize();

            Assert.Equal(world.FullFilePath, WorldManager.CurrentWorld.FullFilePath);
            World saved = (World)FilesManager.LoadFile(world.FullFilePath);
            Assert.Equal("Islands of the west", saved.Description);
            Assert.Equal(3, saved.WorldImage.GetTexture(false).width);
            Assert.Equal(Color.white, panel.worldImage.color);
        }

        // notes-37: campaigns are kept beside the selected world and come back when the world is selected again.
        [Fact]
        public void Campaigns_SavedPerWorld()
        {
            NotesScene.Fresh();
            ContentItem world = NotesScene.NewWorld("Eldoria");
            CampaignManager.Initialize();
            WorldManager.SelectWorld(world);

            CampaignManager.CreateCampaign("Curse of the Tide");
            CampaignManager.SelectCampaignByName("Curse of the Tide");
            CampaignManager.SaveCurrentCampaign();
            CampaignManager.Initialize();

            Campaign c = Assert.Single(CampaignManager.GetAllCampaigns);
            Assert.Equal("Eldoria", c.World);
            Assert.Equal("Curse of the Tide", CampaignManager.CurrentCampaign.Name);
        }

        // notes-32: a new note's meta is indexed; a name search finds it, a type filter keeps it, another name does not.
        [Fact]
        public void NewNote_FoundBySearch()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            CreateFromTemplate("Empty note", "Goblin Boss");
            List<string> found = new List<string>();

            SearchIndex.StartSearch(new List<SearchIndex.FilterPair> { SearchIndex.GetFilterPairForSearchTerm("goblin") }, found.Add);
            SearchIndex.StartSearch(new List<SearchIndex.FilterPair> { SearchIndex.GetFilterPairForSearchTerm("boss"), SearchIndex.GetFilterPairForSearchTerm("type:note") }, found.Add);
            SearchIndex.StartSearch(new List<SearchIndex.FilterPair> { SearchIndex.GetFilterPairForSearchTerm("dragon") }, found.Add);

            Assert.Equal(2, found.Count);
            Assert.All(found, p => Assert.EndsWith("Goblin Boss.rwmeta", p));
        }

        // Rule: search terms with a filter prefix become that filter, other text a name filter.
        [Fact]
        public void SearchTerms_BecomeFilters()
        {
            Assert.Equal("tag", SearchIndex.GetFilterPairForSearchTerm("t:Forest").FilterType);
            Assert.Equal("pack", SearchIndex.GetFilterPairForSearchTerm("PACK:core").FilterType);
            Assert.Equal("creator", SearchIndex.GetFilterPairForSearchTerm("c:me").FilterType);
            Assert.Equal("name", SearchIndex.GetFilterPairForSearchTerm("goblin").FilterType);
            Assert.Null(SearchIndex.GetFilterPairForSearchTerm(""));
        }
    }
}
