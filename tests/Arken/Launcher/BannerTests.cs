using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class BannerTests
    {
        [Fact] // The banner the server names is fetched once, kept beside the data folder and shown with its link; its right-click menu opens without an exception and hides it for good
        public void BannerFromTheServerIsShown()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                LauncherRun.Serve(folder, "www.dropbox.com/scl/fi/PLACEHOLDER/BannerState.txt", "Sale|sale.png|I|https://downloads.example/sale.png|https://store.example/sale");
                LauncherRun.Serve(folder, "downloads.example/sale.png", "");
                File.WriteAllBytes(Path.Combine(folder, "ServerData", "files", "downloads.example", "sale.png"),
                    Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            }))
            {
                var exceptions = new System.Collections.Generic.List<string>();
                Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
                BannerManager banner = run.Get<BannerManager>();
                Assert.True(run.RunUntil(() => banner.bannerObjImg.activeSelf));
                Assert.True(File.Exists(Path.Combine(Application.dataPath, "sale.png")));
                Assert.Equal("https://store.example/sale", banner.bannerObjImg.GetComponent<OpenURL>().url);
                Assert.NotNull(banner.bannerObjImg.GetComponent<RawImage>().texture);
                Assert.False(banner.bannerObjVideo.activeSelf);

                // Right-clicked: "Don't show this banner again", confirmed, hides it for good.
                ExecuteEvents.Execute(banner.bannerObjImg, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
                EngineHost.RunFrames(3);
                Assert.Empty(exceptions); // the menu places itself on the main canvas
                RightClickMenu2 menu = UnityEngine.Object.FindObjectOfType<RightClickMenu2>();
                LauncherRun.Click(menu.buttonList.GetComponentsInChildren<RightClickButton2>().Single(b => b.GetComponent<TextButton>().Text == "Don't show this banner again").gameObject);
                LauncherRun.Answer();
                Assert.False(banner.bannerObjImg.activeSelf);
                Assert.False(ConfigFileManager.GetVariable("Banner-Sale", true));
            }
        }

        [Fact] // For a staff account, the banner named in Banner.txt beside the Launcher is shown in the banner's place when the window regains focus; for others nothing
        public void StaffSeeTheLocalTestBannerOnFocus()
        {
            using (var run = new LauncherRun(account: "staffone|secret1|staff@example.org"))
            {
                File.WriteAllText(Path.Combine(run.LauncherFolder, "Banner.txt"), "trial.png");
                File.WriteAllBytes(Path.Combine(run.LauncherFolder, "trial.png"), new Texture2D(4, 2).EncodeToPNG());
                GameObject image = run.Get<BannerManager>().bannerObjImg;
                EngineHost.SendFocus(true);
                Assert.False(image.activeSelf);

                run.RunUntil(() => NetworkTest.connected);
                run.SignIn("staffone", "secret1");
                Assert.True(run.RunUntil(() => AccountManager.AdminUser));
                EngineHost.SendFocus(true);
                Assert.True(image.activeSelf);
                Assert.Equal(4, image.GetComponent<RawImage>().texture.width);
            }
        }
    }
}
