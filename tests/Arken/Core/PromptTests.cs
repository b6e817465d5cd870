using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Arken.Core.WindowFrameTests;

namespace Tests.Arken.Core
{
    /// <summary>Prompts raised by the running main scene's own objects and answered through their buttons.</summary>
    public class PromptTests : ToolkitFolder
    {
        public PromptTests()
        {
            try
            {
                StartMainScene();
                SettingsPanelTests.DropFormerScenesHandlers();
            }
            catch { Dispose(); throw; }
        }

        /// <summary>core-13/12: a right click on a settings slider asks for its value; the typed value is confirmed into the slider and stored; Cancel leaves it.</summary>
        [Fact]
        public void RightClickedSliderTakesTheTypedValue()
        {
            var menu = SettingsPanelTests.Menu;
            var slider = SettingsPanelTests.OpenPanel<QualitySettingsPanel>("Menu - Settings - Performance", menu.t2SettingsQuality).thumbnailPlacementThreshold;
            Click(slider.gameObject, PointerEventData.InputButton.Right);
            var prompt = Object.FindObjectOfType<TextEntryPrompt>();
            Assert.Equal("Enter value: (0 - 1)", prompt.promptText.Text);
            SettingsPanelTests.Type(prompt.textInput, "0.5");
            Click(prompt.confirmButton.gameObject);
            EngineHost.RunFrames(2);
            Assert.True(prompt == null);
            Assert.Equal(0.5f, slider.value);
            Assert.Equal(0.5f, ConfigFileManager.GetVariable("ThumbnailPlacementThreshold", 0f));

            Click(slider.gameObject, PointerEventData.InputButton.Right);
            prompt = Object.FindObjectOfType<TextEntryPrompt>();
            prompt.textInput.text = "0.9";
            Click(Child(prompt.gameObject, "Cancel"));
            EngineHost.RunFrames(2);
            Assert.True(prompt == null);
            Assert.Equal(0.5f, slider.value);
        }

        /// <summary>core-4/12: the first error raises the error prompt; "Tell me more" shows the message and where it was; OK closes it.</summary>
        [Fact]
        public void ErrorPromptTellsMoreAndCloses()
        {
            Debug.LogException(new System.InvalidOperationException("map failed"));
            EngineHost.RunFrame();
            var prompt = Object.FindObjectOfType<ErrorPrompt>();
            Assert.DoesNotContain("map failed", prompt.myText.Text ?? "");
            Click(prompt.tellMeMoreBtn.gameObject);
            Assert.StartsWith("Error: InvalidOperationException: map failed\n\nWhere was it?\n", prompt.myText.Text);
            Click(Child(prompt.gameObject, "OK"));
            EngineHost.RunFrames(2);
            Assert.True(prompt == null);
        }
    }
}
