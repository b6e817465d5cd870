/*
 * Routes menu commands to a two-tier tabbed side panel and keeps a back/forward history of the
 * menus opened. Hotkey strings from InputManager, right-click buttons that carry no data and
 * ExternalMenuOpen all reach ProcessHotkey, which checks the current selection for some Customize
 * pages, records the command through SetCurrentMenu and then opens the matching T2 page with
 * OpenMenu. Opening a T2 page first opens its parent T1 tab, which closes the T2 tab group, then
 * swaps to the page and writes the header text. History is two stacks of command strings;
 * BackOneMenu and ForwardOneMenu replay an entry through ProcessHotkey, setting
 * currentSelectedMenu first so the replay is not recorded again. The delayed variants close the
 * groups and then act one frame later from a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expected to live on a scene object whose Awake runs before any caller uses instance, the history
/// stacks or the event handlers, because all of them are set up there.
/// </summary>
public class CartographerTierMenuActivation : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and stays null until then; if more than one copy wakes, the last one to
    /// run Awake replaces the earlier reference.
    /// </summary>
    public static CartographerTierMenuActivation instance;

    /// <summary>
    /// Its toggled state is set in SetCurrentMenu from T3ShortcutManager.ButtonExists for the
    /// current command string, then redrawn with RefreshButton, so it follows whichever menu was
    /// last recorded.
    /// </summary>
    public DrasavoButton quickAccessShortcutBtn;

    /// <summary>
    /// The "Close All Side Menus" command goes through ExternalClick on this button rather than
    /// through CloseAllMenus, so whatever the button's own click does is what closing means for
    /// that command.
    /// </summary>
    public DrasavoButton closeBtn;

    /// <summary>
    /// The integer values of this enum matter because OpenT1Menu casts a raw int to it: 0 is Maps,
    /// 1 MapBuilding, 2 Customize, 3 Layering, 4 MapTools, 5 LivePlay, 6 Audio, 7 Notes, 8 Content,
    /// 9 Settings and 10 MapExport. Reordering or inserting members changes which tab a given int
    /// opens.
    /// </summary>
    [SerializeField]
    public enum T1Menus
    {
        Maps,
        MapBuilding,
        Customize,
        Layering,
        MapTools,
        LivePlay,
        Audio,
        Notes,
        Content,
        Settings,
        MapExport
    }

    /// <summary>
    /// Holds the hotkey command string of the menu last recorded, such as "Menu - Builder - Text",
    /// not an enum value; it is what gets pushed onto the history stacks and what ToggleMenu hands
    /// to T3ShortcutManager. It stays null until the first SetCurrentMenu call.
    /// </summary>
    private string currentSelectedMenu;

    /// <summary>
    /// Header label for the open tier-one section. Both SetCurrentMenu and OpenMenu(T2Menus) write
    /// it, and since ProcessHotkey calls them in that order, the text set by OpenMenu is the one
    /// left on screen.
    /// </summary>
    public DrasavoText currentT1MenuText;

    /// <summary>
    /// One tab per T1Menus value, chosen in OpenMenu(T1Menus). t1MapBuilding also serves as the
    /// handle for closing the whole tier-one group in CloseAllMenusInstantly and
    /// CloseAllMenusOneFrameDelay.
    /// </summary>
    public SwapTabsWithGroup t1Maps;
    public SwapTabsWithGroup t1MapBuilding;
    public SwapTabsWithGroup t1Customize;
    public SwapTabsWithGroup t1Layering;
    public SwapTabsWithGroup t1MapTools;
    public SwapTabsWithGroup t1MapExport;
    public SwapTabsWithGroup t1LivePlay;
    public SwapTabsWithGroup t1Audio;
    public SwapTabsWithGroup t1Notes;
    public SwapTabsWithGroup t1Content;
    public SwapTabsWithGroup t1Settings;

    /// <summary>
    /// Matched only by name in the switch of OpenMenu(T2Menus), where each value here has its own
    /// case naming its parent T1Menus value, its header text and its tab field; no code here
    /// depends on the numeric order of these members.
    /// </summary>
    [SerializeField]
    public enum T2Menus
    {
        MapsNewMap,
        MapBuildingAssets,
        MapBuildingText,
        MapBuildingShadows,
        MapBuildingColour,
        MapBuildingLight,
        MapBuildingBarrier,
        MapBuildingEyedropper,
        MapBuildingBlur,
        CustomizeTransform,
        CustomizeColour,
        CustomizeBlocking,
        CustomizeLine,
        CustomizeTile,
        CustomizeLight,
        CustomizeVideo,
        CustomizeAnimation,
        CustomizeEffects,
        CustomizeContentLink,
        CustomizeGroup,
        CustomizeGridScaling,
        CustomizeShadows,
        CustomizeBlur,
        CustomizeText,
        CustomizeAmbience,
        LayerLayering,
        LayerStack,
        ToolMapInfo,
        ToolTimeOfDay,
        ToolGrid,
        ToolMapBackground,
        ToolBookmarks,
        ToolLockedContent,
        ToolMapRotation,
        ToolMissingAssets,
        ToolOptimise,
        LivePlayerScreen,
        LiveFogOfWar,
        LivePing,
        LiveMeasurement,
        LiveDice,
        LiveTokens,
        LiveTouch,
        ContentPacks,
        ContentIndex,
        ContentExport,
        MapExport,
        SettingsAccessibility,
        SettingsDisplay,
        SettingsHotkey,
        SettingsMap,
        SettingsQuality,
        SettingsWidget,
        SettingsAutosave,
        SettingsDefaultIconColour,
        SettingsNotes,
        SettingsLayering,
        SettingsLighting,
        SettingsIndicators,
        SettingsQuickAccess,
        SettingsAudio,
        SettingsURI
    }

    /// <summary>
    /// One tab per T2Menus value. t2MapBuildingAssets also serves as the handle for closing the
    /// tier-two group: OpenMenu(T1Menus) and both close-all methods call the group-closing methods
    /// on it, not just on its own tab.
    /// </summary>
    public SwapTabsWithGroup t2MapsNewMap;
    public SwapTabsWithGroup t2MapBuildingAssets;
    public SwapTabsWithGroup t2MapBuildingText;
    public SwapTabsWithGroup t2MapBuildingShadows;
    public SwapTabsWithGroup t2MapBuildingColour;
    public SwapTabsWithGroup t2MapBuildingLight;
    public SwapTabsWithGroup t2MapBuildingBarrier;
    public SwapTabsWithGroup t2MapBuildingBlur;
    public SwapTabsWithGroup t2MapBuildingEyedropper;
    public SwapTabsWithGroup t2CustomizeTransforms;
    public SwapTabsWithGroup t2CustomizeColour;
    public SwapTabsWithGroup t2CustomizeBlocking;
    public SwapTabsWithGroup t2CustomizeLine;
    public SwapTabsWithGroup t2CustomizeTile;
    public SwapTabsWithGroup t2CustomizeText;
    public SwapTabsWithGroup t2CustomizeBlur;
    public SwapTabsWithGroup t2CustomizeLight;
    public SwapTabsWithGroup t2CustomizeVideo;
    public SwapTabsWithGroup t2CustomizeAmbience;
    public SwapTabsWithGroup t2CustomizeAnimation;
    public SwapTabsWithGroup t2CustomizeEffects;
    public SwapTabsWithGroup t2CustomizeContentLink;
    public SwapTabsWithGroup t2CustomizeGroup;
    public SwapTabsWithGroup t2CustomizeGridScaling;
    public SwapTabsWithGroup t2CustomizeShadows;
    public SwapTabsWithGroup t2LayerLayering;
    public SwapTabsWithGroup t2LayerStack;
    public SwapTabsWithGroup t2MapToolsMapInfo;
    public SwapTabsWithGroup t2MapToolsGrid;
    public SwapTabsWithGroup t2MapToolsMapBackground;
    public SwapTabsWithGroup t2MapToolsTimeOfDay;
    public SwapTabsWithGroup t2MapToolsBookmarks;
    public SwapTabsWithGroup t2MapToolsLockedContent;
    public SwapTabsWithGroup t2MapToolsMapRotation;
    public SwapTabsWithGroup t2MapToolsMissingAssets;
    public SwapTabsWithGroup t2MapToolsOptimise;
    public SwapTabsWithGroup t2LivePlayTokens;
    public SwapTabsWithGroup t2LivePlayDice;
    public SwapTabsWithGroup t2LivePlayPlayerScreen;
    public SwapTabsWithGroup t2LivePlayFogOfWar;
    public SwapTabsWithGroup t2LivePlayPing;
    public SwapTabsWithGroup t2LivePlayMeasurement;
    public SwapTabsWithGroup t2LivePlayTouchSettings;
    public SwapTabsWithGroup t2ContentExport;
    public SwapTabsWithGroup t2ContentPacks;
    public SwapTabsWithGroup t2ContentIndex;
    public SwapTabsWithGroup t2MapExport;
    public SwapTabsWithGroup t2SettingsAccessibility;
    public SwapTabsWithGroup t2SettingsDisplay;
    public SwapTabsWithGroup t2SettingsHotkey;
    public SwapTabsWithGroup t2SettingsMap;
    public SwapTabsWithGroup t2SettingsQuality;
    public SwapTabsWithGroup t2SettingsWidget;
    public SwapTabsWithGroup t2SettingsAutosave;
    public SwapTabsWithGroup t2SettingsDefaultIconColour;
    public SwapTabsWithGroup t2SettingsNotes;
    public SwapTabsWithGroup t2SettingsLayering;
    public SwapTabsWithGroup t2SettingsLighting;
    public SwapTabsWithGroup t2SettingsIndicators;
    public SwapTabsWithGroup t2SettingsQuickAccess;
    public SwapTabsWithGroup t2SettingsAudio;
    public SwapTabsWithGroup t2SettingsURI;

    /// <summary>
    /// Its interactable flag is set by SetForwardBackButtons from the size of forwardQueue, so it
    /// can only be pressed while there is something to pop.
    /// </summary>
    public DrasavoButton forwardBtn;

    public DrasavoButton backBtn;

    /// <summary>
    /// Despite the names these are LIFO stacks of command strings. backQueue holds menus left
    /// behind, newest on top; forwardQueue holds menus stepped back from and is replaced with an
    /// empty stack whenever a new, different menu is recorded.
    /// </summary>
    private Stack<string> backQueue;
    private Stack<string> forwardQueue;

    /// <summary>
    /// Sets up the singleton, the empty history and the input subscriptions; every history method
    /// assumes this has run, since the stacks are null before it.
    /// </summary>
    public void Awake()
    {
        instance = this;

        // Both stacks must exist before SetForwardBackButtons, which reads their Count; with both
        // empty, the forward and back buttons start non-interactable.
        backQueue = new Stack<string>();
        forwardQueue = new Stack<string>();
        SetForwardBackButtons();

        // Hotkey strings and data-less right-click commands share the same string vocabulary, so
        // both events end up in ProcessHotkey.
        InputManager.OnHotkeyPressed += ProcessHotkey;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    /// <summary>
    /// A right-click whose property carries Data is left to other handlers; only a property with
    /// null Data is treated as a menu command, using its Command string.
    /// </summary>
    private void ProcessRightClick(RightClickProperty p)
    {
        if (p.Data == null)
        {
            ProcessHotkey(p.Command);
        }
    }

    /// <summary>
    /// Public entry for opening a menu by its command string; it takes the same path as a hotkey,
    /// so selection checks and history recording both apply.
    /// </summary>
    public void ExternalMenuOpen(string menu)
    {
        ProcessHotkey(menu);
    }

    /// <summary>
    /// Maps a command string to a T2 page. Most cases record the command with SetCurrentMenu and
    /// then open the page. Cases that depend on what is selected record and open only when the
    /// check passes; otherwise they show a short prompt and leave the history and current menu
    /// untouched.
    /// </summary>
    private void ProcessHotkey(string command)
    {
        // A string that matches no case does nothing: there is no default branch, so unknown
        // hotkeys and right-click commands are ignored.
        switch (command)
        {
            // Closing goes through the button and does not touch currentSelectedMenu or the
            // history stacks.
            case "Close All Side Menus": closeBtn.ExternalClick(); break;

            //Maps Tab
            case "Menu - Maps - New Map":
                // Recording comes before opening so the previous command is pushed onto backQueue
                // and the header and shortcut button reflect the new command. OpenMenu(T2Menus)
                // alone never records anything.
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapsNewMap);
                break;

            //Map Building Tab
            case "Menu - Builder - Assets":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingAssets);
                break;

            case "Menu - Builder - Text":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingText);
                break;

            case "Menu - Builder - Shadows":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingShadows);
                break;

            case "Menu - Builder - Colour":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingColour);
                break;

            case "Menu - Builder - Light":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingLight);
                break;

            case "Menu - Builder - Barrier":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingBarrier);
                break;

            case "Menu - Builder - Blur":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingBlur);
                break;

            case "Menu - Builder - Eyedropper":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapBuildingEyedropper);
                break;

            //Customize Tab
            case "Menu - Customize - Transforms":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.CustomizeTransform);
                break;

            case "Menu - Customize - Colour":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.CustomizeColour);
                break;

            case "Menu - Customize - Blocking":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.CustomizeBlocking);
                break;

            case "Menu - Customize - Line":
                // Selection-gated case: with no line selected, only the one-second prompt appears;
                // nothing is pushed onto history and the current page stays open.
                if (SelectedContentManager.LineSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeLine);
                }
                else
                {
                    PromptManager.TempPrompt("No line selected", 1.0f);
                }
                break;

            case "Menu - Customize - Tile":
                if (SelectedContentManager.TileSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeTile);
                }
                else
                {
                    PromptManager.TempPrompt("No tile selected", 1.0f);
                }
                break;

            case "Menu - Customize - Text":
                if (SelectedContentManager.TextSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeText);
                }
                else
                {
                    PromptManager.TempPrompt("No text selected", 1.0f);
                }
                break;

            case "Menu - Customize - Blur":
                if (SelectedContentManager.OnlyBlurSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeBlur);
                }
                else
                {
                    PromptManager.TempPrompt("No tile selected", 1.0f);
                }
                break;

            case "Menu - Customize - Light":
                if (SelectedContentManager.OnlyObjectSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeLight);
                }
                else
                {
                    PromptManager.TempPrompt("No lightable content selected", 1.0f);
                }

                break;

            case "Menu - Customize - Ambience":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.CustomizeAmbience);
                break;

            case "Menu - Customize - Video":
                if (SelectedContentManager.VideoSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeVideo);
                }
                else
                {
                    PromptManager.TempPrompt("No video content selected", 1.0f);
                }
                break;

            case "Menu - Customize - Animation":
                if (SelectedContentManager.AnimationSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeAnimation);
                }
                else
                {
                    PromptManager.TempPrompt("No animation content selected", 1.0f);
                }
                break;

            case "Menu - Customize - Effects":
                // Needs exactly one selected item. With zero or two or more selected, the else
                // branch shows its prompt and nothing opens.
                if (SelectedContentManager.NoOfSelectedContent == 1)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeEffects);
                }
                else
                {
                    PromptManager.TempPrompt("More than one object selected", 1.0f);
                }
                break;

            case "Menu - Customize - Content Link":
                if (SelectedContentManager.ContentLinkSelected)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeContentLink);
                }
                else
                {
                    PromptManager.TempPrompt("No content link selected", 1.0f);
                }
                break;

            case "Menu - Customize - Group":
                // All three must hold: the selection is grouped, every selected item shares one
                // group, and at least one item is selected. If any one fails, only the prompt is
                // shown.
                if (ContentEditingManager.Grouped && ContentEditingManager.AllInSameGroup && SelectedContentManager.NoOfSelectedContent > 0)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeGroup);
                }
                else
                {
                    PromptManager.TempPrompt("No single group selected", 1.0f);
                }
                break;

            case "Menu - Customize - Grid Scaling":
                // Opens only for exactly one selected item that is of object type. Two selected
                // items fall to the next branch whatever their type; one selected non-object item
                // fails that test too and reaches the last branch.
                if (SelectedContentManager.OnlyObjectSelected && SelectedContentManager.NoOfSelectedContent == 1)
                {
                    SetCurrentMenu(command);
                    OpenMenu(T2Menus.CustomizeGridScaling);
                }
                else if (SelectedContentManager.NoOfSelectedContent != 1)
                {
                    // Reached whenever the count is not one, including zero. The prompt stays for
                    // 1.6 seconds, longer than the one-second prompts above.
                    PromptManager.TempPrompt("Grid scaling can only be performed with a single selected object", 1.6f);
                }
                else if (!SelectedContentManager.OnlyObjectSelected)
                {
                    // Reached only with exactly one selected item that is not of object type,
                    // since the count test before it already took every other count.
                    PromptManager.TempPrompt("Grid scaling can only be performed on an object placement type", 1.6f);
                }
                break;

            case "Menu - Customize - Shadows":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.CustomizeShadows);
                break;

            //Layering Tab
            case "Menu - Layering - Layering":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LayerLayering);
                break;

            case "Menu - Layering - Layer Stack":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LayerStack);
                break;

            //Map Tools Tab
            case "Menu - Map Tools - Map Info":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolMapInfo);
                break;

            case "Menu - Map Tools - Time of Day":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolTimeOfDay);
                break;

            case "Menu - Map Tools - Grid":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolGrid);
                break;

            case "Menu - Map Tools - Map Background":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolMapBackground);
                break;

            case "Menu - Map Tools - Bookmarks":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolBookmarks);
                break;

            case "Menu - Map Tools - Map Rotation":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolMapRotation);
                break;

            case "Menu - Map Tools - Locked Content":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolLockedContent);
                break;

            case "Menu - Map Tools - Missing Assets":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolMissingAssets);
                break;

            case "Menu - Map Tools - Optimise":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ToolOptimise);
                break;

            //Live Play

            case "Menu - Live Play - Measurement":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LiveMeasurement);
                break;

            case "Menu - Live Play - Ping":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LivePing);
                break;

            case "Menu - Live Play - Dice":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LiveDice);
                break;

            case "Menu - Live Play - Tokens":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LiveTokens);
                break;

            case "Menu - Live Play - Touch":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LiveTouch);
                break;

            case "Menu - Live Play - Player Screen":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LivePlayerScreen);
                break;

            case "Menu - Live Play - Fog Of War":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.LiveFogOfWar);
                break;

            
            //Content
            case "Menu - Content - Export":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ContentExport);
                break;
            case "Menu - Content - Packs":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ContentPacks);
                break;
            case "Menu - Content - Index":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.ContentIndex);
                break;

            //Export
            case "Menu - Export - Export":
                // SetCurrentMenu sets the header to "Map Export" for this command, but
                // OpenMenu(T2Menus.MapExport) runs next and overwrites it with "Export Map", so
                // the second text is what shows.
                SetCurrentMenu(command);
                OpenMenu(T2Menus.MapExport);
                break;

            //Settings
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
            case "Menu - Settings - Map":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsMap);
                break;
            // The command text and the enum name differ here: "Performance" opens the
            // SettingsQuality page, so a search by either name alone will miss the other.
            case "Menu - Settings - Performance":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsQuality);
                break;
            case "Menu - Settings - Widgets":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsWidget);
                break;
            case "Menu - Settings - Autosave":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsAutosave);
                break;
            case "Menu - Settings - Icon Colour":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsDefaultIconColour);
                break;
            case "Menu - Settings - Notes":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsNotes);
                break;
            case "Menu - Settings - Layering":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsLayering);
                break;
            case "Menu - Settings - Lighting":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsLighting);
                break;
            case "Menu - Settings - Indicators":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsIndicators);
                break;
            case "Menu - Settings - Quick Access":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsQuickAccess);
                break;
            case "Menu - Settings - Audio":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsAudio);
                break;
            case "Menu - Settings - URI":
                SetCurrentMenu(command);
                OpenMenu(T2Menus.SettingsURI);
                break;
        }

    }


    /// <summary>
    /// Int-taking wrapper over OpenMenu(T1Menus), usable where only an integer argument can be
    /// passed. For example, 4 opens MapTools and 10 opens MapExport; see the enum values above.
    /// </summary>
    public void OpenT1Menu(int val)
    {
        // An int outside 0 to 10 still casts without error but matches no case, so the only effect
        // is the tier-two group being closed at the start of OpenMenu.
        OpenMenu((T1Menus)val);
    }

    /// <summary>
    /// Switches the tier-one tab without choosing a tier-two page and without recording history.
    /// OpenMenu(T2Menus) calls it first for each page.
    /// </summary>
    public void OpenMenu(T1Menus menu)
    {
        // The tier-two group is closed instantly before any tier-one switch, even when the
        // requested tier-one tab is already active. Leaving a page from one section open while
        // showing another section's tab is therefore not possible through this path.
        t2MapBuildingAssets.CloseAllTabsInGroupInstantly();

        switch (menu)
        {
            case T1Menus.Maps:
                // Only switches when the tab is not already active, so reopening the current
                // section does not re-run SwapToMyTab; every case below follows the same guard.
                if (!t1Maps.MyTabActive)
                {
                    t1Maps.SwapToMyTab();
                }
                break;
            case T1Menus.MapBuilding:
                if (!t1MapBuilding.MyTabActive)
                {
                    t1MapBuilding.SwapToMyTab();
                }
                break;
            case T1Menus.Customize:
                if (!t1Customize.MyTabActive)
                {
                    t1Customize.SwapToMyTab();
                }
                break;
            case T1Menus.Layering:
                if (!t1Layering.MyTabActive)
                {
                    t1Layering.SwapToMyTab();
                }
                break;
            case T1Menus.MapTools:
                if (!t1MapTools.MyTabActive)
                {
                    t1MapTools.SwapToMyTab();
                }
                break;
            case T1Menus.MapExport:
                if (!t1MapExport.MyTabActive)
                {
                    t1MapExport.SwapToMyTab();
                }
                break;
            case T1Menus.LivePlay:
                if (!t1LivePlay.MyTabActive)
                {
                    t1LivePlay.SwapToMyTab();
                }
                break;
            case T1Menus.Audio:
                if (!t1Audio.MyTabActive)
                {
                    t1Audio.SwapToMyTab();
                }
                break;
            case T1Menus.Notes:
                if (!t1Notes.MyTabActive)
                {
                    t1Notes.SwapToMyTab();
                }
                break;
            case T1Menus.Content:
                if (!t1Content.MyTabActive)
                {
                    t1Content.SwapToMyTab();
                }
                break;
            case T1Menus.Settings:
                if (!t1Settings.MyTabActive)
                {
                    t1Settings.SwapToMyTab();
                }
                break;
        }
    }

    /// <summary>
    /// Closes both tab groups now and opens the page one frame later. This enum overload goes
    /// straight to OpenMenu(T2Menus), so it skips the selection checks and does not record history.
    /// </summary>
    public void OpenMenuDelay(T2Menus menu)
    {
        CloseAllMenusInstantly();
        // The coroutine is started on this component, so it only runs while this object is active;
        // the open happens on the next frame.
        StartCoroutine(OpenMenuOneFrameDelay(menu));
    }
    /// <summary>
    /// String overload: after the one-frame wait the command goes through ExternalMenuOpen and
    /// ProcessHotkey, so selection checks apply and the menu is recorded in history, unlike the
    /// enum overload.
    /// </summary>
    public void OpenMenuDelay(string menu)
    {
        CloseAllMenusInstantly();
        StartCoroutine(OpenMenuOneFrameDelay(menu));
    }

    IEnumerator OpenMenuOneFrameDelay(T2Menus menu)
    {
        // In Unity, yielding null resumes the coroutine on the next frame, which gives the close
        // calls made just before a frame to take effect before the page opens.
        yield return null;
        OpenMenu(menu);
    }

    IEnumerator OpenMenuOneFrameDelay(string menu)
    {
        yield return null;
        ExternalMenuOpen(menu);
    }

    /// <summary>
    /// Opens a specific tier-two page: each case first opens its parent tier-one tab, which also
    /// closes the tier-two group, then sets the header text and swaps to the page tab if it is not
    /// already active. The layout refresh at the end runs for every value.
    /// </summary>
    public void OpenMenu(T2Menus menu)
    {
        Debug.Log("Opening T2 Menu - " + menu.ToString());
        switch (menu)
        {
            //Maps
            case T2Menus.MapsNewMap:
                // Opening the parent first matters: OpenMenu(T1Menus) closes the tier-two group,
                // so doing it after the swap would close the page that was just opened.
                OpenMenu(T1Menus.Maps);
                currentT1MenuText.Text = "Maps";
                if (!t2MapsNewMap.MyTabActive)
                {
                    t2MapsNewMap.SwapToMyTab();
                }
                break;

            //Map Building
            case T2Menus.MapBuildingAssets:
                OpenMenu(T1Menus.MapBuilding);
                currentT1MenuText.Text = "Map Building";
                if (!t2MapBuildingAssets.MyTabActive)
                {
                    t2MapBuildingAssets.SwapToMyTab();
                }
                break;
            case T2Menus.MapBuildingText:
                OpenMenu(T1Menus.MapBuilding);
                currentT1MenuText.Text = "Map Building";
                if (!t2MapBuildingText.MyTabActive)
                {
                    t2MapBuildingText.SwapToMyTab();
                }
                break;
            case T2Menus.MapBuildingShadows:
                OpenMenu(T1Menus.MapBuilding);
                currentT1MenuText.Text = "Map Building";
                if (!t2MapBuildingShadows.MyTabActive)
                {
                    t2MapBuildingShadows.SwapToMyTab();
                }
                break;
            case T2Menus.MapBuildingColour:
                OpenMenu(T1Menus.MapBuilding);
                currentT1MenuText.Text = "Map Building";
                if (!t2MapBuildingColour.MyTabActive)
                {
                    t2MapBuildingColour.SwapToMyTab();
                }
                break;
            case T2Menus.MapBuildingLight:
                OpenMenu(T1Menus.MapBuilding);
                currentT1MenuText.Text = "Map Building";
                if (!t2MapBuildingLight.MyTabActive)
                {
                    t2MapBuildingLight.SwapToMyTab();
                }
                break;

            case T2Menus.MapBuildingBarrier:
                OpenMenu(T1Menus.MapBuilding);
                currentT1MenuText.Text = "Map Building";
                if (!t2MapBuildingBarrier.MyTabActive)
                {
                    t2MapBuildingBarrier.SwapToMyTab();
                }
                break;

            case T2Menus.MapBuildingBlur:
                OpenMenu(T1Menus.MapBuilding);
                currentT1MenuText.Text = "Map Building";
                if (!t2MapBuildingBlur.MyTabActive)
                {
                    t2MapBuildingBlur.SwapToMyTab();
                }
                break;

            // This case and the Blur and Transform cases set the header before opening the parent
            // tab instead of after. OpenMenu(T1Menus) never writes the header, so the order makes
            // no difference to the result.
            case T2Menus.MapBuildingEyedropper:
                currentT1MenuText.Text = "Map Building";
                OpenMenu(T1Menus.MapBuilding);
                if (!t2MapBuildingEyedropper.MyTabActive)
                {
                    t2MapBuildingEyedropper.SwapToMyTab();
                }
                break;

            //Customize
            case T2Menus.CustomizeAmbience:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeAmbience.MyTabActive)
                {
                    t2CustomizeAmbience.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeAnimation:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeAnimation.MyTabActive)
                {
                    t2CustomizeAnimation.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeBlocking:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeBlocking.MyTabActive)
                {
                    t2CustomizeBlocking.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeColour:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeColour.MyTabActive)
                {
                    t2CustomizeColour.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeContentLink:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeContentLink.MyTabActive)
                {
                    t2CustomizeContentLink.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeEffects:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeEffects.MyTabActive)
                {
                    t2CustomizeEffects.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeGroup:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeGroup.MyTabActive)
                {
                    t2CustomizeGroup.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeLight:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeLight.MyTabActive)
                {
                    t2CustomizeLight.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeLine:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeLine.MyTabActive)
                {
                    t2CustomizeLine.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeTile:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeTile.MyTabActive)
                {
                    t2CustomizeTile.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeText:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeText.MyTabActive)
                {
                    t2CustomizeText.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeBlur:
                currentT1MenuText.Text = "Customize";
                OpenMenu(T1Menus.Customize);
                if (!t2CustomizeBlur.MyTabActive)
                {
                    t2CustomizeBlur.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeTransform:
                currentT1MenuText.Text = "Customize";
                OpenMenu(T1Menus.Customize);
                if (!t2CustomizeTransforms.MyTabActive)
                {
                    t2CustomizeTransforms.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeVideo:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeVideo.MyTabActive)
                {
                    t2CustomizeVideo.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeGridScaling:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeGridScaling.MyTabActive)
                {
                    t2CustomizeGridScaling.SwapToMyTab();
                }
                break;
            case T2Menus.CustomizeShadows:
                OpenMenu(T1Menus.Customize);
                currentT1MenuText.Text = "Customize";
                if (!t2CustomizeShadows.MyTabActive)
                {
                    t2CustomizeShadows.SwapToMyTab();
                }
                break;

            //Layering
            case T2Menus.LayerLayering:
                OpenMenu(T1Menus.Layering);
                currentT1MenuText.Text = "Layering";
                if (!t2LayerLayering.MyTabActive)
                {
                    t2LayerLayering.SwapToMyTab();
                }
                break;
            case T2Menus.LayerStack:
                OpenMenu(T1Menus.Layering);
                currentT1MenuText.Text = "Layering";
                if (!t2LayerStack.MyTabActive)
                {
                    t2LayerStack.SwapToMyTab();
                }
                break;

            //Map Tools
            case T2Menus.ToolMapInfo:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsMapInfo.MyTabActive)
                {
                    t2MapToolsMapInfo.SwapToMyTab();
                }
                break;
            case T2Menus.ToolTimeOfDay:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsTimeOfDay.MyTabActive)
                {
                    t2MapToolsTimeOfDay.SwapToMyTab();
                }
                break;
            case T2Menus.ToolBookmarks:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsBookmarks.MyTabActive)
                {
                    t2MapToolsBookmarks.SwapToMyTab();
                }
                break;
            case T2Menus.ToolLockedContent:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsLockedContent.MyTabActive)
                {
                    t2MapToolsLockedContent.SwapToMyTab();
                }
                break;
            case T2Menus.ToolMapRotation:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsMapRotation.MyTabActive)
                {
                    t2MapToolsMapRotation.SwapToMyTab();
                }
                break;
            case T2Menus.ToolMissingAssets:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsMissingAssets.MyTabActive)
                {
                    t2MapToolsMissingAssets.SwapToMyTab();
                }
                break;
            case T2Menus.ToolOptimise:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsOptimise.MyTabActive)
                {
                    t2MapToolsOptimise.SwapToMyTab();
                }
                break;
            case T2Menus.ToolGrid:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsGrid.MyTabActive)
                {
                    t2MapToolsGrid.SwapToMyTab();
                }
                break;
            case T2Menus.ToolMapBackground:
                OpenMenu(T1Menus.MapTools);
                currentT1MenuText.Text = "Map Tools";
                if (!t2MapToolsMapBackground.MyTabActive)
                {
                    t2MapToolsMapBackground.SwapToMyTab();
                }
                break;

            //Live Play
            case T2Menus.LiveMeasurement:
                OpenMenu(T1Menus.LivePlay);
                // The header text for this section is "Live Play/VTT", matching what
                // SetCurrentMenu writes for "- Live Play -" commands.
                currentT1MenuText.Text = "Live Play/VTT";
                if (!t2LivePlayMeasurement.MyTabActive)
                {
                    t2LivePlayMeasurement.SwapToMyTab();
                }
                break;
            case T2Menus.LiveDice:
                OpenMenu(T1Menus.LivePlay);
                currentT1MenuText.Text = "Live Play/VTT";
                if (!t2LivePlayDice.MyTabActive)
                {
                    t2LivePlayDice.SwapToMyTab();
                }
                break;
            case T2Menus.LiveTokens:
                OpenMenu(T1Menus.LivePlay);
                currentT1MenuText.Text = "Live Play/VTT";
                if (!t2LivePlayTokens.MyTabActive)
                {
                    t2LivePlayTokens.SwapToMyTab();
                }
                break;
            case T2Menus.LiveTouch:
                OpenMenu(T1Menus.LivePlay);
                currentT1MenuText.Text = "Live Play/VTT";
                if (!t2LivePlayTouchSettings.MyTabActive)
                {
                    t2LivePlayTouchSettings.SwapToMyTab();
                }
                break;
            case T2Menus.LivePing:
                OpenMenu(T1Menus.LivePlay);
                currentT1MenuText.Text = "Live Play/VTT";
                if (!t2LivePlayPing.MyTabActive)
                {
                    t2LivePlayPing.SwapToMyTab();
                }
                break;
            case T2Menus.LivePlayerScreen:
                OpenMenu(T1Menus.LivePlay);
                currentT1MenuText.Text = "Live Play/VTT";
                if (!t2LivePlayPlayerScreen.MyTabActive)
                {
                    t2LivePlayPlayerScreen.SwapToMyTab();
                }
                break;
            case T2Menus.LiveFogOfWar:
                OpenMenu(T1Menus.LivePlay);
                currentT1MenuText.Text = "Live Play/VTT";
                if (!t2LivePlayFogOfWar.MyTabActive)
                {
                    t2LivePlayFogOfWar.SwapToMyTab();
                }
                break;

            //Content
            case T2Menus.ContentExport:
                OpenMenu(T1Menus.Content);
                currentT1MenuText.Text = "Content";
                if (!t2ContentExport.MyTabActive)
                {
                    t2ContentExport.SwapToMyTab();
                }
                break;
            case T2Menus.ContentPacks:
                OpenMenu(T1Menus.Content);
                currentT1MenuText.Text = "Content";
                if (!t2ContentPacks.MyTabActive)
                {
                    t2ContentPacks.SwapToMyTab();
                }
                break;
            case T2Menus.ContentIndex:
                OpenMenu(T1Menus.Content);
                currentT1MenuText.Text = "Content";
                if (!t2ContentIndex.MyTabActive)
                {
                    t2ContentIndex.SwapToMyTab();
                }
                break;

            //Export
            case T2Menus.MapExport:
                OpenMenu(T1Menus.MapExport);
                // The header text for this page is "Export Map", whereas SetCurrentMenu writes
                // "Map Export" for "- Export -" commands; after a ProcessHotkey call this text is
                // the one left.
                currentT1MenuText.Text = "Export Map";
                if (!t2MapExport.MyTabActive)
                {
                    t2MapExport.SwapToMyTab();
                }
                break;

            //Settings
            case T2Menus.SettingsAccessibility:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsAccessibility.MyTabActive)
                {
                    t2SettingsAccessibility.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsAudio:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsAudio.MyTabActive)
                {
                    t2SettingsAudio.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsAutosave:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsAutosave.MyTabActive)
                {
                    t2SettingsAutosave.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsDefaultIconColour:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsDefaultIconColour.MyTabActive)
                {
                    t2SettingsDefaultIconColour.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsDisplay:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsDisplay.MyTabActive)
                {
                    t2SettingsDisplay.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsHotkey:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsHotkey.MyTabActive)
                {
                    t2SettingsHotkey.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsLayering:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsLayering.MyTabActive)
                {
                    t2SettingsLayering.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsLighting:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsLighting.MyTabActive)
                {
                    t2SettingsLighting.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsMap:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsMap.MyTabActive)
                {
                    t2SettingsMap.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsNotes:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsNotes.MyTabActive)
                {
                    t2SettingsNotes.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsIndicators:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsIndicators.MyTabActive)
                {
                    t2SettingsIndicators.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsQuality:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsQuality.MyTabActive)
                {
                    t2SettingsQuality.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsQuickAccess:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsQuickAccess.MyTabActive)
                {
                    t2SettingsQuickAccess.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsURI:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsURI.MyTabActive)
                {
                    t2SettingsURI.SwapToMyTab();
                }
                break;
            case T2Menus.SettingsWidget:
                OpenMenu(T1Menus.Settings);
                currentT1MenuText.Text = "Settings";
                if (!t2SettingsWidget.MyTabActive)
                {
                    t2SettingsWidget.SwapToMyTab();
                }
                break;

        }

        // The layout is rebuilt one frame later, after the tab swaps. The cast uses as, so if this
        // object's transform is not a RectTransform a null is passed on instead of an exception
        // being thrown here.
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }

    /// <summary>
    /// Reports whether the given tier-one tab is active by reading its MyTabActive flag.
    /// </summary>
    public bool MenuOpen(T1Menus menu)
    {
        switch (menu)
        {
            case T1Menus.MapBuilding: return t1MapBuilding.MyTabActive;
            case T1Menus.Customize: return t1Customize.MyTabActive;
            case T1Menus.MapTools: return t1MapTools.MyTabActive;
            case T1Menus.Layering: return t1Layering.MyTabActive;
            case T1Menus.LivePlay: return t1LivePlay.MyTabActive;
            case T1Menus.Audio: return t1Audio.MyTabActive;
            case T1Menus.Content: return t1Content.MyTabActive;
            case T1Menus.Notes: return t1Notes.MyTabActive;
            case T1Menus.Settings: return t1Settings.MyTabActive;
        }

        // Maps and MapExport have no case in the switch above, so asking about either of them, or
        // about any undefined value, returns false whatever their tab state.
        return false;
    }

    /// <summary>
    /// True only when none of the ten listed tier-one tabs is active. t1MapExport is not part of
    /// the check, so its tab state does not affect the result.
    /// </summary>
    public bool AllMenusClosed
    {
        get
        {
            return (!t1Maps.MyTabActive &&
                !t1MapBuilding.MyTabActive &&
                !t1Customize.MyTabActive &&
                !t1Layering.MyTabActive &&
                !t1MapTools.MyTabActive &&
                !t1LivePlay.MyTabActive &&
                !t1Audio.MyTabActive &&
                !t1Notes.MyTabActive &&
                !t1Content.MyTabActive &&
                !t1Settings.MyTabActive);
        }
    }
    /// <summary>
    /// Deferred close: both groups are closed on the next frame through CloseAllMenusOneFrameDelay,
    /// not during this call.
    /// </summary>
    public void CloseAllMenus()
    {
        Debug.Log("Closing menu");

        //Some weird bug where the whole menu close bugs out
        StartCoroutine(CloseAllMenusOneFrameDelay());

    }

    /// <summary>
    /// Closes the tier-two group and then the tier-one group right away, using the handles
    /// t2MapBuildingAssets and t1MapBuilding. It uses CloseAllTabsInGroup, not the Instantly
    /// variant that OpenMenu(T1Menus) uses.
    /// </summary>
    public void CloseAllMenusInstantly()
    {
        t2MapBuildingAssets.CloseAllTabsInGroup();
        t1MapBuilding.CloseAllTabsInGroup();
    }
    /// <summary>
    /// Same two closes as CloseAllMenusInstantly in the same order, run one frame after
    /// CloseAllMenus starts it.
    /// </summary>
    IEnumerator CloseAllMenusOneFrameDelay()
    {
        yield return null;
        t2MapBuildingAssets.CloseAllTabsInGroup();
        t1MapBuilding.CloseAllTabsInGroup();
    }

    /// <summary>
    /// Records a command as the current menu, pushes the previous one onto the back history,
    /// refreshes the quick-access button and sets the header from the section name in the command.
    /// </summary>
    public void SetCurrentMenu(string menu)
    {
        // Nothing is pushed when there is no previous menu or when the same command is recorded
        // again. For example, going from "Menu - Builder - Text" to "Menu - Customize - Colour"
        // pushes the Builder entry, but recording "Menu - Customize - Colour" twice pushes nothing
        // the second time.
        if (!string.IsNullOrEmpty(currentSelectedMenu) && currentSelectedMenu != menu)
        {
            backQueue.Push(currentSelectedMenu);
            //once you reopen a menu after pressing rewind button, forward queue should ruled unreachable
            forwardQueue = new Stack<string>();
            // Button states are refreshed only in this branch, because only this branch changes
            // the stack sizes.
            SetForwardBackButtons();
        }

        currentSelectedMenu = menu;

        // Runs even when the menu did not change, so ToggleMenu can call this method just to
        // redraw the shortcut button after toggling.
        quickAccessShortcutBtn.toggledOn = T3ShortcutManager.ButtonExists(currentSelectedMenu);
        quickAccessShortcutBtn.RefreshButton();

        // Reached after currentSelectedMenu has been set, so an empty or null command still
        // becomes current and still updates the shortcut button; only the header update is
        // skipped.
        if (string.IsNullOrEmpty(menu)) return;

        // Section is found by substring with dashes on both sides, which only matches the middle
        // part of "Menu - Section - Page". "Menu - Content - Export" therefore reaches the Content
        // branch and not the Export branch, since its "Export" has no trailing " -". A command
        // matching none of the branches, such as "Close All Side Menus", leaves the header as it
        // was.
        if (menu.Contains("- Maps -"))
        {
            currentT1MenuText.Text = "Maps";
        }
        else if (menu.Contains("- Builder -"))
        {
            currentT1MenuText.Text = "Map Building";
        }
        else if (menu.Contains("- Customize -"))
        {
            currentT1MenuText.Text = "Customize";
        }
        else if (menu.Contains("- Layering -"))
        {
            currentT1MenuText.Text = "Layering";
        }
        else if (menu.Contains("- Map Tools -"))
        {
            currentT1MenuText.Text = "Map Tools";
        }
        else if (menu.Contains("- Live Play -"))
        {
            currentT1MenuText.Text = "Live Play/VTT";
        }
        else if (menu.Contains("- Export -"))
        {
            // Text differs from the "Export Map" that OpenMenu(T2Menus.MapExport) writes; when
            // both run for the same command, that later text replaces this one.
            currentT1MenuText.Text = "Map Export";
        }
        else if (menu.Contains("- Content -"))
        {
            currentT1MenuText.Text = "Content";
        }
        else if (menu.Contains("- Settings -"))
        {
            currentT1MenuText.Text = "Settings";
        }
    }

    /// <summary>
    /// Steps back one entry: moves the current command onto the forward stack, makes the popped
    /// command current and replays it as a hotkey.
    /// </summary>
    public void BackOneMenu()
    {
        // Stack.Pop throws InvalidOperationException on an empty stack. Callers rely on the back
        // button being non-interactable while backQueue is empty, as set by SetForwardBackButtons.
        string previousMenu = backQueue.Pop();
        forwardQueue.Push(currentSelectedMenu);
        // Setting this before replaying is what keeps history intact: SetCurrentMenu inside
        // ProcessHotkey then sees the same command, so it neither pushes it back onto backQueue
        // nor clears forwardQueue.
        currentSelectedMenu = previousMenu;

        // The replay goes through the selection checks. If a gated page such as Customize Line no
        // longer has its selection, only the prompt appears, yet the command has already become
        // current and the stacks have already moved.
        ProcessHotkey(previousMenu);
        SetForwardBackButtons();
    }

    /// <summary>
    /// Mirror of BackOneMenu: moves the current command onto the back stack, makes the popped
    /// forward command current and replays it. Pop throws on an empty forwardQueue, so the forward
    /// button's interactable state is what prevents that.
    /// </summary>
    public void ForwardOneMenu()
    {
        string forwardMenu = forwardQueue.Pop();
        backQueue.Push(currentSelectedMenu);
        currentSelectedMenu = forwardMenu;

        ProcessHotkey(forwardMenu);
        SetForwardBackButtons();
    }

    /// <summary>
    /// Enables each button only while its stack holds at least one entry. It must run after every
    /// push or pop so the buttons never allow a Pop on an empty stack.
    /// </summary>
    private void SetForwardBackButtons()
    {
        forwardBtn.interactable = forwardQueue.Count > 0;
        backBtn.interactable = backQueue.Count > 0;
    }

    /// <summary>
    /// Toggles the quick-access shortcut for the current command, then re-records that same command
    /// so the shortcut button shows the new state.
    /// </summary>
    public void ToggleMenu()
    {
        T3ShortcutManager.ToggleButton(currentSelectedMenu);
        // Because the argument equals currentSelectedMenu, nothing is pushed onto history here;
        // the call only refreshes the shortcut button and the header text.
        SetCurrentMenu(currentSelectedMenu);
    }
}
