using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Notes
{
    /// <summary>The notes managers in the Toolkit's started main scene (notes-1, notes-2, notes-3, notes-5, notes-7, notes-9, notes-27, notes-28, notes-31, notes-32, notes-35).</summary>
    public partial class NotesStartTests : Tests.Arken.Core.ToolkitFolder, System.IDisposable
    {
        // The main scene's taskbar (DrasavoBar) stays subscribed to the library's static pack event after the run.
        void System.IDisposable.Dispose()
        {
            typeof(DrasavoLibraryUpgrade).GetField("OnEnabledPacksChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Dispose();
        }

        string CreateNote(string name)
        {
            EncyclopediaMenu.instance.CreateNote();
            EngineHost.RunFrame();
            CreateNewNotePanel panel = Object.FindObjectOfType<CreateNewNotePanel>();
            panel.presetHolder.GetComponentsInChildren<NotePresetButton>().First(b => b.myButton.Text == "Empty note").Selected();
            panel.nameField.text = name;
            panel.ConfirmNewNote();
            EngineHost.RunFrames(5);
            return FilePathLocation.ReturnNotesPath("", "") + name + ".rwnote";
        }

        [Fact]
        public void InTheStartedMainSceneANewNoteIsListedShownAndFoundBySearch()
        {
            StartMainScene();
            string note = CreateNote("Goblin");

            Assert.Equal(new[] { "Goblin" }, EncyclopediaMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>().Select(b => b.GetComponent<TextButton>().Text));
            Assert.Equal(note, EncyclopediaMenu.instance.notePanel.MyNoteContent.FullFilePath);

            TaskbarSearch.instance.SetSearchText("Gob");
            EngineHost.RunFrames(10);
            DrasavoBaseMetaViewer found = Assert.Single(TaskbarSearch.instance.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>(), v => v.GetComponent<DrasavoTextImageButton>().Text != "New Map");
            Assert.Equal("Goblin", found.GetComponent<DrasavoTextImageButton>().Text);
        }

        [Fact]
        public void DeletingANoteFromItsMenuAsksThenRemovesItsFileAndButton()
        {
            StartMainScene();
            string note = CreateNote("Orc");

            RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("delete note", new ContentItem(note, null, false)));
            EngineHost.RunFrame();
            Object.FindObjectOfType<YesNoPrompt>().AnswerPrompt(true);
            EngineHost.RunFrames(3);

            Assert.False(File.Exists(note));
            Assert.Empty(EncyclopediaMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>());
        }

        // notes-7
        [Fact]
        public void AFieldPickedFromTheAddMenuIsAddedToTheShownNoteAndSaved()
        {
            StartMainScene();
            string note = CreateNote("Cave");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;

            panel.AddNoteFieldPressed();
            EngineHost.RunFrame();
            Pick("Text");
            Answer("Lore");

            Assert.Equal("Lore", Assert.Single(((ArkenNoteUpgrade)FilesManager.LoadFile(note)).Fields.AllFields).Name);
            Assert.Equal("Lore", panel.GetComponentInChildren<DrasavoNoteFieldUIText>().fieldName.Text);
        }

        // notes-28
        [Fact]
        public void JumpingToAFieldOpensTheClosedFolderThatHoldsIt()
        {
            StartMainScene();
            CreateNote("Vault");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            var folder = panel.BaseCategory.AddCategoryField("Secrets");
            var lore = folder.AddTextField("Lore");
            folder.SetOpen(false);
            panel.RefreshWindow();
            EngineHost.RunFrames(2);
            Assert.Null(lore.GameObject);

            panel.JumpToNoteField(lore);
            EngineHost.RunFrames(3);

            Assert.True(folder.Open);
            Assert.NotNull(lore.GameObject);
        }

        // notes-27
        [Fact]
        public void TheControllableFieldsTouchSettingIsSavedInTheNote()
        {
            StartMainScene();
            string note = CreateNote("Scout");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            panel.BaseCategory.AddControllableField();
            panel.RefreshWindow();
            EngineHost.RunFrames(2);

            ArkenNoteFieldUIControllable ui = panel.GetComponentInChildren<ArkenNoteFieldUIControllable>();
            ui.SetTouchControl(true);
            ui.Save();

            ArkenNoteFieldControllable saved = Assert.IsType<ArkenNoteFieldControllable>(Assert.Single(((ArkenNoteUpgrade)FilesManager.LoadFile(note)).Fields.AllFields));
            Assert.True(saved.TouchControl);
        }

        // notes-9
        [Fact]
        public void ACopiedFieldIsPastedFromTheNotesMenu()
        {
            StartMainScene();
            string note = CreateNote("Camp");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            var lore = panel.BaseCategory.AddTextField("Lore");
            RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("copynotefield", new ContentItem("", lore)));

            RightClick(panel.gameObject);
            Pick("Paste Field");
            panel.SaveNote();

            Assert.Equal(new[] { "Lore", "Lore" }, ((ArkenNoteUpgrade)FilesManager.LoadFile(note)).Fields.AllFields.Select(f => f.Name));
        }

        // notes-2: a double-clicked note opens in a window of its own; clicked again, that window is raised, not doubled.
        [Fact]
        public void ADoubleClickedNoteOpensInItsOwnWindowOnce()
        {
            StartMainScene();
            string note = CreateNote("Harbour");
            GameObject button = EncyclopediaMenu.instance.folderArea.GetComponentInChildren<DrasavoFileButton>().gameObject;
            void DoubleClick()
            {
                Input.SetMouseButton(0, true);
                EngineHost.RunFrame();
                Input.SetMouseButton(0, false);
                EngineHost.RunFrame();
                Input.SetMouseButton(0, true);
                EngineHost.RunFrame();
                ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
                Input.SetMouseButton(0, false);
                EngineHost.RunFrames(30);
            }

            DoubleClick();
            DoubleClick();

            StandaloneNoteWindow window = Object.FindObjectsOfType<StandaloneNoteWindow>().Single(w => w != EncyclopediaMenu.instance.notePanel);
            Assert.Equal(note, window.MyNoteContent.FullFilePath);
        }

        // notes-31: a full rebuild indexes the meta files and drops stale entries; a folder rebuilt without its subfolders keeps theirs.
        [Fact]
        public void TheIndexIsRebuiltFromTheMetaFilesWholeOrForOneFolder()
        {
            StartMainScene();
            CreateNote("Lighthouse");
            string notes = FilePathLocation.ReturnNotesPath("", "");
            void Rebuild(System.Action start)
            {
                bool completed = false;
                VoidEvent done = () => completed = true;
                IndexFunctionsManager.OnIndexComplete += done;
                start();
                for (int i = 0; i < 600 && !completed; i++)
                    EngineHost.RunFrame();
                IndexFunctionsManager.OnIndexComplete -= done;
                Assert.True(completed);
            }

            DrasavoIndex.SaveIndex(new System.Collections.Generic.List<ArkenIndexItem> { new ArkenIndexItem(notes + "Gone.rwmeta", "", "") });
            Rebuild(() => IndexFunctionsManager.instance.FullIndexRebuild());
            Assert.Equal("Lighthouse.rwmeta", Assert.Single(DrasavoIndex.Index, i => i.FileName != "New Map.rwmeta").FileName);

            DrasavoIndex.SaveIndex(new System.Collections.Generic.List<ArkenIndexItem> { new ArkenIndexItem(notes + "Gone.rwmeta", "", ""), new ArkenIndexItem(notes + "Deep/Old.rwmeta", "", "") });
            Rebuild(() => IndexFunctionsManager.instance.PartialIndexRebuild("", "", "Encyclopedia/Notes", false));
            Assert.Equal(new[] { "Old.rwmeta", "Lighthouse.rwmeta" }, DrasavoIndex.Index.Select(i => i.FileName));
        }

        // notes-35: a die type's colour picked in its options is kept in the config and shown when the options open again.
        [Fact]
        public void ADiceColourPickedForADieTypeIsKeptAndShownAgain()
        {
            StartMainScene();
            ArkenColourSelector Swatch(string name) => NotesViews.Build<ArkenColourSelector>(name, null, typeof(UnityEngine.UI.Image)).GetComponent<ArkenColourSelector>();
            SetDiceColourOptions options = NotesViews.Build<SetDiceColourOptions>("d20Colours", o =>
            {
                o.diceType = DeterministicDice.diceTypeList.d20;
                o.diceColourSelector = Swatch("Dice");
                o.textColourSelector = Swatch("Text");
                o.resultColourSelector = Swatch("Result");
            }).GetComponent<SetDiceColourOptions>();

            options.BeginSetDiceColour();
            EngineHost.RunFrame();
            PickColour(Color.green);
            options.diceColourSelector.GetComponent<UnityEngine.UI.Image>().color = Color.white;
            options.gameObject.SetActive(false);
            options.gameObject.SetActive(true);

            Assert.Equal(Color.green, ConfigFileManager.GetVariable("Dice-d20-Colour", Color.blue));
            Assert.Equal(Color.green, options.diceColourSelector.GetComponent<UnityEngine.UI.Image>().color);
        }

        // notes-27: the size and vision rows save what is typed and ticked; dark and night vision exclude each other.
        [Fact]
        public void TheSizeAndVisionRowsAreSavedInTheNote()
        {
            StartMainScene();
            string note = CreateNote("Wolf");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            panel.BaseCategory.AddSizeField();
            panel.BaseCategory.AddVisionField();
            panel.RefreshWindow();
            EngineHost.RunFrames(2);
            DrasavoNoteFieldUIVision vision = panel.GetComponentInChildren<DrasavoNoteFieldUIVision>();

            panel.GetComponentInChildren<global::Arken.ContentContainers.ArkenNoteFieldUISize>().SetSize("2.5");
            vision.SetVisionState(true);
            vision.SetNightvision(true);
            vision.SetDarkvision(true);

            ArkenNoteUpgrade saved = (ArkenNoteUpgrade)FilesManager.LoadFile(note);
            Assert.Equal(2.5f, saved.Fields.SizeField.SquareSize);
            Assert.True(saved.Fields.VisionField.VisionActivated);
            Assert.True(saved.Fields.VisionField.DarkVision);
            Assert.False(saved.Fields.VisionField.NightVision);
            Assert.False(vision.nightVisionCheckbox.isOn);
        }

        // notes-32: a term typed with a filter prefix and Enter becomes a filter chip the search keeps; removing the chip closes the search.
        [Fact]
        public void ATypedFilterBecomesAChipThatKeepsTheSearchUntilRemoved()
        {
            StartMainScene();
            CreateNote("Goblin");
            TaskbarSearch search = TaskbarSearch.instance;

            search.searchField.ActivateInputField();
            search.searchField.text = "type:note";
            Input.SetKey(KeyCode.Return, true);
            search.searchField.DeactivateInputField();
            Input.SetKey(KeyCode.Return, false);
            EngineHost.RunFrames(10);

            SearchFilterBtn chip = Assert.Single(search.searchFilterHolder.GetComponentsInChildren<SearchFilterBtn>());
            Assert.Equal("type: note", chip.myText.Text);
            Assert.Equal("", search.searchField.text);
            Assert.Equal("Goblin", Assert.Single(search.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>()).GetComponent<DrasavoTextImageButton>().Text);
            chip.RemoveFilter();
            EngineHost.RunFrames(3);
            Assert.Empty(search.searchFilterHolder.GetComponentsInChildren<SearchFilterBtn>());
            Assert.False(search.searchContentBox.activeSelf);
        }

        // Rules of notes-9 and notes-7: a copied text field's look is pasted onto another text field; a size field already in the note is offered disabled.
        [Fact]
        public void ACopiedFieldsLookIsPastedAndASecondSizeFieldIsNotOffered()
        {
            StartMainScene();
            string note = CreateNote("Inn");
            var root = EncyclopediaMenu.instance.notePanel.BaseCategory;
            var lore = root.AddTextField("Lore");
            lore.SetHeadingColor(Color.red);
            root.AddTextField("Rumours");
            root.AddSizeField();
            StandaloneNoteWindow panel = Refreshed();
            RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("copynotefield", new ContentItem("", lore)));

            RightClick(panel.GetComponentsInChildren<DrasavoNoteFieldUIText>().Single(t => t.fieldName.Text == "Rumours").inputField.gameObject);
            Assert.False(Hover("Add Field Above", "Properties", "Size").GetComponent<TextButton>().interactable);
            Pick("Paste Field properties");

            Assert.Equal(Color.red, ((ArkenNoteFieldText)Saved(note).Fields.AllFields.Single(f => f.Name == "Rumours")).HeadingColor);
        }

        // notes-7: a field is moved up and another removed from their field menus; the note is saved in the new order.
        [Fact]
        public void FieldsAreMovedUpAndRemovedFromTheirMenus()
        {
            StartMainScene();
            string note = CreateNote("Market");
            var root = EncyclopediaMenu.instance.notePanel.BaseCategory;
            foreach (string name in new[] { "A", "B", "C" })
                root.AddTextField(name);
            StandaloneNoteWindow panel = Refreshed();
            GameObject Row(string name) => panel.GetComponentsInChildren<DrasavoNoteFieldUIText>().Single(t => t.fieldName.Text == name).inputField.gameObject;

            RightClick(Row("B"));
            Pick("Move Up One");
            RightClick(Row("C"));
            Pick("Remove Field");

            Assert.Equal(new[] { "B", "A" }, Saved(note).Fields.GetFields.Ordered.Select(f => f.Value.Name));
        }

        // notes-31: with indexing at start chosen in the index settings, the index loaded at start takes the library's notes again.
        [Fact]
        public void WithIndexingAtStartChosenTheIndexLoadedAtStartTakesTheNotesAgain()
        {
            StartMainScene();
            CreateNote("Quay");
            DrasavoIndex.SaveIndex(new System.Collections.Generic.List<ArkenIndexItem>());
            NotesViews.Build<ContentIndexPanel>("ContentIndexPanel").GetComponent<ContentIndexPanel>().SetIndexOnStartup(true);
            var shown = Object.FindObjectsOfType<TempPromptObject>().ToList();

            new GameObject("LoadIndex").AddComponent<LoadIndex>();
            for (int i = 0; i < 1000 && !Object.FindObjectsOfType<TempPromptObject>().Any(p => !shown.Contains(p) && p.promptText.Text == "All indexing complete!"); i++)
            {
                System.Threading.Thread.Sleep(10);
                EngineHost.RunFrame();
            }

            Assert.Equal("Quay.rwmeta", Assert.Single(DrasavoIndex.Index, i => i.FileName != "New Map.rwmeta").FileName);
        }
    }
}
