using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    public class NoteTextFieldTests : ToolkitFolder
    {
        /// <summary>core-21: text set, pasted and typed through the input field keeps the note's formatting model in step; Ctrl+B bolds the selection; '@' opens the search.</summary>
        [Fact]
        public void RichTextFieldKeepsItsModelInStep()
        {
            StartMainScene();
            var go = new GameObject("NoteText", typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(GameObject.FindWithTag("MainMenuCanvas").transform, false);
            var field = go.AddComponent<TextStringInputField>();
            field.textComponent = new GameObject("Text", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
            field.textComponent.transform.SetParent(go.transform, false);
            go.SetActive(true);
            field.SetText(new DrasavoTextString(""));
            EngineHost.RunFrame();

            field.SetText("Hello ");
            field.SetHighlightPosition(0, 5);
            field.CopySelectedText();
            field.caretPosition = 6;
            field.PasteSelectedText();
            Assert.Equal("Hello Hello", field.text);
            Assert.Equal(field.text, field.TString.ToStringNoFormatting());

            EventSystem.current.SetSelectedGameObject(go);
            field.SetHighlightPosition(0, 5);
            Input.SetKey(KeyCode.LeftControl, true);
            Input.SetKey(KeyCode.B, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.B, false);
            Input.SetKey(KeyCode.LeftControl, false);
            EngineHost.RunFrame();
            Assert.True(field.TString.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.BOLD, 0, 5));
            Assert.False(field.TString.AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings.BOLD, 5, 11));

            field.caretPosition = 11;
            field.InsertContentLinkCharacter();
            Assert.Equal("Hello Hello@", field.TString.ToStringNoFormatting());
            Assert.NotNull(Object.FindObjectOfType<PopupGlobalSearchPanel>());
        }
    }
}
