/*
 * Drives the toolkit's started main scene through its own UI, inside this test process, and checks
 * what reaches disk, the index and the open windows. StartMainScene or StartWith brings up the
 * scene. The helpers turn one user gesture (new note, double-click, format button) into clicks and
 * input spread over frames that EngineHost runs, so each waits a set number of frames for the UI
 * to react. Most tests then load the note file back through Saved or FilesManager.LoadFile rather
 * than trusting the UI. Static singletons such as EncyclopediaMenu.instance and
 * TaskbarSearch.instance carry the scene state between the helpers and the asserts.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Notes
{
    /// <summary>The notes managers in the Toolkit's started main scene.</summary>
    public partial class NotesStartTests : Tests.Arken.Core.ToolkitFolder, System.IDisposable
    {
        // The main scene's taskbar (DrasavoBar) stays subscribed to the library's static pack event after the run.
        void System.IDisposable.Dispose()
        {
            // Nulls the event's static backing field by reflection, which drops every handler at
            // once; removing handlers through the event itself would need the handler instances.
            // GetField returns null if the field is not found, and the call then throws.
            typeof(DrasavoLibraryUpgrade).GetField("OnEnabledPacksChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // The explicit interface method cannot be called by its simple name, so this resolves
            // to the other Dispose in scope and does not recurse.
            Dispose();
        }

        /// <summary>The start (as StartMainScene) with the config given what configure sets, as a former run left it.</summary>
        void StartWith(System.Action configure)
        {
            // The launcher files come first so that configure can overwrite them, and configure
            // runs before the process starts so the start reads what it wrote.
            LauncherFiles();
            configure();
            StartLauncherProcess();
            // The scenes must be registered before LoadScene can find "PreScene" by name.
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("PreScene");
            // RunUntilScene is given a limit of 3000 to reach "MainMenu2".
            RunUntilScene("MainMenu2", 3000);
            // One more frame so the newly loaded scene's objects get a frame before the caller
            // starts clicking.
            EngineHost.RunFrame();
        }

        /// <summary>The encyclopedia's new note button, the template's button, the name typed, the confirm button.</summary>
        static string CreateNote(string name, string template = "Empty note")
        {
            Click(EncyclopediaMenu.instance.transform.Find("NewNoteButton").gameObject);
            // Two frames let the create-note panel appear before it is looked up.
            EngineHost.RunFrames(2);
            CreateNewNotePanel panel = Object.FindObjectOfType<CreateNewNotePanel>();
            // Picks the template by its button's label, so template must match that label exactly.
            Click(TemplateButton(panel, template).myButton.gameObject);
            Type(panel.nameField, name);
            Click(panel.transform.Find("ConfirmButton").gameObject);
            // Five frames for the confirm to create and save the note.
            EngineHost.RunFrames(5);
            // The path is built, not read from the app: notes folder + name + ".rwnote", so
            // "Goblin" gives "<notes>Goblin.rwnote". Tests that check the file rely on this
            // naming.
            return FilePathLocation.ReturnNotesPath("", "") + name + ".rwnote";
        }

        /// <summary>
        /// First throws InvalidOperationException when no preset button carries that label.
        /// </summary>
        static NotePresetButton TemplateButton(CreateNewNotePanel panel, string template) =>
            panel.presetHolder.GetComponentsInChildren<NotePresetButton>().First(b => b.myButton.Text == template);

        /// <summary>Double-clicks the note's button in the encyclopedia; gives the note's own window.</summary>
        static StandaloneNoteWindow DoubleClick(string name)
        {
            // Finds the note's button by its label; First throws if no note has that name.
            GameObject button = EncyclopediaMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>().First(b => b.GetComponent<TextButton>().Text == name).gameObject;
            // Press, release, press across separate frames, so Input shows two presses close
            // together when the click event arrives.
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            // The click is sent while the button is still held down, after the second press.
            ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            Input.SetMouseButton(0, false);
            // Thirty frames for the standalone window to open.
            EngineHost.RunFrames(30);
            // Single throws when there is no extra window or more than one, so a second window
            // opened by a repeated double-click fails here.
            return Object.FindObjectsOfType<StandaloneNoteWindow>().Single(w => w != EncyclopediaMenu.instance.notePanel);
        }

        /// <summary>
        /// Find returns null for a missing child, and .gameObject then throws.
        /// </summary>
        static GameObject FormatButton(StandaloneNoteWindow w, string name) => w.noteFormatBar.transform.Find(name).gameObject;

        // A note from a template, a line added from its menu, its hover text set,
        // the line undone and redone and the note locked by the window's buttons; opened in its own window it shows the same.
        [Fact]
        public void ANoteFromATemplateEditedByTheWindowsButtonsReopensWithTheSameFields()
        {
            StartMainScene();
            string note = CreateNote("Tower", "Adventure note");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;

            // The right-click opens the panel's context menu, and Pick walks it item by item.
            RightClick(panel.gameObject);
            Pick("Add Field", "Horizontal Line");
            // The highlight button asks for the hover text, and Answer fills that prompt in.
            Click(panel.highlightTextBtn.gameObject);
            Answer("A ruined tower");
            Click(FormatButton(panel, "Undo"));
            // After Undo only the template's text field is on disk, so each change is saved as
            // soon as it is made.
            Assert.Equal(new[] { typeof(ArkenNoteFieldText) }, Saved(note).Fields.AllFields.Select(f => f.GetType()));
            Click(FormatButton(panel, "Redo"));
            Click(panel.noteLockBtn.gameObject);

            ArkenNoteUpgrade saved = Saved(note);
            Assert.Equal(new[] { typeof(ArkenNoteFieldText), typeof(ArkenNoteFieldHLine) }, saved.Fields.AllFields.Select(f => f.GetType()));
            // Read after the lock click, so this copy holds the line, the lock and the hover text.
            Assert.True(saved.Locked);
            Assert.Equal("A ruined tower", saved.TooltipSummary);
            StandaloneNoteWindow window = DoubleClick("Tower");
            Assert.Equal("Note text", window.GetComponentInChildren<DrasavoNoteFieldUIText>().fieldName.Text);
            Assert.NotNull(window.GetComponentInChildren<DrasavoNoteFieldUIHLine>());
            Assert.Equal("A ruined tower", window.noteHoverText.Text);
            // A locked note shows no format bar in its own window.
            Assert.False(window.noteFormatBar.activeSelf);
        }

        /// <summary>
        /// The search also lists "New Map", so the assertion at the end excludes it and needs
        /// Goblin to be the only other result.
        /// </summary>
        [Fact]
        public void InTheStartedMainSceneANewNoteIsListedShownAndFoundBySearch()
        {
            StartMainScene();
            string note = CreateNote("Goblin");

            // Exactly one button, labelled Goblin: the library starts with no other notes.
            Assert.Equal(new[] { "Goblin" }, EncyclopediaMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>().Select(b => b.GetComponent<TextButton>().Text));
            Assert.Equal(note, EncyclopediaMenu.instance.notePanel.MyNoteContent.FullFilePath);

            // Setting text directly raises the field's change event without typing; ten frames let
            // the results fill in.
            TaskbarSearch.instance.searchField.text = "Gob";
            EngineHost.RunFrames(10);
            DrasavoBaseMetaViewer found = Assert.Single(TaskbarSearch.instance.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>(), v => v.GetComponent<DrasavoTextImageButton>().Text != "New Map");
            Assert.Equal("Goblin", found.GetComponent<DrasavoTextImageButton>().Text);
        }

        // A second start on the data folder the first start left lists its saved note.
        [Fact]
        public void ASecondStartOnTheFirstStartsDataListsItsSavedNotes()
        {
            StartMainScene();
            CreateNote("Ruins");

            // A second instance gets a launcher folder of its own (again.App), while the lambda's
            // `folder` still refers to this first instance's folder.
            using (var again = new NotesStartTests())
            {
                // A new process: no script's instance is set yet.
                foreach (System.Type type in typeof(EverythingManager).Assembly.GetTypes())
                    if (typeof(Component).IsAssignableFrom(type) && !type.ContainsGenericParameters)
                        foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                            if (!field.IsInitOnly && typeof(Component).IsAssignableFrom(field.FieldType))
                                field.SetValue(null, null);
                again.StartWith(() =>
                {
                    // Points the second start's config at the first start's data folder, so it
                    // sees the note saved there.
                    File.WriteAllText(Path.Combine(again.App, "config.cfg"), "datapath=" + Path.Combine(folder, "data") + "/\nFirstTimeAccessibilityNew=0\n");
                    // Reloads the config from the file just written.
                    ConfigFileManager.Initialize();
                });
                EngineHost.RunFrames(5);

                // Assert.Single also proves that the earlier note is listed exactly once.
                Click(Assert.Single(EncyclopediaMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>()).gameObject);
                // The ?. makes a missing note a failed assertion rather than a
                // NullReferenceException.
                Assert.Equal(Path.Combine(folder, "data") + "/MyAssets/Encyclopedia/Notes/Ruins.rwnote", EncyclopediaMenu.instance.notePanel.MyNoteContent?.FullFilePath);
                Assert.Null(Object.FindObjectOfType<ErrorPrompt>());
            }
        }

        // The note's Delete in its file menu (handled by FileSelection: no menu offers the encyclopedia's own "delete note");
        // the deleted note was the one shown, and showing another does not save it back.
        [Fact]
        public void DeletingANoteFromItsMenuAsksThenRemovesItsFileAndButton()
        {
            StartMainScene();
            CreateNote("Orc");
            string note = CreateNote("Iron Keep");
            // Returns null once a button is gone, which the check on the deleted note needs.
            GameObject Button(string name) => EncyclopediaMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>().FirstOrDefault(b => b.GetComponent<TextButton>().Text == name)?.gameObject;

            // The left click shows the note, so the note being deleted is the one on display.
            Click(Button("Iron Keep"));
            // A right click sent as a pointer event opens the file's own menu, where Delete is
            // handled.
            ExecuteEvents.Execute(Button("Iron Keep"), new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            Pick("Delete");
            // Deletion waits for the Yes in the prompt.
            Click(Object.FindObjectOfType<YesNoPrompt>().transform.Find("Yes").gameObject);
            EngineHost.RunFrames(3);
            // The deleted note no longer counts as shown.
            Assert.Null(EncyclopediaMenu.instance.notePanel.MyNoteContent);
            Assert.Null(Button("Iron Keep"));
            // Showing another note is where a save of the old one would happen, so the file check
            // comes after it.
            Click(Button("Orc"));

            Assert.False(File.Exists(note));
        }

        [Fact]
        public void AFieldPickedFromTheAddMenuIsAddedToTheShownNoteAndSaved()
        {
            StartMainScene();
            string note = CreateNote("Cave");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;

            // The first ArkenButton in the content holder opens the add menu.
            Click(panel.contentHolder.GetComponentInChildren<ArkenButton>().gameObject);
            Pick("Text");
            Answer("Lore");

            // Loaded fresh from disk; Single holds because the empty template starts with no
            // fields.
            Assert.Equal("Lore", Assert.Single(((ArkenNoteUpgrade)FilesManager.LoadFile(note)).Fields.AllFields).Name);
            Assert.Equal("Lore", panel.GetComponentInChildren<DrasavoNoteFieldUIText>().fieldName.Text);
        }

        // A field's link sent by the hotkey app (OSC "/CLINK") opens the note in its own window and opens the closed folder holding the field.
        [Fact]
        public void AFieldsLinkOpensItsNoteAndTheClosedFolderThatHoldsIt()
        {
            int port;
            // Binding port 0 on loopback gets a free port from the system, and the probe is closed
            // again before the app binds it.
            using (var probe = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0))) port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
            // Set before the start so the launched process listens for OSC on this port.
            System.Environment.SetEnvironmentVariable("ARKEN_OSC_PORT", port.ToString());
            try
            {
                // The note as an earlier session left it: the field in a closed folder.
                string note = null;
                StartWith(() =>
                {
                    // Paths and index are set up before anything is saved, so the saved note and
                    // meta land in the data folder the start will use.
                    FilePathLocation.SetPaths(Path.Combine(folder, "data") + "/");
                    DrasavoIndex.Initialize();
                    note = FilePathLocation.ReturnNotesPath("", "") + "Vault.rwnote";
                    Directory.CreateDirectory(Path.GetDirectoryName(note));
                    var vault = new ArkenNoteUpgrade("Vault");
                    var secrets = vault.Fields.AddCategoryField("Secrets");
                    secrets.AddTextField("Lore");
                    // The folder is saved closed, so the test can see the link reopen it.
                    secrets.SetOpen(false);
                    FilesManager.SaveFile(vault, note);
                    // A meta file sits beside the note, with the same name and ".rwmeta".
                    FilesManager.SaveFile(new ArkenNoteUpgradeMeta(vault), Path.ChangeExtension(note, ".rwmeta"));
                });
                // The link as the note window makes it: the note's path, "|F|", the field's UID.
                int uid = Saved(note).Fields.AllFields.Single(f => f.Name == "Lore").UID;

                // The link uses the path relative to the data folder: with uid 7 this gives
                // "MyAssets/Encyclopedia/Notes/Vault.rwnote|F|7".
                string link = note.Substring(FilePathLocation.dataPath.Length) + "|F|" + uid;
                byte[] packet = new extOSC.OSCMessage("/CLINK", extOSC.OSCValue.String(link)).ToPacket();
                using (var sender = new System.Net.Sockets.UdpClient()) sender.Send(packet, packet.Length, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port));
                StandaloneNoteWindow window = null;
                // The packet arrives on another thread, so this polls up to 200 times, sleeping 5
                // ms and running a frame each time, until a second note window appears.
                for (int i = 0; i < 200 && window == null; i++)
                {
                    System.Threading.Thread.Sleep(5);
                    EngineHost.RunFrame();
                    window = Object.FindObjectsOfType<StandaloneNoteWindow>().FirstOrDefault(w => w != EncyclopediaMenu.instance.notePanel);
                }
                EngineHost.RunFrames(10);

                // If no window opened, window is still null and this line throws.
                ArkenNoteUpgrade shown = window.MyNoteContent.As<ArkenNoteUpgrade>();
                Assert.True(((ArkenNoteFieldCategory)shown.Fields.AllFields.Single(f => f.Name == "Secrets")).Open);
                Assert.NotNull(shown.FieldForUID(uid).GameObject);
            }
            finally
            {
                // Cleared in finally so later starts in the same process do not use this port.
                System.Environment.SetEnvironmentVariable("ARKEN_OSC_PORT", null);
            }
        }

        [Fact]
        public void TheControllableFieldsTouchSettingIsSavedInTheNote()
        {
            StartMainScene();
            string note = CreateNote("Scout");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Properties", "Controllable");
            // Two frames let the controllable row build before its toggles are looked up.
            EngineHost.RunFrames(2);

            ArkenNoteFieldUIControllable ui = panel.GetComponentInChildren<ArkenNoteFieldUIControllable>();
            Click(ui.touchControllableToggle.gameObject);
            Click(ui.controlGroupedToggle.gameObject);

            // A new controllable field is touch-controlled and not grouped; the clicks turn both over.
            ArkenNoteFieldControllable saved = Assert.IsType<ArkenNoteFieldControllable>(Assert.Single(((ArkenNoteUpgrade)FilesManager.LoadFile(note)).Fields.AllFields));
            Assert.False(saved.TouchControl);
            Assert.True(saved.ControlGrouped);
        }

        [Fact]
        public void ACopiedFieldIsPastedFromTheNotesMenu()
        {
            StartMainScene();
            string note = CreateNote("Camp");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            // The field is added to the model directly, and Refreshed rebuilds the UI so that its
            // row exists.
            panel.BaseCategory.AddTextField("Lore");
            Refreshed();
            // A right-click on a field's input opens that field's menu, not the note's menu.
            RightClick(panel.GetComponentInChildren<DrasavoNoteFieldUIText>().inputField.gameObject);
            Pick("Copy Field");

            RightClick(panel.gameObject);
            Pick("Paste Field");
            // The note is saved explicitly before the file is read.
            panel.SaveNote();

            Assert.Equal(new[] { "Lore", "Lore" }, ((ArkenNoteUpgrade)FilesManager.LoadFile(note)).Fields.AllFields.Select(f => f.Name));
        }

        // A double-clicked note opens in a window of its own; clicked again, that window is raised, not doubled.
        [Fact]
        public void ADoubleClickedNoteOpensInItsOwnWindowOnce()
        {
            StartMainScene();
            string note = CreateNote("Harbour");

            DoubleClick("Harbour");
            // DoubleClick's Single would throw if this second double-click had opened another
            // window.
            StandaloneNoteWindow window = DoubleClick("Harbour");

            Assert.Equal(note, window.MyNoteContent.FullFilePath);
        }

        // A full rebuild indexes the meta files and drops stale entries; a folder rebuilt without its subfolders keeps theirs.
        [Fact]
        public void TheIndexIsRebuiltFromTheMetaFilesWholeOrForOneFolder()
        {
            StartMainScene();
            CreateNote("Lighthouse");
            string notes = FilePathLocation.ReturnNotesPath("", "");
            // Runs start, then up to 600 frames until OnIndexComplete fires. The handler is
            // removed before the assert, so a failure does not leave it subscribed.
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

            // Seeds the index with a stale entry for a file that does not exist.
            DrasavoIndex.SaveIndex(new System.Collections.Generic.List<ArkenIndexItem> { new ArkenIndexItem(notes + "Gone.rwmeta", "", "") });
            // The hotkey opens the index panel, and a frame lets it appear.
            InputManager.ExternalHotkeyPress("Menu - Content - Index");
            EngineHost.RunFrame();
            Rebuild(() => Click(Object.FindObjectOfType<ContentIndexPanel>().transform.Find("RebuildButton").gameObject));
            // The full rebuild drops Gone and adds Lighthouse; the "New Map" entry is left out of
            // the count.
            Assert.Equal("Lighthouse.rwmeta", Assert.Single(DrasavoIndex.Index, i => i.FileName != "New Map.rwmeta").FileName);

            // Gone is in the notes folder itself, and Old is in the Deep subfolder.
            DrasavoIndex.SaveIndex(new System.Collections.Generic.List<ArkenIndexItem> { new ArkenIndexItem(notes + "Gone.rwmeta", "", ""), new ArkenIndexItem(notes + "Deep/Old.rwmeta", "", "") });
            Rebuild(() => IndexFunctionsManager.instance.PartialIndexRebuild("", "", "Encyclopedia/Notes", false));
            // Without subfolders, Deep/Old stays while Gone is replaced by Lighthouse, and the
            // kept entry comes first.
            Assert.Equal(new[] { "Old.rwmeta", "Lighthouse.rwmeta" }, DrasavoIndex.Index.Select(i => i.FileName));
        }

        // A die type's colour picked in its options is kept in the config and shown when the options open again.
        [Fact]
        public void ADiceColourPickedForADieTypeIsKeptAndShownAgain()
        {
            StartWithDiceWidget();
            DiceTab();
            // Single picks the options row for d20 and fails if there is not exactly one.
            SetDiceColourOptions options = Object.FindObjectsOfType<SetDiceColourOptions>().Single(o => o.diceType == DeterministicDice.diceTypeList.d20);
            Click(options.diceColourSelector.gameObject);
            PickColour(Color.green);
            // Painting the swatch white means the last check passes only if reopening reloads the
            // colour from the config.
            options.diceColourSelector.GetComponent<UnityEngine.UI.Image>().color = Color.white;
            // Disabling and enabling the row makes it run its enable-time setup again.
            options.gameObject.SetActive(false);
            options.gameObject.SetActive(true);

            // Blue is only the fallback for a missing key, so green proves that the pick was
            // written.
            Assert.Equal(Color.green, ConfigFileManager.GetVariable("Dice-d20-Colour", Color.blue));
            Assert.Equal(Color.green, options.diceColourSelector.GetComponent<UnityEngine.UI.Image>().color);
        }

        // The size and vision rows save what is typed and ticked; dark and night vision exclude each other.
        [Fact]
        public void TheSizeAndVisionRowsAreSavedInTheNote()
        {
            StartMainScene();
            string note = CreateNote("Wolf");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Properties", "Size");
            RightClick(panel.gameObject);
            Pick("Add Field", "Properties", "Vision");
            EngineHost.RunFrames(2);
            DrasavoNoteFieldUIVision vision = panel.GetComponentInChildren<DrasavoNoteFieldUIVision>();

            // global:: is needed because Tests.Arken would otherwise shadow the Arken namespace
            // here.
            Type(panel.GetComponentInChildren<global::Arken.ContentContainers.ArkenNoteFieldUISize>().sizeInput, "2.5");
            Click(vision.visionStateToggle.gameObject);
            // Night is ticked first, then dark; ticking dark unticks night, on disk and on screen.
            Click(vision.nightVisionCheckbox.gameObject);
            Click(vision.darkVisionCheckbox.gameObject);

            ArkenNoteUpgrade saved = (ArkenNoteUpgrade)FilesManager.LoadFile(note);
            Assert.Equal(2.5f, saved.Fields.SizeField.SquareSize);
            // A new vision field is on; the click turns it off.
            Assert.False(saved.Fields.VisionField.VisionActivated);
            Assert.True(saved.Fields.VisionField.DarkVision);
            Assert.False(saved.Fields.VisionField.NightVision);
            Assert.False(vision.nightVisionCheckbox.isOn);
        }

        // A term typed with a filter prefix and Enter becomes a filter chip the search keeps; removing the chip closes the search.
        [Fact]
        public void ATypedFilterBecomesAChipThatKeepsTheSearchUntilRemoved()
        {
            StartMainScene();
            CreateNote("Goblin");
            TaskbarSearch search = TaskbarSearch.instance;

            // Return is held while the field is deactivated, so the end of the edit sees Enter and
            // turns the text into a filter.
            search.searchField.ActivateInputField();
            search.searchField.text = "type:note";
            Input.SetKey(KeyCode.Return, true);
            search.searchField.DeactivateInputField();
            Input.SetKey(KeyCode.Return, false);
            EngineHost.RunFrames(10);

            SearchFilterBtn chip = Assert.Single(search.searchFilterHolder.GetComponentsInChildren<SearchFilterBtn>());
            // The chip shows the prefix with a space after the colon.
            Assert.Equal("type: note", chip.myText.Text);
            Assert.Equal("", search.searchField.text);
            // With the type filter on, "New Map" is no longer among the results, so Goblin is the
            // only one.
            Assert.Equal("Goblin", Assert.Single(search.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>()).GetComponent<DrasavoTextImageButton>().Text);
            Click(chip.gameObject);
            EngineHost.RunFrames(3);
            Assert.Empty(search.searchFilterHolder.GetComponentsInChildren<SearchFilterBtn>());
            Assert.False(search.searchContentBox.activeSelf);
        }

        // A copied text field's look is pasted onto another text field; a size field already in the note is offered disabled.
        [Fact]
        public void ACopiedFieldsLookIsPastedAndASecondSizeFieldIsNotOffered()
        {
            StartMainScene();
            string note = CreateNote("Inn");
            var root = EncyclopediaMenu.instance.notePanel.BaseCategory;
            var lore = root.AddTextField("Lore");
            // Lore's red heading is the look that gets copied.
            lore.SetHeadingColor(Color.red);
            root.AddTextField("Rumours");
            // The note now already has a size field.
            root.AddSizeField();
            StandaloneNoteWindow panel = Refreshed();
            RightClick(panel.GetComponentsInChildren<DrasavoNoteFieldUIText>().Single(t => t.fieldName.Text == "Lore").inputField.gameObject);
            Pick("Copy Field");

            RightClick(panel.GetComponentsInChildren<DrasavoNoteFieldUIText>().Single(t => t.fieldName.Text == "Rumours").inputField.gameObject);
            // Hover opens the submenu without clicking, so the size item can be checked.
            Assert.False(Hover("Add Field Above", "Properties", "Size").GetComponent<TextButton>().interactable);
            Pick("Paste Field properties");

            Assert.Equal(Color.red, ((ArkenNoteFieldText)Saved(note).Fields.AllFields.Single(f => f.Name == "Rumours")).HeadingColor);
        }

        // A field is moved up and another removed from their field menus; the note is saved in the new order.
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
            // Moving B up turns A, B, C into B, A, C; removing C then leaves B, A.
            Pick("Move Up One");
            RightClick(Row("C"));
            Pick("Remove Field");

            // Ordered gives the saved order of the fields, not the order they were added in.
            Assert.Equal(new[] { "B", "A" }, Saved(note).Fields.GetFields.Ordered.Select(f => f.Value.Name));
        }

        // With indexing at start chosen in the index settings, the index loaded at start takes the library's notes again.
        [Fact]
        public void WithIndexingAtStartChosenTheIndexLoadedAtStartTakesTheNotesAgain()
        {
            StartMainScene();
            CreateNote("Quay");
            // An empty index makes sure the note can only come back through indexing at start.
            DrasavoIndex.SaveIndex(new System.Collections.Generic.List<ArkenIndexItem>());
            InputManager.ExternalHotkeyPress("Menu - Content - Index");
            EngineHost.RunFrame();
            ContentIndexPanel index = Object.FindObjectOfType<ContentIndexPanel>();
            Click(index.indexContentLibraryOnStartup.gameObject);
            Assert.True(ConfigFileManager.GetVariable("IndexContentLibraryOnStartup", false));
            // Prompts already on screen are kept aside so that the wait below needs a new
            // completion prompt.
            var shown = Object.FindObjectsOfType<TempPromptObject>().ToList();

            // The next run's main scene: its index loader starts again.
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            // Waits up to 1000 times, 10 ms and a frame each, for a new "All indexing complete!"
            // prompt.
            for (int i = 0; i < 1000 && !Object.FindObjectsOfType<TempPromptObject>().Any(p => !shown.Contains(p) && p.promptText.Text == "All indexing complete!"); i++)
            {
                System.Threading.Thread.Sleep(10);
                EngineHost.RunFrame();
            }

            Assert.Equal("Quay.rwmeta", Assert.Single(DrasavoIndex.Index, i => i.FileName != "New Map.rwmeta").FileName);
        }
    }
}
