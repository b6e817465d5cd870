/*
 * Checks the analytics opt-out on the Launcher's installation settings page. Unticking the toggle
 * changes nothing until Apply is pressed. Apply stores OptedOut in PlayerPrefs, updates
 * SendAnalytics and shows an alert. When the panel is reopened the toggle is read back as off, and
 * ticking it and applying again reverts both places.
 */
using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>
    /// Tests in the "Engine" collection run one at a time, because they share one engine and its
    /// static state.
    /// </summary>
    [Collection("Engine")]
    public class AnalyticsTests
    {
        [Fact] // Opting out is kept in PlayerPrefs and shown when the panel reopens; opting in again clears it
        public void OptOutIsKeptAndShown()
        {
            using (var run = new LauncherRun(online: false))
            {
                DataLoggingPanel panel = run.Get<DataLoggingPanel>();
                run.OpenPage("t1Settings", "t2SettingsInstallation");
                Assert.True(panel.gameObject.activeInHierarchy);
                Assert.True(panel.optInToggle.isOn);
                LauncherRun.Click(panel.optInToggle.gameObject);
                // The toggle alone writes nothing; the preference only changes once Apply is
                // pressed.
                Assert.Equal(0, PlayerPrefs.GetInt("OptedOut"));
                run.Click("Apply");
                Assert.Equal(1, PlayerPrefs.GetInt("OptedOut"));
                Assert.True(SendAnalytics.OptedOut);
                Assert.NotNull(Object.FindObjectOfType<AlertPrompt>());

                // Switching to another tab and back makes the panel reopen, so the toggle is read
                // back from the saved preference rather than left in its clicked state.
                run.Click("t2SettingsDisplay");
                run.Click("t2SettingsInstallation");
                Assert.True(panel.gameObject.activeInHierarchy);
                Assert.False(panel.optInToggle.isOn);
                LauncherRun.Click(panel.optInToggle.gameObject);
                run.Click("Apply");
                Assert.Equal(0, PlayerPrefs.GetInt("OptedOut"));
                Assert.False(SendAnalytics.OptedOut);
            }
        }
    }
}
