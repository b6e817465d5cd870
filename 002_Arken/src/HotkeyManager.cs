/*
 * Keeps the application's table of named functions and the key combinations or app input IDs that
 * trigger them, grouped into switchable profiles saved as .rwhk files. Initialize builds the fixed
 * list of global functions into _globalCategories while filling a fresh Default profile, writes
 * that profile to disk, then loads the profile named in the config and selects it.
 * _selectedProfile is shared static state. Every edit first passes through DefaultProfileTest so
 * the Default profile is copied rather than changed, then goes to the profile object, is saved at
 * once, and is announced through the static events. Hotkey and HotkeyProfile are the serialized
 * data, and HotkeyProfile reads the manager's global category table to fill in missing functions
 * and to decide which names count as custom.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using extOSC;

/// <summary>
/// All members are static, so there is one selected profile and one global category table per
/// process. Initialize must run before the others, since _globalCategories and _selectedProfile
/// start unset, and IsProtected, IsGlobalFunction and HotkeyProfile.GlobalHotkeyCheck read
/// _globalCategories directly.
/// </summary>
public class HotkeyManager 
{
    #region variables

    /// <summary>
    /// While true, AllHotkeys and AssignedHotkeys return empty lists, which is how PauseInput hides
    /// bindings from callers that read those lists; the stored bindings themselves are untouched.
    /// </summary>
    static bool _pauseInput = false;

    /// <summary>
    /// Maps a category name to its ordered list of function names, filled only by AddGlobalHotkey
    /// during Initialize, which replaces it with a new dictionary on each run. It defines which
    /// functions are global: those are never filed under the profile's Custom category, are
    /// reported by IsProtected, and are the only ones written by ExportAllHotkeys.
    /// </summary>
    static Dictionary<string, List<string>> _globalCategories;
    /// <summary>
    /// The profile that every read and edit goes to; null until Initialize selects one, and set
    /// only through ChangeProfile.
    /// </summary>
    static HotkeyProfile _selectedProfile;


    #endregion

    #region events

    /// <summary>
    /// Raised with the function name after a binding is added or altered, and after a clear that
    /// keeps the function in the profile.
    /// </summary>
    public static event StringEvent OnHotkeyChanged;

    public static event StringEvent OnHotkeyAdded;
    /// <summary>
    /// Raised when a clear removes a custom function entirely, or when TriggerHotkeyRemoved is
    /// called.
    /// </summary>
    public static event StringEvent OnHotkeyRemoved;
    /// <summary>
    /// Raised by ChangeProfile each time a profile becomes selected.
    /// </summary>
    public static event VoidEvent OnProfileChanged;
    /// <summary>
    /// Raised from CreateProfile, DefaultProfileTest and SetDefaultProfile, and from ChangeProfile
    /// when its caller passes true, so that lists of profiles can refresh.
    /// </summary>
    public static event VoidEvent OnProfileAdded;

    #endregion

    #region setup

    // Setup defaults
    public static void Initialize()
    {
        // Must exist before CreateDefaultProfile, because AddGlobalHotkey records each function
        // here before assigning it. That order also makes IsGlobalFunction true during the
        // assignment, so no default lands in the Custom category.
        _globalCategories = new Dictionary<string, List<string>>();
        // Rebuilds and saves Default.rwhk on every start, so the file always matches these
        // defaults and GlobalHotkeyCheck, reached through ChangeProfile next, can read it.
        CreateDefaultProfile();

        // Loads the file whose path is stored under the HotkeyProfile config variable, with the
        // Default.rwhk path passed as the second argument. The as cast yields null when the loaded
        // object is not a HotkeyProfile, and ChangeProfile then falls back to SetDefaultProfile.
        ChangeProfile(FilesManager.LoadFile(ConfigFileManager.GetVariable("HotkeyProfile", FilePathLocation.miscPath + "Default.rwhk")) as HotkeyProfile);

        // Context-menu commands from RightClickButton2 go to RightClickTest, which opens the
        // hotkey prompt or copies a link string.
        RightClickButton2.OnButtonPressed += RightClickTest;

        // OSC messages sent to this address rename app input IDs in the selected profile;
        // ReassignHotkeyFromApp describes the expected payload.
        OSCReceiver.instance.Bind("/HKEYAPPRENAME", ReassignHotkeyFromApp);
    }

    /// <summary>
    /// Registers every global function with its category and default binding, then writes the
    /// result as Default.rwhk. Within each category list, names keep the order of these calls. A
    /// null Hotkey still creates the function entry, with an empty binding list, so the function
    /// can be listed and bound later.
    /// </summary>
    static void CreateDefaultProfile()
    {
        // Create default
        HotkeyProfile _defaultProfile = new HotkeyProfile("Default");

        // Global hotkeys : file operations
        AddGlobalHotkey("Copy", new Hotkey(99, true, false, false, false, true), "General", _defaultProfile);                  // ctrl + c
        AddGlobalHotkey("Cut", new Hotkey(120, true, false, false, false, true), "General", _defaultProfile);                  // ctrl + x
        AddGlobalHotkey("Paste", new Hotkey(118, true, false, false, false, true), "General", _defaultProfile);                // ctrl + v
        // Same key as Paste but with shift added and worksInTextField off. Because Hotkey equality
        // compares the key and all three modifiers, the two combinations are distinct and both
        // stay bound.
        AddGlobalHotkey("Paste - Randomise", new Hotkey(118, true, true, false, false, false), "General", _defaultProfile);   // ctrl + shift + v
        AddGlobalHotkey("Duplicate", new Hotkey(100, true, false, false, false, false), "General", _defaultProfile);           // ctrl + d
        AddGlobalHotkey("Duplicate - Randomise", new Hotkey(100, true, true, false, false, false), "General", _defaultProfile);// ctrl + shift + d
        AddGlobalHotkey("Save", new Hotkey(115, true, false, false, false, true), "General", _defaultProfile);                 // ctrl + s
        AddGlobalHotkey("Select All", new Hotkey(97, true, false, false, false, true), "General", _defaultProfile);            // ctrl + a
        AddGlobalHotkey("Undo", new Hotkey(122, true, false, false, false, false), "General", _defaultProfile);                 // ctrl + z
        AddGlobalHotkey("Redo", new Hotkey(121, true, false, false, false, false), "General", _defaultProfile);                 // ctrl + y
        // UI scale up and Zoom In share key code 270. Here ctrl is set, while Zoom In has no
        // modifier and is holdable, so equality keeps them apart. The same holds for Rotate Map
        // Clockwise with shift and for Move up one level with ctrl and shift.
        AddGlobalHotkey("UI scale up", new Hotkey(270, true, false, false, false, false), "General", _defaultProfile);          // ctrl + "+"
        AddGlobalHotkey("UI scale down", new Hotkey(269, true, false, false, false, false), "General", _defaultProfile);        // ctrl + "-"

        // A null hotkey adds the function with no binding, as do most entries below.
        AddGlobalHotkey("Toggle UI", null, "General", _defaultProfile);
        AddGlobalHotkey("Global Search", new Hotkey(102, true, false, false, false, false), "General", _defaultProfile);          // ctrl + "f"
        AddGlobalHotkey("Rename", new Hotkey(283, false, false, false, false, false), "General", _defaultProfile);        // f2

        // Global hotkeys : dice
        AddGlobalHotkey("Clear 3D dice", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll3D - d4", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll3D - d6", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll3D - d8", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll3D - d10", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll3D - d12", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll3D - d20", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll3D - d100", null, "Dice", _defaultProfile);

        AddGlobalHotkey("Roll2D - d4", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll2D - d6", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll2D - d8", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll2D - d10", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll2D - d12", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll2D - d20", null, "Dice", _defaultProfile);
        AddGlobalHotkey("Roll2D - d100", null, "Dice", _defaultProfile);

        // Modules
        AddGlobalHotkey("WINDOW|Playlists", new Hotkey(49, true, false, true, false, false), "Modules", _defaultProfile); // ctrl + alt + 1
        AddGlobalHotkey("WINDOW|Ambience", new Hotkey(50, true, false, true, false, false), "Modules", _defaultProfile); // ctrl + alt + 2
        AddGlobalHotkey("WINDOW|SFX Palettes", new Hotkey(51, true, false, true, false, false), "Modules", _defaultProfile); // ctrl + alt + 3
        AddGlobalHotkey("WINDOW|Notes", new Hotkey(52, true, false, true, false, false), "Modules", _defaultProfile); // ctrl + alt + 4
        AddGlobalHotkey("WINDOW|Content Library", new Hotkey(48, true, false, true, false, false), "Modules", _defaultProfile); // ctrl + alt + 0

        // SIDE MENU DEFAULTS
        AddGlobalHotkey("Toggle T1 Menu", null, "Side Menu", _defaultProfile);
        AddGlobalHotkey("Open T1 Menu", null, "Side Menu", _defaultProfile);
        AddGlobalHotkey("Close T1 Menu", null, "Side Menu", _defaultProfile);
        AddGlobalHotkey("Toggle T2 Menu", null, "Side Menu", _defaultProfile);
        AddGlobalHotkey("Open T2 Menu", null, "Side Menu", _defaultProfile);
        AddGlobalHotkey("Close T2 Menu", null, "Side Menu", _defaultProfile);
        AddGlobalHotkey("Close All Side Menus", null, "Side Menu", _defaultProfile);

        // AUDIO DEFAULTS
        AddGlobalHotkey("Stop Music", null, "Music", _defaultProfile);
        AddGlobalHotkey("Play Music", null, "Music", _defaultProfile);
        AddGlobalHotkey("Next Song", null, "Music", _defaultProfile);
        AddGlobalHotkey("Prev Song", null, "Music", _defaultProfile);
        AddGlobalHotkey("Toggle Playlist Shuffle", null, "Music", _defaultProfile);
        AddGlobalHotkey("Toggle Playlist Repeat", null, "Music", _defaultProfile);
        AddGlobalHotkey("Clear Music Playlist", null, "Music", _defaultProfile);
        AddGlobalHotkey("Mute music", null, "Music", _defaultProfile);
        AddGlobalHotkey("Unmute music", null, "Music", _defaultProfile);
        AddGlobalHotkey("Music volume +1", null, "Music", _defaultProfile);
        AddGlobalHotkey("Music volume -1", null, "Music", _defaultProfile);
        AddGlobalHotkey("Music volume +10", null, "Music", _defaultProfile);
        AddGlobalHotkey("Music volume -10", null, "Music", _defaultProfile);

        AddGlobalHotkey("Mute all ambience", null, "Ambience", _defaultProfile);
        AddGlobalHotkey("Unmute all ambience", null, "Ambience", _defaultProfile);
        AddGlobalHotkey("Remove All Active Ambience", null, "Ambience", _defaultProfile);
        AddGlobalHotkey("Ambience volume +1", null, "Ambience", _defaultProfile);
        AddGlobalHotkey("Ambience volume -1", null, "Ambience", _defaultProfile);
        AddGlobalHotkey("Ambience volume +10", null, "Ambience", _defaultProfile);
        AddGlobalHotkey("Ambience volume -10", null, "Ambience", _defaultProfile);

        AddGlobalHotkey("Mute SFX", null, "SFX", _defaultProfile);
        AddGlobalHotkey("Unmute SFX", null, "SFX", _defaultProfile);
        AddGlobalHotkey("Stop All SFX", null, "SFX", _defaultProfile);
        AddGlobalHotkey("SFX volume +1", null, "SFX", _defaultProfile);
        AddGlobalHotkey("SFX volume -1", null, "SFX", _defaultProfile);
        AddGlobalHotkey("SFX volume +10", null, "SFX", _defaultProfile);
        AddGlobalHotkey("SFX volume -10", null, "SFX", _defaultProfile);

        AddGlobalHotkey("Open volume panel", null, "Audio", _defaultProfile);
        AddGlobalHotkey("Mute all audio", null, "Audio", _defaultProfile);
        AddGlobalHotkey("Unmute all audio", null, "Audio", _defaultProfile);
        AddGlobalHotkey("Clear all audio", null, "Audio", _defaultProfile);
        AddGlobalHotkey("Master volume +1", null, "Audio", _defaultProfile);
        AddGlobalHotkey("Master volume -1", null, "Audio", _defaultProfile);
        AddGlobalHotkey("Master volume +10", null, "Audio", _defaultProfile);
        AddGlobalHotkey("Master volume -10", null, "Audio", _defaultProfile);

        // Rich Text
        AddGlobalHotkey("Bold", new Hotkey(98, true, false, false, false, true), "Text", _defaultProfile);                // ctrl + b
        AddGlobalHotkey("Italic", new Hotkey(105, true, false, false, false, true), "Text", _defaultProfile);                // ctrl + i
        AddGlobalHotkey("Underline", new Hotkey(117, true, false, false, false, true), "Text", _defaultProfile);                // ctrl + u


        // Quick Map Import
        AddGlobalHotkey("Quick Import: Map Tile", null, "Importing", _defaultProfile);
        AddGlobalHotkey("Quick Import: Map PNG Sequence", null, "Importing", _defaultProfile);

        // Camera Controls
        AddGlobalHotkey("Zoom In", new Hotkey(270, false, false, false, true, false), "Camera", _defaultProfile); // holdable +
        AddGlobalHotkey("Zoom Out", new Hotkey(269, false, false, false, true, false), "Camera", _defaultProfile); // holdable -
        AddGlobalHotkey("Map Scroll Up", new Hotkey(119, false, false, false, true, false), "Camera", _defaultProfile); // holdable: w
        // Key 115 is also used for Save, but with ctrl. Without ctrl this is a different Hotkey
        // under ==, so both bindings coexist.
        AddGlobalHotkey("Map Scroll Down", new Hotkey(115, false, false, false, true, false), "Camera", _defaultProfile); // holdable: s
        AddGlobalHotkey("Map Scroll Left", new Hotkey(97, false, false, false, true, false), "Camera", _defaultProfile); // holdable: a
        AddGlobalHotkey("Map Scroll Right", new Hotkey(100, false, false, false, true, false), "Camera", _defaultProfile); // holdable: d

        AddGlobalHotkey("Move camera to selected content", null, "Camera", _defaultProfile);

        AddGlobalHotkey("Rotate Map Clockwise", new Hotkey(270, false, true, false, true, false), "Camera", _defaultProfile); // holdable: shift +
        AddGlobalHotkey("Rotate Map CounterClockwise", new Hotkey(269, false, true, false, true, false), "Camera", _defaultProfile); // holdable: shift -


        AddGlobalHotkey("Move up one level", new Hotkey(270, true, true, false, false, false), "Camera", _defaultProfile); // ctrl + shift +
        AddGlobalHotkey("Move down one level", new Hotkey(269, true, true, false, false, false), "Camera", _defaultProfile); // ctrl + shift -

        // cartographer panels
        // map
        AddGlobalHotkey("Menu - Maps - New Map", null, "Cartographer Panels - Maps", _defaultProfile);

        // builder
        AddGlobalHotkey("Menu - Builder - Assets", null, "Cartographer Panels - Builder", _defaultProfile);
        AddGlobalHotkey("Menu - Builder - Text", null, "Cartographer Panels - Builder", _defaultProfile);
        AddGlobalHotkey("Menu - Builder - Shadows", null, "Cartographer Panels - Builder", _defaultProfile);
        AddGlobalHotkey("Menu - Builder - Colour", null, "Cartographer Panels - Builder", _defaultProfile);
        AddGlobalHotkey("Menu - Builder - Light", null, "Cartographer Panels - Builder", _defaultProfile);
        AddGlobalHotkey("Menu - Builder - Barrier", null, "Cartographer Panels - Builder", _defaultProfile);
        AddGlobalHotkey("Menu - Builder - Blur", null, "Cartographer Panels - Builder", _defaultProfile);
        AddGlobalHotkey("Menu - Builder - Eyedropper", null, "Cartographer Panels - Builder", _defaultProfile);

        // Customize
        AddGlobalHotkey("Menu - Customize - Transforms", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Colour", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Blocking", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Line", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Tile", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Text", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Blur", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Light", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Ambience", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Video", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Animation", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Effects", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Content Link", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Group", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Grid Scaling", null, "Cartographer Panels - Customize", _defaultProfile);
        AddGlobalHotkey("Menu - Customize - Shadows", null, "Cartographer Panels - Customize", _defaultProfile);

        // Layering
        AddGlobalHotkey("Menu - Layering - Layering", null, "Cartographer Panels - Layering", _defaultProfile);
        AddGlobalHotkey("Menu - Layering - Layer Stack", null, "Cartographer Panels - Layering", _defaultProfile);

        // Map tools
        AddGlobalHotkey("Menu - Map Tools - Map Info", null, "Cartographer Panels - Map Tools", _defaultProfile);
        AddGlobalHotkey("Menu - Map Tools - Time of Day", null, "Cartographer Panels - Map Tools", _defaultProfile);
        AddGlobalHotkey("Menu - Map Tools - Grid", null, "Cartographer Panels - Map Tools", _defaultProfile);
        AddGlobalHotkey("Menu - Map Tools - Bookmarks", null, "Cartographer Panels - Map Tools", _defaultProfile);
        AddGlobalHotkey("Menu - Map Tools - Map Rotation", null, "Cartographer Panels - Map Tools", _defaultProfile);
        AddGlobalHotkey("Menu - Map Tools - Locked Content", null, "Cartographer Panels - Map Tools", _defaultProfile);
        AddGlobalHotkey("Menu - Map Tools - Missing Content", null, "Cartographer Panels - Map Tools", _defaultProfile);

        // Live Play
        AddGlobalHotkey("Menu - Live Play - Measurement", null, "Cartographer Panels - Live", _defaultProfile);
        AddGlobalHotkey("Menu - Live Play - Ping", null, "Cartographer Panels - Live", _defaultProfile);
        AddGlobalHotkey("Menu - Live Play - Dice", null, "Cartographer Panels - Live", _defaultProfile);
        AddGlobalHotkey("Menu - Live Play - Tokens", null, "Cartographer Panels - Live", _defaultProfile);
        AddGlobalHotkey("Menu - Live Play - Touch", null, "Cartographer Panels - Live", _defaultProfile);
        AddGlobalHotkey("Menu - Live Play - Player Screen", null, "Cartographer Panels - Live", _defaultProfile);
        AddGlobalHotkey("Menu - Live Play - Fog Of War", null, "Cartographer Panels - Live", _defaultProfile);

        // Content
        AddGlobalHotkey("Menu - Content - Export", null, "Cartographer Panels - Content", _defaultProfile);
        AddGlobalHotkey("Menu - Content - Packs", null, "Cartographer Panels - Content", _defaultProfile);
        AddGlobalHotkey("Menu - Content - Index", null, "Cartographer Panels - Content", _defaultProfile);

        // Settings
        AddGlobalHotkey("Menu - Settings - Accessibility", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Display", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Hotkeys", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Map", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Performance", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Widgets", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Autosave", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Icon Colour", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Notes", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Layering", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Lighting", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Indicators", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Quick Access", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - Audio", null, "Cartographer Panels - Settings", _defaultProfile);
        AddGlobalHotkey("Menu - Settings - URI", null, "Cartographer Panels - Settings", _defaultProfile);

        // Export panel
        AddGlobalHotkey("Menu - Export - Export", null, "Cartographer Panels - Export", _defaultProfile);

        // Widgets
        AddGlobalHotkey("Widget - Map Functions", null, "Widgets", _defaultProfile);
        AddGlobalHotkey("Widget - Time of Day", null, "Widgets", _defaultProfile);
        AddGlobalHotkey("Widget - Bookmarks", null, "Widgets", _defaultProfile);
        AddGlobalHotkey("Widget - Fog of War", null, "Widgets", _defaultProfile);
        AddGlobalHotkey("Widget - Map Levels", null, "Widgets", _defaultProfile);
        AddGlobalHotkey("Widget - Ping", null, "Widgets", _defaultProfile);
        AddGlobalHotkey("Widget - Player Splash Screen", null, "Widgets", _defaultProfile);
        AddGlobalHotkey("Widget - Player Screen", null, "Widgets", _defaultProfile);

        // Map and grid sizing
        AddGlobalHotkey("Grid shape: Square", null, "Grid Settings", _defaultProfile);
        AddGlobalHotkey("Grid shape: Hex", null, "Grid Settings", _defaultProfile);
        AddGlobalHotkey("Grid shape: Iso", null, "Grid Settings", _defaultProfile);

        AddGlobalHotkey("Grid marking: Full", null, "Grid Settings", _defaultProfile);
        AddGlobalHotkey("Grid marking: Half", null, "Grid Settings", _defaultProfile);
        AddGlobalHotkey("Grid marking: Dotted", null, "Grid Settings", _defaultProfile);
        AddGlobalHotkey("Grid marking: None", null, "Grid Settings", _defaultProfile);

        // GM Toggles
        AddGlobalHotkey("Toggle Hidden", new Hotkey(104, true, false, false, false, false), "Cartographer - General", _defaultProfile); // ctrl + h
        AddGlobalHotkey("Group", new Hotkey(103, true, false, false, false, false), "Cartographer - General", _defaultProfile); // ctrl + g
        AddGlobalHotkey("Ungroup", new Hotkey(103, true, true, false, false, false), "Cartographer - General", _defaultProfile); // ctrl + shift + g

        // Map Placement Mode
        AddGlobalHotkey("Placement: Object Single", null, "Placement", _defaultProfile);
        AddGlobalHotkey("Placement: Object Fill", null, "Placement", _defaultProfile);
        AddGlobalHotkey("Placement: Object Brush", null, "Placement", _defaultProfile);

        AddGlobalHotkey("Placement: Tile Tiled", null, "Placement", _defaultProfile);
        AddGlobalHotkey("Placement: Tile Brush", null, "Placement", _defaultProfile);
        AddGlobalHotkey("Placement: Tile Polygon", null, "Placement", _defaultProfile);

        AddGlobalHotkey("Placement: Line Straight", null, "Placement", _defaultProfile);
        AddGlobalHotkey("Placement: Line Polygon", null, "Placement", _defaultProfile);
        AddGlobalHotkey("Placement: Line Circle", null, "Placement", _defaultProfile);
        AddGlobalHotkey("Placement: Line Freeform", null, "Placement", _defaultProfile);

        AddGlobalHotkey("Placement: Replace", null, "Placement", _defaultProfile);

        AddGlobalHotkey("Placement: Barrier - Wall", null, "Placement - Barrier", _defaultProfile);
        AddGlobalHotkey("Placement: Barrier - Door", null, "Placement - Barrier", _defaultProfile);
        AddGlobalHotkey("Placement: Barrier - Window", null, "Placement - Barrier", _defaultProfile);
        AddGlobalHotkey("Placement: Barrier - Illusion", null, "Placement - Barrier", _defaultProfile);

        // Map Object Rotation and Scale
        AddGlobalHotkey("Rotate placement", new Hotkey(114, false, false, false, true, false), "Placement - Object", _defaultProfile); // holdable: r
        AddGlobalHotkey("Rotate placement CW", null, "Placement - Object", _defaultProfile);
        AddGlobalHotkey("Rotate placement CW 45", null, "Placement - Object", _defaultProfile);
        AddGlobalHotkey("Rotate placement CCW", null, "Placement - Object", _defaultProfile);
        AddGlobalHotkey("Rotate placement CCW 45", null, "Placement - Object", _defaultProfile);

        AddGlobalHotkey("Scale placement", new Hotkey(101, false, false, false, true, false), "Placement - Object", _defaultProfile); // holdable: e
        AddGlobalHotkey("Scale placement up", null, "Placement - Object", _defaultProfile);
        AddGlobalHotkey("Scale placement down", null, "Placement - Object", _defaultProfile);

        // GM side hotkeys
        AddGlobalHotkey("Layering: Set Layer ID", null, "Layering", _defaultProfile);

        AddGlobalHotkey("Layering: Move To Top", null, "Layering", _defaultProfile);
        AddGlobalHotkey("Layering: Move Up One", null, "Layering", _defaultProfile);
        AddGlobalHotkey("Layering: Move Down One", null, "Layering", _defaultProfile);
        AddGlobalHotkey("Layering: Move To Bottom", null, "Layering", _defaultProfile);
        AddGlobalHotkey("Layering: Move Above Object", null, "Layering", _defaultProfile);
        AddGlobalHotkey("Layering: Move Below Object", null, "Layering", _defaultProfile);

        AddGlobalHotkey("Layering: Terrain Layer", null, "Layering", _defaultProfile);
        AddGlobalHotkey("Layering: Object Layer", null, "Layering", _defaultProfile);

        AddGlobalHotkey("Layering: Move Up One Level", null, "Layering", _defaultProfile);
        AddGlobalHotkey("Layering: Move Down One Level", null, "Layering", _defaultProfile);

        AddGlobalHotkey("Lighting: Light On", null, "Lighting", _defaultProfile);
        AddGlobalHotkey("Lighting: Light Off", null, "Lighting", _defaultProfile);
        // The only lighting function with a default binding; the rest of the lighting functions
        // start empty.
        AddGlobalHotkey("Lighting: Light Toggle", new Hotkey(108, true, false, false, false, false), "Lighting", _defaultProfile); // ctrl + l

        AddGlobalHotkey("Lighting: Radius", null, "Lighting", _defaultProfile);

        AddGlobalHotkey("Lighting: Colour", null, "Lighting", _defaultProfile);

        AddGlobalHotkey("Lighting: Show Through Fog", null, "Lighting", _defaultProfile);
        AddGlobalHotkey("Lighting: Don't Show Through Fog", null, "Lighting", _defaultProfile);
        AddGlobalHotkey("Lighting: Toggle Show Through Fog", null, "Lighting", _defaultProfile);

        AddGlobalHotkey("Lighting: Emit Light", null, "Lighting", _defaultProfile);
        AddGlobalHotkey("Lighting: Emit Darkness", null, "Lighting", _defaultProfile);

        AddGlobalHotkey("Blocking: Blocking Enabled", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Blocking Disbaled", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Toggle Blocking Enabled", null, "Blocking", _defaultProfile);

        AddGlobalHotkey("Blocking: Block Light On", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Block Light Off", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Toggle Block Light", null, "Blocking", _defaultProfile);

        AddGlobalHotkey("Blocking: Block Vision On", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Block Vision Off", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Toggle Block Vision", null, "Blocking", _defaultProfile);

        AddGlobalHotkey("Blocking: Block Sound On", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Block Sound Off", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Toggle Block Sound", null, "Blocking", _defaultProfile);

        AddGlobalHotkey("Blocking: Block One Way On", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Block One Way Off", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Toggle One Way Blocking", null, "Blocking", _defaultProfile);

        AddGlobalHotkey("Blocking: Swap One Way Blocking Direction", null, "Blocking", _defaultProfile);

        AddGlobalHotkey("Blocking: Drop Shadow On", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Drop Shadow Off", null, "Blocking", _defaultProfile);
        AddGlobalHotkey("Blocking: Toggle Drop Shadow", null, "Blocking", _defaultProfile);

        AddGlobalHotkey("Manipulation: Hue", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Hue +1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Hue -1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Hue +10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Hue -10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Brightness", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Brightness +1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Brightness -1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Brightness +10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Brightness -10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Saturation", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Saturation +1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Saturation -1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Saturation +10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Saturation -10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Tint", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Opacity", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Opacity +1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Opacity -1", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Opacity +10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Opacity -10", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Reset", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: FlipH", null, "Image Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: FlipV", null, "Image Manipulation", _defaultProfile);

        AddGlobalHotkey("Chroma Key: Enable", null, "Chroma Key", _defaultProfile);
        AddGlobalHotkey("Chroma Key: Disable", null, "Chroma Key", _defaultProfile);
        AddGlobalHotkey("Chroma Key: Set Colour", null, "Chroma Key", _defaultProfile);
        AddGlobalHotkey("Chroma Key: Set Tolerance", null, "Chroma Key", _defaultProfile);

        AddGlobalHotkey("Manipulation: Line Width", null, "Line Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Edit Line Points", null, "Line Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Line Start Taper", null, "Line Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Line End Taper", null, "Line Manipulation", _defaultProfile);
        AddGlobalHotkey("Manipulation: Reverse Line", null, "Line Manipulation", _defaultProfile);
        AddGlobalHotkey("Add Line Point At Cursor", null, "Line Manipulation", _defaultProfile);

        AddGlobalHotkey("Animation: Play", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Stop", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Toggle", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Framerate", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Loop Off", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Loop On", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Set Direct Frame", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Next Frame", null, "Animation", _defaultProfile);
        AddGlobalHotkey("Animation: Prev Frame", null, "Animation", _defaultProfile);

        AddGlobalHotkey("Video: Play", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Stop", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Restart", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Toggle Loop", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Loop On", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Loop Off", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Sound On", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Sound Off", null, "Video", _defaultProfile);
        AddGlobalHotkey("Video: Set Volume", null, "Video", _defaultProfile);

        AddGlobalHotkey("Fog of War On", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog of War Off", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Toggle Fog of War", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Reset fog", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Clear all fog", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog mode: Brush Only", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog mode: Brush + Vision", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog mode: Vision Only", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog brush type: Hide", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog brush type: Reveal", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog brush shape: Circle", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog brush shape: Square", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog brush shape: Box Drag", null, "Fog of War", _defaultProfile);
        AddGlobalHotkey("Fog brush shape: Polygon", null, "Fog of War", _defaultProfile);

        AddGlobalHotkey("Toggle Locked", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock selected", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock selected", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock all objects", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock all objects", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock all tiles", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock all tiles", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock all lines", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock all lines", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock all animations", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock all animations", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock all terrain layer", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock all terrain layer", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock all object layer", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock all object layer", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Lock all content", null, "Locking", _defaultProfile);
        AddGlobalHotkey("Unlock all content", null, "Locking", _defaultProfile);


        // Player Screen Controls
        AddGlobalHotkey("Set player view to DM view (position only)", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Set player view to DM view (position + scale)", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Move player view up one square", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Move player view down one square", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Move player view left one square", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Move player view right one square", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Zoom in player view", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Zoom out player view", null, "Map Projection", _defaultProfile);

        AddGlobalHotkey("Show player view window", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Hide player view window", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Toggle player view window", null, "Map Projection", _defaultProfile);

        AddGlobalHotkey("Link player view to GM", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Unlink player view to GM", null, "Map Projection", _defaultProfile);

        AddGlobalHotkey("Reset player view to one inch size", null, "Map Projection", _defaultProfile);

        AddGlobalHotkey("Hide Player Screen", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Unhide Player Screen", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Toggle Hide Player Screen", null, "Map Projection", _defaultProfile);

        AddGlobalHotkey("Freeze Player Screen", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Unfreeze Player Screen", null, "Map Projection", _defaultProfile);
        AddGlobalHotkey("Toggle Freeze Player Screen", null, "Player screen overlay", _defaultProfile);

        AddGlobalHotkey("Enable Player Map Overlay", null, "Player screen overlay", _defaultProfile);
        AddGlobalHotkey("Disable Player Map Overlay", null, "Player screen overlay", _defaultProfile);
        AddGlobalHotkey("Fade in Player Map Overlay", null, "Player screen overlay", _defaultProfile);
        AddGlobalHotkey("Fade out Player Map Overlay", null, "Player screen overlay", _defaultProfile);

        // Player Screen Filters
        AddGlobalHotkey("Player Map Filter: None", null, "Player screen filters", _defaultProfile);
        AddGlobalHotkey("Player Map Filter: Greyscale", null, "Player screen filters", _defaultProfile);
        AddGlobalHotkey("Player Map Filter: Sepia", null, "Player screen filters", _defaultProfile);
        AddGlobalHotkey("Player Map Filter: Underwater", null, "Player screen filters", _defaultProfile);
        AddGlobalHotkey("Player Map Filter: Night Vision", null, "Player screen filters", _defaultProfile);

        // Player Background Replacement
        AddGlobalHotkey("Set Background Texture: None", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Desert", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Dirt", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Dungeon1", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Dungeon2", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Grass1", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Grass2", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Grass3", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Lava", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Sand", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Sky", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Snow", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Water1", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Water2", null, "Map Background Texture", _defaultProfile);
        AddGlobalHotkey("Set Background Texture: Stone", null, "Map Background Texture", _defaultProfile);

        // Show Player
        AddGlobalHotkey("Show selected to players", null, "Show to players", _defaultProfile);

        // Time: Changes
        AddGlobalHotkey("Advance one hour", null, "Time", _defaultProfile);
        AddGlobalHotkey("Go back one hour", null, "Time", _defaultProfile);
        AddGlobalHotkey("Set time: Morning", null, "Time", _defaultProfile);
        AddGlobalHotkey("Set time: Noon", null, "Time", _defaultProfile);
        AddGlobalHotkey("Set time: Evening", null, "Time", _defaultProfile);
        AddGlobalHotkey("Set time: Midnight", null, "Time", _defaultProfile);

        // Time: Colours, Particles and Sounds
        AddGlobalHotkey("Time Cycling: Activate", null, "Time", _defaultProfile);
        AddGlobalHotkey("Time Cycling: Deactivate", null, "Time", _defaultProfile);
        AddGlobalHotkey("Time Cycling: Toggle", null, "Time", _defaultProfile);

        // Ping
        AddGlobalHotkey("Ping", null, "Ping", _defaultProfile);
        AddGlobalHotkey("Alert Ping", null, "Ping", _defaultProfile);
        AddGlobalHotkey("Question Ping", null, "Ping", _defaultProfile);
        AddGlobalHotkey("Ping at cursor", null, "Ping", _defaultProfile);
        AddGlobalHotkey("Alert Ping at cursor", null, "Ping", _defaultProfile);
        AddGlobalHotkey("Question Ping at cursor", null, "Ping", _defaultProfile);

        // Touch Controls for Touch Player Screen and on PC
        AddGlobalHotkey("Move up one square", new Hotkey(273, false, false, false, false, false), "Movement", _defaultProfile); // key up
        AddGlobalHotkey("Move down one square", new Hotkey(274, false, false, false, false, false), "Movement", _defaultProfile); // key down
        AddGlobalHotkey("Move left one square", new Hotkey(276, false, false, false, false, false), "Movement", _defaultProfile); // key left
        AddGlobalHotkey("Move right one square", new Hotkey(275, false, false, false, false, false), "Movement", _defaultProfile); // key right

        AddGlobalHotkey("Move up left one square", null, "Movement", _defaultProfile);
        AddGlobalHotkey("Move down left one square", null, "Movement", _defaultProfile);
        AddGlobalHotkey("Move up right one square", null, "Movement", _defaultProfile);
        AddGlobalHotkey("Move down right one square", null, "Movement", _defaultProfile);

        // Shift with the same key codes as the four moves above gives a second, distinct set of
        // bindings.
        AddGlobalHotkey("Move up X squares", new Hotkey(273, false, true, false, false, false), "Movement", _defaultProfile); // shift + key up
        AddGlobalHotkey("Move down X squares", new Hotkey(274, false, true, false, false, false), "Movement", _defaultProfile); // shift + key down
        AddGlobalHotkey("Move left X squares", new Hotkey(276, false, true, false, false, false), "Movement", _defaultProfile); // shift + key left
        AddGlobalHotkey("Move right X squares", new Hotkey(275, false, true, false, false, false), "Movement", _defaultProfile); // shift + key right

        // Holdable with no modifiers, and also named in IsHoldableHotkey.
        AddGlobalHotkey("Hold for movement", new Hotkey(32, false, false, false, true, false), "Movement", _defaultProfile); // holdable: space

        AddGlobalHotkey("Toggle X Movement Only", null, "Movement", _defaultProfile);
        AddGlobalHotkey("Toggle Y Movement Only", null, "Movement", _defaultProfile);

        // Touch Controls for Touch Player Screen and on PC
        AddGlobalHotkey("Rotate 45 CW", new Hotkey(275, true, false, false, false, false), "Rotation", _defaultProfile); // left ctrl + right arrow
        AddGlobalHotkey("Rotate 45 CCW", new Hotkey(276, true, false, false, false, false), "Rotation", _defaultProfile); // left ctrl + left arrow

        AddGlobalHotkey("Rotate Pivot 45 CW", null, "Rotation", _defaultProfile);
        AddGlobalHotkey("Rotate Pivot 45 CCW", null, "Rotation", _defaultProfile);

        AddGlobalHotkey("Toggle Touch Client Input", null, "Touch Client", _defaultProfile);
        AddGlobalHotkey("Enable Touch Client Input", null, "Touch Client", _defaultProfile);
        AddGlobalHotkey("Disable Touch Client Input", null, "Touch Client", _defaultProfile);

        // Measure Tool
        AddGlobalHotkey("Straight Line Measurement", null, "Measurement", _defaultProfile);
        AddGlobalHotkey("Arc 45 Measurement", null, "Measurement", _defaultProfile);
        AddGlobalHotkey("Arc 60 Measurement", null, "Measurement", _defaultProfile);
        AddGlobalHotkey("Arc 90 Measurement", null, "Measurement", _defaultProfile);
        AddGlobalHotkey("Arc 180 Measurement", null, "Measurement", _defaultProfile);
        AddGlobalHotkey("Circle Measurement", null, "Measurement", _defaultProfile);
        AddGlobalHotkey("Clear Persistent Measurements", null, "Measurement", _defaultProfile);

        // Content Explorer/Manager
        AddGlobalHotkey("Back one folder", new Hotkey(276, true, false, false, false, false), "Content Library", _defaultProfile);
        AddGlobalHotkey("Forward one folder", new Hotkey(275, true, false, false, false, false), "Content Library", _defaultProfile);
        AddGlobalHotkey("Up one folder", new Hotkey(273, true, false, false, false, false), "Content Library", _defaultProfile);
        AddGlobalHotkey("Return to Home folder", null, "Content Library", _defaultProfile);

        // Saved after all registrations, so the file holds every global function, including the
        // unbound ones that GlobalHotkeyCheck copies into other profiles.
        FilesManager.SaveFile(_defaultProfile, FilePathLocation.miscPath + "Default.rwhk");
    }

    /// <summary>
    /// Adds the name to its category list, creating the list on first use, then to the profile. The
    /// name must be in _globalCategories before p.AssignHotkey runs, so IsGlobalFunction sees it
    /// and the function is not filed as Custom. A repeated name would appear twice in the category
    /// but keep a single dictionary entry in the profile.
    /// </summary>
    static void AddGlobalHotkey(string function, Hotkey hkey, string category, HotkeyProfile p)
    {
        if (!_globalCategories.ContainsKey(category))
            _globalCategories.Add(category, new List<string>());

        _globalCategories[category].Add(function);

        p.AssignHotkey(function, hkey);
    }

    #endregion

    #region profiles

    /// <summary>
    /// The live selected profile object, the same instance that SaveSelectedProfile writes.
    /// </summary>
    public static HotkeyProfile Profile
    {
        get { return _selectedProfile; }
    }
    /// <summary>
    /// Reads every .rwhk file in the misc folder from disk on each access, Default.rwhk included,
    /// so each call returns new objects separate from Profile. An entry is null where a file does
    /// not load as a HotkeyProfile.
    /// </summary>
    public static List<HotkeyProfile> AllProfiles
    {
        get
        {
            List<HotkeyProfile> _p = new List<HotkeyProfile>();
            foreach (string filepath in FilesManager.FilesinDirectory(FilePathLocation.miscPath, "*.rwhk"))
            {
                _p.Add(FilesManager.LoadFile(filepath) as HotkeyProfile);
            }
            return _p;
        }
    }

    // Select another profile
    public static void ChangeProfile(HotkeyProfile profile, bool triggerProfileListChange = false)
    {
        // A null profile, such as one from a failed load, selects the Default profile instead;
        // SetDefaultProfile calls back into this method with the loaded default.
        if (profile == null)
        {
            SetDefaultProfile();
            return;
        }
        
        _selectedProfile = profile;
        // Fills in any global functions the profile lacks, from Default.rwhk, before listeners
        // read the profile.
        _selectedProfile.GlobalHotkeyCheck();
        if (OnProfileChanged != null)
            OnProfileChanged();

        // OnProfileAdded is raised here only when the caller passes true.
        if (triggerProfileListChange && OnProfileAdded != null)
            OnProfileAdded();

        // Stores the path the next Initialize will load. It is built from the sanitized profile
        // name, which matches the path SaveSelectedProfile uses for the same name.
        ConfigFileManager.SetConfigVariable("HotkeyProfile", FilePathLocation.miscPath + Utilities.AllowableFilenameString(profile.Name) + ".rwhk");
    }

    /// <summary>
    /// Reloads Default.rwhk from disk and selects it through ChangeProfile. It then repeats the
    /// global check and the config write with the fixed Default path, and raises OnProfileAdded so
    /// profile lists refresh.
    /// </summary>
    public static void SetDefaultProfile()
    {
        ChangeProfile(FilesManager.LoadFile(FilePathLocation.miscPath + "Default.rwhk") as HotkeyProfile);
        _selectedProfile.GlobalHotkeyCheck();
        ConfigFileManager.SetConfigVariable("HotkeyProfile", FilePathLocation.miscPath + "Default.rwhk");
        
        if(OnProfileAdded != null)
        {
            OnProfileAdded();
        }
    }

    // Create a new profile
    public static void CreateProfile(string name)
    {
        // Copies the selected profile's bindings and custom categories under the new name before
        // the name is checked, so a profile must already be selected; the copy is dropped if the
        // check fails.
        HotkeyProfile _newProfile = new HotkeyProfile(name, _selectedProfile);

        // The test uses the sanitized file name, so two names that sanitize to the same string
        // count as the same profile.
        if (FilesManager.FileExists(FilePathLocation.miscPath + Utilities.AllowableFilenameString(name) + ".rwhk"))
        {
            // The selected profile stays as it was.
            PromptManager.AlertPrompt("A hotkey profile with this name already exists!");
            return;
        }

        // The new profile is selected before saving because SaveSelectedProfile writes whichever
        // profile is selected.
        ChangeProfile(_newProfile);
        SaveSelectedProfile();
        
        if (OnProfileAdded != null)
            OnProfileAdded();
    }
    #endregion

    /// <summary>
    /// Sets the flag read by AllHotkeys and AssignedHotkeys; no profile is changed.
    /// </summary>
    public static void PauseInput(bool pause)
    {
        _pauseInput = pause;
    }

    /// <summary>
    /// Handles context-menu commands for items that carry a FilePath or Content, and ignores any
    /// other command. Assign Hotkey passes the file path to the prompt when there is one; otherwise
    /// it passes the content cast to string, which is null when Content is not a string.
    /// </summary>
    static void RightClickTest(RightClickProperty rc)
    {
        if(rc.Command == "Assign Hotkey")
        {
            if (!string.IsNullOrEmpty(rc.Data.FilePath))
                PromptManager.HotkeyPrompt(rc.Data.FilePath);
            else
                PromptManager.HotkeyPrompt(rc.Data.Content as string);
        }

        // Copies a link string made of the "QuavobexMT:" prefix followed by the file path, or by
        // the content when there is no path.
        if(rc.Command == "Get URI")
        {
            if (!string.IsNullOrEmpty(rc.Data.FilePath))
            {
                GUIUtility.systemCopyBuffer = "QuavobexMT:" + rc.Data.FilePath;
                PromptManager.TempPrompt("URI string copied!", 0.75f);
            }
            else
            {
                GUIUtility.systemCopyBuffer = "QuavobexMT:" + (rc.Data.Content as string);
                PromptManager.TempPrompt("URI string copied!", 0.75f);
            }
                
        }
    }

    /// <summary>
    /// Writes the selected profile to the misc folder under its sanitized name with the .rwhk
    /// extension, the same path ChangeProfile stores in the config.
    /// </summary>
    static void SaveSelectedProfile()
    {
        FilesManager.SaveFile(_selectedProfile, FilePathLocation.miscPath + Utilities.AllowableFilenameString(_selectedProfile.Name) + ".rwhk");
    }

    #region hotkeys
    /// <summary>
    /// Binds a combination to a function in the selected profile, or does nothing when no profile
    /// is selected. The Default profile is first swapped for a numbered copy, so edits never reach
    /// Default.rwhk. The caller's holdable and text-field flags are replaced by the fixed name
    /// lists below. With overrideHotkey, the combination is first removed from every function
    /// holding an equal Hotkey, so it ends up on this function alone. For example, assigning ctrl
    /// with key 276 to a new function strips it from both Rotate 45 CCW and Back one folder.
    /// </summary>
    public static void AssignHotkey(string function, Hotkey hotkey, bool overrideHotkey)
    {
        if (_selectedProfile == null)
            return;

        // May replace _selectedProfile with a new copy, which is why the lines below go through
        // _selectedProfile and Profile rather than through a reference taken earlier.
        DefaultProfileTest();

        // Both flags are set before the override search and the assignment, though neither Hotkey
        // equality nor its hash uses them.
        hotkey.SetHoldable(IsHoldableHotkey(function));
        hotkey.SetWorksInTextField(IsTextFieldHotkey(function));

        if (overrideHotkey)
        {
            // FunctionForHotkey builds a new list, so RemoveHotkey may drop dictionary entries
            // while this loop runs. If the target function already holds the combination, the
            // combination is removed here and added back below.
            foreach (string test in FunctionForHotkey(hotkey))
                Profile.RemoveHotkey(test, hotkey);
        }

        // The profile method also raises OnHotkeyChanged for the function.
        _selectedProfile.AssignHotkey(function, hotkey);
        // Saved at once, so every edit is persisted with no separate save step.
        SaveSelectedProfile();

        if (OnHotkeyChanged != null)
            OnHotkeyChanged.Invoke(function);
    }

    /// <summary>
    /// Names of functions whose bindings are flagged holdable when reassigned; any other name gets
    /// false. The default profile sets the same flag itself for the camera, placement and movement
    /// bindings it creates.
    /// </summary>
    static bool IsHoldableHotkey(string hotkey)
    {
        return hotkey == "Zoom In" ||
            hotkey == "Zoom Out" ||
            hotkey == "Map Scroll Up" ||
            hotkey == "Map Scroll Down" ||
            hotkey == "Map Scroll Left" ||
            hotkey == "Map Scroll Right" ||
            hotkey == "Rotate Map Clockwise" ||
            hotkey == "Rotate Map CounterClockwise" ||
            hotkey == "Rotate placement" ||
            hotkey == "Scale placement" ||
            hotkey == "Hold for movement" ||
            hotkey == "Rotate placement CW" ||
            hotkey == "Rotate placement CCW" ||
            hotkey == "Scale placement up" ||
            hotkey == "Scale placement down";
    }

    /// <summary>
    /// Names whose bindings are flagged to work in a text field when reassigned. A Hotkey with an
    /// app ID reports WorksInTextField as true whatever this returns.
    /// </summary>
    static bool IsTextFieldHotkey(string hotkey)
    {
        return hotkey == "Copy" ||
            hotkey == "Cut" ||
            hotkey == "Paste" ||
            hotkey == "Save" ||
            hotkey == "Save All" ||
            hotkey == "Bold" ||
            hotkey == "Italic" ||
            hotkey == "Underline";
    }

    /// <summary>
    /// Handles an OSC message whose string is the old app ID and the new one separated by '|'; when
    /// ToString yields no string, nothing happens. For example, pad1|pad2 changes every binding
    /// with app ID pad1 to pad2, raises OnHotkeyChanged for each affected function, and saves the
    /// selected profile.
    /// </summary>
    public static void ReassignHotkeyFromApp(OSCMessage message)
    {
        string str;
        if (message.ToString(out str))
        {
            Debug.Log("Message received! " + str);
            string[] splits = str.Split('|');
            Debug.Log("Message length: " + splits.Length);
            // Exactly two parts are needed, so a string without '|' or with more than one leaves
            // everything unchanged; an app ID therefore cannot contain '|'.
            if (splits.Length != 2)
                return;

            string id = splits[0];
            string app = splits[1];


            // Finds every function bound to the app input with this ID. The hotkeys of those
            // functions that carry this ID then have it replaced with the new one.
            foreach (string function in FunctionForHotkey(new Hotkey(id, false, false)))
            {
                // HotkeysForFunction returns the profile's own list, so OverrideAppID changes the
                // stored objects in place. Profiles made with the HotkeyProfile copy constructor
                // share these Hotkey instances, so in memory the change shows in such copies as
                // well.
                foreach (Hotkey h in HotkeysForFunction(function))
                    if (h.AppID == id)
                        h.OverrideAppID(app);

                if (OnHotkeyChanged != null)
                    OnHotkeyChanged(function);
            }
            
            // This path does not call DefaultProfileTest, so it saves whichever profile is
            // selected, Default included.
            SaveSelectedProfile();
        }
    }

    /// <summary>
    /// If the selected profile is named Default, replaces it with a copy named ProfileN, where N is
    /// the lowest number from 1 up with no ProfileN.rwhk file in the misc folder, then selects and
    /// saves that copy. For example, with Profile1.rwhk and Profile2.rwhk present, the copy is
    /// Profile3. The test is on the name alone, and any other name leaves everything as it is.
    /// </summary>
    public static void DefaultProfileTest()
    {
        if (_selectedProfile.Name == "Default")
        {
            int index = 1;
            string pname = "Profile" + index;
            while (FilesManager.FileExists(FilePathLocation.miscPath + pname + ".rwhk"))
            {
                index++;
                pname = "Profile" + index;
            }

            // ChangeProfile also stores the new file path in the config, so the next start loads
            // the copy rather than Default.
            ChangeProfile(new HotkeyProfile(pname, _selectedProfile));
            SaveSelectedProfile();
            PromptManager.TempPrompt("Created new hotkey profile\n" + pname);

            if (OnProfileAdded != null)
                OnProfileAdded();
        }
    }

    /// <summary>
    /// Clear Hotkey Binding
    /// </summary>
    public static void ClearHotkey(string function)
    {
        // Clears all bindings of a function, copying Default first. A global function stays listed
        // with an empty binding list and OnHotkeyChanged is raised; a custom function is removed
        // from the profile and OnHotkeyRemoved is raised instead.
        if (_selectedProfile == null)
            return;

        DefaultProfileTest();

        // Returns true only for functions listed under a custom category, which this call removes
        // entirely.
        bool _removed = _selectedProfile.ClearHotkey(function);
        SaveSelectedProfile();

        if (_removed)
        {
            if (OnHotkeyRemoved != null)
                OnHotkeyRemoved(function);
        }
        else
        {
            if (OnHotkeyChanged != null)
                OnHotkeyChanged.Invoke(function);
        }
    }

    /// <summary>
    /// Raises OnHotkeyRemoved for a name without changing any profile.
    /// </summary>
    public static void TriggerHotkeyRemoved(string function)
    {
        if (OnHotkeyRemoved != null)
            OnHotkeyRemoved(function);
    }

    /// <summary>
    /// Reads the name straight from _selectedProfile, so it relies on Initialize having selected a
    /// profile.
    /// </summary>
    public static string SelectedProfile
    {
        get { return _selectedProfile.Name; }
    }

    /// <summary>
    /// Every function name in the selected profile, bound or not, in a freshly built list; it is
    /// empty when no profile is selected or while input is paused.
    /// </summary>
    public static List<string> AllHotkeys
    {
        get
        {
            if (_selectedProfile == null)
                return new List<string>();

            if (_pauseInput)
                return new List<string>();

            return _selectedProfile.HotkeysWithNull;
        }
    }

    /// <summary>
    /// Only the names that have at least one binding, under the same empty-list rules as
    /// AllHotkeys. Callers get a new list, so changing it does not affect the profile.
    /// </summary>
    public static List<string> AssignedHotkeys
    {
        get
        {
            if (_selectedProfile == null)
                return new List<string>();

            if (_pauseInput)
                return new List<string>();

            return _selectedProfile.Hotkeys;
        }
    }

    /// <summary>
    /// Returns the live table rather than a copy, so changes by callers alter which functions count
    /// as global.
    /// </summary>
    public static Dictionary<string, List<string>> GlobalHotkeys
    {
        get { return _globalCategories; }
    }

    /// <summary>
    /// Adds an empty Custom category to the selected profile if it has none, then returns the
    /// profile's own dictionary, so changes by callers go straight into the profile and are written
    /// on its next save.
    /// </summary>
    public static Dictionary<string, List<string>> CustomHotkeys
    {
        get
        {
            if (_selectedProfile == null)
                return new Dictionary<string, List<string>>();

            if (!_selectedProfile.CustomHotkeys.ContainsKey("Custom"))
                _selectedProfile.CustomHotkeys.Add("Custom", new List<string>());

            return _selectedProfile.CustomHotkeys;
        }
    }

    /// <summary>
    /// True when the name appears in any global category, which is to say it was registered by
    /// CreateDefaultProfile; it gives the same answer as IsGlobalFunction.
    /// </summary>
    public static bool IsProtected(string function)
    {
        foreach (string cat in _globalCategories.Keys)
        {
            foreach (string v in _globalCategories[cat])
            {
                if (v == function)
                    return true;
            }
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Returns the profile's live list when the function exists, so callers that add or remove
    /// items change the stored bindings. An unknown function, or no selected profile, gives a new
    /// empty list.
    /// </summary>
    public static List<Hotkey> HotkeysForFunction(string function)
    {
        if (_selectedProfile == null)
            return new List<Hotkey>();

        return _selectedProfile.HotkeysForFunction(function);
    }

    /// <summary>
    /// Names of all functions holding a Hotkey equal to the given one; returns null, not an empty
    /// list, when no profile is selected.
    /// </summary>
    public static List<string> FunctionForHotkey(Hotkey hotkey)
    {
        if (_selectedProfile == null)
            return null;

        return _selectedProfile.FunctionForHotkey(hotkey);
    }

    /// <summary>
    /// HotkeyProfile.AssignHotkey uses this to decide whether a name goes into the Custom category.
    /// </summary>
    public static bool IsGlobalFunction(string function)
    {
        foreach (string cat in _globalCategories.Keys)
        {
            if (_globalCategories[cat].Contains(function))
                return true;
        }


        return false;
    }

    #region classes
    /// <summary>
    /// One binding: either a key code with ctrl, shift and alt flags, or an app input ID. Equality
    /// and hashing use the key, the three modifiers and the app ID but not the holdable and
    /// text-field flags, so List.Contains and Remove treat bindings that differ only in those flags
    /// as the same. Being Serializable, its private fields form the stored shape of the profile
    /// data.
    /// </summary>
    [Serializable]
    public class Hotkey
    {
        /// <summary>
        /// Stored as an int and cast to Unity's KeyCode by Key; stays 0 for app ID hotkeys.
        /// </summary>
        int _key;
        /// <summary>
        /// Null for keyboard hotkeys. When set, ToString shows the app form and WorksInTextField
        /// reports true.
        /// </summary>
        string _appID;

        bool _ctrl;
        bool _alt;
        bool _shift;

        bool _holdable;
        bool _worksInTextField;

        /// <summary>
        /// Parameter order matters: shift comes before alt.
        /// </summary>
        public Hotkey(int key, bool ctrl, bool shift, bool alt, bool holdable, bool worksInTextField)
        {
            _key = key;
            _ctrl = ctrl;
            _shift = shift;
            _alt = alt;
            _holdable = holdable;
            _worksInTextField = worksInTextField;
        }

        // constructor for app id hotkeys
        public Hotkey(string appID, bool holdable, bool worksInTextField)
        {
            // Modifiers stay false and the key stays 0, so two app hotkeys are equal exactly when
            // their IDs match.
            _appID = appID;
            _holdable = holdable;
            _worksInTextField = worksInTextField;
        }

        public KeyCode Key
        {
            get { return (KeyCode)_key; }
        }

        public string AppID
        {
            get { return _appID; }
        }

        /// <summary>
        /// Changes the ID in place, so every list holding this instance sees the new ID. The hash
        /// includes the ID, so a hash-based collection holding the instance would need it added
        /// again.
        /// </summary>
        public void OverrideAppID(string newID)
        {
            _appID = newID;
        }

        public bool Ctrl
        {
            get { return _ctrl; }
            private set { }
        }

        public bool Alt
        {
            get { return _alt; }
            private set { }
        }

        public bool Shift
        {
            get { return _shift; }
            private set { }
        }

        public bool Holdable
        {
            get { return _holdable; }
            private set { }
        }

        /// <summary>
        /// Called by HotkeyManager.AssignHotkey with the result of its holdable name list.
        /// </summary>
        public void SetHoldable(bool val)
        {
            _holdable = val;
        }

        public bool WorksInTextField
        {
            // An app ID binding counts as working in text fields whatever the stored flag holds.
            get { return _worksInTextField || !String.IsNullOrEmpty(_appID); }
            private set { }
        }

        public void SetWorksInTextField(bool val)
        {
            _worksInTextField = val;
        }

        /// <summary>
        /// Casts to object so the null checks do not call this operator again. Two nulls are equal
        /// and one null is not; otherwise key, ctrl, shift, alt and app ID must all match.
        /// </summary>
        public static bool operator ==(Hotkey h1, Hotkey h2)
        {
            if ((object)h1 == null && (object)h2 == null) // if both null
                return true;

            if ((object)h1 == null || (object)h2 == null) // if one is null 
                return false;

            return h1._key == h2._key && h1._ctrl == h2._ctrl && h1._shift == h2._shift && h1._alt == h2._alt && h1._appID == h2._appID;
        }
        public static bool operator !=(Hotkey h1, Hotkey h2)
        {
            return !(h1 == h2);
        }

        /// <summary>
        /// Delegates to ==, so list Contains and Remove compare the same fields; an object of
        /// another type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType() != GetType())
                return false;

            return this == (Hotkey)obj;
        }

        /// <summary>
        /// Built from the same fields as ==, so equal hotkeys give equal hashes. For example, key
        /// 99 with only ctrl set and no app ID hashes the string KEY99TrueFalseFalse.
        /// </summary>
        public override int GetHashCode()
        {
            return ("KEY" + _key + _ctrl + _alt + _shift + _appID).GetHashCode();
        }

        /// <summary>
        /// Produces the text shown for a binding. An app binding reads App: followed by the ID. A
        /// keyboard binding lists the set modifiers in the fixed order Ctrl, Shift, Alt, then the
        /// key name, so ctrl with shift gives Ctrl + Shift + followed by the key name.
        /// </summary>
        public override string ToString()
        {
            // Assigned to app input
            if (!String.IsNullOrEmpty(_appID))
            {
                return "App: " + _appID;
            }
            else // assigned to keyboard input
            {
                string _h = "";
                if (_ctrl)
                    _h += "Ctrl + ";

                if (_shift)
                    _h += "Shift + ";

                if (_alt)
                    _h += "Alt + ";

                // Key casts the stored int to KeyCode, and an enum value with no named member
                // prints as its number.
                _h += Key.ToString();

                return _h;
            }
        }
    }

    /// <summary>
    /// A named set of bindings. Each function name maps to a list of Hotkeys, and AssignHotkey also
    /// files names outside the global table under a Custom category. FilesManager saves and loads
    /// it as a .rwhk file.
    /// </summary>
    [Serializable]
    public class HotkeyProfile
    {
        string _name;
        /// <summary>
        /// Read only by UpdateHotkeys, which turns each entry into a one-item list in _hotkeysNew
        /// when loaded data has no _hotkeysNew; nothing else in this class sets it.
        /// </summary>
        Dictionary<string, Hotkey> _hotkeys;
        /// <summary>
        /// Maps a category to function names, for functions that are not global. ClearHotkey and
        /// RemoveHotkey check membership here to decide whether a function is dropped entirely or
        /// kept with no bindings.
        /// </summary>
        Dictionary<string, List<string>> _extraCategories;
        /// <summary>
        /// Maps a function name to its bindings. A key present with an empty list means the
        /// function exists but is unbound, and Hotkeys and HotkeysWithNull differ only on such
        /// entries.
        /// </summary>
        Dictionary<string, List<Hotkey>> _hotkeysNew;

        public HotkeyProfile(string name)
        {
            _name = name;
            // _hotkeys stays null in profiles built here.
            _hotkeysNew = new Dictionary<string, List<Hotkey>>();
            _extraCategories = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Copies the other profile's dictionaries and lists into new containers, but the Hotkey
        /// objects inside are the same instances, so changing a Hotkey in place, as OverrideAppID
        /// does, affects both profiles in memory. _hotkeys is not copied.
        /// </summary>
        public HotkeyProfile(string name, HotkeyProfile other)
        {
            _name = name;

            _hotkeysNew = new Dictionary<string, List<Hotkey>>();
            foreach (string k in other._hotkeysNew.Keys)
            {
                _hotkeysNew.Add(k, new List<Hotkey>());
                foreach (Hotkey h in other._hotkeysNew[k])
                    _hotkeysNew[k].Add(h);
            }

            _extraCategories = new Dictionary<string, List<string>>();
            foreach (string k in other._extraCategories.Keys)
            {
                _extraCategories.Add(k, new List<string>());
                foreach (string h in other._extraCategories[k])
                    _extraCategories[k].Add(h);
            }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Changes only the name; the file saved under the old name stays, and the config path
        /// changes only when ChangeProfile runs again.
        /// </summary>
        public void SetName(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Makes sure the profile has every global function, scanning until the first global name
        /// missing from _hotkeysNew; with none missing, nothing happens. Otherwise it loads
        /// Default.rwhk and, for each function there, adds any missing entry and gives each empty
        /// list the default bindings, so a cleared global function gets its default back too. For
        /// example, a profile lacking Ping and with Copy cleared ends with an empty Ping and the
        /// default Copy binding.
        /// </summary>
        public void GlobalHotkeyCheck()
        {
            bool test = false;

            // Reads the manager's static table directly, so HotkeyManager.Initialize must have
            // filled it.
            foreach(string category in HotkeyManager._globalCategories.Keys)
            {
                foreach (string assignment in HotkeyManager._globalCategories[category])
                {
                    if(!_hotkeysNew.ContainsKey(assignment))
                    {
                        test = true;
                        // This break leaves only the inner loop; the check after it leaves the
                        // outer one.
                        break;
                    }
                }

                if (test)
                    break;
            }

            if (test)
            {
                // Needs Default.rwhk to exist, which Initialize ensures by writing it before any
                // profile is selected.
                HotkeyProfile _defaultProfile = FilesManager.LoadFile(FilePathLocation.miscPath + "Default.rwhk") as HotkeyProfile;

                foreach (string assignment in _defaultProfile.HotkeysWithNull)
                {
                    if (!_hotkeysNew.ContainsKey(assignment))
                        _hotkeysNew.Add(assignment, new List<Hotkey>());

                    if (_hotkeysNew[assignment].Count == 0)
                        _hotkeysNew[assignment].AddRange(_defaultProfile.HotkeysForFunction(assignment));
                }

                _defaultProfile = null;
            }
        }

        /// <summary>
        /// Makes sure the function has an entry, then adds the binding unless an equal Hotkey is
        /// already there; a null hotkey only creates the entry. Names that are not global are added
        /// once to the Custom category, and the manager's OnHotkeyChanged is raised for the
        /// function afterwards.
        /// </summary>
        public void AssignHotkey(string function, Hotkey hotkey)
        {
            if (!_hotkeysNew.ContainsKey(function))
                _hotkeysNew.Add(function, new List<Hotkey>());

            // Contains uses Hotkey.Equals, so a binding that differs only in its holdable or
            // text-field flag counts as present and is not added.
            if (hotkey != null && !_hotkeysNew[function].Contains(hotkey))
                _hotkeysNew[function].Add(hotkey);

            if (!HotkeyManager.IsGlobalFunction(function))
            {
                string ex = "Custom";
                if (!_extraCategories.ContainsKey(ex))
                    _extraCategories.Add(ex, new List<string>());

                if(!_extraCategories[ex].Contains(function))
                    _extraCategories[ex].Add(function);
            }

            // These three are marked as working in text fields on every assignment, including
            // while the default profile is built.
            if(function == "Bold" || function == "Italic" || function == "Underline")
            {
                hotkey.SetWorksInTextField(true);
            }

            if (OnHotkeyChanged != null)
                OnHotkeyChanged(function);
        }

        /// <summary>
        /// Clear assigned hotkey. Will return true if function was removed
        /// </summary>
        public bool ClearHotkey(string function)
        {
            // Replacing the list first also creates the entry for an unknown name. A function
            // found in any extra category is removed from that category and from the dictionary,
            // and true is returned at once. Otherwise the emptied entry remains, and the selected
            // profile is saved before false is returned; that is this profile when called through
            // HotkeyManager.ClearHotkey.
            _hotkeysNew[function] = new List<Hotkey>();

            foreach (string category in _extraCategories.Keys)
            {
                if (_extraCategories[category].Contains(function))
                {
                    _extraCategories[category].Remove(function);
                    _hotkeysNew.Remove(function);
                    return true;
                }
            }

            SaveSelectedProfile();
            return false;
        }

        /// <summary>
        /// Removes one binding, matched by Hotkey equality, from the function's list, so the
        /// function must already have an entry. A custom function whose list becomes empty is
        /// dropped entirely and true is returned; otherwise false is returned. The selected profile
        /// is saved in both cases.
        /// </summary>
        public bool RemoveHotkey(string function, Hotkey h)
        {
            _hotkeysNew[function].Remove(h);

            foreach (string category in _extraCategories.Keys)
            {
                if (_extraCategories[category].Contains(function) && _hotkeysNew[function].Count == 0)
                {
                    _extraCategories[category].Remove(function);
                    _hotkeysNew.Remove(function);
                    SaveSelectedProfile();
                    return true;
                }
            }

            SaveSelectedProfile();
            return false;
        }

        /// <summary>
        /// Function names with at least one binding, in dictionary order, as a new list.
        /// </summary>
        public List<string> Hotkeys
        {
            get
            {
                List<string> hkeys = new List<string>();

                foreach (string fun in _hotkeysNew.Keys)
                {
                    if (_hotkeysNew[fun].Count != 0)
                        hkeys.Add(fun);
                }

                return hkeys;
            }
        }

        /// <summary>
        /// Every function name, bound or not, as a new list.
        /// </summary>
        public List<string> HotkeysWithNull
        {
            get
            {
                List<string> hkeys = new List<string>();

                foreach (string fun in _hotkeysNew.Keys)
                {
                    hkeys.Add(fun);
                }

                return hkeys;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy.
        /// </summary>
        public Dictionary<string, List<string>> CustomHotkeys
        {
            get
            {
               return _extraCategories;
            }
        }

        /// <summary>
        /// Returns the stored list itself, so callers can change bindings through it. A missing
        /// function gives a new empty list that is not stored.
        /// </summary>
        public List<Hotkey> HotkeysForFunction(string function)
        {
            if (_hotkeysNew.ContainsKey(function))
                return _hotkeysNew[function];

            return new List<Hotkey>();
        }

        /// <summary>
        /// Checks every function and collects those whose list contains an equal Hotkey. The result
        /// is a new list, empty if nothing matches.
        /// </summary>
        public List<string> FunctionForHotkey(Hotkey hotkey)
        {
            List<string> f = new List<string>();
            foreach (var k in _hotkeysNew.Keys)
            {
                if (_hotkeysNew[k].Contains(hotkey))
                    f.Add(k);
            }

            return f;
        }

        /// <summary>
        /// Writes a text listing of the profile's global functions, grouped by category, to
        /// Hotkeys- plus the sanitized name with .txt in the export folder, then opens it. Custom
        /// functions are not listed. A function appears only if the profile has an entry for it
        /// and, unless includeUnassigned is true, at least one binding. A heading comes before the
        /// first listed function of each category, so a category with nothing listed gets no
        /// heading.
        /// </summary>
        public void ExportAllHotkeys(bool includeUnassigned)
        {
            
            string _data = "Hotkey profile '" + _name + "'\n\n";
            string _category = "";

            foreach (string c in HotkeyManager._globalCategories.Keys)
            {
                foreach (string assignment in HotkeyManager._globalCategories[c])
                {
                    if (_hotkeysNew.ContainsKey(assignment) && (_hotkeysNew[assignment].Count > 0 || includeUnassigned))
                    {

                        if (_category != c)
                        {
                            _category = c;
                            // Headings are upper-cased and preceded by a blank line.
                            _data += "\n" + c.ToUpper() + "\n";
                        }

                        _data += assignment + ": ";

                        for (int i = 0; i < _hotkeysNew[assignment].Count; i++)
                        {
                            // Each binding is written through Hotkey.ToString and joined to the
                            // next with ' , '. For example, one key binding and one app binding
                            // give a line such as Copy: Ctrl + followed by the key name, then ,
                            // App: pad1.
                            _data += _hotkeysNew[assignment][i];

                            if (i != _hotkeysNew[assignment].Count - 1)
                                _data += " , ";
                        }

                        _data += "\n";
                    }
                }
            }
            

            // File.WriteAllText replaces any earlier export with the same name.
            File.WriteAllText(FilePathLocation.exportPath + "Hotkeys-" + Utilities.AllowableFilenameString(_name) + ".txt", _data);
            OpenInFileBrowser.Open(FilePathLocation.exportPath + "Hotkeys-" + Utilities.AllowableFilenameString(_name) + ".txt");
        }

        /// <summary>
        /// Deserialize new hotkeys
        /// </summary>
        [OnDeserialized()]
        public void UpdateHotkeys(StreamingContext context)
        {
            // Runs after a profile is deserialized. A deserialized Dictionary may not be filled in
            // yet when its owner's OnDeserialized callback runs, so OnDeserialization is called on
            // _hotkeys first to complete it before it is read below.
            if(_hotkeys != null)
                _hotkeys.OnDeserialization(this);

            // Runs only when the loaded data has no _hotkeysNew. Each _hotkeys entry then becomes
            // a list holding its Hotkey, or an empty list when the entry is null.
            if(_hotkeysNew == null)
            {
                _hotkeysNew = new Dictionary<string, List<Hotkey>>();

                foreach(string key in _hotkeys.Keys)
                {
                    _hotkeysNew.Add(key, new List<Hotkey>());
                    if (_hotkeys[key] != null)
                        _hotkeysNew[key].Add(_hotkeys[key]);
                }
            }
        }
    }
    #endregion
}
