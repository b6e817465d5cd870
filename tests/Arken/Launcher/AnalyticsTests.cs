using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class AnalyticsTests
    {
        [Fact] // launcher-26: opting out is kept in PlayerPrefs and shown when the panel reopens; opting in again clears it
        public void OptOutIsKeptAndShown()
        {
            using (var run = new LauncherRun(online: false))
            {
                DataLoggingPanel panel = run.Get<DataLoggingPanel>();
                panel.gameObject.SetActive(true);
                Assert.True(panel.optInToggle.isOn);
                panel.optInToggle.isOn = false;
                panel.Apply();
                Assert.Equal(1, PlayerPrefs.GetInt("OptedOut"));
                Assert.True(SendAnalytics.OptedOut);
                Assert.NotNull(Object.FindObjectOfType<AlertPrompt>());

                panel.gameObject.SetActive(false);
                panel.gameObject.SetActive(true);
                Assert.False(panel.optInToggle.isOn);
                panel.optInToggle.isOn = true;
                panel.Apply();
                Assert.Equal(0, PlayerPrefs.GetInt("OptedOut"));
                Assert.False(SendAnalytics.OptedOut);
            }
        }
    }
}
