/*
 * Drives the Launcher offline and checks the eye toggle beside the password field. Each click
 * flips the field between password and standard content, and the button's graphic colour and
 * toggle state follow.
 */
using TMPro;
using Tests.Arken.Launcher;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>
    /// xUnit never runs tests in the same collection in parallel, so engine tests do not share the
    /// engine at the same time.
    /// </summary>
    [Collection("Engine")]
    public class LauncherScreenJobTests
    {
        /// <summary>The eye button beside the Launcher's password shows it in plain text and lights up; a second click hides it.</summary>
        [Fact]
        public void EyeButtonShowsAndHidesThePassword()
        {
            // The run is disposed at the end of the using block, which also happens when an
            // assertion fails.
            using (var run = new LauncherRun(online: false))
            {
                GameObject eye = run.Find("ShowPassword");
                var button = eye.GetComponent<DrasavoImageButton>();
                TMP_InputField pass = run.Get<Login>().userPass;
                Assert.Equal(TMP_InputField.ContentType.Password, pass.contentType);

                run.Click("ShowPassword");
                Assert.Equal(TMP_InputField.ContentType.Standard, pass.contentType);
                // The colour check shows that the button reads as toggled on after the first
                // click.
                Assert.Equal((Color)UISettings.UISelectedColor, button.targetGraphic.color);
                run.Click("ShowPassword");
                Assert.Equal(TMP_InputField.ContentType.Password, pass.contentType);
                Assert.False(button.toggledOn);
            }
        }
    }
}
