using TMPro;
using Tests.Arken.Launcher;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    [Collection("Engine")]
    public class LauncherScreenJobTests
    {
        /// <summary>core-26: the eye button beside the Launcher's password shows it in plain text and lights up; a second click hides it.</summary>
        [Fact]
        public void EyeButtonShowsAndHidesThePassword()
        {
            using (var run = new LauncherRun(online: false))
            {
                var go = new GameObject("ShowPassword", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                var button = go.AddComponent<DrasavoImageButton>();
                button.targetGraphic = go.GetComponent<UnityEngine.UI.Image>();
                var eye = go.AddComponent<ShowHidePassword>();
                eye.passField = run.Get<Login>().userPass;
                eye.passField.contentType = TMP_InputField.ContentType.Password;
                button.onClick.AddListener(eye.TogglePasswordField);
                EngineHost.RunFrame();
                var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };

                ExecuteEvents.Execute(go, click, ExecuteEvents.pointerClickHandler);
                Assert.Equal(TMP_InputField.ContentType.Standard, eye.passField.contentType);
                Assert.Equal((Color)UISettings.UISelectedColor, button.targetGraphic.color);
                ExecuteEvents.Execute(go, click, ExecuteEvents.pointerClickHandler);
                Assert.Equal(TMP_InputField.ContentType.Password, eye.passField.contentType);
                Assert.False(button.toggledOn);
            }
        }
    }
}
