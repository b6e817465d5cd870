/*
 * Holds Texture2D references set on the component for content-type icons, content-library icons,
 * map backgrounds and menu entries, and turns names into the matching texture. Awake publishes the
 * component through the static instance, which callers use to reach the fields and the three
 * lookups. GetContentIcon and GetContentLibraryContentIcon take the same case-insensitive content
 * type names and differ only for five audio-related types. GetT2Icon takes exact menu strings.
 * Each lookup returns a fallback texture when no name matches, and an unassigned field simply
 * comes back as null.
 */
using UnityEngine;

public class TextureReference : MonoBehaviour
{
    public static TextureReference instance;

    /// <summary>
    /// GetContentIcon returns this map-side ambience icon; the content library uses
    /// contentLibraryAmbiencePresetSprite instead.
    /// </summary>
    public Texture2D ambiencePresetSprite;

    public Texture2D barrierSprite;

    public Texture2D blurSprite;

    public Texture2D bookmarkSprite;

    public Texture2D fileSprite;

    public Texture2D genericLinkSprite;

    /// <summary>
    /// Returned for both the "hotkey profile" and "hotkey" type names.
    /// </summary>
    public Texture2D hotkeyProfileSprite;

    public Texture2D lightSourceSprite;

    public Texture2D mapSprite;

    public Texture2D mediaFileSprite;

    /// <summary>
    /// Both content lookups return this only for the type "missing asset"; unknown types get
    /// genericLinkSprite, not this.
    /// </summary>
    public Texture2D missingAssetSprite;

    /// <summary>
    /// musicPlaylistSprite, sfxPaletteSprite, sfxSprite and songSprite are what GetContentIcon
    /// returns for audio types; GetContentLibraryContentIcon swaps in the contentLibrary fields
    /// below.
    /// </summary>
    public Texture2D musicPlaylistSprite;

    public Texture2D noteSprite;

    public Texture2D screenProfileSprite;

    public Texture2D sfxPaletteSprite;

    /// <summary>
    /// GetContentIcon returns this for both the "sfx" and "sound effect" type names.
    /// </summary>
    public Texture2D sfxSprite;

    public Texture2D shadowSprite;

    public Texture2D songSprite;

    public Texture2D soundEffectSprite;

    public Texture2D textSprite;

    public Texture2D timeOfDaySprite;

    public Texture2D uiWindowSprite;

    /// <summary>
    /// Returned for both the "weblink" and "website" type names.
    /// </summary>
    public Texture2D webLinkSprite;
        
    public Texture2D folderSprite;

    public Texture2D playBtnSprite;
    
    public Texture2D stopBtnSprite;

    public Texture2D infoSprite;

    public Texture2D arkenbarDividerSprite;

    /// <summary>
    /// Only GetContentLibraryContentIcon returns these five, for the playlist, ambience preset, SFX
    /// palette, song and SFX types. Every other type gets the same texture from both lookups.
    /// </summary>
    public Texture2D contentLibraryPlaylistSprite;

    public Texture2D contentLibraryAmbiencePresetSprite;

    public Texture2D contentLibrarySFXPaletteSprite;

    public Texture2D contentLibrarySongSprite;

    public Texture2D contentLibrarySFXSprite;

    /// <summary>
    /// None of the three lookups below return these map background textures, so they are read
    /// straight from the fields.
    /// </summary>
    public Texture2D mapBGCloud;
    public Texture2D mapBGDeepSnow;
    public Texture2D mapBGDirt;
    public Texture2D mapBGDirt2;
    public Texture2D mapBGDirt3;
    public Texture2D mapBGDungeon;
    public Texture2D mapBGFire;
    public Texture2D mapBGFog;
    public Texture2D mapBGFoliageDecor;
    public Texture2D mapBGFoliageTile;
    public Texture2D mapBGGrass;
    public Texture2D mapBGGrassAndSnow;
    public Texture2D mapBGLava;
    public Texture2D mapBGPavement;
    public Texture2D mapBGRoad;
    public Texture2D mapBGSandBright;
    public Texture2D mapBGSandWavy;
    public Texture2D mapBGSnow;
    public Texture2D mapBGStars;
    public Texture2D mapBGWaterBright;
    public Texture2D mapBGWaterFoam;
    public Texture2D mapBGWater;

    // MENU TEXTURES

    public Texture2D t2MenuMapsNewMap; 
	/// <summary>
	/// GetT2Icon serves these menu textures, keyed by exact menu strings worded unlike the fields.
	/// For example, "Menu - Builder - Light" returns t2MenuMapBuilderLights and "Menu - Live Play -
	/// Player Screen" returns t2MenuLivePlayPlayerView.
	/// </summary>
	public Texture2D t2MenuMapsOpenMap;
	public Texture2D t2MenuMapsSaveMap;
	public Texture2D t2MenuMapsSaveMapAsNew;
	public Texture2D t2MenuMapsImportMap;
	public Texture2D t2MenuMapBuilderAssets;
	public Texture2D t2MenuMapBuilderText;
	public Texture2D t2MenuMapBuilderShadow;
	public Texture2D t2MenuMapBuilderColour;
	public Texture2D t2MenuMapBuilderLights;
	public Texture2D t2MenuMapBuilderBarriers;
	public Texture2D t2MenuMapBuilderBlur;
	public Texture2D t2MenuMapBuilderEyedropper;
	/// <summary>
	/// This is also GetT2Icon's default, so any unmatched menu string, misspelled ones included,
	/// shows this icon rather than null.
	/// </summary>
	public Texture2D t2MenuCustomiseColour;
	public Texture2D t2MenuCustomiseTile;
	public Texture2D t2MenuCustomiseBlur;
	public Texture2D t2MenuCustomiseAmbience;
	public Texture2D t2MenuCustomiseVideo;
	public Texture2D t2MenuCustomiseLine;
	public Texture2D t2MenuCustomiseGroup;
	public Texture2D t2MenuCustomiseText;
	public Texture2D t2MenuCustomiseContentLink;
	public Texture2D t2MenuCustomiseAnimation;
	public Texture2D t2MenuCustomiseLighting;
	public Texture2D t2MenuCustomiseBlocking;
	public Texture2D t2MenuCustomiseShadows;
	public Texture2D t2MenuCustomiseTransforms;
	/// <summary>
	/// Keyed by "Menu - Customize - Grid Scaling".
	/// </summary>
	public Texture2D t2MenuCustomiseGridScaler;
	public Texture2D t2MenuCustomiseEffects;
	public Texture2D t2MenuLayeringLayering;
	public Texture2D t2MenuLayeringLayerStack;
	public Texture2D t2MenuMapToolsTimeOfDay;
	public Texture2D t2MenuMapToolsGrid;
    public Texture2D t2MenuMapToolsMapBackground;
    public Texture2D t2MenuMapToolsMapRotation;
    public Texture2D t2MenuMapToolsBookmarks;
	public Texture2D t2MenuMapToolsLockedContent;
	public Texture2D t2MenuMapToolsMissingAssets;
	public Texture2D t2MenuMapToolsMapInfo;
    public Texture2D t2MenuMapToolsOptimise;
    public Texture2D t2MenuExportVTT;
    public Texture2D t2MenuExportImage;
    public Texture2D t2MenuExportVideo;
    public Texture2D t2MenuExportPDF;
    public Texture2D t2MenuExportUVTT;
	public Texture2D t2MenuLivePlayPlayerView;
	public Texture2D t2MenuLivePlayTokens;
	public Texture2D t2MenuLivePlayFogOfWar;
	public Texture2D t2MenuLivePlayMeasurement;
	public Texture2D t2MenuLivePlayPing;
	public Texture2D t2MenuLivePlayDice;
	public Texture2D t2MenuLivePlayTouch;
	public Texture2D t2MenuAudioPlaylist;
	public Texture2D t2MenuAudioAmbience;
	public Texture2D t2MenuAudioSFXPalettes;
	public Texture2D t2MenuNotesNotes;
	public Texture2D t2MenuContentManagementContentLibrary;
	public Texture2D t2MenuContentManagementContentExport;
	public Texture2D t2MenuContentManagementPacks;
	public Texture2D t2MenuContentManagementIndex;
	public Texture2D t2MenuSettingsAccessibility;
	public Texture2D t2MenuSettingsAudio;
	public Texture2D t2MenuSettingsDisplay;
	public Texture2D t2MenuSettingsQuality;
	public Texture2D t2MenuSettingsGrid;
	public Texture2D t2MenuSettingsHotkeys;
	public Texture2D t2MenuSettingsLayering;
	public Texture2D t2MenuSettingsLighting;
	public Texture2D t2MenuSettingsMap;
	public Texture2D t2MenuSettingsWidget;
	public Texture2D t2MenuSettingsAdmin;
	public Texture2D t2MenuSettingsAutosave;
	public Texture2D t2MenuSettingsDefaultIconColour;
	public Texture2D t2MenuSettingsNotes;
	public Texture2D t2MenuSettingsOverlay;
	public Texture2D t2MenuSettingsQuickAccess;
	public Texture2D t2MenuSettingsURI;

    // GET TEXTURES

    private void Awake()
    {
        // Each Awake overwrites the static reference, so with several components the last one to
        // wake is the one callers get. Reads before any Awake find null.
        instance = this;
    }

    /// <summary>
    /// Lower-cases the type before matching, so "Music Playlist" and "MUSIC PLAYLIST" hit the same
    /// case. Every label must stay lower-case to be reachable, and a null type throws at ToLower.
    /// </summary>
    public Texture2D GetContentLibraryContentIcon(string contentType)
    {
        switch (contentType.ToLower())
        {
            case "generic link":
                return genericLinkSprite;
            // Returns the library variant; GetContentIcon returns ambiencePresetSprite for the
            // same name.
            case "ambience preset":
                return contentLibraryAmbiencePresetSprite;
            case "barrier":
                return barrierSprite;
            case "blur":
                return blurSprite;
            case "bookmark":
                return bookmarkSprite;
            case "file":
                return fileSprite;
            case "hotkey profile":
            case "hotkey":
                return hotkeyProfileSprite;
            case "light source":
                return lightSourceSprite;
            case "map":
                return mapSprite;
            case "media file":
                return mediaFileSprite;
            case "missing asset":
                return missingAssetSprite;
            // Returns the library variant again, as do the sfx palette, sfx and song cases below.
            case "music playlist":
                return contentLibraryPlaylistSprite;
            case "note":
                return noteSprite;
            case "screen profile":
                return screenProfileSprite;
            case "sfx palette":
                return contentLibrarySFXPaletteSprite;
            case "sfx":
            case "sound effect":
                return contentLibrarySFXSprite;
            case "shadow":
                return shadowSprite;
            case "song":
                return contentLibrarySongSprite;
            case "text":
                return textSprite;
            case "time of day":
                return timeOfDaySprite;
            case "ui window":
                return uiWindowSprite;
            // Two type spellings share one icon here, as with hotkey and sfx above.
            case "weblink":
            case "website":
                return webLinkSprite;
            case "folder":
                return folderSprite;
        }

        // Unknown types such as "video" fall out of the switch to the generic link icon.
        return genericLinkSprite;
    }

    /// <summary>
    /// Matches the same lower-cased type names as GetContentLibraryContentIcon, but the five
    /// audio-related types return the map-side textures. For example, "Song" lowers to "song" and
    /// returns songSprite here but contentLibrarySongSprite there, so adding a type means adding a
    /// case in both switches to keep them matched.
    /// </summary>
    public Texture2D GetContentIcon(string contentType)
    {
        switch (contentType.ToLower())
        {
            case "generic link":
                return genericLinkSprite;
            case "ambience preset":
                return ambiencePresetSprite;
            case "barrier":
                return barrierSprite;
            case "blur":
                return blurSprite;
            case "bookmark":
                return bookmarkSprite;
            case "file":                 
                return fileSprite;
            case "hotkey profile":
            case "hotkey":
                return hotkeyProfileSprite;
            case "light source":
                return lightSourceSprite;
            case "map":
                return mapSprite;
            case "media file":
                return mediaFileSprite;
            case "missing asset":
                return missingAssetSprite;
            case "music playlist":
                return musicPlaylistSprite;
            case "note":
                return noteSprite;
            case "screen profile":
                return screenProfileSprite;
            case "sfx palette":
                // Map-side palette icon; the library lookup returns contentLibrarySFXPaletteSprite
                // instead.
                return sfxPaletteSprite;                
            case "sfx":
            case "sound effect":
                return sfxSprite;
            case "shadow":
                return shadowSprite;
            case "song":
                return songSprite;
            case "text":
                return textSprite;
            case "time of day":
                return timeOfDaySprite;
            case "ui window":
                return uiWindowSprite;
            case "weblink":
            case "website":
                return webLinkSprite;
            case "folder":
                return folderSprite;
        }

        // Same generic link fallback as the library lookup.
        return genericLinkSprite;
    }

    /// <summary>
    /// Compares the menu string exactly, with no lower-casing or trimming, so "menu - maps - new
    /// map" or a string with a trailing space falls to the default. Keys say "Customize" and
    /// "Builder" where the field names say "Customise" and "MapBuilder".
    /// </summary>
    public Texture2D GetT2Icon(string t2menu)
    {
        switch (t2menu)
        {
            case "Menu - Maps - New Map":
                return t2MenuMapsNewMap;
            case "Menu - Maps - Open Map":
                return t2MenuMapsOpenMap;
            case "Menu - Maps - Save Map":
                return t2MenuMapsSaveMap;
            case "Menu - Maps - Save Map As New":
                return t2MenuMapsSaveMapAsNew;
            case "Menu - Maps - Import Map":
                return t2MenuMapsImportMap;
            // Builder keys drop the "Map" that the field names carry.
            case "Menu - Builder - Assets":
                return t2MenuMapBuilderAssets;
			case "Menu - Builder - Text":
                return t2MenuMapBuilderText;
			// "Shadows" here returns the builder shadow icon; the Customize key with the same word
			// returns t2MenuCustomiseShadows.
			case "Menu - Builder - Shadows":
                return t2MenuMapBuilderShadow;
			case "Menu - Builder - Colour":
                return t2MenuMapBuilderColour;
			case "Menu - Builder - Light":
                return t2MenuMapBuilderLights;
			case "Menu - Builder - Barrier":
                return t2MenuMapBuilderBarriers;
			case "Menu - Builder - Blur":
                return t2MenuMapBuilderBlur;
			case "Menu - Builder - Eyedropper":
                return t2MenuMapBuilderEyedropper;
			case "Menu - Customize - Transforms":
                return t2MenuCustomiseTransforms;
			case "Menu - Customize - Blocking":
                return t2MenuCustomiseBlocking;
			case "Menu - Customize - Line":
                return t2MenuCustomiseLine;
			case "Menu - Customize - Tile":
                return t2MenuCustomiseTile;
			case "Menu - Customize - Text":
                return t2MenuCustomiseText;
			case "Menu - Customize - Blur":
                return t2MenuCustomiseBlur;
			// Customize "Light" returns the Lighting field, while Builder "Light" returns the
			// Lights one.
			case "Menu - Customize - Light":
                return t2MenuCustomiseLighting;
			case "Menu - Customize - Ambience":
                return t2MenuCustomiseAmbience;
			case "Menu - Customize - Video":
                return t2MenuCustomiseVideo;
			case "Menu - Customize - Animation":
                return t2MenuCustomiseAnimation;
			case "Menu - Customize - Effects":
                return t2MenuCustomiseEffects;
			case "Menu - Customize - Content Link":
                return t2MenuCustomiseContentLink;
			case "Menu - Customize - Group":
                return t2MenuCustomiseGroup;
			case "Menu - Customize - Grid Scaling":
                return t2MenuCustomiseGridScaler;
			case "Menu - Customize - Shadows":
                return t2MenuCustomiseShadows;
			case "Menu - Layering - Layering":
                return t2MenuLayeringLayering;
			case "Menu - Layering - Layer Stack":
                return t2MenuLayeringLayerStack;
			// Map Tools keys keep the field names' wording, apart from the spaces.
			case "Menu - Map Tools - Map Info":
                return t2MenuMapToolsMapInfo;
			case "Menu - Map Tools - Time of Day":
                return t2MenuMapToolsTimeOfDay;
			case "Menu - Map Tools - Grid":
                return t2MenuMapToolsGrid;
            case "Menu - Map Tools - Map Background":
                return t2MenuMapToolsMapBackground;
            case "Menu - Map Tools - Bookmarks":
                return t2MenuMapToolsBookmarks;
			case "Menu - Map Tools - Map Rotation":
                return t2MenuMapToolsMapRotation;
			case "Menu - Map Tools - Locked Content":
                return t2MenuMapToolsLockedContent;
			case "Menu - Map Tools - Missing Assets":
                return t2MenuMapToolsMissingAssets;
            case "Menu - Map Tools - Optimise":
                return t2MenuMapToolsOptimise;
			case "Menu - Live Play - Measurement":
                return t2MenuLivePlayMeasurement;
			case "Menu - Live Play - Ping":
                return t2MenuLivePlayPing;
			case "Menu - Live Play - Dice":
                return t2MenuLivePlayDice;
			case "Menu - Live Play - Tokens":
                return t2MenuLivePlayTokens;
			case "Menu - Live Play - Touch":
                return t2MenuLivePlayTouch;
			case "Menu - Live Play - Player Screen":
                return t2MenuLivePlayPlayerView;
			case "Menu - Live Play - Fog Of War":
                return t2MenuLivePlayFogOfWar;
			// "Content" keys map to the ContentManagement fields.
			case "Menu - Content - Content Library":
                return t2MenuContentManagementContentLibrary;
			case "Menu - Content - Export":
                return t2MenuContentManagementContentExport;
			case "Menu - Content - Packs":
                return t2MenuContentManagementPacks;
			case "Menu - Content - Index":
                return t2MenuContentManagementIndex;
			// Settings keys mostly follow the field names; Widgets, Icon Colour and Overlays are
			// the exceptions below.
			case "Menu - Settings - Accessibility":
                return t2MenuSettingsAccessibility;
			case "Menu - Settings - Display":
                return t2MenuSettingsDisplay;
			case "Menu - Settings - Hotkeys":
                return t2MenuSettingsHotkeys;
			case "Menu - Settings - Map":
                return t2MenuSettingsMap;
            case "Menu - Settings - Quality":
                return t2MenuSettingsQuality;
			// The plural "Widgets" maps to t2MenuSettingsWidget.
			case "Menu - Settings - Widgets":
                return t2MenuSettingsWidget;
			case "Menu - Settings - Autosave":
                return t2MenuSettingsAutosave;
			// The Icon Colour key returns t2MenuSettingsDefaultIconColour.
			case "Menu - Settings - Icon Colour":
                return t2MenuSettingsDefaultIconColour;
			case "Menu - Settings - Notes":
                return t2MenuSettingsNotes;
			case "Menu - Settings - Layering":
                return t2MenuSettingsLayering;
			case "Menu - Settings - Lighting":
                return t2MenuSettingsLighting;
			case "Menu - Settings - Overlays":
                return t2MenuSettingsOverlay;
			case "Menu - Settings - Quick Access":
                return t2MenuSettingsQuickAccess;
			case "Menu - Settings - Audio":
                return t2MenuSettingsAudio;
			case "Menu - Settings - URI":
                return t2MenuSettingsURI;
			// Two labels share one body: the general Export entry shows the image export icon.
			case "Menu - Export - Export":
            case "Menu - Export - Image":
                return t2MenuExportImage;
            case "Menu - Export - VTT":
                return t2MenuExportVTT;
            case "Menu - Export - Video":
                return t2MenuExportVideo;   
            case "Menu - Export - UVTT":
                return t2MenuExportUVTT;
            case "Menu - Export - PDF":
                return t2MenuExportPDF;
            // Any other string returns the colour icon, including "Menu - Customize - Colour",
            // which has no case of its own.
            default:
                return t2MenuCustomiseColour;
        }
    }
}
