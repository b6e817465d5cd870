/*
 * Runs a helper program beside the running Toolkit and checks the link settings panel against it,
 * with a registry folder of the test's own. The constructor installs the helper and the registry
 * folder, then starts the main scene. Panel opens the settings by hotkey. RunUntil pumps frames
 * while a test waits on another process or on a prompt. GenerateAll drives the panel's Generate
 * all flow and returns the written lines, so two tests can check its output for functions and for
 * content library items.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>The link scheme in the running Toolkit: ToolkitURI installed beside it, a registry folder of the test's own.</summary>
    public class LinkTests : Tests.Arken.Core.ToolkitFolder
    {
        /// <summary>
        /// Folder named ToolkitURI under App, holding the copied exe. The tests start the exe from
        /// here and check files in it.
        /// </summary>
        readonly string uriFolder;

        /// <summary>
        /// If any setup step throws, the caller never gets an instance to dispose, so the catch
        /// disposes the partly prepared folder itself before rethrowing.
        /// </summary>
        public LinkTests()
        {
            try
            {
                uriFolder = Path.Combine(App, "ToolkitURI");
                Directory.CreateDirectory(uriFolder);
                // Copies the exe from the test's output folder. File.Copy throws if the target
                // already exists, so each instance needs a fresh App folder.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolkitURI.exe"), Path.Combine(uriFolder, "ToolkitURI.exe"));
                Directory.CreateDirectory(Path.Combine(folder, "registry"));
                // Environment variables pass to child processes, so the helper started later under
                // mono reads and writes registry keys in this folder rather than in a shared one.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
                StartMainScene();
            }
            catch { Dispose(); throw; }
        }

        /// <summary>The link settings, opened with their menu hotkey.</summary>
        static URISettingsPanel Panel()
        {
            // One frame after the hotkey lets the panel appear, and FindObjectOfType can then find
            // it. The NotNull assertion fails the test at once if the hotkey opened nothing.
            InputManager.ExternalHotkeyPress("Menu - Settings - URI");
            EngineHost.RunFrame();
            var panel = UnityEngine.Object.FindObjectOfType<URISettingsPanel>();
            Assert.NotNull(panel);
            return panel;
        }

        /// <summary>
        /// Tries up to 600 times, sleeping 50 ms and running one frame each time: about 30 seconds
        /// plus frame time. It checks once more after the loop, so a condition met on the last
        /// frame still counts as true.
        /// </summary>
        static bool RunUntil(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(50);
                EngineHost.RunFrame();
            }
            return condition();
        }

        [Fact] // Register starts ToolkitURI, whose marker the panel finds; a link opened reaches the hotkey
        public void RegisteredLinkReachesTheToolkitsHotkey()
        {
            URISettingsPanel panel = Panel();
            Assert.True(panel.registerURI.activeSelf);
            LauncherRun.Click(panel.registerURI);
            Assert.True(RunUntil(() => panel.generateAllURIStringsBtn.activeSelf));
            Assert.False(panel.registerURI.activeSelf);
            Assert.StartsWith("URI Service registered!", panel.uriRegisteredText.Text);

            string pressed = null;
            // The handler keeps the last hotkey name raised. It is removed in finally, so later
            // tests don't write into this local.
            StringEvent onPressed = h => pressed = h;
            InputManager.OnHotkeyPressed += onPressed;
            try
            {
                // What the system runs for a QuavobexMT: link once the scheme is registered.
                using (Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(uriFolder, "ToolkitURI.exe") + "\" \"QuavobexMT:Toggle%20T1%20Menu\"") { UseShellExecute = false }))
                    Assert.True(p.WaitForExit(30000));
                // The helper hands the link to the running Toolkit, which then fires the hotkey
                // within a later frame. The %20 escapes arrive decoded as spaces.
                Assert.True(RunUntil(() => pressed != null));
                Assert.Equal("Toggle T1 Menu", pressed);
                // No URI.txt may be left in the helper's folder once the hotkey has fired.
                Assert.False(File.Exists(Path.Combine(uriFolder, "URI.txt")));
            }
            finally { InputManager.OnHotkeyPressed -= onPressed; }
        }

        [Fact] // A hotkey profile's "Copy URI string" copies its link; Generate all writes every function's link to AllURIs.txt
        public void GetURICopiesALinkAndGenerateAllWritesTheFunctions()
        {
            // The hotkey settings' Default profile, right-clicked: "Copy URI string".
            InputManager.ExternalHotkeyPress("Menu - Settings - Hotkeys");
            // Three frames give the hotkey panel time to build its profile buttons before the
            // lookup.
            EngineHost.RunFrames(3);
            var profile = UnityEngine.Object.FindObjectOfType<HotkeysPanel>().profileHolder.GetComponentInChildren<HotkeyProfileButton>();
            UnityEngine.EventSystems.ExecuteEvents.Execute(profile.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            RightClickMenu2 menu = UnityEngine.Object.FindObjectOfType<RightClickMenu2>();
            // Finds the menu button by its visible text. Array.Find returns null if no button has
            // that text, and the test then fails at .gameObject.
            LauncherRun.Click(System.Array.Find(menu.buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == "Copy URI string").gameObject);
            // The Default profile's link is the scheme followed by its path under MyAssets, copied
            // to the system clipboard.
            Assert.Equal("QuavobexMT:MyAssets/Misc/Default.rwhk", GUIUtility.systemCopyBuffer);

            // Only the functions' links.
            string[] lines = GenerateAll(true, false);
            Assert.Equal("//All Quavobex Toolkit URI strings", lines[0]);
            Assert.Contains("Toggle T1 Menu,QuavobexMT:Toggle T1 Menu", lines);
        }

        /// <summary>The link settings' Generate all, confirmed with Y, for the functions and/or the content library; the lines of AllURIs.txt.</summary>
        string[] GenerateAll(bool functions, bool contentLibrary)
        {
            // An empty Registered file in the helper's folder lets the panel treat the scheme as
            // registered without running Register, so the Generate all controls are shown.
            File.Create(Path.Combine(uriFolder, "Registered")).Dispose();
            URISettingsPanel panel = Panel();
            // An extra frame lets the panel update after finding the Registered file, before the
            // toggles are read.
            EngineHost.RunFrame();
            // Clicks a toggle only when its state differs from the one wanted, since a click flips
            // it.
            if (panel.generateFunctions.isOn != functions) LauncherRun.Click(panel.generateFunctions.gameObject);
            if (panel.generateContentLibrary.isOn != contentLibrary) LauncherRun.Click(panel.generateContentLibrary.gameObject);
            // The active packs option must stay off, so the output holds only the chosen kinds.
            Assert.False(panel.generateActivePacks.isOn);
            LauncherRun.Click(panel.generateAllURIStringsBtn);
            EngineHost.RunFrame();
            // Y is held for exactly one frame to answer the confirmation, then released so later
            // frames don't see it again.
            Input.SetKey(KeyCode.Y, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Y, false);
            // The alert prompt marks the end of generation, so AllURIs.txt is read only after it
            // appears.
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<AlertPrompt>() != null));
            return File.ReadAllLines(FilePathLocation.miscPath + "/AllURIs.txt");
        }

        [Fact] // Generate all, for the content library, lists an ambience preset and an SFX palette made in the Audio tab
        public void GenerateAllListsAmbiencePresetsAndSFXPalettes()
        {
            // Opens the tier 1 Audio menu; its first object holds the New Preset and New Palette
            // buttons found by path below.
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            LauncherRun.Click(menu.t1Audio.gameObject);
            EngineHost.RunFrames(3);
            Transform audio = menu.t1Audio.objs[0].transform;
            // Each pair is a button path under the audio menu and the name typed into the prompt
            // it opens.
            foreach (string[] made in new[] { new[] { "AmbienceMenu/NewPreset", "Night Market" }, new[] { "SFXPaletteMenu/NewPalette", "Tavern Brawl" } })
            {
                LauncherRun.Click(audio.Find(made[0]).gameObject);
                TextEntryPrompt prompt = UnityEngine.Object.FindObjectOfType<TextEntryPrompt>();
                prompt.textInput.text = made[1];
                LauncherRun.Click(prompt.confirmButton.gameObject);
                // Five frames give the new item time to be saved, so Generate all can find it.
                EngineHost.RunFrames(5);
            }

            string[] lines = GenerateAll(false, true);
            // Content library items are listed as name,link, where the link points to the item's
            // .rwmeta file in its MyAssets folder.
            Assert.Contains("Night Market,QuavobexMT:MyAssets/AmbiencePresets/Night Market.rwmeta", lines);
            Assert.Contains("Tavern Brawl,QuavobexMT:MyAssets/SFXPalettes/Tavern Brawl.rwmeta", lines);
        }
    }
}
