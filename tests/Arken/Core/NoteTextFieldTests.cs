using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    public class NoteTextFieldTests : ToolkitFolder
    {
        /// <summary>The text field of a new note's text field, in the Encyclopedia's note panel of the main scene.</summary>
        static TextStringInputField Field()
        {
            WindowFrameTests.Click(WindowFrameTests.Child(EncyclopediaMenu.instance.gameObject, "NewNoteButton"));
            EngineHost.RunFrame();
            CreateNewNotePanel create = Object.FindObjectOfType<CreateNewNotePanel>();
            WindowFrameTests.Click(System.Linq.Enumerable.First(create.presetHolder.GetComponentsInChildren<NotePresetButton>(), b => b.myButton.Text == "Empty note").myButton.gameObject);
            create.nameField.ActivateInputField();
            create.nameField.text = "Harbour";
            create.nameField.DeactivateInputField();
            WindowFrameTests.Click(WindowFrameTests.Child(create.gameObject, "ConfirmButton"));
            EngineHost.RunFrames(5);
            StandaloneNoteWindow panel = EncyclopediaMenu.instance.notePanel;
            // The empty note's add button: a text field named in its prompt.
            WindowFrameTests.Click(System.Linq.Enumerable.First(panel.contentHolder.GetComponentsInChildren<ArkenButton>(), b => b.name.StartsWith("AddNoteFieldButton")).gameObject);
            EngineHost.RunFrame();
            WindowFrameTests.Click(System.Linq.Enumerable.First(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == "Text").gameObject);
            EngineHost.RunFrames(2);
            TextEntryPrompt prompt = Object.FindObjectOfType<TextEntryPrompt>();
            prompt.textInput.ActivateInputField();
            prompt.textInput.text = "Lore";
            prompt.textInput.DeactivateInputField();
            WindowFrameTests.Click(prompt.confirmButton.gameObject);
            EngineHost.RunFrames(15);
            return panel.GetComponentInChildren<DrasavoNoteFieldUIText>().inputField;
        }

        /// <summary>Right-clicks the field and picks the row of its text menu.</summary>
        static void TextMenu(TextStringInputField field, string row)
        {
            ExecuteEvents.Execute(field.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerDownHandler);
            EngineHost.RunFrame();
            RightClickMenu2 menu = Object.FindObjectOfType<RightClickMenu2>();
            WindowFrameTests.Click(System.Linq.Enumerable.First(menu.buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == row).gameObject);
            EngineHost.RunFrames(2);
        }

        static void Press(params KeyCode[] keys)
        {
            foreach (var k in keys) Input.SetKey(k, true);
            EngineHost.RunFrame();
            foreach (var k in keys) Input.SetKey(k, false);
            EngineHost.RunFrame();
        }

        /// <summary>core-20: a content type switched on by its settings toggle is linked where its name stands alone in the text, first match only.</summary>
        [Fact]
        public void AutoLinkLinksEnabledContentByName()
        {
            StartMainScene();
            SettingsPanelTests.DropFormerScenesHandlers();
            var menu = SettingsPanelTests.Menu;
            GameObject panel = SettingsPanelTests.OpenPanel<Transform>("Menu - Settings - Notes", menu.t2SettingsNotes).gameObject;
            var setting = WindowFrameTests.Child(panel, "AutoLink-AmbiencePreset").GetComponent<SetAutoLinkSetting>();
            WindowFrameTests.Click(setting.myToggle.gameObject);
            Assert.True(ConfigFileManager.GetVariable("AutoLink-AmbiencePreset", false));

            string path = FilePathLocation.dataPath + "Presets/Stormy Harbour.rwmeta";
            DrasavoIndex.Initialize();
            DrasavoIndex.AddFileToIndex(new ArkenAmbiencePresetMeta("Stormy Harbour", "Pack", "Me"), path);
            var field = Field();
            field.SetText("Sail to stormy harbour. Then Stormy Harbourside and stormy harbour.");
            HotkeyManager.AssignHotkey("Auto generate links", new HotkeyManager.Hotkey((int)KeyCode.L, true, false, false, false, false), true);
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            Press(KeyCode.LeftControl, KeyCode.L);

            var chars = field.TString.Characters;
            Assert.All(chars.GetRange(8, 14), c => Assert.Equal("Presets/Stormy Harbour.rwmeta", c.Link));
            Assert.False(chars[7].HasLink || chars[22].HasLink);
            Assert.DoesNotContain(chars.GetRange(23, chars.Count - 23), c => c.HasLink);
        }

        /// <summary>core-21: text set, pasted and typed through the input field keeps the note's formatting model in step; Ctrl+B bolds the selection; '@' opens the search.</summary>
        [Fact]
        public void RichTextFieldKeepsItsModelInStep()
        {
            StartMainScene();
            var field = Field();
            var go = field.gameObject;

            field.SetText("Hello ");
            EventSystem.current.SetSelectedGameObject(go);
            field.SetHighlightPosition(0, 5);
            TextMenu(field, "Copy Text");
            field.caretPosition = 6;
            TextMenu(field, "Paste Text");
            Assert.Equal("Hello Hello", field.text);
            Assert.Equal(field.text, field.TString.ToStringNoFormatting());

            EventSystem.current.SetSelectedGameObject(go);
            field.SetHighlightPosition(0, 5);
            Press(KeyCode.LeftControl, KeyCode.B);
            Assert.True(field.TString.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.BOLD, 0, 5));
            Assert.False(field.TString.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.BOLD, 5, 11));

            field.caretPosition = 11;
            WindowFrameTests.Click(WindowFrameTests.Child(EncyclopediaMenu.instance.notePanel.noteFormatBar, "Link"));
            Assert.Equal("Hello Hello@", field.TString.ToStringNoFormatting());
            Assert.NotNull(Object.FindObjectOfType<PopupGlobalSearchPanel>());
        }

        /// <summary>core-21: a web link dropped on the field is written in as a link, and a click on it follows it.</summary>
        [Fact]
        public void DroppedLinkIsFollowedOnClick()
        {
            StartMainScene();
            var field = Field();
            field.SetLinkAtMousePos(new ContentItem("https://example.org/map"));
            EngineHost.RunFrame();
            Assert.Equal("https://example.org/map ", field.TString.ToStringNoFormatting());
            var c = field.textComponent.textInfo.characterInfo[7];
            Input.SetMousePosition(field.textComponent.transform.TransformPoint((c.bottomLeft + c.topRight) / 2));
            EngineHost.RunFrame();
            ExecuteEvents.Execute(field.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            Assert.Equal("https://example.org/map", Application.LastOpenedURL);
        }
    }
}
