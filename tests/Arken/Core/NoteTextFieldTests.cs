/*
 * Builds notes through the Encyclopedia's UI and checks their fields. The helpers click New Note,
 * choose the "Empty note" preset and name the note Harbour. They then add one field of a chosen
 * kind through the add button's right-click menu and a name prompt. Tests then drive that field
 * through right-click menus, key presses, format bar buttons and pointer events. They check the
 * rich-text model behind the field: auto-linking, copy and paste, bold, the '@' search, media
 * import, and following and removing links. Each test starts its own main scene before calling the
 * helpers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    public class NoteTextFieldTests : ToolkitFolder
    {
        /// <summary>The text field of a new note's text field, in the Encyclopedia's note panel of the main scene.</summary>
        static TextStringInputField Field() => NoteWithField("Text", "Lore").GetComponentInChildren<DrasavoNoteFieldUIText>().inputField;

        /// <summary>A new empty note in the Encyclopedia's note panel, given one field of the kind from its add button's menu.</summary>
        static StandaloneNoteWindow NoteWithField(string kind, string name)
        {
            // Each UI step is followed by engine frames, because windows and menus appear only
            // after an update.
            WindowFrameTests.Click(WindowFrameTests.Child(EncyclopediaMenu.instance.gameObject, "NewNoteButton"));
            EngineHost.RunFrame();
            CreateNewNotePanel create = Object.FindObjectOfType<CreateNewNotePanel>();
            WindowFrameTests.Click(System.Linq.Enumerable.First(create.presetHolder.GetComponentsInChildren<NotePresetButton>(), b => b.myButton.Text == "Empty note").myButton.gameObject);
            // The name is set between activating and deactivating the input field, as a typed edit
            // would be.
            create.nameField.ActivateInputField();
            create.nameField.text = "Harbour";
            create.nameField.DeactivateInputField();
            WindowFrameTests.Click(WindowFrameTests.Child(create.gameObject, "ConfirmButton"));
            EngineHost.RunFrames(5);
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            // The empty note's add button: a field named in its prompt.
            WindowFrameTests.Click(System.Linq.Enumerable.First(panel.contentHolder.GetComponentsInChildren<ArkenButton>(), b => b.name.StartsWith("AddNoteFieldButton")).gameObject);
            EngineHost.RunFrame();
            // The add button opens a right-click menu whose rows are field kinds, such as "Text"
            // or "Media".
            Row(kind);
            TextEntryPrompt prompt = Object.FindObjectOfType<TextEntryPrompt>();
            prompt.textInput.ActivateInputField();
            prompt.textInput.text = name;
            prompt.textInput.DeactivateInputField();
            WindowFrameTests.Click(prompt.confirmButton.gameObject);
            EngineHost.RunFrames(15);
            return panel;
        }

        /// <summary>Clicks the open right-click menu's row.</summary>
        static void Row(string row)
        {
            // Matches the row by its TextButton text and takes the first match, so it throws if no
            // such row is open.
            WindowFrameTests.Click(System.Linq.Enumerable.First(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == row).gameObject);
            EngineHost.RunFrames(2);
        }

        /// <summary>Right-clicks the field and picks the row of its text menu.</summary>
        static void TextMenu(TextStringInputField field, string row)
        {
            // A right pointer-down on the field opens its text menu, a RightClickMenu2 with Copy
            // and Paste rows.
            ExecuteEvents.Execute(field.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerDownHandler);
            EngineHost.RunFrame();
            RightClickMenu2 menu = Object.FindObjectOfType<RightClickMenu2>();
            WindowFrameTests.Click(System.Linq.Enumerable.First(menu.buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == row).gameObject);
            EngineHost.RunFrames(2);
        }

        /// <summary>
        /// All keys go down in one frame and up in the next, so modifier combinations are seen
        /// together.
        /// </summary>
        static void Press(params KeyCode[] keys)
        {
            foreach (var k in keys) Input.SetKey(k, true);
            EngineHost.RunFrame();
            foreach (var k in keys) Input.SetKey(k, false);
            EngineHost.RunFrame();
        }

        /// <summary>A content type switched on by its settings toggle is linked where its name stands alone in the text, first match only.</summary>
        [Fact]
        public void AutoLinkLinksEnabledContentByName()
        {
            StartMainScene();
            SettingsPanelTests.DropFormerScenesHandlers();
            var menu = SettingsPanelTests.Menu;
            GameObject panel = SettingsPanelTests.OpenPanel<Transform>("Menu - Settings - Notes", menu.t2SettingsNotes).gameObject;
            var setting = WindowFrameTests.Child(panel, "AutoLink-AmbiencePreset").GetComponent<SetAutoLinkSetting>();
            // Clicking the toggle must save AutoLink-AmbiencePreset as true; only enabled content
            // types are linked.
            WindowFrameTests.Click(setting.myToggle.gameObject);
            Assert.True(ConfigFileManager.GetVariable("AutoLink-AmbiencePreset", false));

            string path = FilePathLocation.dataPath + "Presets/Stormy Harbour.rwmeta";
            DrasavoIndex.Initialize();
            // Indexes an ambience preset named "Stormy Harbour" under its path, so the name can be
            // matched in note text.
            DrasavoIndex.AddFileToIndex(new ArkenAmbiencePresetMeta("Stormy Harbour", "Pack", "Me"), path);
            var field = Field();
            field.SetText("Sail to stormy harbour. Then Stormy Harbourside and stormy harbour.");
            // Binds "Auto generate links" to L with the first modifier flag set; the test then
            // presses Left Control with L.
            HotkeyManager.AssignHotkey("Auto generate links", new HotkeyManager.Hotkey((int)KeyCode.L, true, false, false, false, false), true);
            // The hotkey acts on the selected field, so the field is selected first.
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            Press(KeyCode.LeftControl, KeyCode.L);

            var chars = field.TString.Characters;
            // "Sail to " takes 8 characters, so "stormy harbour" fills indices 8 to 21, 14
            // characters, matched regardless of case. Index 7 is the space before it and 22 is the
            // full stop. "Stormy Harbourside" is not a whole-name match, and the later "stormy
            // harbour" is skipped because only the first match is linked.
            Assert.All(chars.GetRange(8, 14), c => Assert.Equal("Presets/Stormy Harbour.rwmeta", c.Link));
            Assert.False(chars[7].HasLink || chars[22].HasLink);
            Assert.DoesNotContain(chars.GetRange(23, chars.Count - 23), c => c.HasLink);
        }

        /// <summary>Text set, pasted and typed through the input field keeps the note's formatting model in step; Ctrl+B bolds the selection; '@' opens the search.</summary>
        [Fact]
        public void RichTextFieldKeepsItsModelInStep()
        {
            StartMainScene();
            var field = Field();
            var go = field.gameObject;

            // "Hello " is 6 characters; the copy selects 0 to 5, "Hello", and the paste goes in at
            // caret 6, giving "Hello Hello".
            field.SetText("Hello ");
            EventSystem.current.SetSelectedGameObject(go);
            field.SetHighlightPosition(0, 5);
            TextMenu(field, "Copy Text");
            field.caretPosition = 6;
            TextMenu(field, "Paste Text");
            Assert.Equal("Hello Hello", field.text);
            // The model's plain text must equal the field text, so the paste reached both.
            Assert.Equal(field.text, field.TString.ToStringNoFormatting());

            EventSystem.current.SetSelectedGameObject(go);
            field.SetHighlightPosition(0, 5);
            Press(KeyCode.LeftControl, KeyCode.B);
            Assert.True(field.TString.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.BOLD, 0, 5));
            // Only 0 to 5 is bold; the range 5 to 11 holds unbolded characters.
            Assert.False(field.TString.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.BOLD, 5, 11));

            // With the caret at 11, the end of the text, the format bar's Link button appends '@'
            // and opens the global search popup.
            field.caretPosition = 11;
            WindowFrameTests.Click(WindowFrameTests.Child(EncyclopediaMenu.instance.notePanel.noteFormatBar, "Link"));
            Assert.Equal("Hello Hello@", field.TString.ToStringNoFormatting());
            Assert.NotNull(Object.FindObjectOfType<PopupGlobalSearchPanel>());
        }

        /// <summary>A picture imported into a note's media field opens in its own window by the field's "open in new window" button.</summary>
        [Fact]
        public void MediaFieldOpensItsPictureInAWindow()
        {
            StartMainScene();
            StandaloneNoteWindow panel = NoteWithField("Media", "Map");
            string png = System.IO.Path.Combine(folder, "Wolf.png");
            // Writes a 6×4 PNG for import; its width of 6 is checked in the opened window.
            System.IO.File.WriteAllBytes(png, new Texture2D(6, 4).EncodeToPNG());
            // The queued path is what the file browser returns, so the import needs no dialog.
            Crosstales.FB.FileBrowser.QueueResult(png);
            WindowFrameTests.Click(WindowFrameTests.Child(panel.GetComponentInChildren<DrasavoNoteFieldUIMedia>().gameObject, "SelectImageButton"));
            EngineHost.RunFrame();
            Row("From File Import");
            // Import finishes over several frames; the loop waits up to 300 frames for the
            // open-in-window button to show.
            for (int i = 0; i < 300 && !panel.GetComponentInChildren<DrasavoNoteFieldUIMedia>().openInNewWindowBtn.activeInHierarchy; i++)
                EngineHost.RunFrame();
            WindowFrameTests.Click(panel.GetComponentInChildren<DrasavoNoteFieldUIMedia>().openInNewWindowBtn);
            EngineHost.RunFrames(2);
            var window = Object.FindObjectOfType<StandaloneImageWindow>();
            Assert.True(WindowManager.WindowOpened(window.GetComponent<ArkenWindowUI>().Window.WindowName, "image window"));
            Assert.Equal(6, window.img.texture.width);
        }

        /// <summary>A web link dropped on the field is written in as a link, and a click on it follows it.</summary>
        [Fact]
        public void DroppedLinkIsFollowedOnClick()
        {
            StartMainScene();
            var field = Field();
            field.SetLinkAtMousePos(new ContentItem("https://example.org/map"));
            EngineHost.RunFrame();
            // A dropped link is written as the URL followed by one space.
            Assert.Equal("https://example.org/map ", field.TString.ToStringNoFormatting());
            // Character 7 falls inside the URL text. The midpoint of its corners, turned into
            // world space, places the mouse on the link.
            var c = field.textComponent.textInfo.characterInfo[7];
            Input.SetMousePosition(field.textComponent.transform.TransformPoint((c.bottomLeft + c.topRight) / 2));
            EngineHost.RunFrame();
            // A left click with the mouse over the link must open that URL.
            ExecuteEvents.Execute(field.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            Assert.Equal("https://example.org/map", Application.LastOpenedURL);
        }

        /// <summary>The toolbar's link removal on a selection that ends inside a link unlinks the whole link.</summary>
        [Fact]
        public void RemoveLinksUnlinksTheWholeLinkFromAPartSelection()
        {
            StartMainScene();
            var field = Field();
            field.SetLinkAtMousePos(new ContentItem("https://example.org/map"));
            EngineHost.RunFrame();
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            // field.text holds markup, so the first visible URL character is the one after the '>'
            // that precedes "https".
            int shown = field.text.IndexOf(">https") + 1;
            // Selects five characters starting at the fourth visible character of the URL, all
            // within the link.
            field.SetHighlightPosition(shown + 3, shown + 8);
            WindowFrameTests.Click(WindowFrameTests.Child(EncyclopediaMenu.instance.notePanel.noteFormatBar, "RemoveLinks"));
            // Removal must clear every linked character, not only the selected five.
            Assert.DoesNotContain(field.TString.Characters, c => c.HasLink);
        }
    }
}
