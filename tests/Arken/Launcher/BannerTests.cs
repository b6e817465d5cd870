using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Launcher
{
    [Collection("Engine")]
    public class BannerTests
    {
        [Fact] // launcher-24: the banner the server names is fetched once, kept beside the data folder and shown with its link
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
                BannerManager banner = run.Get<BannerManager>();
                Assert.True(run.RunUntil(() => banner.bannerObjImg.activeSelf));
                Assert.True(File.Exists(Path.Combine(Application.dataPath, "sale.png")));
                Assert.Equal("https://store.example/sale", banner.bannerObjImg.GetComponent<OpenURL>().url);
                Assert.NotNull(banner.bannerObjImg.GetComponent<RawImage>().texture);
                Assert.False(banner.bannerObjVideo.activeSelf);
            }
        }
    }
}
