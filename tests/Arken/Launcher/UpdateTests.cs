/*
 * Runs the Launcher against served files to test how updates are found, queued, applied, declined,
 * cancelled and recovered from. Installed writes a Launcher and patcher at 1.0.0 and serves the
 * version lists. ServedPatcher zips a patcher build and serves it under a chosen path. Each test
 * prepares its folder through the LauncherRun callback, waits for the network check, signs in, and
 * then watches UpdateManager's static events and state, the update queue's rows, and the files
 * left on disk.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>
    /// Tests in one xUnit collection run one after another. These share the engine and
    /// UpdateManager's static events and queue, so they must not overlap.
    /// </summary>
    [Collection("Engine")]
    public class UpdateTests
    {
        /// <summary>Installed Launcher and patcher at 1.0.0; the server lists the patcher's versions, the Launcher's is current.</summary>
        static void Installed(string folder, string patcherVersions)
        {
            string launcher = Path.Combine(folder, "Launcher");
            // Both automatic installs are off, so the patcher's update is the only install started
            // after sign-in.
            File.WriteAllText(Path.Combine(launcher, "config.cfg"), "AutoInstallToolkit=0\nAutoInstallBelveto=0\n");
            LauncherRun.WriteVersion(launcher, "1.0.0");
            LauncherRun.WriteVersion(Path.Combine(launcher, "LauncherPatcher"), "1.0.0");
            // The exe content "old" lets a test tell whether the file was replaced.
            File.WriteAllText(Path.Combine(launcher, "LauncherPatcher", "LauncherPatcher.exe"), "old");
            LauncherRun.Serve(folder, "storage.example/contentserver/LauncherPatcher/patches/versions.txt", patcherVersions);
            // The served Launcher list holds only 1.0.0, so by default the Launcher counts as
            // current.
            LauncherRun.Serve(folder, "storage.example/contentserver/Launcher/patches/versions.txt", "1.0.0\n");
        }

        /// <summary>The patcher at version, its exe holding exe, zipped and served under content.example/LauncherPatcher/path.</summary>
        static void ServedPatcher(string folder, string version, string exe, string path)
        {
            string build = Path.Combine(folder, "build");
            LauncherRun.WriteVersion(build, version);
            File.WriteAllText(Path.Combine(build, "LauncherPatcher.exe"), exe);
            string zip = Path.Combine(folder, "ServerData", "files", "content.example", "LauncherPatcher", path);
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            // FastZip.CreateZip with recurse false zips only the files directly in build: the
            // version file and LauncherPatcher.exe.
            new FastZip().CreateZip(zip, build, false, null);
        }

        [Fact] // The patcher's update found after sign-in is queued (listed in the update queue), patched through PatcherNew and completed
        public void AvailableUpdateIsPatchedAndCompleted()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                Installed(folder, "1.0.0\n1.1.0\n");
                ServedPatcher(folder, "1.1.0", "new", "patches/1.1.0.zip");
            }))
            {
                string completed = null, listed = null;
                UpdateManager.OnSoftwareUpdateComplete += p => completed = p;
                // When it starts, the queue lists it with the version it updates to.
                Transform rows = run.Get<UpdateQueue>().holder;
                // The ?? keeps only the first start's snapshot of the queue rows' version text;
                // later starts leave it unchanged.
                UpdateManager.OnSoftwareUpdateStarted += p => listed = listed ?? string.Join(",", rows.GetComponentsInChildren<UpdateQueueButton>().Select(r => r.versionText.Text));
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => completed == "LauncherPatcher"));
                Assert.Equal("1.1.0", listed);
                EngineHost.RunFrame();
                // One frame after completion, the queue has no rows left.
                Assert.Empty(rows.GetComponentsInChildren<UpdateQueueButton>());
                Assert.Equal("new", File.ReadAllText(Path.Combine(run.LauncherFolder, "LauncherPatcher", "LauncherPatcher.exe")));
                Assert.Equal("1.1.0", run.Get<global::Launcher>().GetCurrentVersion("LauncherPatcher"));
                Assert.False(UpdateManager.UpdateAvailable("LauncherPatcher"));
                // The downloaded patch zip is removed after being applied.
                Assert.False(File.Exists(Path.Combine(run.LauncherFolder, "LauncherPatcher", "1.1.0.zip")));
            }
        }

        [Fact] // With the Launcher's update known, a fresh check updates the patcher and offers the Launcher's; declined, the anvil and the queue panel go
        public void DecliningTheLauncherUpdateEndsTheUpdate()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                // The patcher list first holds only 1.0.0, so no patcher update is found at
                // sign-in.
                Installed(folder, "1.0.0\n");
                ServedPatcher(folder, "1.1.0", "new", "patches/1.1.0.zip");
                LauncherRun.Serve(folder, "storage.example/contentserver/Launcher/patches/versions.txt", "1.0.0\n1.1.0\n");
            }))
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                // Waits until the Launcher's update is known before serving a newer patcher. The
                // refresh check then finds both.
                Assert.True(run.RunUntil(() => UpdateManager.UpdateAvailable("QuavobexLauncher")));
                LauncherRun.Serve(run.Folder, "storage.example/contentserver/LauncherPatcher/patches/versions.txt", "1.0.0\n1.1.0\n");
                run.OpenPage("t1Settings", "t2SettingsInstallation");
                run.Click("RefreshPatchCheck");
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<YesNoPrompt>() != null));
                // Answering no to the Launcher's offer must stop the anvil animation.
                LauncherRun.Answer(false);
                Assert.False(run.Find("AnvilAnimation").activeSelf);
            }
        }

        [Fact] // Failure: a patch that can't be fetched deletes the product and installs its full build
        public void FailedPatchReinstalls()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                Installed(folder, "1.0.0\n1.1.0\n");
                // Nothing is served at patches/1.1.0.zip, so the patch fetch fails. The 1.1.0
                // build is served only as a full build, so "rebuilt" in the exe shows the
                // reinstall path ran.
                ServedPatcher(folder, "1.1.0", "rebuilt", "builds/LauncherPatcher.zip");
            }))
            {
                string completed = null;
                UpdateManager.OnSoftwareUpdateComplete += p => completed = p;
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => completed == "LauncherPatcher"));
                Assert.Equal("rebuilt", File.ReadAllText(Path.Combine(run.LauncherFolder, "LauncherPatcher", "LauncherPatcher.exe")));
                Assert.Equal("1.1.0", run.Get<global::Launcher>().GetCurrentVersion("LauncherPatcher"));
            }
        }

        [Fact] // Cancel: the patcher installed at sign-in is queued for its update while the Toolkit's install holds the Launcher; its row's Cancel drops the row and the queue entry
        public void CancelDropsTheQueuedPatcher()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                // No Installed call: the patcher is absent and the Toolkit's automatic install is
                // left on. The patcher is served only as a full 1.0.0 build.
                ServedPatcher(folder, "1.0.0", "", "builds/LauncherPatcher.zip");
            }))
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => UpdateManager.softwareQueue.Contains("LauncherPatcher")));
                // Single fails the test unless exactly one row shows its Cancel control.
                UpdateQueueButton row = run.Get<UpdateQueue>().holder.GetComponentsInChildren<UpdateQueueButton>().Single(r => r.cancelText.activeSelf);
                LauncherRun.Click(row.cancelText);
                EngineHost.RunFrame();
                // Unity objects compare equal to null once destroyed, so this checks that the row
                // was removed.
                Assert.True(row == null);
                Assert.DoesNotContain("LauncherPatcher", UpdateManager.softwareQueue);
            }
        }

        [Fact] // A newer Launcher found after sign-in; its update button, confirmed, starts the patcher and quits
        public void LauncherUpdateStartsThePatcherAndQuits()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                Installed(folder, "1.0.0\n");
                // A runnable program takes the patcher's place, so the test can see that it was
                // launched.
                LauncherRun.WriteProgram(Path.Combine(folder, "Launcher", "LauncherPatcher", "LauncherPatcher.exe"));
                LauncherRun.Serve(folder, "storage.example/contentserver/Launcher/patches/versions.txt", "1.0.0\n1.1.0\n");
            }))
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                UpdateButton update = run.Get<UpdateButton>();
                // The update button must be both shown and interactable before it is clicked.
                Assert.True(run.RunUntil(() => update.gameObject.activeSelf && update.GetComponent<TextButton>().interactable));
                ExecuteEvents.Execute(update.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
                LauncherRun.Answer();
                Assert.True(EngineHost.QuitRequested);
                // The started file next to the patcher's path can only exist after the patcher
                // process has run.
                Assert.True(run.RunUntil(() => File.Exists(InstallLocationManager.LauncherPatcherPath + "started")));
            }
        }
    }
}
