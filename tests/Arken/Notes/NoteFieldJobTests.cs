/*
 * Drives the started Toolkit's note panel, note windows, settings and token palette through
 * pointer events, prompts and engine frames, then checks the outcome mostly by loading the written
 * note, meta or config values again. The helpers build on one another: RightClick opens a context
 * menu, Hover and Pick walk its nested submenus, Answer fills the text prompt an entry opens, and
 * Click, Type and PickColour stand in for single user actions. Each helper runs frames after its
 * event, so handlers that act on a later frame finish before the next step looks for their
 * objects. Tests that change static state, such as the account, player simulation, note defaults,
 * the player-token flag or the log callback, put it back in finally blocks or at their end,
 * because later tests share it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Notes
{
    /// <summary>Field jobs of the note shown in the started Toolkit's encyclopedia.</summary>
    public partial class NotesStartTests
    {
        /// <summary>
        /// Sends a right-button pointer-down rather than a click, then runs one frame, so the menu
        /// the press opens exists before Hover looks it up with FindObjectOfType.
        /// </summary>
        static void RightClick(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerDownHandler);
            EngineHost.RunFrame();
        }

        /// <summary>Hovers the open menu's rows along the path (opening their submenus) and gives the last.</summary>
        static RightClickButton2 Hover(params string[] path)
        {
            // Records every menu walked so far, so that after a row is hovered the one menu not in
            // this list is taken as the submenu it opened.
            var seen = new List<RightClickMenu2>();
            RightClickMenu2 menu = Object.FindObjectOfType<RightClickMenu2>();
            // The loop has no exit condition and ends only through the return on the path's last
            // element; an empty path throws on path[0], and a name with no matching row makes
            // First throw, which fails the test.
            for (int i = 0; ; i++)
            {
                seen.Add(menu);
                // Rows are matched by their exact TextButton text; if two rows share a name, the
                // first one found is used.
                RightClickButton2 row = menu.buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == path[i]);
                if (i == path.Length - 1)
                    return row;
                // Only a pointer-enter is sent here, which opens the row's submenu without running
                // the row's own action. For example, the path "Add Field", "Text" hovers "Add
                // Field" at i = 0, then at i = 1 finds "Text" in the new submenu and returns it.
                ExecuteEvents.Execute(row.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerEnterHandler);
                EngineHost.RunFrame();
                // FindObjectsOfType gives no fixed order, so filtering out the walked menus is
                // what selects the submenu; if none is new, First throws.
                menu = Object.FindObjectsOfType<RightClickMenu2>().First(m => !seen.Contains(m));
            }
        }

        /// <summary>Hovers the open menu's rows along the path and clicks the last.</summary>
        static void Pick(params string[] path)
        {
            // The left click goes to the row Hover returns, and the two frames give the picked
            // action, and any prompt or window it opens, time to appear before the next helper
            // looks for them.
            ExecuteEvents.Execute(Hover(path).gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
        }

        static void Answer(string text)
        {
            // Answer needs the prompt the previous Pick or Click opened; there is no wait here
            // beyond the frames those helpers already ran.
            TextEntryPrompt prompt = Object.FindObjectOfType<TextEntryPrompt>();
            // The message names the text that was to be typed, so a failure shows which answer
            // found no prompt.
            Assert.True(prompt != null, "no prompt for " + text);
            // The text is set through Type, and the prompt's confirm button is then clicked like
            // any other button.
            Type(prompt.textInput, text);
            Click(prompt.confirmButton.gameObject);
            EngineHost.RunFrames(2);
        }

        /// <summary>
        /// Sets the colour directly on the colour prompt's picker, so the exact Color value
        /// (Color.red, Color.green, Color.blue) reaches whatever the prompt reports to, and the
        /// equality checks made later can hold.
        /// </summary>
        static void PickColour(Color c)
        {
            PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(c); // the wheel: the outside picker's part
            EngineHost.RunFrame();
        }

        static void Click(GameObject button)
        {
            // Every simulated left click goes through this method, and each one is followed by one
            // frame.
            ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
        }

        static void Type(TMPro.TMP_InputField field, string text)
        {
            // The text is assigned between activation and deactivation, so the field goes through
            // a whole edit as a user's typing would. No frame is run here, so callers that need
            // later-frame work run frames themselves.
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
        }

        /// <summary>
        /// Loads the note from disk on every call, so checks see what was written to the file and
        /// not the objects in memory; a file of another kind makes the cast throw.
        /// </summary>
        static ArkenNoteUpgrade Saved(string note) => (ArkenNoteUpgrade)FilesManager.LoadFile(note);

        static StandaloneNoteWindow Refreshed()
        {
            // The encyclopedia's shown note panel is rebuilt from its data; this is needed after
            // fields are added straight to BaseCategory, which does not go through the menus.
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            panel.RefreshWindow();
            // Fifteen frames pass before the panel is returned, so the rebuilt rows exist before
            // callers query them.
            EngineHost.RunFrames(15);
            return panel;
        }

        /// <summary>
        /// Presses on the field's drag point, drags it and lets go over the target, which is put at the given point of the
        /// window, apart from the other rows, as the window's layout (which the stand-in does not run) would show it.
        /// </summary>
        static void DragField(DrasavoNoteFieldUIBase field, GameObject target, Vector3 at)
        {
            // The target is moved first and the mouse set to the same point, so the drop lands
            // over that target.
            target.transform.position = at;
            Input.SetMousePosition(at);
            // The button is held down and a frame run before the drag event, so the drag starts
            // with the mouse already pressed.
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            // The drag event goes to the field's mainDragPoint, not to the row itself.
            ExecuteEvents.Execute(field.mainDragPoint, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            // Letting go after the drag frame is what ends the drag at the mouse point; the frames
            // after it let the moved rows be rebuilt before the caller looks at them again.
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(15);
        }

        // In the note's own window (the windows' canvas takes drops), a folder dragged onto a row of its own
        // sub-folder stays, a field dragged onto a folder's drop box moves into it, a field dragged onto another row goes below it.
        [Fact]
        public void DraggedFieldsAreReorderedAndMovedIntoAFolderButNoFolderIntoItsOwnSubFolder()
        {
            StartMainScene();
            string note = CreateNote("Crypt");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            // Starting order at the root is A, B, C, then Box, with Inner inside Box and Deep
            // inside Inner.
            foreach (string name in new[] { "A", "B", "C" })
                panel.BaseCategory.AddTextField(name);
            var box = panel.BaseCategory.AddCategoryField("Box");
            var inner = box.AddCategoryField("Inner");
            inner.AddTextField("Deep");
            // Both folders are opened, so the row for Deep exists in the UI; Row("Deep") would
            // find nothing if either one stayed closed.
            box.SetOpen(true);
            inner.SetOpen(true);
            // The note is saved before DoubleClick opens it in its own window, so the window holds
            // these fields.
            Refreshed().SaveNote();
            StandaloneNoteWindow window = DoubleClick("Crypt");
            // Both finders search only the window, so rows of the same name in the encyclopedia
            // panel are not picked.
            DrasavoNoteFieldUIText Row(string name) => window.GetComponentsInChildren<DrasavoNoteFieldUIText>().First(u => u.fieldName.Text == name);
            ArkenNoteFieldUICategory Folder(string name) => window.GetComponentsInChildren<ArkenNoteFieldUICategory>().First(c => c.MyCategory.Name == name);

            // Box dropped on Deep, a row inside its own sub-folder Inner, is expected to stay
            // where it is. The three targets get different x or y points so they do not overlap.
            DragField(Folder("Box"), Row("Deep").gameObject, new Vector3(150, 700, 0));
            // C dropped on Box's drop box goes into Box after Inner, so the root becomes A, B,
            // Box.
            DragField(Row("C"), Folder("Box").dropBox.gameObject, new Vector3(550, 700, 0));
            // A dropped on B goes below B, giving the root order B, A, Box.
            DragField(Row("A"), Row("B").gameObject, new Vector3(550, 1000, 0));
            // A false flag shows each of the three drags ended.
            Assert.False(DraggedContent.dragging);
            // The window's close button (a closing window saves its note).
            Click(window.transform.Find("Header/Close").gameObject);
            EngineHost.RunFrames(2);

            // Reading the file checks all three moves together: the root is B, A, Box; Box holds
            // Inner then C; Inner still holds Deep.
            ArkenNoteFieldCategory saved = Saved(note).Fields;
            Assert.Equal(new[] { "B", "A", "Box" }, saved.GetFields.Ordered.Select(f => f.Value.Name));
            Assert.Equal(new[] { "Inner", "C" }, ((ArkenNoteFieldCategory)saved.GetFields.Ordered.Last().Value).GetFields.Ordered.Select(f => f.Value.Name));
            Assert.Equal(new[] { "Deep" }, ((ArkenNoteFieldCategory)((ArkenNoteFieldCategory)saved.GetFields.Ordered.Last().Value).GetFields.Ordered.First().Value).GetFields.Ordered.Select(f => f.Value.Name));
        }

        // A folder dragged onto a row outside itself goes below that row with its fields.
        [Fact]
        public void ADraggedFolderMovesBelowTheRowItIsDroppedOn()
        {
            StartMainScene();
            string note = CreateNote("Tomb");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            // Starting root order is Box, with Key inside it, then A.
            panel.BaseCategory.AddCategoryField("Box").AddTextField("Key");
            panel.BaseCategory.AddTextField("A");
            Refreshed().SaveNote();
            StandaloneNoteWindow window = DoubleClick("Tomb");

            // Box dropped on A, a row outside itself, goes below A, so the root becomes A, Box.
            DragField(window.GetComponentsInChildren<ArkenNoteFieldUICategory>().First(c => c.MyCategory.Name == "Box"), window.GetComponentsInChildren<DrasavoNoteFieldUIText>().First(u => u.fieldName.Text == "A").gameObject, new Vector3(550, 1000, 0));
            Click(window.transform.Find("Header/Close").gameObject);
            EngineHost.RunFrames(2);

            ArkenNoteFieldCategory saved = Saved(note).Fields;
            Assert.Equal(new[] { "A", "Box" }, saved.GetFields.Ordered.Select(f => f.Value.Name));
            // Key still being the single field of Box shows the folder moved together with its
            // fields.
            Assert.Equal("Key", Assert.Single(((ArkenNoteFieldCategory)saved.GetFields.Ordered.Last().Value).GetFields.Ordered).Value.Name);
        }

        [Fact]
        public void AFolderIsRenamedRecolouredAndClosedFromItsRow()
        {
            StartMainScene();
            string note = CreateNote("Keep");
            // The folder is added straight to the data, and Refreshed builds its row.
            var folder = EncyclopediaMenu.instance.notePanel.BaseCategory.AddCategoryField("Rooms");
            folder.AddTextField("Hall");
            StandaloneNoteWindow panel = Refreshed();
            // The row is chosen by reference to the folder object, not by its name, which the test
            // then changes.
            ArkenNoteFieldUICategory row = panel.GetComponentsInChildren<ArkenNoteFieldUICategory>().First(c => c.MyCategory == folder);

            RightClick(row.gameObject);
            // Rename opens a text prompt; Answer gives it the new name.
            Pick("Rename");
            Answer("Halls");
            RightClick(row.gameObject);
            // Set Text Colour opens the colour prompt that PickColour sets.
            Pick("Set Text Colour");
            PickColour(Color.red);
            // The open state is read before the click on the folder's text, so the check holds
            // whichever way the folder started.
            bool open = folder.Open;
            Click(row.myText.gameObject);
            EngineHost.RunFrames(2);
            // Saved explicitly before the file is read.
            panel.SaveNote();

            ArkenNoteFieldCategory saved = (ArkenNoteFieldCategory)Saved(note).Fields.GetFields.Ordered.Single().Value;
            Assert.Equal("Halls", saved.Name);
            Assert.Equal(Color.red, saved.TextColor);
            Assert.Equal(!open, saved.Open);
            // The number of text rows follows the new state: a folder that was open is now closed
            // and its Hall row is gone (0); one that was closed is now open and shows Hall (1).
            Assert.Equal(open ? 0 : 1, panel.GetComponentsInChildren<DrasavoNoteFieldUIText>().Length);
        }

        /// <summary>A new note given a text field from its own menu; gives the field's input.</summary>
        TextStringInputField NoteWithTextField(string name, out string note)
        {
            StartMainScene();
            note = CreateNote(name);
            // Right-clicking the panel itself opens the note's own menu, where Add Field then Text
            // asks for a name through a prompt.
            RightClick(EncyclopediaMenu.instance.notePanel.gameObject);
            Pick("Add Field", "Text");
            Answer("Notes");
            // The first text field's input in the panel is returned; the tests that use it find a
            // single text field in the saved note.
            return EncyclopediaMenu.instance.notePanel.GetComponentInChildren<DrasavoNoteFieldUIText>().inputField;
        }

        [Fact]
        public void SelectedTextIsMadeBoldAndTheTextFieldRenamedFromItsMenu()
        {
            TextStringInputField input = NoteWithTextField("Diary", out string note);

            // Highlight positions 0 to 5 cover "Hello"; after the space, "world" takes positions 6
            // to 10.
            input.SetText("Hello world");
            input.SetHighlightPosition(0, 5);
            RightClick(input.gameObject);
            // Formatting, then Bold, from the input's own menu applies to the current highlight.
            Pick("Formatting", "Bold");
            RightClick(input.gameObject);
            Pick("Rename");
            // No SaveNote is called in this test, so the file read afterwards shows that these
            // menu actions wrote the note themselves.
            Answer("Intro");

            ArkenNoteFieldText saved = (ArkenNoteFieldText)Saved(note).Fields.AllFields.Single();
            Assert.Equal("Intro", saved.Name);
            Assert.Equal("Hello world", saved.Text.ToStringNoFormatting());
            Assert.True(saved.Text.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.Bold, 0, 5));
            // The second check covers "world" and shows bold stayed on the highlighted characters.
            Assert.False(saved.Text.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.Bold, 6, 11));
        }

        // The toolbar's H1 button gives the selected text the heading size; the note keeps it.
        [Fact]
        public void TheToolbarsH1ButtonGivesTheSelectedTextTheHeadingSize()
        {
            TextStringInputField input = NoteWithTextField("Chronicle", out string note);
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;

            input.SetText("Title body");
            // Positions 0 to 5 cover "Title"; position 5 is the space and 6 starts "body".
            input.SetHighlightPosition(0, 5);
            // The select event makes this input the one the toolbar acts on; without it, the H1
            // button would have no target.
            ExecuteEvents.Execute(input.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
            Click(FormatButton(panel, "H1"));
            EngineHost.RunFrames(3);
            panel.SaveNote();

            DrasavoTextString saved = ((ArkenNoteFieldText)Saved(note).Fields.AllFields.Single()).Text;
            // Characters 0 and 4 are the first and last letters of "Title", and both take size 90
            // from H1.
            Assert.Equal(new[] { 90, 90 }, new[] { saved.Characters[0].Size, saved.Characters[4].Size });
            // Character 6, the first letter of "body", is outside the highlight and keeps another
            // size.
            Assert.NotEqual(90, saved.Characters[6].Size);
        }

        /// <summary>The program started, a new note made, and a Min/Max stat "HP" added from its own menus to a new Generic stat block "Stats".</summary>
        global::Arken.ContentContainers.ArkenNoteFieldUIStat AddMinMaxStat(string noteName, out string note)
        {
            StartMainScene();
            note = CreateNote(noteName);
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            // Menu path to a Generic stat block; its name comes from the prompt answered on the
            // next line.
            Pick("Add Field", "Stat Blocks", "Generic", "Stat Block");
            Answer("Stats");
            DrasavoNoteFieldUIStatBlock block = panel.GetComponentInChildren<DrasavoNoteFieldUIStatBlock>();
            // The first ArkenButton under the block's statHolder opens the menu of stat kinds to
            // add.
            Click(block.statHolder.GetComponentInChildren<ArkenButton>().gameObject);
            Pick("Add Min/Max Stat Field");
            Answer("HP");
            // The stat row is looked up after it is added; its type is spelled with global::
            // because of the test namespace.
            return block.GetComponentInChildren<global::Arken.ContentContainers.ArkenNoteFieldUIStat>();
        }

        [Fact]
        public void AStatAddedToAGenericStatBlockKeepsItsValueWithinItsMaximumAndIsIndicated()
        {
            global::Arken.ContentContainers.ArkenNoteFieldUIStat stat = AddMinMaxStat("Ogre", out string note);
            // The maximum is set before the current value, so the 25 that follows is checked
            // against 20.
            stat.otherValField.text = "20";
            // Assigning the text directly stands for editing; 25 is above the maximum of 20 and is
            // expected to be stored as 20.
            stat.currentValField.text = "25";
            // The indicated button makes this stat the note's first indicated stat, read back
            // through IndicatedStat(0).
            Click(stat.fieldindicatedBtn.gameObject);

            ArkenNoteUpgrade saved = Saved(note);
            ArkenNoteFieldStat hp = ((ArkenNoteFieldStatCollection)saved.Fields.AllFields.Single()).AllStats.Single().Value;
            // Block name, stat name, current and maximum are checked together; "20", "20" shows
            // the current value was held at the maximum.
            Assert.Equal(new[] { "Stats", "HP", "20", "20" }, new[] { saved.Fields.AllFields.Single().Name, hp.Name, hp.CurrentValue, hp.MaxValue });
            Assert.Equal("HP", saved.IndicatedStat(0).Name);
        }

        [Fact] // Typed a key at a time, "7.5" keeps its decimal point in the field and is stored as 7.5
        public void AFractionalValueTypedIntoAMinMaxStatIsKept()
        {
            global::Arken.ContentContainers.ArkenNoteFieldUIStat stat = AddMinMaxStat("Wraith", out _);
            stat.otherValField.text = "20";
            // Each += below is one text change, as one key press would make: "7", then "7.", then
            // "7.5".
            stat.currentValField.ActivateInputField();
            stat.currentValField.text = "";
            foreach (char c in "7.5")
                stat.currentValField.text += c;
            stat.currentValField.DeactivateInputField();

            // The field's text must still hold "7.5", so the middle step "7." did not lose its
            // decimal point.
            Assert.Equal("7.5", stat.currentValField.text);
            // The stat's stored value is checked as a string, exactly as typed.
            Assert.Equal("7.5", stat.MyField.CurrentValue);
        }

        [Fact]
        public void A5eStatBlockFromTheMenuTakesActionsAndTrackedHitPoints()
        {
            StartMainScene();
            string note = CreateNote("Goblin");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Stat Blocks", "5e", "Character Stat Block");
            DrasavoNoteFieldUIStatBlock5e ui = panel.GetComponentInChildren<DrasavoNoteFieldUIStatBlock5e>();
            // The default action count is read from the file before editing, so the check later
            // does not depend on how many actions a new block starts with.
            int actions = ((ArkenNoteFieldStatBlock5e)Saved(note).Fields.AllFields.Single()).Actions.Count;

            // Edit mode shows the add buttons; addActionBtn adds one action.
            Click(ui.editButton);
            Click(ui.addActionBtn);
            Type(ui.hitPointsMaxField, "30");
            // Current 12 is below the maximum 30, so it is expected to be stored as typed.
            Type(ui.hitPointsCurrentField, "12");
            // Marking the block as indicated makes its current hit points the note's first
            // indicated value, hence "12" below.
            Click(ui.fieldindicatedBtn.gameObject);

            ArkenNoteUpgrade saved = Saved(note);
            ArkenNoteFieldStatBlock5e block = (ArkenNoteFieldStatBlock5e)saved.Fields.AllFields.Single();
            // The saved file is read without SaveNote, so each edit above is expected to have
            // saved the note itself.
            Assert.Equal(actions + 1, block.Actions.Count);
            Assert.Equal(new[] { "12", "30" }, new[] { block.HitPointsCurrent, block.HitPointsMax });
            Assert.Equal("12", saved.IndicatedStat(0).CurrentValue);
        }

        /// <summary>A block from the menu with rows switched off in its edit mode, and a text field added after it; gives the block shown again.</summary>
        T BlockWithFieldAfter<T>(string note, string edition, string block, System.Func<T, GameObject> edit, System.Func<T, GameObject[]> switchedOff) where T : Component
        {
            StartMainScene();
            CreateNote(note);
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Stat Blocks", edition, block);
            T ui = panel.GetComponentInChildren<T>();
            // The edit button is clicked twice around the toggles, first to enter edit mode and
            // then to leave it with the rows switched off.
            Click(edit(ui));
            foreach (GameObject toggle in switchedOff(ui)) Click(toggle);
            Click(edit(ui));
            // A text field named "Lore" is added after the block through the note's menu.
            RightClick(panel.gameObject);
            Pick("Add Field", "Text");
            Answer("Lore");
            // The block is looked up again rather than the earlier reference being returned, so a
            // block rebuilt when the text field was added is the one handed back.
            return panel.GetComponentInChildren<T>();
        }

        // Optional rows switched off are hidden; the block and a field after it are shown, also in the note's own window.
        [Fact]
        public void A5eStatBlockWithRowsSwitchedOffShowsItselfWithoutThemAndTheFieldAfterIt()
        {
            BlockWithFieldAfter<DrasavoNoteFieldUIStatBlock5e>("Kobold", "5e", "Character Stat Block", b => b.editButton, b => new[] { b.toggleSavingThrowsField, b.toggleConditionsField });
            // The same checks run on the encyclopedia panel and on the note's own window that
            // DoubleClick opens.
            foreach (StandaloneNoteWindow w in new[] { EncyclopediaMenu.instance.notePanel, DoubleClick("Kobold") })
            {
                DrasavoNoteFieldUIStatBlock5e ui = w.GetComponentInChildren<DrasavoNoteFieldUIStatBlock5e>();
                // Saving throws and condition immunities were switched off and are hidden; damage
                // immunities was left on and stays shown.
                Assert.Equal(new[] { false, false, true }, new[] { ui.savingThrowsField, ui.conditionImmunitiesField, ui.damageImmunitiesField }.Select(f => f.gameObject.activeInHierarchy));
                Assert.Equal("Lore", w.GetComponentInChildren<DrasavoNoteFieldUIText>().fieldName.Text);
            }
        }

        // A section's remove button (shown in edit mode) removes it from the block and the note.
        [Fact]
        public void ATextSectionsRemoveButtonRemovesItFromTheBlockAndTheNote()
        {
            StartMainScene();
            string note = CreateNote("Orc");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Stat Blocks", "5e", "Character Stat Block");
            DrasavoNoteFieldUIStatBlock5e ui = panel.GetComponentInChildren<DrasavoNoteFieldUIStatBlock5e>();
            // The default ability count is taken from the file as a baseline.
            int abilities = ((ArkenNoteFieldStatBlock5e)Saved(note).Fields.AllFields.Single()).Abilities.Count;
            Click(ui.editButton);
            Click(ui.addAbilityBtn);
            // The last section is the one just added; removing it should bring the count back to
            // the baseline.
            Click(ui.abilityHolder.GetComponentsInChildren<RemovableStatBlockTextSection>().Last().removeTextObj);

            // The baseline count is checked in the file and in the block's shown sections.
            Assert.Equal(abilities, ((ArkenNoteFieldStatBlock5e)Saved(note).Fields.AllFields.Single()).Abilities.Count);
            Assert.Equal(abilities, ui.abilityHolder.GetComponentsInChildren<RemovableStatBlockTextSection>().Length);
        }

        // A 5e block copied and pasted is a block of its own: text put in the copy's Strength stays out of the original.
        [Fact]
        public void TextPutInAPasted5eBlocksStrengthStaysOutOfTheOriginal()
        {
            StartMainScene();
            string note = CreateNote("Twins");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Stat Blocks", "5e", "Character Stat Block");
            // A left click on the block's first click reader opens the field's menu, which holds
            // Copy Field.
            Click(panel.GetComponentInChildren<DrasavoNoteFieldUIStatBlock5e>().clickReaders[0].gameObject);
            Pick("Copy Field");
            RightClick(panel.gameObject);
            // Paste Field from the panel's menu adds a second block, which the Last() on the next
            // line picks out.
            Pick("Paste Field");
            TextStringInputField str = panel.GetComponentsInChildren<DrasavoNoteFieldUIStatBlock5e>().Last().statStrField;
            string before = str.TString.ToStringNoFormatting();

            // The copy's Strength copied and pasted after itself.
            str.SetHighlightPosition(0, before.Length);
            str.CopySelectedText();
            // An empty highlight at the end puts the caret after the text, so the paste adds the
            // copy after it.
            str.SetHighlightPosition(before.Length, before.Length);
            ExecuteEvents.Execute(str.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
            str.PasteSelectedText();
            // After the paste the copy's Strength is its old text twice, while the first block's
            // Strength is expected to stay as it was.
            panel.SaveNote();

            // Blocks are read in the order they were added: the original first, the pasted copy
            // last.
            var blocks = Saved(note).Fields.AllFields.Cast<ArkenNoteFieldStatBlock5e>().ToList();
            Assert.NotEqual(before, blocks.Last().StrField.ToStringNoFormatting());
            Assert.Equal(before, blocks.First().StrField.ToStringNoFormatting());
        }

        // The block with its new sections and a field after it is shown again in the note's own window.
        [Fact]
        public void A2024StatBlockFromTheMenuTakesTraitsBonusActionsAndGearAndIsShownAgainWithTheFieldAfterIt()
        {
            StartMainScene();
            string note = CreateNote("Hobgoblin");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Stat Blocks", "5.5e", "Character Stat Block");
            ArkenNoteFieldUI5e2024StatBlock ui = panel.GetComponentInChildren<ArkenNoteFieldUI5e2024StatBlock>();
            // The block's starting values are read from the file, so each check compares with them
            // rather than with fixed counts.
            ArkenNoteField5e2024StatBlock before = (ArkenNoteField5e2024StatBlock)Saved(note).Fields.AllFields.Single();

            Click(ui.editButton);
            Click(ui.addTraitBtn);
            Click(ui.addBonusActionBtn);
            Type(ui.hitPointsMaxField, "40");
            // Setting isOn on the Toggle flips gear to the opposite of its saved state, whatever
            // that was.
            ui.toggleGearField.GetComponent<Toggle>().isOn = !before.GearFieldActive;

            // Read without SaveNote: adding sections, typing and toggling are expected to have
            // saved the note.
            ArkenNoteField5e2024StatBlock block = (ArkenNoteField5e2024StatBlock)Saved(note).Fields.AllFields.Single();
            // One trait and one bonus action were added, so each count is one above its starting
            // count.
            Assert.Equal(new[] { before.Traits.Count + 1, before.BonusActions.Count + 1 }, new[] { block.Traits.Count, block.BonusActions.Count });
            Assert.NotEqual(before.GearFieldActive, block.GearFieldActive);
            Assert.Equal("40", block.HitPointsMax);

            RightClick(panel.gameObject);
            Pick("Add Field", "Text");
            Answer("Lore");
            // The note's own window is opened after the text field was added, to show the block
            // and the field after it.
            StandaloneNoteWindow window = DoubleClick("Hobgoblin");
            Assert.Equal(block.Traits.Count, window.GetComponentInChildren<ArkenNoteFieldUI5e2024StatBlock>().traitHolder.GetComponentsInChildren<RemovableStatBlockTextSection>().Length);
            Assert.Equal("Lore", window.GetComponentInChildren<DrasavoNoteFieldUIText>().fieldName.Text);
        }

        // Hit points typed into a 5e and a 5.5e block are saved with nothing else done after.
        [Fact]
        public void HitPointsTypedIntoA5eAndA2024StatBlockAreSaved()
        {
            StartMainScene();
            string note = CreateNote("Ettin");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Stat Blocks", "5e", "Character Stat Block");
            RightClick(panel.gameObject);
            Pick("Add Field", "Stat Blocks", "5.5e", "Character Stat Block");

            // Each check follows its Type with nothing else done, so typing alone is expected to
            // save the note. The 5e block was added first, so it is First in the saved fields and
            // the 5.5e block Last.
            Type(panel.GetComponentInChildren<DrasavoNoteFieldUIStatBlock5e>().hitPointsMaxField, "40");
            Assert.Equal("40", ((ArkenNoteFieldStatBlock5e)Saved(note).Fields.AllFields.First()).HitPointsMax);
            Type(panel.GetComponentInChildren<ArkenNoteFieldUI5e2024StatBlock>().hitPointsMaxField, "55");
            Assert.Equal("55", ((ArkenNoteField5e2024StatBlock)Saved(note).Fields.AllFields.Last()).HitPointsMax);
        }

        [Fact]
        public void SpellAndItemBlocksFromTheMenuShowTheirTextAndKeepTheirOptions()
        {
            StartMainScene();
            string note = CreateNote("Spellbook");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            // Four blocks are added in this order: 5e spell, 5e item, 5.5e spell, 5.5e item; the
            // type check below relies on that order.
            foreach (string edition in new[] { "5e", "5.5e" })
                foreach (string block in new[] { "Spell Block", "Item Block" })
                {
                    RightClick(panel.gameObject);
                    Pick("Add Field", "Stat Blocks", edition, block);
                }
            // Ten frames let the four blocks finish building before the item block is looked up.
            EngineHost.RunFrames(10);
            DrasavoNoteFieldUI5e2024ItemBlock item = panel.GetComponentInChildren<DrasavoNoteFieldUI5e2024ItemBlock>();
            Click(item.editButton);
            // Setting the Toggle's isOn switches the ability row off; the saved block's
            // ShowAbilityField is expected to follow.
            item.toggleAbilityField.GetComponent<Toggle>().isOn = false;

            var saved = Saved(note).Fields.AllFields;
            Assert.Equal(new[] { typeof(ArkenNoteField5eSpellBlock), typeof(ArkenNoteField5eItemBlock), typeof(ArkenNoteField5e2024SpellBlock), typeof(ArkenNoteField5e2024ItemBlock) }, saved.Select(f => f.GetType()));
            Assert.False(((ArkenNoteField5e2024ItemBlock)saved.Last()).ShowAbilityField);
            // The 5e spell block's name text shown in the UI is compared with the string form of
            // its saved name field.
            Assert.Equal(((ArkenNoteField5eSpellBlock)saved.First()).NameField.ToString(), panel.GetComponentInChildren<DrasavoNoteFieldUI5eSpellBlock>().nameField.text);
        }

        // The 5.5e item block with its utilize and craft rows switched off is shown without them, and a field after it.
        [Fact]
        public void A2024ItemBlockWithRowsSwitchedOffShowsItselfWithoutThemAndTheFieldAfterIt()
        {
            var ui = BlockWithFieldAfter<DrasavoNoteFieldUI5e2024ItemBlock>("Longsword", "5.5e", "Item Block", b => b.editButton, b => new[] { b.toggleUtilizeField, b.toggleCraftField });
            // Utilize and craft were switched off; the ability row was left on and stays shown.
            Assert.Equal(new[] { true, false, false }, new[] { ui.abilityField, ui.utilizeField, ui.craftField }.Select(f => f.gameObject.activeInHierarchy));
            Assert.Equal("Lore", EncyclopediaMenu.instance.notePanel.GetComponentInChildren<DrasavoNoteFieldUIText>().fieldName.Text);
        }

        // A staff account (named in the user file the Launcher writes at its start) is offered the Dark Vigil block,
        // which takes abilities and actions; simulating a player (the map settings' staff switch) takes the entry away.
        [Fact]
        public void TheDarkVigilBlockIsOfferedToAdminsOnlyAndTakesAbilitiesAndActions()
        {
            try
            {
                // The block comes from the staff-only menu entry, already in edit mode.
                DrasavoNoteFieldUIStatBlockDarkVigil ui = DarkVigilBlockInEdit("Vigil", out string note);
                StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
                Click(ui.addAbilityBtn);
                Click(ui.addActionBtn);

                ArkenNoteFieldStatBlockDarkVigil saved = (ArkenNoteFieldStatBlockDarkVigil)Saved(note).Fields.AllFields.Single();
                // Counts of one after one add each show the new block starts with no abilities or
                // actions.
                Assert.Equal(new[] { 1, 1 }, new[] { saved.Abilities.Count, saved.Actions.Count });

                // The hotkey opens the map settings, where the player-simulation toggle lives.
                InputManager.ExternalHotkeyPress("Menu - Settings - Map");
                EngineHost.RunFrame();
                Click(Object.FindObjectOfType<AdminSettingsPanel>().playerSimulateToggle.gameObject);
                RightClick(panel.gameObject);
                // Picking "Add Field" alone clicks that row, and the search below looks through
                // every menu row that exists afterwards.
                Pick("Add Field");
                Assert.DoesNotContain(Object.FindObjectsOfType<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == "Dark Vigil Stat Block");
            }
            finally
            {
                // Player simulation and the account are static, so they are put back here even
                // when an assertion fails, and later tests start as the normal user.
                AdminSettings.simulatePlayer = false;
                AccountManager.SetUser("tester");
            }
        }

        // An ability removed from the Dark Vigil block comes back with the toolbar's Undo.
        [Fact]
        public void AnAbilityRemovedFromTheDarkVigilBlockComesBackWithUndo()
        {
            try
            {
                DrasavoNoteFieldUIStatBlockDarkVigil ui = DarkVigilBlockInEdit("Warden", out string note);
                Click(ui.addAbilityBtn);
                // The ability just added is removed with its section's remove button.
                Click(ui.abilityHolder.GetComponentInChildren<RemovableStatBlockTextSection>().removeTextObj);
                // Undo from the note's toolbar is expected to bring the removed ability back, so
                // the file holds one ability again.
                Click(FormatButton(EncyclopediaMenu.instance.notePanel, "Undo"));

                Assert.Single(((ArkenNoteFieldStatBlockDarkVigil)Saved(note).Fields.AllFields.Single()).Abilities);
            }
            finally
            {
                // The staff account set when this test started is replaced by the normal user for
                // later tests.
                AccountManager.SetUser("tester");
            }
        }

        /// <summary>Starts as a staff account (named in the user file the Launcher writes), makes a note with a Dark Vigil block and opens the block for editing.</summary>
        DrasavoNoteFieldUIStatBlockDarkVigil DarkVigilBlockInEdit(string name, out string note)
        {
            // StartWith runs the file write before the Toolkit starts, so the account named in the
            // user file is the one the program starts with.
            StartWith(() => File.WriteAllText(Path.Combine(App, "user"), "staffone\n\n"));
            note = CreateNote(name);
            RightClick(EncyclopediaMenu.instance.notePanel.gameObject);
            Pick("Add Field", "Dark Vigil Stat Block");
            DrasavoNoteFieldUIStatBlockDarkVigil ui = EncyclopediaMenu.instance.notePanel.GetComponentInChildren<DrasavoNoteFieldUIStatBlockDarkVigil>();
            // The edit button is found by its object name under the block.
            Click(ui.transform.Find("EditButton").gameObject);
            return ui;
        }

        /// <summary>A picture picked through the file browser (as the field's "From File Import" asks) and the frames until its import is done.</summary>
        void ImportPicture(System.Action selectImage, System.Func<bool> done)
        {
            string png = Path.Combine(folder, "Wolf.png");
            // A 4×4 texture encoded as PNG gives a real image file for the import to read.
            File.WriteAllBytes(png, new Texture2D(4, 4).EncodeToPNG());
            // The next file browser call returns this path without showing a dialog, so the result
            // must be queued before the import is picked.
            Crosstales.FB.FileBrowser.QueueResult(png);
            selectImage();
            EngineHost.RunFrame();
            Pick("From File Import");
            // Frames run until the predicate holds or 300 frames have passed; hitting the limit
            // does not fail here, and the caller's later checks show whether the import was done.
            for (int i = 0; i < 300 && !done(); i++) EngineHost.RunFrame();
        }

        [Fact]
        public void AnImportedPictureFillsTheMediaFieldAndBecomesTheNotesIcon()
        {
            StartMainScene();
            string note = CreateNote("Lair");
            // The media field is added straight to the data, and Refreshed builds its row.
            var media = EncyclopediaMenu.instance.notePanel.BaseCategory.AddMediaField("Map");
            StandaloneNoteWindow panel = Refreshed();
            DrasavoNoteFieldUIMedia ui = panel.GetComponentInChildren<DrasavoNoteFieldUIMedia>();

            // The import counts as done once the saved media field has a content path.
            ImportPicture(() => Click(ui.transform.Find("SelectImageButton").gameObject), () => !string.IsNullOrEmpty(((ArkenNoteFieldMedia)Saved(note).Fields.AllFields.Single()).RelativeContentPath));
            // A right-button click on the field's click reader opens its menu, which holds "Set as
            // note icon".
            ExecuteEvents.Execute(ui.clickReaders[0].gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            Pick("Set as note icon");

            string picture = ((ArkenNoteFieldMedia)Saved(note).Fields.AllFields.Single()).RelativeContentPath;
            // The imported picture is referred to through a meta file named after the PNG.
            Assert.EndsWith("Wolf.rwmeta", picture);
            Assert.Equal(picture, Saved(note).NoteIcon.IconPath);
            // The icon is also written to the note's own meta file, the note's path with its
            // extension changed to .rwmeta.
            Assert.Equal(picture, ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(Path.ChangeExtension(note, ".rwmeta"))).NoteIcon.IconPath);

            // The corner handle dragged out and let go: the frame's scale is saved.
            float scale = ((ArkenNoteFieldMedia)Saved(note).Fields.AllFields.Single()).CustomScale;
            // The media row is looked up again, so the row in use after the import and menu
            // actions is the one dragged.
            ui = panel.GetComponentInChildren<DrasavoNoteFieldUIMedia>();
            GameObject handle = ui.mediaDragHandle.gameObject;
            // The handle is moved to its new point before the drag event, so the drag reads that
            // position.
            handle.transform.localPosition = new Vector3(400, 300, 0);
            ExecuteEvents.Execute(handle, new PointerEventData(EventSystem.current), ExecuteEvents.dragHandler);
            // The release (the stand-in's ExecuteEvents has no pointer-up entry): the handler the event system calls.
            ui.mediaDragHandle.OnPointerUp(new PointerEventData(EventSystem.current));
            // A changed scale in the file shows the release saved it.
            Assert.NotEqual(scale, ((ArkenNoteFieldMedia)Saved(note).Fields.AllFields.Single()).CustomScale);
        }

        // In a locked note a picture's menu keeps "Open in window", which opens it.
        [Fact]
        public void InALockedNoteAPicturesOpenInWindowOpensIt()
        {
            StartMainScene();
            string note = CreateNote("Vault");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            RightClick(panel.gameObject);
            Pick("Add Field", "Media");
            Answer("Map");
            // The picture is imported before the note is locked, so the locked note has a picture
            // to open.
            ImportPicture(() => Click(panel.GetComponentInChildren<DrasavoNoteFieldUIMedia>().transform.Find("SelectImageButton").gameObject), () => !string.IsNullOrEmpty(((ArkenNoteFieldMedia)Saved(note).Fields.AllFields.Single()).RelativeContentPath));
            // The lock button locks the note; two frames let the fields apply the locked state.
            Click(panel.noteLockBtn.gameObject);
            EngineHost.RunFrames(2);

            ExecuteEvents.Execute(panel.GetComponentInChildren<DrasavoNoteFieldUIMedia>().clickReaders[0].gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            Pick("Open in window");

            // An image window existing after the pick shows the entry worked while the note was
            // locked.
            Assert.NotNull(Object.FindObjectOfType<StandaloneImageWindow>());
        }

        [Fact]
        public void AnImportedPictureBecomesTheTokenIconWithItsIdentifierNumber()
        {
            StartMainScene();
            string note = CreateNote("Wolf");
            // The icon field is added straight to the data, and Refreshed builds its row.
            EncyclopediaMenu.instance.notePanel.BaseCategory.AddIconField();
            StandaloneNoteWindow panel = Refreshed();
            DrasavoNoteFieldUIIcon ui = panel.GetComponentInChildren<DrasavoNoteFieldUIIcon>();

            // For an icon field, the import counts as done once the note's own icon path is set in
            // the saved file.
            ImportPicture(() => Click(ui.transform.Find("SelectImageButton").gameObject), () => !string.IsNullOrEmpty(Saved(note).NoteIcon.IconPath));
            Type(ui.tokenNumberField, "7");
            // Setting isOn stands for ticking the box that shows the token number.
            ui.showTokenNumber.isOn = true;

            ArkenNoteUpgrade saved = Saved(note);
            ArkenNoteFieldIcon icon = (ArkenNoteFieldIcon)saved.Fields.AllFields.Single();
            Assert.EndsWith("Wolf.rwmeta", saved.NoteIcon.IconPath);
            Assert.Equal(saved.NoteIcon.IconPath, ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(Path.ChangeExtension(note, ".rwmeta"))).NoteIcon.IconPath);
            // The identifier is stored as the typed string "7", together with the show flag.
            Assert.Equal(("7", true), (icon.TokenIdentifier, icon.ShowTokenIdentifier));
        }

        // The settings panel's rows (as its prefab holds them) set the defaults new note fields take, kept in the config.
        [Fact]
        public void NoteDefaultsChosenInTheSettingsAreKeptAndUsedForNewFolders()
        {
            StartMainScene();
            // The static defaults are saved first, because the settings change them and later
            // tests would see the changed values.
            int size = NoteDefaultValues._textDefaultSize;
            Color folderColour = NoteDefaultValues._categoryDefaultColor;
            try
            {
                InputManager.ExternalHotkeyPress("Menu - Settings - Notes");
                EngineHost.RunFrame();
                EncyclopediaSettingsPanel settings = Object.FindObjectOfType<EncyclopediaSettingsPanel>();
                // Rows are searched with includeInactive true, because rows on pages not shown are
                // inactive.
                DefaultNoteNumber number = settings.textSettings.GetComponentsInChildren<DefaultNoteNumber>(true).Single(n => n.myVar == "NoteTextSize");
                DefaultNoteColourUI colour = settings.folderSettings.GetComponentsInChildren<DefaultNoteColourUI>(true).Single(c => c.myVar == "NoteCategoryColour");
                // Dropdown value 1 shows the folder settings page, and the check below expects it
                // to be the only page shown.
                settings.settingsDropdown.value = 1;
                EngineHost.RunFrame(); // the shown rows start
                Assert.Equal(new[] { settings.folderSettings }, settings.allSettingsPanels.Where(p => p.activeSelf));
                Click(colour.transform.Find("Colour").gameObject);
                PickColour(Color.green);
                // The page is changed before the size is typed; the number row, found earlier,
                // still takes the value.
                settings.settingsDropdown.value = 6;
                Type(number.GetComponent<DrasavoInputField>(), "14.6");

                // "14.6" is kept as 14: the text size is stored as an integer, and the fraction is
                // dropped rather than rounded up to 15.
                Assert.Equal(14, ConfigFileManager.GetVariable("NoteTextSize", 0));
                Assert.Equal(Color.green, ConfigFileManager.GetVariable("NoteCategoryColour", Color.black));
                // A folder made after the change takes green as its text colour, the default just
                // chosen.
                Assert.Equal(Color.green, new ArkenNoteFieldCategory("Cellar").TextColor);
            }
            finally
            {
                NoteDefaultValues._textDefaultSize = size;
                NoteDefaultValues._categoryDefaultColor = folderColour;
            }
        }

        // The settings' stat block page shows the stat block defaults, and the config keeps them after the run.
        [Fact]
        public void TheSettingsStatBlockPageShowsTheDefaultsAndTheConfigKeepsThem()
        {
            StartMainScene();
            // The default name colour is read before the settings page is shown, so the page's
            // colour row can be compared with it.
            Color name = NoteDefaultValues._statBlockFieldDefaultNameColour;
            InputManager.ExternalHotkeyPress("Menu - Settings - Notes");
            EngineHost.RunFrame();
            EncyclopediaSettingsPanel settings = Object.FindObjectOfType<EncyclopediaSettingsPanel>();
            // Dropdown value 5 shows the stat block settings page, where the name colour row is
            // found without including inactive rows.
            settings.settingsDropdown.value = 5;
            EngineHost.RunFrame(); // the shown rows start
            DefaultNoteColourUI row = settings.statBlockSettings.GetComponentsInChildren<DefaultNoteColourUI>().Single(c => c.myVar == "NoteStatBlockFieldNameColour");
            Assert.Equal(name, row.transform.Find("Colour").GetComponent<Image>().color);

            // The next run's main scene: this one's settings rows are gone.
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            EngineHost.RunFrames(5);
            Assert.Equal(name, ConfigFileManager.GetVariable("NoteStatBlockFieldNameColour", Color.clear));
        }

        [Fact]
        public void DraggingAPlayerTokenFromThePaletteWritesItsMapNote()
        {
            StartMainScene();
            // A new map is made and named, because the map note written later lives in a folder
            // named after the map.
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrame();
            MapManagerUpgrade.CurrentMap.SetName("Ruins");
            string png = Path.Combine(folder, "Knight.png");
            File.WriteAllBytes(png, new Texture2D(4, 4).EncodeToPNG());
            string token = FilePathLocation.ReturnEncyclopediaTokenPath() + "Knight.rwmeta";
            // The PNG is imported into the token folder; the loop after it waits up to 300 frames
            // for the token's meta file.
            FileImporter.instance.ImportContent(new List<FileImporter.FileImport> { new FileImporter.FileImport(png, folder, FilePathLocation.ReturnEncyclopediaTokenPath()) });
            for (int i = 0; i < 300 && !File.Exists(token); i++) EngineHost.RunFrame();

            InputManager.ExternalHotkeyPress("Menu - Live Play - Tokens");
            EngineHost.RunFrames(10);
            TokenPanel palette = Object.FindObjectOfType<TokenPanel>();
            // The player placement button switches the palette to player tokens, and the single
            // viewer found after it is the knight.
            Click(palette.playerPlacementBtn.gameObject);
            DrasavoTokenViewer knight = Assert.Single(palette.tokenHolder.GetComponentsInChildren<DrasavoTokenViewer>());
            // The drag starts on the knight's viewer; pressing and releasing the mouse afterwards
            // drops it over the map.
            ExecuteEvents.Execute(knight.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            // Released over the map.
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(3);
            // The player-token flag is static and is put back so later tests start with non-player
            // tokens.
            TokenPanel.arePlayerTokens = false;

            // The map note is expected under the notes path at Map Notes, the map's name, then the
            // token's name with .rwnote.
            string note = FilePathLocation.ReturnNotesPath("", "") + "Map Notes/Ruins/Knight.rwnote";
            ArkenNoteUpgrade saved = Saved(note);
            // The note's icon path is relative to the data path, so adding dataPath gives the
            // token's meta file.
            Assert.Equal(token, FilePathLocation.dataPath + saved.NoteIcon.IconPath);
            // A player token's note gets these four field kinds in this order.
            Assert.Equal(new[] { typeof(ArkenNoteFieldIcon), typeof(ArkenNoteFieldSize), typeof(ArkenNoteFieldVision), typeof(ArkenNoteFieldControllable) }, saved.Fields.AllFields.Select(f => f.GetType()));
            Assert.True(File.Exists(Path.ChangeExtension(note, ".rwmeta")));
            Assert.False(DraggedContent.dragging);
        }

        // The palette's tab opens with no exception (its scrollbar has its handle).
        [Fact]
        public void TheTokenTabOpensWithNoException()
        {
            StartMainScene();
            string errors = "";
            // Only exceptions are collected; other log types are ignored.
            Application.LogCallback logged = (c, st, t) => { if (t == LogType.Exception) errors += c + "\n" + st; };
            Application.logMessageReceived += logged;
            try
            {
                InputManager.ExternalHotkeyPress("Menu - Live Play - Tokens");
                EngineHost.RunFrames(10);
            }
            finally { Application.logMessageReceived -= logged; }
            // An empty string shows no exception was logged while the tab opened.
            Assert.Equal("", errors);
            Assert.True(Object.FindObjectOfType<TokenPanel>().isActiveAndEnabled);
        }

        // With the palette's bar dragged to its end, typed into its search one key a frame, the token is listed once.
        [Fact]
        public void TheTokenSearchTypedKeyByKeyListsEachTokenOnce()
        {
            StartMainScene();
            string png = Path.Combine(folder, "Archer.png");
            File.WriteAllBytes(png, new Texture2D(4, 4).EncodeToPNG());
            // The Archer PNG is imported into the token folder, and the loop after it waits up to
            // 300 frames for its meta file.
            FileImporter.instance.ImportContent(new List<FileImporter.FileImport> { new FileImporter.FileImport(png, folder, FilePathLocation.ReturnEncyclopediaTokenPath()) });
            for (int i = 0; i < 300 && !File.Exists(FilePathLocation.ReturnEncyclopediaTokenPath() + "Archer.rwmeta"); i++) EngineHost.RunFrame();
            InputManager.ExternalHotkeyPress("Menu - Live Play - Tokens");
            EngineHost.RunFrames(10);
            TokenPanel palette = Object.FindObjectOfType<TokenPanel>();
            // The drag point is 50 units to the right of the scrollbar's own position, which moves
            // the bar toward its end before the search starts.
            ExecuteEvents.Execute(palette.scrollbar.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = (Vector2)palette.scrollbar.transform.position + new Vector2(50, 0) }, ExecuteEvents.dragHandler);

            // Each prefix is set and one frame run, so the search runs once per key, as with
            // typing.
            foreach (string typed in new[] { "a", "ar", "arc" })
            {
                palette.searchText.text = typed;
                EngineHost.RunFrame();
            }
            // Ten more frames let the last search finish before the list is read.
            EngineHost.RunFrames(10);

            // Exactly one row, named Archer, shows the repeated searches did not list the token
            // more than once.
            Assert.Equal(new[] { "Archer" }, palette.tokenHolder.GetComponentsInChildren<DrasavoTokenViewer>().Select(v => v.GetComponent<DrasavoTextImageButton>().Text));
        }

        // An '@' put in a note's text (the toolbar's link button) opens a search of all content; the picked result becomes a link.
        [Fact]
        public void AnAtSignSearchInsertsALinkToThePickedNote()
        {
            StartMainScene();
            // Goblin is made first, so it exists for the search; Cave is the note that gets the
            // link.
            string goblin = CreateNote("Goblin");
            string note = CreateNote("Cave");
            // The text field is added straight to the data, and Refreshed builds its row.
            EncyclopediaMenu.instance.notePanel.BaseCategory.AddTextField("Lore");
            StandaloneNoteWindow panel = Refreshed();
            TextStringInputField input = panel.GetComponentInChildren<DrasavoNoteFieldUIText>().inputField;

            // "gob" copied, then pasted after the '@' as though typed.
            input.SetText("gob ");
            // Positions 0 to 3 cover "gob"; position 4 is after the trailing space.
            input.SetHighlightPosition(0, 3);
            input.CopySelectedText();
            input.SetHighlightPosition(4, 4);
            // The select event makes this input the toolbar's target before the Link button is
            // clicked.
            ExecuteEvents.Execute(input.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
            Click(panel.noteFormatBar.transform.Find("Link").gameObject);
            // With the '@' in place the text is "gob @" and the paste makes "gob @gob", which the
            // search then uses.
            input.PasteSelectedText();
            EngineHost.RunFrames(10);
            // Clicking the first search result picks Goblin; the frames run before it let the
            // results appear.
            Click(Object.FindObjectOfType<PopupGlobalSearchResult>().gameObject);
            EngineHost.RunFrame();
            panel.SaveNote();

            DrasavoTextString text = ((ArkenNoteFieldText)Saved(note).Fields.AllFields.Single()).Text;
            // The '@' and "gob" after it are replaced by the note's name and a space: "gob @gob"
            // becomes "gob Goblin ".
            Assert.Equal("gob Goblin ", text.ToStringNoFormatting());
            // The link is stored relative to the data path and points at Goblin's meta file, not
            // its note file.
            Assert.Equal(Path.ChangeExtension(goblin, ".rwmeta"), FilePathLocation.dataPath + text.AllLinks().Single());
            Assert.Null(Object.FindObjectOfType<PopupGlobalSearchPanel>());
        }

        // A note with an alias dragged from the encyclopedia's list onto a text field of the shown note offers its name and alias; the picked alias becomes the link.
        [Fact]
        public void ANoteDroppedOnATextFieldIsLinkedUnderTheAliasPickedForIt()
        {
            StartMainScene();
            string goblin = CreateNote("Goblin");
            // Goblin is still the shown note, so the alias panel opened here belongs to it.
            Click(EncyclopediaMenu.instance.notePanel.aliasButton.gameObject);
            NoteAliasPanel aliases = Object.FindObjectOfType<NoteAliasPanel>();
            Type(aliases.nameField, "Snaggletooth");
            Click(aliases.transform.Find("AddButton").gameObject);
            Click(aliases.transform.Find("CloseButton").gameObject);
            string note = CreateNote("Cave");
            // The text field is added straight to the Cave note, and Refreshed builds its row.
            EncyclopediaMenu.instance.notePanel.BaseCategory.AddTextField("Lore");
            StandaloneNoteWindow panel = Refreshed();
            TextStringInputField input = panel.GetComponentInChildren<DrasavoNoteFieldUIText>().inputField;
            // Goblin's button in the encyclopedia's folder list is the drag source.
            GameObject button = EncyclopediaMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>().First(b => b.GetComponent<TextButton>().Text == "Goblin").gameObject;

            // Pressed on the note's button, dragged over the text field and let go there.
            Input.SetMousePosition(input.transform.position);
            Input.SetMouseButton(0, true);
            ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerDownHandler);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(3);
            NoteAliasSelectionPanel choice = Object.FindObjectOfType<NoteAliasSelectionPanel>();
            // The choice lists the note's name first and its alias second.
            Assert.Equal(new[] { "Goblin", "Snaggletooth" }, choice.presetHolder.GetComponentsInChildren<NoteAliasSelectionButton>().Select(b => b.aliasName.Text));
            // The last button is the alias, Snaggletooth, picked before Confirm.
            Click(choice.presetHolder.GetComponentsInChildren<NoteAliasSelectionButton>().Last().aliasName.gameObject);
            Click(choice.transform.Find("ConfirmButton").gameObject);
            panel.SaveNote();

            DrasavoTextString text = ((ArkenNoteFieldText)Saved(note).Fields.AllFields.Single()).Text;
            // Trim allows for spacing around the inserted name; the text is the alias alone.
            Assert.Equal("Snaggletooth", text.ToStringNoFormatting().Trim());
            // The link still points at Goblin's meta file, whichever name was shown.
            Assert.Equal(Path.ChangeExtension(goblin, ".rwmeta"), FilePathLocation.dataPath + text.AllLinks().Single());
            Assert.Null(Object.FindObjectOfType<NoteAliasSelectionPanel>());
        }

        // A picture picked in the Content Library the menu opens becomes the note's background; then a colour; then cleared.
        [Fact]
        public void APicturePickedInTheLibraryBecomesTheNotesBackgroundThenAColourThenCleared()
        {
            StartMainScene();
            string note = CreateNote("Forest");
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            string png = Path.Combine(folder, "Leaves.png");
            File.WriteAllBytes(png, new Texture2D(4, 4).EncodeToPNG());
            string picture = FilePathLocation.ReturnEncyclopediaMediaPath() + "Leaves.rwmeta";
            // The PNG is imported into the encyclopedia media folder, and the loop after it waits
            // up to 300 frames for its meta file.
            FileImporter.instance.ImportContent(new List<FileImporter.FileImport> { new FileImporter.FileImport(png, folder, FilePathLocation.ReturnEncyclopediaMediaPath()) });
            for (int i = 0; i < 300 && !File.Exists(picture); i++) EngineHost.RunFrame();

            RightClick(panel.gameObject);
            // Set Background, then Static Image, opens the Content Library browser.
            Pick("Set Background", "Static Image");
            EngineHost.RunFrames(3);
            ContentLibraryFileBrowser browser = Object.FindObjectOfType<ContentLibraryFileBrowser>();
            // The browser is pointed at the encyclopedia media folder, where the picture was
            // imported.
            browser.FolderChangedExternal("Media/Encyclopedia", "", "");
            DrasavoBaseMetaViewer leaves = null;
            // The browser's viewer is searched for each frame, up to 200 frames; if none appears,
            // the click after the loop fails on a null object.
            for (int i = 0; i < 200 && leaves == null; i++)
            {
                EngineHost.RunFrame();
                leaves = browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>();
            }
            ExecuteEvents.Execute(leaves.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            // The click selects the viewer, and SelectContent applies it as the note's background.
            browser.SelectContent();

            // The background path is stored relative to the data path.
            Assert.Equal(picture, FilePathLocation.dataPath + Saved(note).BGImage);
            Assert.False(Saved(note).BGImageTiled);
            // A set sprite shows the picture was also loaded into the panel.
            Assert.NotNull(panel.noteFieldBGStatic.sprite);

            RightClick(panel.gameObject);
            Pick("Set Background", "Colour");
            PickColour(Color.blue);
            // SaveNote is called here before the colour is checked in the file.
            panel.SaveNote();
            Assert.Equal(Color.blue, Saved(note).BGColor);

            RightClick(panel.gameObject);
            Pick("Clear Background");
            // Clearing resets the colour to black and leaves no background picture.
            Assert.Equal(Color.black, Saved(note).BGColor);
            Assert.True(string.IsNullOrEmpty(Saved(note).BGImage));
        }
    }
}
