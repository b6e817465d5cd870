/*
 * Drives a two-level tab menu: top-level (T1) tabs for software, patch notes, support, socials and
 * settings, and T2 subtabs under software, patch notes and settings. Hotkey and right-click
 * commands arrive as strings through static events subscribed in Awake. ProcessHotkey matches them
 * and turns each into a T2 open, which first opens the parent T1 tab and then swaps to the subtab,
 * each step only when that tab isn't already active. Closing goes through one handle tab per
 * level, and both opening and closing have variants that wait one frame in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeftSideMenu : MonoBehaviour
{
	/// <summary>
	/// Set by Awake; if more than one instance wakes, the last one holds it.
	/// </summary>
	public static LeftSideMenu instance;
	/// <summary>
	/// Value order matters, because OpenT1Menu casts an int straight to this enum.
	/// </summary>
	public enum T1Menus
	{
		Software,
		PatchNotes,
		Support,
		Socials,
		Settings
	}
	/// <summary>
	/// Only software, patch-note and settings subtabs exist; Support and Socials have no T2
	/// entries.
	/// </summary>
	public enum T2Menus
	{
		SoftwareToolkit,
		SoftwareToolkitBeta,
        SoftwareTouchClient,
		PatchNotesLauncher,
		PatchNotesToolkit,
		PatchNotesToolkitBeta,
        PatchNotesTouchClient,
        SettingsAccessibility,
		SettingsDisplay,
		SettingsHotkey,
		SettingsInstallation,
		SettingsAudio
	}

	string currentSelectedMenu;

	/// <summary>
	/// One tab per T1 and T2 entry, assigned in the inspector. t1Software and t2SoftwareToolkit
	/// also serve as the handles used to close their whole groups.
	/// </summary>
	public SwapTabsWithGroup t1Software;
	public SwapTabsWithGroup t1PatchNotes;
	public SwapTabsWithGroup t1Support;
	public SwapTabsWithGroup t1Socials;
	public SwapTabsWithGroup t1Settings;

	public SwapTabsWithGroup t2SoftwareToolkit;
	public SwapTabsWithGroup t2SoftwareToolkitBeta;
    public SwapTabsWithGroup t2SoftwareTouchClient;
    public SwapTabsWithGroup t2PatchLauncher;
	public SwapTabsWithGroup t2PatchToolkit;
	public SwapTabsWithGroup t2PatchToolkitBeta;
    public SwapTabsWithGroup t2PatchTouchClient;
    public SwapTabsWithGroup t2SettingsAccessibility;
    public SwapTabsWithGroup t2SettingsDisplay;
	public SwapTabsWithGroup t2SettingsHotkey;
	public SwapTabsWithGroup t2SettingsInstallation;
	public SwapTabsWithGroup t2SettingsAudio;

	public void Awake(){
		instance = this;
		InputManager.OnHotkeyPressed += ProcessHotkey;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
	}

    /// <summary>
    /// Only a right-click with no attached Data is treated as a menu command, and its Command
    /// string goes through the same matching as a hotkey.
    /// </summary>
    void ProcessRightClick(RightClickProperty p){
        if(p.Data == null){
            ProcessHotkey(p.Command);
        }
    }

    public void ExternalMenuOpen(string menu){
        ProcessHotkey(menu);
    }

	/// <summary>
	/// Commands that match no case are ignored, so an unknown or misspelled string opens nothing.
	/// Each matched command is stored via SetCurrentMenu before its subtab opens.
	/// </summary>
	void ProcessHotkey(string command){
		switch (command){
            case "Close All Side Menus":
                break;
			case "Menu - Software - Toolkit":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SoftwareToolkit);
				break;
			case "Menu - Software - Toolkit Beta":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SoftwareToolkitBeta);
				break;
            case "Menu - Software - Touch Client":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SoftwareTouchClient);
                break;
			case "Menu - Patch Notes - Toolkit":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.PatchNotesToolkit);
				break;
			case "Menu - Patch Notes - Toolkit Beta":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.PatchNotesToolkitBeta);
				break;
			case "Menu - Patch Notes - Launcher":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.PatchNotesLauncher);
				break;
            case "Menu - Patch Notes - Touch Client":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.PatchNotesTouchClient);
                break;
            case "Menu - Settings - Accessibility":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsAccessibility);
                break;
            case "Menu - Settings - Display":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsDisplay);
				break;
			case "Menu - Settings - Hotkeys":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsHotkey);
				break;
			case "Menu - Settings - Installation":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsInstallation);
				break;
			case "Menu - Settings - Audio":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsAudio);
				break;
		}
	}

    /// <summary>
    /// Int form for callers that can only pass integers: 0 Software, 1 PatchNotes, 2 Support, 3
    /// Socials, 4 Settings. A value outside 0-4 matches no case and does nothing.
    /// </summary>
    public void OpenT1Menu(int val){
        OpenMenu((T1Menus)val);
    }

	public void OpenMenu(T1Menus menu){
		switch (menu){
			case T1Menus.Software:
                // Every branch closes the group through t1Software before swapping in the target
                // tab. It does neither when the target is already active, so reopening the current
                // tab leaves it untouched.
                if (!t1Software.MyTabActive){
                    t1Software.CloseAllTabsInGroupInstantly();
                    t1Software.SwapToMyTab();
                }
				break;
			case T1Menus.PatchNotes:
                if (!t1PatchNotes.MyTabActive)
                {
                    t1Software.CloseAllTabsInGroupInstantly();
                    t1PatchNotes.SwapToMyTab();
                }
                break;
			case T1Menus.Support:
                if (!t1Support.MyTabActive)
                {
                    t1Software.CloseAllTabsInGroupInstantly();
                    t1Support.SwapToMyTab();
                }
                break;
			case T1Menus.Socials:
                if (!t1Socials.MyTabActive)
                {
                    t1Software.CloseAllTabsInGroupInstantly();
                    t1Socials.SwapToMyTab();
                }
                break;
			case T1Menus.Settings:
                if (!t1Settings.MyTabActive)
                {
                    t1Software.CloseAllTabsInGroupInstantly();
                    t1Settings.SwapToMyTab();
                }
                break;
		}
	}

	/// <summary>
	/// Closes both levels at once and starts the open one frame later in a coroutine.
	/// </summary>
	public void OpenMenuDelay(T2Menus menu){
        CloseAllMenusInstantly();
        StartCoroutine(OpenMenuOneFrameDelay(menu));
	}

    /// <summary>
    /// String form; the opening goes through ExternalMenuOpen, so it takes the same command strings
    /// as ProcessHotkey.
    /// </summary>
    public void OpenMenuDelay(string menu)
    {
        CloseAllMenusInstantly();
        StartCoroutine(OpenMenuOneFrameDelay(menu));
    }

    IEnumerator OpenMenuOneFrameDelay(T2Menus menu)
    {
        yield return null;
        OpenMenu(menu);
    }

    IEnumerator OpenMenuOneFrameDelay(string menu)
    {
        yield return null;
        ExternalMenuOpen(menu);
    }

	/// <summary>
	/// Opening the parent T1 tab first means a subtab request also switches sections. For example,
	/// SettingsAudio while Software is shown closes the T1 group and swaps to Settings before
	/// swapping to the audio subtab.
	/// </summary>
	public void OpenMenu(T2Menus menu){
		Debug.Log("Opening T2 Menu - " + menu.ToString());
		switch(menu){
			case T2Menus.SoftwareToolkit:
				OpenMenu(T1Menus.Software);
                if (!t2SoftwareToolkit.MyTabActive)
                {
                    t2SoftwareToolkit.SwapToMyTab();
                }
				break;
			case T2Menus.SoftwareToolkitBeta:
				OpenMenu(T1Menus.Software);
                if (!t2SoftwareToolkitBeta.MyTabActive)
                {
                    t2SoftwareToolkitBeta.SwapToMyTab();
                }
				break;
			case T2Menus.SoftwareTouchClient:
				OpenMenu(T1Menus.Software);
                if (!t2SoftwareTouchClient.MyTabActive)
                {
                    t2SoftwareTouchClient.SwapToMyTab();
                }
				break;
			case T2Menus.PatchNotesLauncher:
				OpenMenu(T1Menus.PatchNotes);
                if (!t2PatchLauncher.MyTabActive)
                {
                    t2PatchLauncher.SwapToMyTab();
                }
				break;
			case T2Menus.PatchNotesToolkit:
				OpenMenu(T1Menus.PatchNotes);
                if (!t2PatchToolkit.MyTabActive)
                {
                    t2PatchToolkit.SwapToMyTab();
                }
				break;
			case T2Menus.PatchNotesToolkitBeta:
				OpenMenu(T1Menus.PatchNotes);
                if (!t2PatchToolkitBeta.MyTabActive)
                {
                    t2PatchToolkitBeta.SwapToMyTab();
                }
				break;
            case T2Menus.PatchNotesTouchClient:
                OpenMenu(T1Menus.PatchNotes);
                if (!t2PatchTouchClient.MyTabActive)
                {
                    t2PatchTouchClient.SwapToMyTab();
                }
                break;
			case T2Menus.SettingsAccessibility:
				OpenMenu(T1Menus.Settings);
                if (!t2SettingsAccessibility.MyTabActive)
                {
                    t2SettingsAccessibility.SwapToMyTab();
                }
                break;
			case T2Menus.SettingsAudio:
				OpenMenu(T1Menus.Settings);
                if (!t2SettingsAudio.MyTabActive)
                {
                    t2SettingsAudio.SwapToMyTab();
                }
				break;
			case T2Menus.SettingsDisplay:
				OpenMenu(T1Menus.Settings);
                if (!t2SettingsDisplay.MyTabActive)
                {
                    t2SettingsDisplay.SwapToMyTab();
                }
				break;
			case T2Menus.SettingsHotkey:
				OpenMenu(T1Menus.Settings);
                if (!t2SettingsHotkey.MyTabActive)
                {
                    t2SettingsHotkey.SwapToMyTab();
                }
				break;
			case T2Menus.SettingsInstallation:
				OpenMenu(T1Menus.Settings);
                if (!t2SettingsInstallation.MyTabActive)
                {
                    t2SettingsInstallation.SwapToMyTab();
                }
				break;
		}
		// Runs after every call, whichever case matched, including none.
		UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
	}

	/// <summary>
	/// Covers only Software, PatchNotes and Settings; Support and Socials always report false.
	/// </summary>
	public bool MenuOpen(T1Menus menu){
		switch(menu){
			case T1Menus.Software:
				return t1Software.MyTabActive;
			case T1Menus.PatchNotes:
				return t1PatchNotes.MyTabActive;
			case T1Menus.Settings:
				return t1Settings.MyTabActive;
			default:
				return false;
		}
	}

	/// <summary>
	/// True when none of the Software, PatchNotes and Settings tabs is active; Support and Socials
	/// are not checked.
	/// </summary>
	public bool AllMenusClosed {
		get{
			return (!t1Software.MyTabActive && !t1PatchNotes.MyTabActive && !t1Settings.MyTabActive);
		}
	}

	/// <summary>
	/// Returns at once; the actual closing happens a frame later in CloseAllMenusOneFrameDelay.
	/// </summary>
	public void CloseAllMenus(){
        Debug.Log("Closing menu");
        StartCoroutine(CloseAllMenusOneFrameDelay());
	}

    /// <summary>
    /// Closes the T2 group first and then the T1 group, each through its handle tab, without
    /// waiting a frame.
    /// </summary>
    public void CloseAllMenusInstantly(){
        t2SoftwareToolkit.CloseAllTabsInGroup();

        t1Software.CloseAllTabsInGroup();
    }

    IEnumerator CloseAllMenusOneFrameDelay()
    {
        yield return null;
        t2SoftwareToolkit.CloseAllTabsInGroup();

        t1Software.CloseAllTabsInGroup();
    }


    /// <summary>
    /// Records the command string of the last subtab opened through ProcessHotkey.
    /// </summary>
    public void SetCurrentMenu(string menu){
        currentSelectedMenu = menu;
    }
}
