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

    /// <summary>Note jobs through the started Toolkit's encyclopedia and its note windows' buttons.</summary>
    public partial class NotesStartTests
    {
        // No note without a name; a note of the same name is replaced only when the overwrite is confirmed,
        // and the replaced note the side panel shows is not saved back over the new one; the template used becomes the default.
        [Fact]
        public void ANewNoteNeedsANameAndReplacesAShownNoteOnlyWhenConfirmed()
        {
            StartMainScene();
            string note = CreateNote("Keep", "Adventure note");
            Click(EncyclopediaMenu.instance.transform.Find("NewNoteButton").gameObject);
            EngineHost.RunFrames(2);
            CreateNewNotePanel panel = Object.FindObjectOfType<CreateNewNotePanel>();
            GameObject confirm = panel.transform.Find("ConfirmButton").gameObject;

            Click(confirm);
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(note), "*.rwnote"));
            Click(TemplateButton(panel, "5e Character").myButton.gameObject);
            Type(panel.nameField, "Keep");
            Click(confirm);
            Click(Object.FindObjectOfType<YesNoPrompt>().transform.Find("No").gameObject);
            EngineHost.RunFrames(2);
            Assert.Equal(new[] { typeof(ArkenNoteFieldText) }, Saved(note).Fields.AllFields.Select(f => f.GetType()));
            Click(confirm);
            Click(Object.FindObjectOfType<YesNoPrompt>().transform.Find("Yes").gameObject);
            EngineHost.RunFrames(5);

            Assert.Equal(new[] { typeof(ArkenNoteFieldIcon), typeof(ArkenNoteFieldStatBlock5e) }, Saved(note).Fields.GetFields.Ordered.Select(f => f.Value.GetType()));
            Assert.True(File.Exists(Path.ChangeExtension(note, ".rwmeta")));
            Assert.NotNull(EncyclopediaMenu.instance.notePanel.GetComponentInChildren<DrasavoNoteFieldUIStatBlock5e>());
            Assert.Equal("5e Character", ConfigFileManager.GetVariable("DefaultNoteTemplate", ""));
        }

        // The shown note's layout is saved as a named template from the encyclopedia's button and offered for the
        // next note; its cross deletes it.
        [Fact]
        public void ANotesLayoutSavedAsATemplateMakesTheNextNoteAndIsDeletedByItsCross()
        {
            StartMainScene();
            CreateNote("Fireball", "5e Spell");
            Click(EncyclopediaMenu.instance.transform.Find("NewTemplateButton").gameObject);
            Answer("My Spell");
            string template = FilePathLocation.ReturnNotePresetsPath("", "") + "My Spell.rwnp";
            Assert.IsType<ArkenNoteField5eSpellBlock>(((ArkenNoteFieldCategory)FilesManager.LoadFile(template)).AllFields.Single());

            string note = CreateNote("Frostbolt", "My Spell");
            Assert.IsType<ArkenNoteField5eSpellBlock>(Saved(note).Fields.AllFields.Single());

            Click(EncyclopediaMenu.instance.transform.Find("NewNoteButton").gameObject);
            EngineHost.RunFrames(2);
            Click(TemplateButton(Object.FindObjectOfType<CreateNewNotePanel>(), "My Spell").closeButton);
            Click(Object.FindObjectOfType<YesNoPrompt>().transform.Find("Yes").gameObject);
            Assert.False(File.Exists(template));
        }

        // The hover text goes to the note and its meta; the name's button renames the files and the panel follows.
        [Fact]
        public void TheNoteIsRenamedByItsNameAndGivenHoverTextByItsButton()
        {
            StartMainScene();
            string path = CreateNote("Old Mill", "Adventure note");
            StandaloneNoteWindow w = EncyclopediaMenu.instance.notePanel;

            Click(w.highlightTextBtn.gameObject);
            Answer("A ruined mill");
            Click(w.noteNameText.gameObject);
            Answer("Haunted Mill");

            string renamed = Path.GetDirectoryName(path).Replace('\\', '/') + "/Haunted Mill.rwnote";
            Assert.False(File.Exists(path));
            Assert.Equal(renamed, w.MyNoteContent.FullFilePath);
            ArkenNoteUpgrade note = Saved(renamed);
            Assert.Equal("Haunted Mill", note.Name);
            Assert.Equal("A ruined mill", note.TooltipSummary);
            Assert.Equal("A ruined mill", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(Path.ChangeExtension(renamed, ".rwmeta"))).TooltipSummary);
        }

        // Aliases typed in the alias panel are saved in the note and its meta; a repeated one is refused; a removed one goes.
        [Fact]
        public void AliasesAddedAndRemovedInTheAliasPanelAreSavedInNoteAndMeta()
        {
            StartMainScene();
            string path = CreateNote("Captain Vex");
            StandaloneNoteWindow w = EncyclopediaMenu.instance.notePanel;

            Click(w.aliasButton.gameObject);
            NoteAliasPanel panel = Object.FindObjectOfType<NoteAliasPanel>();
            foreach (string alias in new[] { "Vex", "The Captain", "Vex" })
            {
                Type(panel.nameField, alias);
                Click(panel.transform.Find("AddButton").gameObject);
            }
            NoteAliasButton captain = panel.presetHolder.GetComponentsInChildren<NoteAliasButton>().Single(b => b.aliasName.Text == "The Captain");
            Click(captain.transform.Find("RemoveButton").gameObject);
            Click(Object.FindObjectOfType<YesNoPrompt>().transform.Find("Yes").gameObject);
            Click(panel.transform.Find("CloseButton").gameObject);

            Assert.Equal(new[] { "Vex" }, Saved(path).Aliases);
            Assert.Equal(new[] { "Vex" }, ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(Path.ChangeExtension(path, ".rwmeta")))._aliases);
            Assert.Equal("Vex; ", w.noteAliasText.Text);
        }

        /// <summary>A rollable table "NAME" added from the shown note's menu, in edit mode; gives its UI.</summary>
        static global::Arken.ContentContainers.ArkenNoteFieldUIRollableTable RollableTable(string name)
        {
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Rollable Table");
            Answer(name);
            EngineHost.RunFrames(5);
            var table = panel.GetComponentInChildren<global::Arken.ContentContainers.ArkenNoteFieldUIRollableTable>();
            Click(table.transform.Find("EditButton").gameObject);
            return table;
        }

        // Rows added by the table's button are saved; its roll button shows a value and the row holding it.
        [Fact]
        public void RowsAddedToARollableTableAreSavedAndARollShowsItsRow()
        {
            StartMainScene();
            string note = CreateNote("Loot");
            var table = RollableTable("Loot table");

            Type(table.noOfRowsInput, "2");
            Click(table.addRowBtn);
            Click(table.transform.Find("RollButton").gameObject);

            ArkenNoteFieldRollableTable saved = (ArkenNoteFieldRollableTable)Saved(note).Fields.AllFields.Single();
            Assert.Equal(new[] { 1, 2, 3 }, saved.Rows.Select(r => r.To));
            Assert.Matches("^Value: [1-3]\nEnter outcome here$", table.rollValueText.Text);
        }

        // A widened row pushes the next rows on; a roll highlights the one row holding its value; a removed row goes.
        [Fact]
        public void ARollableTablesRangesStayInSequenceAndOneRowIsHighlighted()
        {
            StartMainScene();
            string note = CreateNote("Weather");
            var table = RollableTable("Weather table");
            Type(table.noOfRowsInput, "2");
            Click(table.addRowBtn);
            EngineHost.RunFrames(5);
            var rows = table.GetComponentsInChildren<global::Arken.ContentContainers.ArkenNoteFieldUIRollableTableRow>();

            Type(rows[0].toField, "3");
            Click(table.transform.Find("RollButton").gameObject);

            ArkenNoteFieldRollableTable saved = (ArkenNoteFieldRollableTable)Saved(note).Fields.AllFields.Single();
            Assert.Equal(new[] { 4, 5 }, saved.Rows.Skip(1).Select(r => r.From));
            Assert.Equal(new[] { 3, 4, 5 }, saved.Rows.Select(r => r.To));
            int value = int.Parse(table.rollValueText.Text.Split('\n')[0].Substring("Value: ".Length));
            var lit = Assert.Single(rows, r => r.highlightImage.activeSelf);
            Assert.InRange(value, lit.Row.From, lit.Row.To);
            Click(rows[2].removeRowBtn);
            Assert.Equal(2, ((ArkenNoteFieldRollableTable)Saved(note).Fields.AllFields.Single()).Rows.Count);
        }

        // The index file keeps each indexed meta; loaded again it gives the same items.
        [Fact]
        public void TheIndexIsSavedAndLoadedAgain()
        {
            StartMainScene();
            CreateNote("Goblin Boss");
            // The blank map the start opens is indexed beside it.
            string indexed = Assert.Single(DrasavoIndex.Index, i => i.FileName != "New Map.rwmeta").FullPathRelative;

            DrasavoIndex.SaveIndex(DrasavoIndex.IndexCopy);
            DrasavoIndex.Initialize();
            DrasavoIndex.LoadIndex();

            Assert.Equal(indexed, Assert.Single(DrasavoIndex.Index, i => i.FileName != "New Map.rwmeta").FullPathRelative);
        }

        // An older version's notes (a quest note beside its world) are converted, with their world, when the upgrade
        // the first start offers is accepted.
        [Fact]
        public void LegacyNotesAreConvertedByTheUpgradeTheFirstStartOffers()
        {
            StartWith(() =>
            {
                FilePathLocation.SetPaths(Path.Combine(folder, "data") + "/");
                Directory.CreateDirectory(FilePathLocation.dataPath + "MyAssets/Tiles");
                string legacyWorld = FilePathLocation.dataPath + "Worlds/Old World/Old World.rwmeta";
                Directory.CreateDirectory(Path.GetDirectoryName(legacyWorld));
                FilesManager.SaveFile(new World("Old World"), legacyWorld);
                WorldManager.SelectWorld(new ContentItem(legacyWorld, FilesManager.LoadFile(legacyWorld), false));
                NoteManager.Initialize();
                NoteManager.CreateNote("Bandit Camp", NoteManager.GetNoteType("Detailed Quest", NoteType.Categories.Quest), new NoteHierarchyCategory("Act 1", NoteType.Categories.Quest));
                Assert.True(File.Exists(FilePathLocation.dataPath + "Worlds/Old World/Notes/Quest/Bandit Camp.rwmeta"));
                // The map tiles' upgrade (maps part) is done.
                ConfigFileManager.SetConfigVariable("LegacyCartographerUpgraded", true);
            });

            Click(Object.FindObjectsOfType<YesNoPrompt>().Single(p => p.promptText.Text.StartsWith("Welcome")).transform.Find("Yes").gameObject);
            EngineHost.RunFrames(2);

            ArkenNoteUpgrade upgraded = Assert.IsType<ArkenNoteUpgrade>(FilesManager.LoadFile(FilePathLocation.ReturnNotesPath("", "") + "Old World/Act 1/Bandit Camp.rwnote"));
            Assert.Equal("Bandit Camp", upgraded.Name);
            Assert.True(File.Exists(FilePathLocation.ReturnWorldsPath("", "") + "Old World.rworld"));
        }

        // The world selected last (kept in the config) is selected again at the Toolkit's start.
        [Fact]
        public void TheWorldSelectedLastIsSelectedAgainAtStart()
        {
            string world = null;
            StartWith(() =>
            {
                FilePathLocation.SetPaths(Path.Combine(folder, "data") + "/");
                world = FilePathLocation.ReturnWorldsPath("", "") + "Eldoria/Eldoria.rworld";
                Directory.CreateDirectory(Path.GetDirectoryName(world));
                FilesManager.SaveFile(new World("Eldoria"), world);
                ConfigFileManager.SetConfigVariable("LastWorldSelected", world.Substring(FilePathLocation.dataPath.Length));
            });

            Assert.Equal(world, WorldManager.CurrentWorld.FullFilePath);
            Assert.Equal("Eldoria", ((World)WorldManager.CurrentWorld.Content).Name);
        }
    }
}
