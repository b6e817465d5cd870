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

        /// <summary>A right click on a settings slider asks for its value; the typed value is confirmed into the slider and stored; Cancel leaves it.</summary>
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

        /// <summary>The slider prompt shows the value scaled in its field; a value typed there moves the slider and reaches the caller; Enter closes it.</summary>
        [Fact]
        public void SliderPromptTakesATypedValueAndEnterCloses()
        {
            float heard = -1;
            PromptManager.SliderPrompt("Set scale", v => heard = v, 0.5f, 5f, 1f, 100f);
            var prompt = Object.FindObjectOfType<SliderPrompt>();
            var field = prompt.sliderValue.GetComponent<DrasavoInputField>();
            Assert.Equal("100", field.text);
            SettingsPanelTests.Type(field, "250");
            Assert.Equal(2.5f, prompt.slider.value);
            Assert.Equal(2.5f, heard);

            Input.SetKey(KeyCode.Return, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Return, false);
            EngineHost.RunFrames(2);
            Assert.True(prompt == null);
        }

        /// <summary>An alert with "don't show again" ticked and closed with OK is not shown again.</summary>
        [Fact]
        public void DontShowAgainTickedAndClosedIsNotShownAgain()
        {
            PromptManager.DontShowAgainAlertPrompt("Tip: drag content onto the map", "DragTip");
            var prompt = Object.FindObjectOfType<DontShowAgainAlertPrompt>();
            Click(prompt.dontShowAgainToggle.gameObject);
            Click(Child(prompt.gameObject, "OK"));
            EngineHost.RunFrames(2);
            Assert.True(prompt == null);
            Assert.True(ConfigFileManager.GetVariable("dontshow|DragTip", false));
            PromptManager.DontShowAgainAlertPrompt("Tip: drag content onto the map", "DragTip");
            Assert.Null(Object.FindObjectOfType<DontShowAgainAlertPrompt>());
        }

        /// <summary>The first error raises the error prompt; "Tell me more" shows the message and where it was; OK closes it.</summary>
        [Fact]
        public void ErrorPromptTellsMoreAndCloses()
        {
            DrasavoLogger.errorOccurred = false; // a new run's first error; former tests' scenes logged some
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
