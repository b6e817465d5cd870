/*
 * Tests the running Toolkit's hotkey profiles and bindings through their UI. Each test starts the
 * main scene and opens the hotkeys panel through its menu hotkey. It clicks rows and prompts, and
 * presses keys with Input.SetKey followed by frames. It then checks HotkeyManager's static state
 * (SelectedProfile, FunctionForHotkey, HotkeysForFunction, AllHotkeys) and the .rwhk files under
 * miscPath. A key is held for one frame and released before a prompt is confirmed. Two tests quit
 * and call StartAgain to check that a removal survives the next start.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static HotkeyManager;

namespace Tests.Arken.Launcher
{
    /// <summary>Hotkey profiles and bindings in the running Toolkit.</summary>
    public class HotkeyTests : Tests.Arken.Core.ToolkitFolder
    {
        /// <summary>
        /// Dispose is called in the catch because an object whose constructor throws is never
        /// handed to the runner, so nothing else would dispose it.
        /// </summary>
        public HotkeyTests()
        {
            try { StartMainScene(); }
            catch { Dispose(); throw; }
        }

        /// <summary>The hotkey settings, opened with their menu hotkey.</summary>
        static HotkeysPanel OpenPanel()
        {
            InputManager.ExternalHotkeyPress("Menu - Settings - Hotkeys");
            // One frame lets the menu hotkey open the panel; the assert fails here rather than
            // with a null reference later.
            EngineHost.RunFrame();
            var panel = Object.FindObjectOfType<HotkeysPanel>();
            Assert.NotNull(panel);
            return panel;
        }

        [Fact] // Default.rwhk from the start; a named profile added from the panel is saved and selected
        public void AddedProfileIsSavedAndSelected()
        {
            // A fresh start writes Default.rwhk and selects Default before any UI is touched.
            Assert.True(File.Exists(FilePathLocation.miscPath + "Default.rwhk"));
            Assert.Equal("Default", SelectedProfile);
            LauncherRun.Click(OpenPanel().transform.Find("AddProfile").gameObject);
            EngineHost.RunFrame();
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Stream Night";
            // Return is held for one frame and then released; the two frames after that let the
            // prompt submit and the profile be saved and selected.
            Input.SetKey(KeyCode.Return, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Return, false);
            EngineHost.RunFrames(2);
            Assert.Equal("Stream Night", SelectedProfile);
            string file = FilePathLocation.miscPath + Utilities.AllowableFilenameString("Stream Night") + ".rwhk";
            Assert.True(File.Exists(file));
            // The config keeps the profile's full file path, not its display name.
            Assert.Equal(file, ConfigFileManager.GetVariable("HotkeyProfile", ""));
        }

        [Fact] // The hotkeys panel lists the profiles and a category's functions; a key bound from a row through the prompt shows in it
        public void PanelRowBindsAKeyThroughThePrompt()
        {
            var panel = OpenPanel();
            // Five frames give the panel time to fill its profile list and function rows.
            EngineHost.RunFrames(5);
            Assert.Equal("Default", panel.profileHolder.GetComponentInChildren<HotkeyProfileButton>().GetComponent<TextButton>().Text);

            var row = panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().First();
            LauncherRun.Click(row.transform.Find("AddHotkey").gameObject);
            EngineHost.RunFrame();
            // F6 is held for one frame so the open prompt records it before Confirm is clicked.
            Input.SetKey(KeyCode.F6, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.F6, false);
            LauncherRun.Click(Object.FindObjectOfType<HotkeyPrompt>().confirmButton.gameObject);
            // Editing Default makes Profile1, and the panel rebuilds its rows for it.
            EngineHost.RunFrames(40);
            Assert.Equal("Profile1", SelectedProfile);
            // The lambda reads the old row's text, because row is reassigned only after Single
            // returns; the old row is gone once the panel rebuilds.
            row = panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().Single(r => r.functionText.Text == row.functionText.Text);
            // Exactly one key button on the rebuilt row shows F6.
            Assert.Single(row.hotkeysHolder.GetComponentsInChildren<HotkeySettingsHKeyButton>().Where(k => k.myText.Text.Contains("F6")));
        }

        [Fact] // A key bound with overwrite from the panel's row fires its function only, is saved, and its remove button unbinds it; editing Default makes Profile1
        public void BoundKeyFiresIsSavedAndUnbinds()
        {
            var panel = OpenPanel();
            // Typing into Search narrows the rows, so Single finds the one function.
            panel.GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == "Search").text = "Toggle T1 Menu";
            EngineHost.RunFrames(3);
            var row = panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().Single(r => r.functionText.Text == "Toggle T1 Menu");
            LauncherRun.Click(row.transform.Find("AddHotkey").gameObject);
            EngineHost.RunFrame();
                Input.SetKey(KeyCode.F5, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.F5, false);
            // Overwrite is clicked instead of Confirm, so the key is bound to this function only.
            LauncherRun.Click(Object.FindObjectOfType<HotkeyPrompt>().transform.Find("Overwrite").gameObject);
            EngineHost.RunFrames(10);
            // F5 with all five flags false, to match the key as it was bound with no other
            // options.
            var f5 = new Hotkey((int)KeyCode.F5, false, false, false, false, false);
            Assert.Equal("Profile1", SelectedProfile);
            // Profile1 is reloaded from its file, so the asserts check what was saved, not only
            // what is in memory.
            ChangeProfile(FilesManager.LoadFile(FilePathLocation.miscPath + "Profile1.rwhk") as HotkeyProfile);
            Assert.Equal(new[] { "Toggle T1 Menu" }, FunctionForHotkey(f5).ToArray());

            string pressed = null;
            // The handler is removed in finally, because OnHotkeyPressed is static and would
            // outlive this test.
            StringEvent onPressed = h => pressed = h;
            InputManager.OnHotkeyPressed += onPressed;
            try
            {
                Input.SetKey(KeyCode.F5, true);
                EngineHost.RunFrame();
                Input.SetKey(KeyCode.F5, false);
                EngineHost.RunFrame();
            }
            finally { InputManager.OnHotkeyPressed -= onPressed; }
            Assert.Equal("Toggle T1 Menu", pressed);

            // The panel may rebuild its rows after the press, so the row is found again before
            // Remove is clicked.
            EngineHost.RunFrames(10);
            row = panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().Single(r => r.functionText.Text == "Toggle T1 Menu");
            LauncherRun.Click(row.hotkeysHolder.GetComponentsInChildren<HotkeySettingsHKeyButton>().Single(k => k.myText.Text.Contains("F5")).transform.Find("Remove").gameObject);
            // Reloading after Remove shows that the unbinding was written to Profile1.rwhk.
            ChangeProfile(FilesManager.LoadFile(FilePathLocation.miscPath + "Profile1.rwhk") as HotkeyProfile);
            Assert.Empty(HotkeysForFunction("Toggle T1 Menu"));
        }

        [Fact] // A key removed from its row while Default is selected is still removed at the next start (Default is rebuilt each start)
        public void KeyRemovedUnderDefaultStaysRemovedAtTheNextStart()
        {
            var panel = OpenPanel();
            panel.GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == "Search").text = "Copy";
            EngineHost.RunFrames(3);
            var row = panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().Single(r => r.functionText.Text == "Copy");
            // Under Default, Copy has exactly one key; Single fails if that count differs.
            LauncherRun.Click(row.hotkeysHolder.GetComponentsInChildren<HotkeySettingsHKeyButton>().Single().transform.Find("Remove").gameObject);
            EngineHost.RunFrames(10);
            Assert.Empty(HotkeysForFunction("Copy"));

            // Quitting asks for confirmation; after the answer, up to 300 frames run until the
            // host sees the quit request.
            Application.Quit();
            LauncherRun.Answer();
            for (int i = 0; i < 300 && !EngineHost.QuitRequested; i++) EngineHost.RunFrame();

            StartAgain();
            Assert.Empty(HotkeysForFunction("Copy"));
        }

        [Fact] // A profile's own hotkey bound from its right-click menu and unbound from its row is gone at the next start (its function goes with its last key)
        public void LastKeyRemovedFromAProfilesHotkeyStaysRemovedAtTheNextStart()
        {
            var panel = OpenPanel();
            EngineHost.RunFrames(5);
            // A right-click on the Default profile button opens its context menu, which has Assign
            // Hotkey.
            ExecuteEvents.Execute(panel.profileHolder.GetComponentInChildren<HotkeyProfileButton>().gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            LauncherRun.Click(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().Single(b => b.GetComponent<TextButton>().Text == "Assign Hotkey").gameObject);
            EngineHost.RunFrames(2);
            Input.SetKey(KeyCode.F7, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.F7, false);
            LauncherRun.Click(Object.FindObjectOfType<HotkeyPrompt>().confirmButton.gameObject);
            EngineHost.RunFrames(40);
            // The profile's own hotkey is a function whose name ends in Default.rwhk; Single both
            // finds it and shows there is only one.
            string function = AllHotkeys.Single(h => h.EndsWith("Default.rwhk"));
            Assert.Single(HotkeysForFunction(function));

            panel.GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == "Search").text = "Default.rwhk";
            EngineHost.RunFrames(3);
            var row = panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().Single(r => r.functionText.Text == function);
            LauncherRun.Click(row.hotkeysHolder.GetComponentsInChildren<HotkeySettingsHKeyButton>().Single().transform.Find("Remove").gameObject);
            EngineHost.RunFrames(10);
            // Removing its only key drops the function from AllHotkeys altogether.
            Assert.DoesNotContain(function, AllHotkeys);

            Application.Quit();
            LauncherRun.Answer();
            for (int i = 0; i < 300 && !EngineHost.QuitRequested; i++) EngineHost.RunFrame();

            StartAgain();
            // The profile that was selected before the quit is still selected after the restart,
            // and the removed function has not come back.
            Assert.Equal("Profile1", SelectedProfile);
            Assert.DoesNotContain(function, AllHotkeys);
        }
    }
}
