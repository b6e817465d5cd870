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

        // notes-11, notes-10: locking is saved in the note; undo brings back the note before a change.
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

            w.ToggleNoteLock();
            Assert.True(w.Locked);
            Assert.True(((ArkenNoteUpgrade)FilesManager.LoadFile(path)).Locked);
        }

        // notes-37: campaigns are kept beside the selected world and come back when the world is selected again.
        [Fact]
        public void Campaigns_SavedPerWorld()
        {
            string dir = NotesScene.Fresh();
            string worldPath = FilePathLocation.ReturnWorldsPath("", "") + "Eldoria/Eldoria.rworld";
            Directory.CreateDirectory(Path.GetDirectoryName(worldPath));
            FilesManager.SaveFile(new World("Eldoria"), worldPath);
            CampaignManager.Initialize();
            WorldManager.SelectWorld(new ContentItem(worldPath, FilesManager.LoadFile(worldPath), false));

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
