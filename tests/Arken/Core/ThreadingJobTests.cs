using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Tests.Arken.Launcher;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Core
{
    [Collection("Engine")]
    public class ThreadingJobTests
    {
        /// <summary>
        /// UnityThreading through the Launcher's pack import: the chosen .arkenpack is unpacked
        /// on a worker thread into MyAssets, and its completion, dispatched to the frame loop, closes the
        /// load bar and tells the user.
        /// </summary>
        [Fact]
        public void ImportedArkenpackIsUnpackedOnAThreadAndReportedOnTheMainThread()
        {
            using (var run = new LauncherRun(online: false))
            {
                string pack = Path.Combine(run.Folder, "Caves.arkenpack");
                using (var z = new ZipOutputStream(File.Create(pack)))
                {
                    z.PutNextEntry(new ZipEntry("Maps/Cave.rwmap"));
                    z.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
                Crosstales.FB.FileBrowser.QueueResult(pack);
                run.Click("ImportCustomPack");

                Assert.True(run.RunUntil(() => Object.FindObjectsOfType<AlertPrompt>().Any()));
                Assert.Equal("Packs imported successfully!", Object.FindObjectOfType<AlertPrompt>().promptText.Text);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(InstallLocationManager.QuavobexDataPath + "MyAssets/Maps/Cave.rwmap"));
                Assert.Empty(Object.FindObjectsOfType<LoadBarPrompt>());
            }
        }
    }
}
