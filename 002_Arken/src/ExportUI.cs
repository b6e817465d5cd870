/*
 * Runs a Unity map export panel. It keeps option groups, the file-type dropdown and the DPI field
 * in step with the chosen export category, and tracks the user's selection rectangle. On export,
 * PrepareMapForExport records the current display settings and applies the export toggles: grid,
 * hidden layer, lighting, drop shadows, levels and tokens. It then hands off to a format-specific
 * coroutine (JPG, PNG, WebP, PDF, video, GIF or UVTT) and afterwards restores the settings. Saved
 * images and videos can also produce an FGU XML sidecar, or be moved into a module folder with
 * either a flat v10 scenes.db file or a v11 LevelDB pack. The XML, UVTT and module writers all
 * share one static StreamWriter, sw, which each export opens before its helper methods write to
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using FFmpegOut;
using LevelDB;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour whose public methods are wired to panel controls, while Awake subscribes it to
/// selection-area and input events.
/// </summary>
public class ExportUI : MonoBehaviour
{
    /// <summary>
    /// Set by SetExportType to the category or VTT platform name; the shown code reads it only to
    /// decide whether SelectionAreaUpdated should show the PDF page count.
    /// </summary>
    private string selectedExportType;
    /// <summary>
    /// Holds the exact dropdown text, such as "WebP" or "WEBM". UpdateUI compares it
    /// case-sensitively, while PrepareMapForExport upper-cases it before switching, so both
    /// spellings must stay consistent with the preset lists.
    /// </summary>
    private string selectedFileType;
    public VideoExport videoExportScript;
    public FoundryExporter foundryModuleExporter;

    /// <summary>
    /// Platform presets searched by name in ExportSettingForName; each carries a DPI and the file
    /// types offered in the format dropdown, whose first entry becomes the default.
    /// </summary>
    List<ExportSettingPreset> vttExportSettings;
    ExportSettingPreset imageExportPreset;
    ExportSettingPreset videoExportPreset;
    ExportSettingPreset pdfExportPreset;
    ExportSettingPreset uvttExportPreset;

    //Option groups
    public GameObject pdfSettings;
    /// <summary>
    /// Each list of objects is shown or hidden as a group by UpdateUI, based on the selected file
    /// type and use case.
    /// </summary>
    public List<GameObject> imageOnlyOptions;
    public GameObject videoSettings;
    public List<GameObject> gifOnlyOptions;
    public List<GameObject> gifR20OnlyOptions;
    public List<GameObject> uvttOnlyOptions;
    public List<GameObject> timedOptions;
    public List<GameObject> specificVTTOptions;

    private bool canExport;
    /// <summary>
    /// True from the moment a UVTT file path is chosen until ExportUVTT restores lighting; Update
    /// keeps the export button disabled and shows a fixed progress message while it is set.
    /// </summary>
    private bool uvttExportRunning;
    /// <summary>
    /// True while ExportVid records and for half a second afterwards, so that Update does not
    /// overwrite the percentage and completion text that ExportVid writes to the button.
    /// </summary>
    private bool videoExportRunning;

    public DrasavoButton selectAreaButton;
    public GameObject clearSelectionButton;

    [SerializeField]
    private SelectExportArea exportAreaSelection;
    [SerializeField]
    private SetExportProperties exportAreaProperties;
    [SerializeField]
    private GridManagement grid;

    //Variable input fields
    public DrasavoInputField ppiInput;
    /// <summary>
    /// Text outputs filled by SelectionAreaUpdated. ExportUVTT later parses the two square-count
    /// texts back into numbers for the map_size block.
    /// </summary>
    public DrasavoText selectionWidthText, selectionHeightText, selectedSquaresWidth, selectedSquaresHeight, pageUsageText;
    public DrasavoInputField secondsField;
    public DrasavoDropdown paperTypeDropdown;
    public DrasavoInputField paperMarginWidthInput;
    public DrasavoDropdown fileFormatDropdown;
    public DrasavoDropdown vttPlatformDropdown;
    public DrasavoCheckbox exportGridToggle;
    public DrasavoCheckbox exportHiddenToggle, exportTokensToggle, exportOnlyThisLevelToggle, exportLightingToggle;
    public DrasavoCheckbox exportDropShadowsToggle, exportUpperLevelShadowsToggle;
    public List<GameObject> foundryVTTOptions;
    public DrasavoCheckbox foundryModuleExportToggle;
    public DrasavoDropdown foundryModuleOption;
    public DrasavoCheckbox showFileAfterExportToggle;

    public TextButton exportButton;

    /// <summary>
    /// World-space rectangle of the last non-empty selection, where a zero width or height means
    /// nothing is selected. Every exporter passes it to SetExportArea, and UVTT coordinates are
    /// measured from its xMin and yMin.
    /// </summary>
    private Rect lastSelectionArea;
    /// <summary>
    /// Copied from the export type in SetExportType. It is compared with platform names to choose
    /// post-processing: the FGU XML, a module export, or the reduced Roll20 GIF size and rate
    /// string.
    /// </summary>
    private string exportUseCase;
    public List<GameObject> allOptionsHolder;
    public DrasavoText exportStatusText;
    public DrasavoSlider exportPercentageSlider;


    //Global vars from FGU export code
    static System.IO.StreamWriter sw;
    /// <summary>
    /// Sequential ids for the FGU XML. Both are reset to zero at the start of ExportFGUXML and
    /// post-incremented per entry, so the first occluder and first light each get id 0.
    /// </summary>
    static int occluderID;
    static int lightID;
    /// <summary>
    /// Written by SetFGUAmbientLight as the ambient colour, after an "FF" prefix.
    /// </summary>
    static Color lightingColor;

    //Vars for foundry exports
    float imageWidth;
    /// <summary>
    /// Together with imageWidth above, this is the pixel size of the export texture, captured at
    /// the start of each module export. Module light and wall positions multiply viewport
    /// coordinates by these values.
    /// </summary>
    float imageHeight;

    //Leveldb instance
    LevelDB.DB foundryV11DB;
    /// <summary>
    /// Random 16-character scene id made per v11 export. Every light and wall key in foundryV11DB
    /// embeds it, and the scene record's _id uses it, which ties the records together.
    /// </summary>
    string foundryV11SceneID;
    /// <summary>
    /// Filled as walls and lights are put into the database, then listed by id in the scene record;
    /// both lists must be complete before FoundryVTTv11ExportPackData runs.
    /// </summary>
    List<string> foundryV11WallIDs;
    List<string> foundryV11LightIDs;



    private void Awake()
    {
        // Presets must exist before any SetExportType lookup, and the paper dropdown must be
        // filled before SelectArea or PaperSizeChanged read the selected paper name.
        CreateExportPresets();
        PopulatePaperTMP_Dropdown();
        // Creation and update events are handled separately. Creation may replace
        // lastSelectionArea, while updates only refresh the size texts and orientation.
        exportAreaSelection.OnSelectionAreaCreated += SelectionAreaSet;
        exportAreaSelection.OnSelectionAreaUpdated += SelectionAreaUpdated;
        ppiInput.onValueChanged.AddListener(DPIChanged);
        paperTypeDropdown.onValueChanged.AddListener(PaperSizeChanged);
        paperMarginWidthInput.onValueChanged.AddListener(PaperMarginChanged);
        // Assigned after the DPI listener is registered, so any change event the field raises
        // reaches DPIChanged and pushes 120 into exportAreaProperties.DPI.
        ppiInput.text = "120";
        FFmpegPipe.SetCHMOD();
    }

    /// <summary>
    /// Converts a world-space rectangle into displayed square counts and pixel sizes. For a width
    /// of 25.6: 25.6*100/2.56 = 1000, rounded and divided by 100 gives 10 squares; at 120 DPI,
    /// ceil(10*120) gives 1200 pixels.
    /// </summary>
    private void SelectionAreaUpdated(Rect selectionArea)
    {
        selectedSquaresWidth.Text = (Mathf.Round(selectionArea.width * 100 / 2.56f) / 100).ToString();
        selectedSquaresHeight.Text = (Mathf.Round(selectionArea.height * 100 / 2.56f) / 100).ToString();
        // Pixel sizes here use CeilToInt, whereas ExportVid sizes the capture with FloorToInt, so
        // a fractional result can differ by one pixel between the two.
        selectionWidthText.Text = Mathf.CeilToInt((selectionArea.width / 2.56f) * exportAreaProperties.DPI).ToString();
        selectionHeightText.Text = Mathf.CeilToInt((selectionArea.height / 2.56f) * exportAreaProperties.DPI).ToString();
        // Only the PDF category shows page usage, which is the number of page rectangles
        // GetSplitImageRect splits the selection into, together with the current paper name.
        if (selectedExportType == "PDF")
        {
            pageUsageText.text = exportAreaSelection.GetSplitImageRect().Length.ToString() + " x " + paperTypeDropdown.options[paperTypeDropdown.value].text + " pages";
        }
        // Passes the selection's orientation on to the export properties, so later saves use the
        // same landscape flag as the on-screen rectangle.
        exportAreaProperties.landscape = exportAreaSelection.landscape;
    }

    private void Update()
    {
        // Licensed maps block export for non-admin users: a current map with a non-empty pack
        // creator other than the one allowed name disables the button. The early return stops the
        // rest of Update from re-enabling it.
        if (MapManagerUpgrade.CurrentMap!=null && MapManagerUpgrade.CurrentMap.PackCreator != "Quavobex" && !string.IsNullOrEmpty(MapManagerUpgrade.CurrentMap.PackCreator) && !AccountManager.AdminUser)
        {
            exportButton.interactable = false;
            exportButton.Text = "Can not export licensed maps";
            return;
        }

        // A selection counts as valid only with positive width and height; CancelSelection's zero
        // rectangle therefore disables export and shows the prompt below.
        bool validSelection = lastSelectionArea.width > 0 && lastSelectionArea.height > 0;

        // Interactivity also drops while the video script is capturing or a UVTT export runs, so a
        // second export cannot start and share the static writer or capture state.
        exportButton.interactable = validSelection && !videoExportScript.capturing && !uvttExportRunning;
        if (validSelection)
        {
            exportStatusText.Text = "";

            // During video recording, ExportVid owns the button text; otherwise a running UVTT
            // export shows its own message and the idle label is restored.
            if (!videoExportRunning)
            {
                if (uvttExportRunning)
                {
                    exportButton.Text = "Exporting UVTT file...";
                    return;
                }
                exportButton.Text = "START EXPORT";
            }
        }
        else
        {
            exportStatusText.Text = "You must select an export area first";
        }

    }
    /// <summary>
    /// Handles selection creation. A zero-sized rectangle leaves lastSelectionArea unchanged, so an
    /// earlier valid selection survives, and the clear button's visibility follows that retained
    /// rectangle.
    /// </summary>
    private void SelectionAreaSet(Rect selectionArea)
    {
        canExport = false;
        if (selectionArea.width != 0 && selectionArea.height != 0)
        {
            canExport = true;
            lastSelectionArea = selectionArea;
        }
        // Once an area exists, the select-area toggle returns to its off state, undoing the
        // toggled-on look set by SelectArea.
        selectAreaButton.toggledOn = false;
        selectAreaButton.RefreshButton();
        clearSelectionButton.SetActive(lastSelectionArea.height != 0 && lastSelectionArea.width != 0);
        // Showing or hiding the clear button changes the panel's size, so its layout is rebuilt
        // one frame later.
        UIUtilities.RefreshLayoutOneFrameDelay(this.transform as RectTransform);
    }

    /// <summary>
    /// Clears the tile selection first, then starts a selection rectangle sized to the currently
    /// chosen paper, so the initial area matches one page.
    /// </summary>
    public void SelectArea()
    {
        TileManager.DeselectAll();
        exportAreaSelection.CreateSelectionArea(PageSize.GetSizeForPaper(paperTypeDropdown.options[paperTypeDropdown.value].text));
        selectAreaButton.toggledOn = true;
        selectAreaButton.RefreshButton();
    }

    public void CancelSelection()
    {
        exportAreaSelection.CancelSelectionArea();
        // A zero rectangle makes Update treat the panel as having no selection and disables export
        // until a new area is created.
        lastSelectionArea = new Rect(0, 0, 0, 0);
        clearSelectionButton.SetActive(false);
    }

    /// <summary>
    /// Maps a category button to an export type. VTT-only controls are hidden first, so they stay
    /// visible only for the "VTT" category; an unknown category leaves everything else as it was.
    /// </summary>
    public void SetExportCategory(string val)
    {
        foreach (GameObject g in specificVTTOptions)
        {
            g.SetActive(false);
        }

        switch (val)
        {
            case "Image":
                SetExportType("Image");
                break;
            case "Video":
                SetExportType("Video");
                break;
            case "PDF":
                SetExportType("PDF");
                break;
            case "UVTT":
                SetExportType("UVTT");
                break;
            case "VTT":
                foreach (GameObject g in specificVTTOptions)
                {
                    g.SetActive(true);
                }
                // For VTT, the platform dropdown's current text becomes the export type, so the
                // matching platform preset applies at once without the user reselecting it.
                SetExportType(vttPlatformDropdown.options[vttPlatformDropdown.value].text);
                break;
            default:
                //Shouldnt happen
                break;
        }
    }

    /// <summary>
    /// Applies an export type: it looks up the preset, sets DPI and allowed file types, refreshes
    /// the size texts and updates option visibility.
    /// </summary>
    public void SetExportType(string t)
    {
        foreach (GameObject o in allOptionsHolder)
        {
            // While the platform dropdown still shows its placeholder text, every option holder is
            // hidden, so no settings appear until a real platform is picked.
            o.SetActive(t != "Select a VTT platform");
        }
        selectedExportType = t;
        ExportSettingPreset preset = ExportSettingForName(t);
        SetDPIFromPreset(preset);
        // This call runs UpdateUI before exportUseCase is updated two lines below, so that pass
        // sees the previous use case; the final UpdateUI call corrects the Roll20 GIF and module
        // option visibility.
        SetAllowedFileTypesInDropdown(preset);
        // Runs after selectedExportType is set, so switching to PDF immediately shows the page
        // count for the existing selection.
        SelectionAreaUpdated(lastSelectionArea);
        exportUseCase = t;
        UpdateUI();
    }

    public void SetVTTExportType(int val)
    {
        // Handler for the platform dropdown; the index selects the option whose text is used as
        // the preset name.
        SetExportType(vttPlatformDropdown.options[val].text);
    }

    public void SetFileExportType(int val)
    {
        // Stores the option text exactly as shown, then refreshes which option groups apply to
        // that format.
        selectedFileType = fileFormatDropdown.options[val].text;
        UpdateUI();
    }

    public void ExportMap()
    {
        Debug.Log("Exporting map!");
        Debug.Log("Selected file type: " + selectedFileType);
        // The file type is passed in as captured now, but the video and GIF branches of
        // PrepareMapForExport read selectedFileType and secondsField again while they run.
        StartCoroutine(PrepareMapForExport(selectedFileType));
    }

    /// <summary>
    /// Shows or hides the renderers of token objects only, leaving their GameObjects and colliders
    /// active. A tile counts as a token when its preset content path, with the extension replaced
    /// by ".rwnote", resolves in the library.
    /// </summary>
    private void SetTokensVisible(bool val)
    {
        foreach (DrasavoMapTileUpgradeBase c in MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull)
        {
            if (c.MyObject != null)
            {
                // Inactive objects are skipped, so hidden content is never given a renderer change
                // here.
                if (c.MyObject.activeSelf)
                {
                    if (c.TileInfo is DrasavoTilePresetContentLink)
                    {
                        if (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(((DrasavoTilePresetContentLink)c.TileInfo).ContentPath, ".rwnote")) != null)
                        {
                            Debug.Log("Setting token visible: "+val.ToString());
                            // Assumes each matching token object carries a Renderer; a token
                            // without one would make GetComponent return null at this point.
                            c.MyObject.GetComponent<Renderer>().enabled = val;
                            Debug.Log("Renderer enabled: " + c.MyObject.GetComponent<Renderer>().enabled.ToString());
                        }
                    }
                }
            }
        }
    }

    IEnumerator ExportVid(string path)
    {
        // The seconds field is read before the capture starts, so an empty or non-numeric value
        // ends the export with nothing left running.
        if (!float.TryParse(secondsField.text, out float timeToExport))
            yield break;
        // From here on, Update stops writing the button label, so the progress text below stays
        // visible.
        videoExportRunning = true;
        yield return null;
        // The capture and frame-rate components are both taken from the export camera; they must
        // already be attached to it.
        CameraCapture capture = CameraManagement.GetCamera(CameraManagement.Cameras.Export).GetComponent<CameraCapture>();
        FrameRateController frameRate = CameraManagement.GetCamera(CameraManagement.Cameras.Export).GetComponent<FrameRateController>();
        // Capture size is the selection in squares times DPI, rounded down. For example, width
        // 25.6 at 120 DPI gives 10 squares and 1200 pixels.
        capture.width = Mathf.FloorToInt((lastSelectionArea.width / 2.56f) * exportAreaProperties.DPI);
        capture.height = Mathf.FloorToInt((lastSelectionArea.height / 2.56f) * exportAreaProperties.DPI);
        Debug.Log("SEtting values: " + capture.width.ToString() + " -- " + capture.height.ToString());
        // Only MP4 and WEBM choose a preset; any other value leaves the capture's existing preset
        // in place.
        string s = selectedFileType.ToUpper();
        if (s == "MP4")
        {
            capture.preset = FFmpegPreset.H264Default;
        }
        else if (s == "WEBM")
        {
            capture.preset = FFmpegPreset.VP8Default;
        }
        // The recording frame rate is set before capture starts and the standard rate restored
        // after StopCapture, so the recorded frames follow the recording rate.
        frameRate.SetRecordingFramerate();
        capture.StartCapture(path);
        Debug.Log("Starting capture");

        exportPercentageSlider.gameObject.SetActive(true);
        // Advances by each frame's deltaTime and yields once per frame until the elapsed time
        // reaches the requested seconds. For 5 seconds at 60 fps that is about 300 iterations,
        // with progress computed as i/timeToExport*100.
        for (float i = 0; i < timeToExport; i += Time.deltaTime)
        {
            // The null checks let the loop keep running if the button or slider is destroyed
            // mid-recording, for example when the scene changes.
            if (exportButton != null) exportButton.Text = "Video recording...   " + ((i / timeToExport) * 100).ToString("F0") + "%";
            if (exportPercentageSlider != null) exportPercentageSlider.value = (i / timeToExport) * 100;
            yield return null;
        }

        capture.StopCapture();
        frameRate.SetStandardFramerate();
        Debug.Log("Ending capture");
        if (exportButton != null) exportButton.Text = "Export complete!";

        // The half-second pause keeps "Export complete!" on the button, since Update leaves the
        // label alone until videoExportRunning is cleared.
        yield return new WaitForSeconds(.5f);
        videoExportRunning = false;
        exportPercentageSlider.gameObject.SetActive(false);

        if (path != null)
        {
            // After recording, the FGU use case writes the XML sidecar. The module use case with
            // its toggle on moves the video into a module, where option 0 chooses the v11 format
            // and 1 the v10 format.
            if (exportUseCase == "Fantasy Grounds Unity")
            {
                ExportFGUXML(CameraManagement.GetCamera(CameraManagement.Cameras.Export), path);
            }
            else if (exportUseCase == "FoundryVTT")
            {
                if (foundryModuleExportToggle.isOn)
                {
                    if(foundryModuleOption.value == 0)
                    {
                        Debug.Log("Export Foundry v11");
                        yield return StartCoroutine(StartFoundryVTTv11ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                    else if(foundryModuleOption.value == 1)
                    {
                        Debug.Log("Export Foundry v10");
                        yield return StartCoroutine(StartFoundryVTTv10ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                    
                }
            }
        }

        if (!string.IsNullOrEmpty(path))
        {
            if (showFileAfterExportToggle.isOn)
            {
                // Skipped after a module export, because the module exporter moved the file out of
                // path and opens the export folder itself.
                if (!(exportUseCase == "FoundryVTT" && foundryModuleExportToggle.isOn))
                {
                    OpenInFileBrowser.Open(path);
                }
            }
        }
    }

    /// <summary>
    /// Records a GIF of the current selection once SetExportArea accepts it; a cancelled save
    /// dialog returns an empty path and nothing is recorded.
    /// </summary>
    void ExportMapGIF(bool showOnComplete = true)
    {
        if (exportAreaProperties.SetExportArea(lastSelectionArea) == true)
        {
            Debug.Log("Set export area succesful!");
            string path = FilesManager.OpenSaveFileBrowser(MapManagerUpgrade.CurrentMap.Name, "gif");

            if (!string.IsNullOrEmpty(path))
            {
                // VideoExportComplete removes itself when it fires, so each subscription opens the
                // file browser exactly once.
                videoExportScript.OnVideoComplete += VideoExportComplete;
                Vector2 gifSize = new Vector2(exportAreaSelection.GetRect().width, exportAreaSelection.GetRect().height);
                if (exportUseCase == "Roll20")
                {
                    //Reduce resolution of r20 gifs to get past the seemingly 5mB limit for animated token uploads
                    gifSize *= .7f;
                }
                // The duration comes from secondsField through float.Parse, so the field must hold
                // a number, and the rate string is "10" for Roll20 and "15" otherwise. For a
                // 100x80 selection, Roll20 passes 70x56.
                videoExportScript.RecordGif(float.Parse(secondsField.text), gifSize, path, exportUseCase == "Roll20" ? "10" : "15");
            }
        }
    }

    /// <summary>
    /// Completion callback for the video script. It unsubscribes first so later exports, which
    /// subscribe again, do not trigger it twice.
    /// </summary>
    void VideoExportComplete(string path)
    {
        Debug.Log("Video export complete! " + path);
        videoExportScript.OnVideoComplete -= VideoExportComplete;
        OpenInFileBrowser.Open(path);
    }

    IEnumerator ExportJPGAfterFrameUpdate(bool showOnComplete)
    {
        Debug.Log("Calling jpg save");
        // The export camera clears to the map's background colour for this render, then switches
        // back to Depth at the end; JPG has no alpha channel, so empty areas take that colour.
        CameraManagement.GetCamera(CameraManagement.Cameras.Export).clearFlags = CameraClearFlags.SolidColor;
        CameraManagement.GetCamera(CameraManagement.Cameras.Export).backgroundColor = MapOptions.backgroundColor;
        // Waiting one frame lets the camera render once with the new clear settings before SaveJPG
        // reads the image.
        yield return null;
        // The file is not opened on completion when a module export follows, because the module
        // export moves the file and opens the export folder instead.
        string path = exportAreaProperties.SaveJPG(MapManagerUpgrade.CurrentMap.Name, (showOnComplete && (!(exportUseCase == "FoundryVTT" && foundryModuleExportToggle.isOn))));
        if (path != null)
        {
            if (exportUseCase == "Fantasy Grounds Unity")
            {
                ExportFGUXML(CameraManagement.GetCamera(CameraManagement.Cameras.Export), path);
            }
            else if (exportUseCase == "FoundryVTT")
            {
                if (foundryModuleExportToggle.isOn)
                {
                    if (foundryModuleOption.value == 0)
                    {
                        yield return StartCoroutine(StartFoundryVTTv11ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                    else if (foundryModuleOption.value == 1)
                    {
                        yield return StartCoroutine(StartFoundryVTTv10ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                }
            }
        }
        // After the save and any module export, a short wait precedes the camera reset and the
        // memory cleanup.
        yield return new WaitForSeconds(.1f);

        CameraManagement.GetCamera(CameraManagement.Cameras.Export).clearFlags = CameraClearFlags.Depth;

        // Unloading unused assets and forcing a collection frees the large textures that image
        // exports create.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Unlike the JPG and PDF paths, the PNG path leaves the export camera's clear settings as they
    /// are.
    /// </summary>
    IEnumerator ExportPNGAfterFrameUpdate(bool showOnComplete)
    {
        MapOptions.GridDisplay gridState = MapOptions.gridDisplay;
        // The map name is made filename-safe before saving, and opening on completion follows the
        // same module-export rule as the JPG path.
        string path = exportAreaProperties.SavePNG(Utilities.AllowableFilenameString(MapManagerUpgrade.CurrentMap.Name), (showOnComplete && (!(exportUseCase == "FoundryVTT" && foundryModuleExportToggle.isOn))));
        if (path != null)
        {
            if (exportUseCase == "Fantasy Grounds Unity")
            {
                ExportFGUXML(CameraManagement.GetCamera(CameraManagement.Cameras.Export), path);
            }
            else if (exportUseCase == "FoundryVTT")
            {
                if (foundryModuleExportToggle.isOn)
                {
                    if (foundryModuleOption.value == 0)
                    {
                        yield return StartCoroutine(StartFoundryVTTv11ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                    else if (foundryModuleOption.value == 1)
                    {
                        yield return StartCoroutine(StartFoundryVTTv10ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                }
            }
        }
        yield return new WaitForSeconds(.1f);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Any exception from SaveWebP is caught and reported with a prompt. path then stays null, so
    /// the XML and module steps are skipped but the memory cleanup still runs.
    /// </summary>
    IEnumerator ExportWebPAfterFrameUpdate(bool showOnComplete)
    {
        MapOptions.GridDisplay gridState = MapOptions.gridDisplay;
        bool dynamicLightState = MapOptions.dynamicLightEnabled;
        float prevTime = AmbientLight.timeOfDay;
        string path = null;
        try
        {
            path = exportAreaProperties.SaveWebP(Utilities.AllowableFilenameString(MapManagerUpgrade.CurrentMap.Name), (showOnComplete && (!(exportUseCase == "FoundryVTT" && foundryModuleExportToggle.isOn))));
        }
        catch (System.Exception)
        {
            PromptManager.TempPrompt("Could not create WebP file. If this persists, you may need to reinstall the Quavobex Toolkit", 0f);
        }
        if (path != null)
        {
            if (exportUseCase == "Fantasy Grounds Unity")
            {
                ExportFGUXML(CameraManagement.GetCamera(CameraManagement.Cameras.Export), path);
            }
            else if (exportUseCase == "FoundryVTT")
            {
                if (foundryModuleExportToggle.isOn)
                {
                    if (foundryModuleOption.value == 0)
                    {
                        yield return StartCoroutine(StartFoundryVTTv11ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                    else if (foundryModuleOption.value == 1)
                    {
                        yield return StartCoroutine(StartFoundryVTTv10ModuleExport(MapManagerUpgrade.CurrentMapMeta.Name, path));
                    }
                }
            }
        }
        yield return new WaitForSeconds(.1f);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    IEnumerator ExportPDFAfterFrameUpdate(bool showOnComplete)
    {
        Debug.Log("PDF Export frame update");
        // As in the JPG path, the camera clears to the background colour for the capture and
        // returns to Depth afterwards.
        CameraManagement.GetCamera(CameraManagement.Cameras.Export).clearFlags = CameraClearFlags.SolidColor;
        CameraManagement.GetCamera(CameraManagement.Cameras.Export).backgroundColor = MapOptions.backgroundColor;
        yield return new WaitForSeconds(.1f);
        // Saves one page per rectangle from GetSplitImageRect, on the selected paper, with the
        // margin parsed from its field; the margin text must parse as a float.
        exportAreaProperties.SavePDF(Utilities.AllowableFilenameString(MapManagerUpgrade.CurrentMap.Name), exportAreaSelection.GetSplitImageRect(),
            paperTypeDropdown.options[paperTypeDropdown.value].text, float.Parse(paperMarginWidthInput.text), showOnComplete);
        yield return new WaitForSeconds(.1f);
        CameraManagement.GetCamera(CameraManagement.Cameras.Export).clearFlags = CameraClearFlags.Depth;
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Runs one export end to end. It saves the display settings, validates the area, applies the
    /// export toggles, waits two frames, sets the export area, runs the format branch, waits a
    /// frame and then restores the settings. The DMOnly layer, grid and tokens are reset to fixed
    /// values (off, on and visible) rather than to the saved ones.
    /// </summary>
    private IEnumerator PrepareMapForExport(string mapType)
    {
        Debug.Log("Starting map export");
        bool shadowsEnabled = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowsEnabled;
        bool upperLevelShadowsEnabled = !MapOptions.hideLevelShadows;
        bool lowerLevelsEnabled = !MapOptions.hideLowerLevel;
        bool lightingEnabled = MapOptions.dynamicLightEnabled;
        bool fadeLighting = MapOptions.lightsFadeWhenChanged;
        bool fadeOnHide = MapOptions.fadeOnUnhide;
        // Validation happens before any setting is changed, so an early exit leaves nothing to
        // restore.
        if (!exportAreaProperties.ValidExportAreaSelected(lastSelectionArea))
        {
            PromptManager.TempPrompt("No export area selected!", 1f);
            yield break;
        }
        yield return null;

        GridManagement.instance.gridHolder.SetActive(exportGridToggle.isOn);
        if (exportHiddenToggle.isOn)
        {
            // LayerMask.NameToLayer returns a layer index n, and 1 << n is its bit in the culling
            // mask; OR adds it and AND-NOT removes it. Layer 8, for example, is bit value 256.
            CameraManagement.GetCamera(CameraManagement.Cameras.Export).cullingMask |= 1 << LayerMask.NameToLayer("DMOnly");
        }
        else
        {
            CameraManagement.GetCamera(CameraManagement.Cameras.Export).cullingMask &= ~(1 << LayerMask.NameToLayer("DMOnly"));
        }

        // Fading is turned off so that lights and content toggled for the export appear at their
        // final state in the captured frames, instead of mid-fade.
        MapOptions.SetContentFadeOnUnhide(false);
        MapOptions.SetLightFadesOnChange(false);
        MapOptions.SetDynamicLightsEnabled(exportLightingToggle.isOn);
        // Drop shadows are enabled only when the checkbox is on and the map already had them, so
        // the export never adds shadows the map did not use.
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowEnabled(exportDropShadowsToggle.isOn && MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowsEnabled);
        MapOptions.SetDisableLevelShadows(!exportUpperLevelShadowsToggle.isOn);
        MapOptions.SetHideLowerLevel(exportOnlyThisLevelToggle.isOn);
        SetTokensVisible(exportTokensToggle.isOn);
        // The two yielded frames let the changed settings render before SetExportArea and the
        // capture run.
        yield return null;

        yield return null;
        exportAreaProperties.SetExportArea(lastSelectionArea);

        // Upper-casing lets dropdown texts such as "WebP" match the "WEBP" case; unlisted types
        // fall through with nothing exported, and settings are still restored.
        switch (mapType.ToUpper())
        {
            case "JPG":
                Debug.Log("Exporting as JPG");
                yield return StartCoroutine(ExportJPGAfterFrameUpdate(showFileAfterExportToggle.isOn));
                break;
            case "PNG":
                Debug.Log("Exporting as PNG");
                yield return StartCoroutine(ExportPNGAfterFrameUpdate(showFileAfterExportToggle.isOn));
                break;
            case "WEBP":
                Debug.Log("Exporting as WebP");
                yield return StartCoroutine(ExportWebPAfterFrameUpdate(showFileAfterExportToggle.isOn));
                break;
            case "PDF":
                Debug.Log("Exporting as PDF");
                yield return StartCoroutine(ExportPDFAfterFrameUpdate(showFileAfterExportToggle.isOn));
                break;
            case "MP4":
            case "WEBM":
                Debug.Log("Exporting as Video");
                // The extension follows the selected type, and a cancelled dialog breaks out of
                // the switch so the restore steps below still run.
                string videoPath = FilesManager.OpenSaveFileBrowser(MapManagerUpgrade.CurrentMap.Name, selectedFileType.ToUpper() == "MP4" ? "mp4" : "webm");
                if (string.IsNullOrEmpty(videoPath))
                    break;
                // ExportVid is started through RunCoroutine.instance, and this coroutine waits on
                // whatever Begin returns before restoring settings.
                yield return RunCoroutine.instance.Begin(ExportVid(videoPath));
                break;
            case "GIF":
                Debug.Log("Exporting as GIF");
                string gifPath = FilesManager.OpenSaveFileBrowser(MapManagerUpgrade.CurrentMap.Name, "gif");
                if (string.IsNullOrEmpty(gifPath))
                    break;
                videoExportScript.OnVideoComplete += VideoExportComplete;
                Vector2 gifSize = new Vector2(exportAreaSelection.GetRect().width, exportAreaSelection.GetRect().height);
                if (exportUseCase == "Roll20") gifSize *= .7f;
                // The GIF coroutine runs on the video script's own component, and this method
                // waits for it to finish; VideoExportComplete then opens the file.
                yield return videoExportScript.StartCoroutine(videoExportScript.RecordGif(float.Parse(secondsField.text), gifSize, gifPath, exportUseCase == "Roll20" ? "10" : "15"));
                break;
            case "UVTT":
                Debug.Log("Exporting as UVTT");
                yield return StartCoroutine(ExportUVTT());
                break;
        }

        // One more frame passes after the export before the display settings are put back.
        yield return null;

        //Reset back to withh options they had before export
        CameraManagement.GetCamera(CameraManagement.Cameras.Export).cullingMask &= ~(1 << LayerMask.NameToLayer("DMOnly"));
        GridManagement.instance.gridHolder.SetActive(true);
        SetTokensVisible(true);

        MapOptions.SetDynamicLightsEnabled(lightingEnabled);
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowEnabled(shadowsEnabled);
        MapOptions.SetHideLowerLevel(!lowerLevelsEnabled);
        MapOptions.SetDisableLevelShadows(!upperLevelShadowsEnabled);
        MapOptions.SetLightFadesOnChange(fadeLighting);
        MapOptions.SetContentFadeOnUnhide(fadeOnHide);
    }

    /// <summary>
    /// Builds every preset from scratch, giving each a name, a DPI and its allowed file types. The
    /// first type in each list becomes the dropdown's default, and a DPI of -1 would mean keeping
    /// the user's current value.
    /// </summary>
    void CreateExportPresets()
    {
        vttExportSettings = new List<ExportSettingPreset>();
        imageExportPreset = new ExportSettingPreset("Image", 100, new List<string> { "WebP", "JPG", "PNG" });
        videoExportPreset = new ExportSettingPreset("Video", 100, new List<string> { "WEBM", "MP4", "GIF" });
        pdfExportPreset = new ExportSettingPreset("PDF", 100, new List<string> { "PDF" });
        uvttExportPreset = new ExportSettingPreset("UniversalVTT", 100, new List<string> { "UVTT" });
        vttExportSettings.Add(new ExportSettingPreset("FoundryVTT", 100, new List<string> { "WEBM", "MP4","WebP","JPG","PNG","UVTT" }));
        vttExportSettings.Add(new ExportSettingPreset("Fantasy Grounds Classic", 50, new List<string> { "JPG", "PNG" }));
        vttExportSettings.Add(new ExportSettingPreset("Fantasy Grounds Unity", 100, new List<string> { "WEBM", "WebP", "JPG", "PNG" }));
        vttExportSettings.Add(new ExportSettingPreset("Roll20", 70, new List<string> { "WebP", "JPG", "PNG", "GIF" }));
        vttExportSettings.Add(new ExportSettingPreset("D20 Pro", 100, new List<string> { "JPG", "PNG" }));
        vttExportSettings.Add(new ExportSettingPreset("Battlegrounds VTT", 122, new List<string> { "JPG", "PNG"}));
        vttExportSettings.Add(new ExportSettingPreset("D&D Beyond Maps", 72, new List<string> { "WebP", "JPG" }));
        vttExportSettings.Add(new ExportSettingPreset("Owlbear Rodeo", 100, new List<string> { "WebP", "JPG", "PNG" }));
        vttExportSettings.Add(new ExportSettingPreset("Cauldron VTT", 50, new List<string> { "WebP", "JPG", "PNG" }));
        vttExportSettings.Add(new ExportSettingPreset("Quest Portal", 140, new List<string> { "WebP", "JPG", "PNG" }));
    }

    /// <summary>
    /// Category names are checked first, then platform presets by exact name. Any other name, such
    /// as the dropdown placeholder, returns a new "Custom Image" preset with DPI -1 and JPG first.
    /// </summary>
    ExportSettingPreset ExportSettingForName(string exportPresetName)
    {
        if (exportPresetName == "Image")
        {
            return imageExportPreset;
        }
        if (exportPresetName == "Video")
        {
            return videoExportPreset;
        }
        if (exportPresetName == "PDF")
        {
            return pdfExportPreset;
        }
        if (exportPresetName == "UVTT")
        {
            return uvttExportPreset;
        }
        // Creates the presets lazily in case this runs before Awake has built them.
        if (vttExportSettings == null)
        {
            CreateExportPresets();
        }
        foreach (ExportSettingPreset a in vttExportSettings)
        {
            if (a.Name == exportPresetName)
            {
                return a;
            }
        }
        return new ExportSettingPreset("Custom Image", -1, new List<string> { "JPG", "PNG", "WebP" });
    }

    void PopulatePaperTMP_Dropdown()
    {
        TMP_Dropdown.OptionDataList paperTMP_List = new TMP_Dropdown.OptionDataList();
        foreach (string s in PageSize.PaperTypes())
        {
            TMP_Dropdown.OptionData dataOption = new TMP_Dropdown.OptionData(s);
            paperTMP_List.options.Add(dataOption);
        }
        // Options are appended to any already present on the dropdown, and the default index is
        // found over the combined list.
        paperTypeDropdown.options.AddRange(paperTMP_List.options);
        int defaultPaperType = 0;
        for (int i = 0; i < paperTypeDropdown.options.Count; i++)
        {
            //Default to A4
            if (paperTypeDropdown.options[i].text == "A4")
            { defaultPaperType = i; break; }
        
        }
        // If no "A4" option exists, the first option (index 0) is selected.
        paperTypeDropdown.value = defaultPaperType;
        paperTypeDropdown.RefreshShownValue();
    }

    void SetDPIFromPreset(ExportSettingPreset preset)
    {
        // The DPI field is always made editable again, and a preset DPI of -1 leaves the current
        // text in place.
        ppiInput.interactable = true;
        if (preset.DPI != -1)
        {
            // Setting the text is meant to reach DPIChanged through the field's change listener,
            // which updates exportAreaProperties.DPI and the size texts.
            ppiInput.text = preset.DPI.ToString();
            return;
        }
    }

    /// <summary>
    /// Replaces the format options with the preset's types, selects the first, and sets
    /// selectedFileType directly so it matches index 0. Every preset built here has at least one
    /// type, which the [0] access needs.
    /// </summary>
    void SetAllowedFileTypesInDropdown(ExportSettingPreset preset)
    {
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        foreach (string s in preset.AllowedFileTypes)
        {
            options.Add(new TMP_Dropdown.OptionData(s));
        }
        fileFormatDropdown.options = options;
        fileFormatDropdown.value = 0;
        fileFormatDropdown.RefreshShownValue();
        selectedFileType = preset.AllowedFileTypes[0];
        UpdateUI();
    }

    void UpdateUI()
    {
        // Each flag matches exact dropdown spellings. GIF visibility is split by use case, so the
        // Roll20-only and general GIF groups never show together, and timedOptions covers every
        // animated type.
        bool isPDF = selectedFileType == "PDF";
        bool isImage = selectedFileType == "JPG" || selectedFileType == "PNG" || selectedFileType == "WebP";
        bool isVideo = selectedFileType == "MP4" || selectedFileType == "WEBM";
        bool isAniamted = selectedFileType == "MP4" || selectedFileType == "GIF" || selectedFileType == "WEBM";
        bool isGIF = selectedFileType == "GIF" && exportUseCase != "Roll20";
        bool isR20GIF = selectedFileType == "GIF" && exportUseCase == "Roll20";
        bool isUVTT = selectedFileType == "UVTT";
        bool foundryExport = exportUseCase == "FoundryVTT";


        // With no format selected, every comparison is false and every dependent group is hidden
        // except the module options.
        pdfSettings.SetActive(isPDF);
        videoSettings.SetActive(isVideo);

        foreach (GameObject g in foundryVTTOptions)
        {
            g.SetActive(foundryExport);
        }

        foreach (GameObject g in imageOnlyOptions)
        {
            g.SetActive(isImage);
        }
        foreach (GameObject g in gifR20OnlyOptions)
        {
            g.SetActive(isR20GIF);
        }
        foreach (GameObject g in gifOnlyOptions)
        {
            g.SetActive(isGIF);
        }
        foreach (GameObject g in uvttOnlyOptions)
        {
            g.SetActive(isUVTT);
        }
        foreach (GameObject g in timedOptions)
        {
            g.SetActive(isAniamted);
        }

        // Changing the active option groups resizes the panel, so the layout rebuild is delayed a
        // frame.
        UIUtilities.RefreshLayoutOneFrameDelay(this.transform as RectTransform);
    }

    void DPIChanged(string s)
    {
        // An empty field is ignored, so clearing the text while typing keeps the previous DPI;
        // text that does not parse as an integer sets the DPI to 50.
        if (string.IsNullOrEmpty(s))
            return;
        if (!int.TryParse(s, out int dpi))
            dpi = 50;
        exportAreaProperties.DPI = dpi;
        // Refreshes the size texts from the live selection rectangle, then runs it through
        // SelectionAreaSet so lastSelectionArea and the clear button match the rectangle now on
        // screen.
        Rect a = exportAreaSelection.GetRect();
        SelectionAreaUpdated(a);
        SelectionAreaSet(a); //Resets actual selection 
    }

    void PaperSizeChanged(int newvalue)
    {
        // Resizes the selection's page rectangle from the new paper and the current margin (which
        // must parse as a float), then updates the page count.
        Vector2 paperRect = PageSize.GetSizeForPaper(paperTypeDropdown.options[newvalue].text);
        exportAreaSelection.UpdatePageSize(paperRect, float.Parse(paperMarginWidthInput.text));
        // Reads paperTypeDropdown.value rather than newvalue; both refer to the same option when
        // this runs as the dropdown's change handler.
        pageUsageText.text = exportAreaSelection.GetSplitImageRect().Length.ToString() + " x " + paperTypeDropdown.options[paperTypeDropdown.value].text + " pages";
    }

    void PaperMarginChanged(string val)
    {
        // Empty or non-numeric margins are ignored, so the float.Parse inside PaperSizeChanged
        // only sees text that parses.
        if (string.IsNullOrEmpty(val))
            return;

        if (!float.TryParse(val, out float marginDPI))
            return;
        PaperSizeChanged(paperTypeDropdown.value);
    }

    void OnDisable()
    {
        // The on-screen selection rectangle is removed whenever the panel is disabled.
        exportAreaSelection.RemoveRectObject();
    }

    private void OnEnable()
    {
    }

    void ExportFGUXML(Camera cam, string path)
    {
        // Writes an XML file next to the exported image, with the same name but an ".xml"
        // extension, overwriting any existing one. The helper methods below write through this
        // shared writer.
        sw = new System.IO.StreamWriter(Utilities.ReplaceExtension(path,".xml"), false);
        sw.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        sw.Write("<root version=\"4.1\" dataversion=\"20210302\">\n<occluders>\n");

        Rect exportArea = exportAreaSelection.GetRect();
        // Pixel size of the export, matching the SelectionAreaUpdated rounding. For example, a
        // 25.6 by 19.2 area at 120 DPI gives 1200 by 900.
        Vector2 imageSize = new Vector2(Mathf.CeilToInt((exportArea.width / 2.56f) * exportAreaProperties.DPI), Mathf.CeilToInt((exportArea.height / 2.56f) * exportAreaProperties.DPI));
        Debug.Log("Image size: " + imageSize.ToString());
        occluderID = 0;
        lightID = 0; 
        // The first pass writes occluders for every placed tile visible to the export camera that
        // blocks, is toggleable or is placed as a barrier; colliders other than edge and polygon
        // types are skipped.
        foreach (DrasavoMapTileUpgradeBase o in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            if (o.TileVisible(cam, true))
            {
                if (o.TileInfo.Blocking.BlockingEnabled || o.TileInfo.Blocking.Toggleable || o._placementType == MapOptions.ObjectPlacementType.Barrier)
                {
                    Collider2D col = o.MyObject.GetComponent<Collider2D>();
                    if (col is EdgeCollider2D)
                    {
                        CreateFGUOcculuderLine(o.TileInfo, col as EdgeCollider2D, cam, imageSize);
                    }
                    else if (col is PolygonCollider2D)
                    {
                        CreateFGUOccluderPolygon(o.TileInfo, col as PolygonCollider2D, cam, imageSize);
                    }
                }
            }
        }
        sw.Write("</occluders>\n");
        sw.Write("<lights>\n");
        // The second pass over the same visible tiles writes one light element per tile that has a
        // light.
        foreach (DrasavoMapTileUpgradeBase o in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            if (o.TileVisible(cam, true))
            {
                if (o.TileInfo.HasLight)
                {
                    CreateFGULight(o.TileInfo, cam, imageSize);
                }
            }
        }

        sw.Write("</lights>\n");
        // Grid and ambient settings follow the light list, and the root element is closed before
        // the writer is.
        SetFGUGrid();
        SetFGUAmbientLight();
        sw.Write("</root>");
        sw.Close();
    }

    /// <summary>
    /// Writes one occluder from an edge collider. Each point goes from local to world space, then
    /// to viewport space (0 to 1), is scaled to pixels and shifted so the image centre is the
    /// origin. With a 1200 by 800 image, viewport (0.75, 0.25) becomes (900, 200) and then (300,
    /// -200).
    /// </summary>
    void CreateFGUOcculuderLine(DrasavoTilePresetBase preset, EdgeCollider2D c, Camera cam, Vector2 imageSize)
    {
        sw.Write("<occluder>\n");
        sw.Write(string.Format("<id>{0}</id>\n", occluderID++));
        string points = "";
        Vector2[] colliderPoints = c.points;
        // Only two-point toggleable walls are widened into a box; longer edge chains keep their
        // own points.
        if (colliderPoints.Length == 2 && preset.Blocking.Toggleable)
        {
            //Create a 4 polygon with a thickness for toggleable walls
            colliderPoints = Convert2DFGULineToBox(c.points[0], c.points[1]);
        }
        foreach (Vector2 p in colliderPoints)
        {
            Vector2 pointLocation = p;
            pointLocation = c.transform.TransformPoint(pointLocation);
            pointLocation = cam.WorldToViewportPoint(pointLocation);
            pointLocation = new Vector2(pointLocation.x* imageSize.x, pointLocation.y * imageSize.y);
            pointLocation -= imageSize / 2;
            // Numbers use one decimal and invariant culture, so the separator is always a point
            // and never clashes with the commas between values.
            points += string.Format("{0},{1},", pointLocation.x.ToString("F1", CultureInfo.InvariantCulture), pointLocation.y.ToString("F1", CultureInfo.InvariantCulture));
        }
        // Removes the final trailing comma, which assumes at least one point was written.
        points = points.Substring(0, points.Length - 1); //Remove last comma
        sw.Write(string.Format("<points>{0}</points>\n", points));
        // Toggleable walls are written closed and counter-clockwise. A wall that blocks light or
        // vision is also hidden and single-sided, one that does not block movement allows
        // movement, and one with blocking disabled starts open.
        if (preset.Blocking.Toggleable)
        {
            sw.Write("<toggleable />\n");
            sw.Write("<closed />\n");
            sw.Write("<counterclockwise />\n");
            if (preset.Blocking.UILight || preset.Blocking.UIVision)
            {
                sw.Write("<hidden />\n");
                sw.Write("<single_sided />\n");
            }
            if (!preset.Blocking.Movement)
            {
                sw.Write("<allow_move />\n");
            }
            if (!preset.Blocking.BlockingEnabled)
            {
                sw.Write("<open />\n");
            }
        }
        // Any occluder that blocks neither light nor vision gets allow_vision, whether or not it
        // is toggleable.
        if (!preset.Blocking.UILight && !preset.Blocking.UIVision)
        {
            sw.Write("<allow_vision />");
        }
        sw.Write("</occluder>\n");
    }

    /// <summary>
    /// Turns a line into a rectangle 0.3 local units thick. For (0,0) to (1,0), the direction is
    /// (1,0) and the offset is (0,-1)*0.15, giving corners (0,-0.15), (1,-0.15), (1,0.15) and
    /// (0,0.15). The points stay in collider-local space and are transformed by the caller.
    /// </summary>
    Vector2[] Convert2DFGULineToBox(Vector2 point1, Vector2 point2)
    {
        Vector2[] retval = new Vector2[4];
        Vector2 dir = (point2 - point1).normalized;
        float localWallWidth = 0.3f / 2;
        Vector2 tangent = new Vector2(dir.y, -dir.x) * localWallWidth;

        retval[0] = point1 + tangent;
        retval[1] = point2 + tangent;
        retval[2] = point2 - tangent;
        retval[3] = point1 - tangent;
        return retval;
    }

    void CreateFGUOccluderPolygon(DrasavoTilePresetBase preset, PolygonCollider2D c, Camera cam, Vector2 imageSize)
    {
        // Colliders with no points produce no occluder and do not use up an id, which also keeps
        // the trailing-comma trim away from an empty string.
        if(c.points.Length == 0)
        {
            return;
        }
        sw.Write("<occluder>\n");
        sw.Write(string.Format("<id>{0}</id>\n", occluderID++));
        string points = "";
        // Only the points property is used; for PolygonCollider2D that is the first path, so extra
        // paths are not written here.
        foreach (Vector2 p in c.points)
        {
            Vector2 pointLocation = p;
            pointLocation = c.transform.TransformPoint(pointLocation);
            pointLocation = cam.WorldToViewportPoint(pointLocation);
            pointLocation = new Vector2(pointLocation.x * imageSize.x, pointLocation.y* imageSize.y);
            pointLocation -= imageSize / 2;
            points += string.Format("{0},{1},", pointLocation.x.ToString("F1", CultureInfo.InvariantCulture), pointLocation.y.ToString("F1", CultureInfo.InvariantCulture));
        }
        points = points.Substring(0, points.Length - 1); //Remove last comma
        sw.Write(string.Format("<points>{0}</points>\n", points));
        // Every polygon occluder is written toggleable, hidden and single-sided. Non-toggleable
        // presets are additionally marked as terrain, while toggleable ones with blocking disabled
        // start open.
        sw.Write("<toggleable />\n");
        sw.Write("<hidden />\n");
        sw.Write("<single_sided />\n");
        if (preset.Blocking.Toggleable)
        {
            if (!preset.Blocking.BlockingEnabled)
            {
                sw.Write("<open />\n");
            }
        }
        else
        {
            sw.Write("<terrain />\n");
        }
        if (!preset.Blocking.Movement)
        {
            sw.Write("<allow_move />\n");
        }
        sw.Write("<closed />\n");
        sw.Write("<counterclockwise />\n");
        sw.Write("</occluder>\n");
    }

    /// <summary>
    /// Writes one light at the preset's world position, converted to centre-origin pixels the same
    /// way as the occluder points.
    /// </summary>
    void CreateFGULight(DrasavoTilePresetBase preset, Camera cam, Vector2 imageSize)
    {
        sw.Write("<light>\n");
        sw.Write(string.Format("<id>{0}</id>\n", lightID++));
        Vector2 pointLocation = preset.Position.ToVector2();
        pointLocation = cam.WorldToViewportPoint(pointLocation);
        pointLocation = new Vector2(pointLocation.x * imageSize.x, pointLocation.y* imageSize.y);
        pointLocation -= imageSize / 2;
        sw.Write(string.Format("<position>{0},{1}</position>\n", pointLocation.x.ToString("F1", CultureInfo.InvariantCulture), pointLocation.y.ToString("F1", CultureInfo.InvariantCulture)));
        // The range string is half the radius, 0.75, the full radius, then 0.5; a radius of 6
        // squares gives "3.0,0.75,6.0,0.5".
        sw.Write(string.Format("<range>{0},0.75,{1},0.5</range>", (preset.LightRadiusSquares / 2).ToString("F1", CultureInfo.InvariantCulture), preset.LightRadiusSquares.ToString("F1", CultureInfo.InvariantCulture)));
        Color lightColor = preset.LightColor;
        //Not sure what fantasy grounds does if you give it very dark colors with some alpha to it, so lighten up very dark colors ourselves
        Vector3 hsl = MathUtilities.RgbToHls((int)(lightColor.r * 255), (int)(lightColor.g * 255), (int)(lightColor.b * 255));
        if (hsl.y < .35f)
        {
            hsl = new Vector3(hsl.x, hsl.y * 2, hsl.z);
            Vector3 newColor = MathUtilities.HlsToRgb(hsl.x, hsl.y, hsl.z);
            lightColor = new Color32((byte)newColor.x, (byte)newColor.y, (byte)newColor.z, 255);
        }
        sw.Write(string.Format("<color>#{0}</color>\n", ColorUtility.ToHtmlStringRGB(lightColor)));

        sw.Write("<on />\n");
        // Flickering lights get a fixed animation type and speed; other lights carry no animation
        // elements.
        if (preset.LightProperties._flicker)
        {
            sw.Write("<animtype>1</animtype>\n");
            sw.Write("<animspeed>0.25</animspeed>\n");
        }
        sw.Write("</light>\n");
    }

    /// <summary>
    /// Grid size on both axes is the DPI text, so one grid square equals one inch of pixels. The
    /// grid type element is written only for non-square grids.
    /// </summary>
    void SetFGUGrid()
    {
        sw.Write("<grid>on</grid>\n");
        sw.Write("<gridsize>" + ppiInput.text + "," + ppiInput.text + "</gridsize>\n");
        if (MapOptions.gridType != MapOptions.GridType.Square)
        {
            sw.Write(string.Format("<gridtype>{0}</gridtype>\n", FGUGridType));
        }
        sw.Write("<gridoffset>0,50</gridoffset>\n");
        // Builds a Color with components in the order transparency, red, green, blue and writes it
        // as an RRGGBBAA hex string.
        sw.Write(string.Format("<color>#{0}</color>\n", ColorUtility.ToHtmlStringRGBA(new Color(MapOptions.gridTransparency, MapOptions.gridColour.r, MapOptions.gridColour.g, MapOptions.gridColour.b))));
    }

    void SetFGUAmbientLight()
    {
        sw.Write("<ambient>\n");
        sw.Write("<on />\n");
        // The ambient colour is written as "#FF" followed by the RGB hex of lightingColor.
        sw.Write(string.Format("<ambientcolor>#FF{0}</ambientcolor>\n", ColorUtility.ToHtmlStringRGB(lightingColor)));
        sw.Write("</ambient>\n");
    }

    /// <summary>
    /// Maps the map's grid type to the string written in the FGU gridtype element; it is read only
    /// for non-square grids, and unknown types fall back to "square".
    /// </summary>
    string FGUGridType
    {
        get
        {
            switch (MapOptions.gridType)
            {
                case MapOptions.GridType.Square:
                    return "square";
                case MapOptions.GridType.Hex:
                    return "hexcolumn";
                case MapOptions.GridType.Iso:
                    return "iso";
                default:
                    return "square";
            }
        }

    }

    IEnumerator ExportUVTT()
    {
        string path = null;
        // The save dialog appears only when SetExportArea accepts the selection; an empty or
        // cancelled path exits before any state is changed.
        if(exportAreaProperties.SetExportArea(lastSelectionArea))
        {
            path = FilesManager.OpenSaveFileBrowser(MapManagerUpgrade.CurrentMap.Name, "uvtt");
        }
        if (string.IsNullOrEmpty(path))
        {
            yield break;
        }
        // The running flag disables the export button; dynamic lights are switched off, and after
        // a frame the export area is applied again so the embedded image renders without them.
        uvttExportRunning = true;
        yield return null;
        bool lightState = MapOptions.dynamicLightEnabled;
        MapOptions.SetDynamicLightsEnabled(false);
        yield return null;
        exportAreaProperties.SetExportArea(lastSelectionArea);


        // Writes UVTT JSON by hand, one line at a time; each helper below relies on being called
        // in this order to keep the commas and brackets valid.
        sw = new System.IO.StreamWriter(path, false);
        sw.WriteLine("{");
        sw.WriteLine("\"software\": \"Quavobex\",");
        sw.WriteLine("\"creator\": \"" + AccountManager.currentUser + "\",");
        sw.WriteLine("\"format\": 1.0,");
        sw.WriteLine("\"resolution\": {");
        sw.WriteLine("\"map_origin\": {");
        sw.WriteLine("\"x\": 0,");
        sw.WriteLine("\"y\": 0");
        sw.WriteLine("},");
        sw.WriteLine("\"map_size\": {");
        // The square counts are parsed back from the displayed texts, rounded to two decimals, and
        // rewritten in invariant culture; pixels_per_grid is the raw DPI text.
        sw.WriteLine("\"x\": " + float.Parse(selectedSquaresWidth.text).ToString(CultureInfo.InvariantCulture) + ",");
        sw.WriteLine("\"y\": " + float.Parse(selectedSquaresHeight.text).ToString(CultureInfo.InvariantCulture));
        sw.WriteLine("},");
        sw.WriteLine("\"pixels_per_grid\": " + ppiInput.text.ToString());
        sw.WriteLine("},");

        Rect exportArea = exportAreaSelection.GetRect();
        Vector2 imageSize = new Vector2(Mathf.CeilToInt((exportArea.width / 2.56f) * exportAreaProperties.DPI), Mathf.CeilToInt((exportArea.height / 2.56f) * exportAreaProperties.DPI));

        Debug.Log("Selection area height: " + lastSelectionArea.height.ToString());
        Debug.Log("Image size: " + imageSize.ToString());

        //Export JSON
        List<DrasavoMapTileUpgradeBase> placedContentWithPolygonColliders = new List<DrasavoMapTileUpgradeBase>();
        // A toggleable tile always goes to portals, whatever its collider. Other blocking tiles go
        // to line_of_sight for edge colliders or objects_line_of_sight for polygons, and a tile
        // with a light is also added to the lights list.
        List<DrasavoMapTileUpgradeBase> placedContentWithEdgeColliders = new List<DrasavoMapTileUpgradeBase>();
        List<DrasavoMapTileUpgradeBase> placedContentWithToggleableBarriers = new List<DrasavoMapTileUpgradeBase>();
        List<DrasavoMapTileUpgradeBase> placedContentWithLights = new List<DrasavoMapTileUpgradeBase>();

        //First, sort the placed objects by collider type. It is much easier to create the json when the collider types are grouped together
        foreach (DrasavoMapTileUpgradeBase o in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            // Only tiles visible to the export camera are included, so content outside the
            // selected area is left out.
            if (o.TileVisible(CameraManagement.GetCamera(CameraManagement.Cameras.Export), true))
            {
                if (o.TileInfo.Blocking.Toggleable)
                {
                    placedContentWithToggleableBarriers.Add(o);
                }
                else if (o.TileInfo.Blocking.BlocksAnything || o._placementType == MapOptions.ObjectPlacementType.Barrier)
                {
                    Collider2D col = o.MyObject.GetComponent<Collider2D>();
                    if (col is EdgeCollider2D)
                    {
                        placedContentWithEdgeColliders.Add(o);
                    }
                    else if (col is PolygonCollider2D)
                    {
                        placedContentWithPolygonColliders.Add(o);
                    }
                }
                if (o.TileInfo.HasLight)
                {
                    placedContentWithLights.Add(o);
                }
            }
        }
        //Edge collider processing
        sw.WriteLine("\"line_of_sight\": [");
        // Each helper is told whether its item is last, so array entries are comma-separated with
        // no trailing comma; yielding once per item spreads the work over frames.
        for (int i = 0; i < placedContentWithEdgeColliders.Count; i++)
        {
            Collider2D col = placedContentWithEdgeColliders[i].MyObject.GetComponent<Collider2D>();
            if (col is EdgeCollider2D)
            {
                CreateUVTTOcculuderLine(col as EdgeCollider2D, i == placedContentWithEdgeColliders.Count - 1);
            }
            yield return null;
        }
        sw.WriteLine("],");

        //Polygon collider processing
        sw.WriteLine("\"objects_line_of_sight\": [");
        for (int i = 0; i < placedContentWithPolygonColliders.Count; i++)
        {
            Collider2D col = placedContentWithPolygonColliders[i].MyObject.GetComponent<Collider2D>();
            if (col is PolygonCollider2D)
            {
                CreateUVTTOccluderPolygon(col as PolygonCollider2D, i == placedContentWithPolygonColliders.Count - 1);
            }
            yield return null;
        }
        sw.WriteLine("],");

        //Toggleable barrier processing
        sw.WriteLine("\"portals\": [");
        // Portals are written without yielding between items, unlike the other lists.
        for (int i = 0; i < placedContentWithToggleableBarriers.Count; i++)
        {
            DrasavoMapTileUpgradeBase o = placedContentWithToggleableBarriers[i];
            Collider2D col = o.MyObject.GetComponent<Collider2D>();
            if (col is EdgeCollider2D)
            {
                CreateUVTTPortal(o, col as EdgeCollider2D, i == placedContentWithToggleableBarriers.Count - 1);
            }
            else if (col is PolygonCollider2D)
            {
                CreateUVTTPortal(o, col as PolygonCollider2D, i == placedContentWithToggleableBarriers.Count - 1);
            }
        }
        sw.WriteLine("],");

        // Lighting is always declared as not baked, matching the image being rendered with dynamic
        // lights off.
        sw.WriteLine("\"environment\": {");
        sw.WriteLine("\"baked_lighting\": false");
        sw.WriteLine("},");

        //Lights
        sw.WriteLine("\"lights\": [");
        for (int i = 0; i < placedContentWithLights.Count; i++)
        {
            CreateUVTTLight(placedContentWithLights[i].TileInfo, i == placedContentWithLights.Count - 1);
            yield return null;
        }
        sw.WriteLine("],");

        //Bitmap
        try
        {
            // The rendered export image is embedded as a base64 string in the "image" field, which
            // closes the JSON object.
            string img = Convert.ToBase64String(exportAreaProperties.CreateImage("").GetBytes());
            sw.WriteLine("\"image\": \"" + img +"\"");
            sw.WriteLine("}");
            sw.Close();
            img = null;
        }
        catch(System.OutOfMemoryException)
        {
            // After an out-of-memory error, the method continues below, restoring lights, clearing
            // the flag and opening the path.
            PromptManager.AlertPrompt("Error! Ran out of memory attempting to create this UVTT file");
        }
        catch(System.Exception)
        {
            // Any other failure restores lighting and the running flag, closes the writer and
            // exits without opening the file.
            MapOptions.SetDynamicLightsEnabled(lightState);
            uvttExportRunning = false;
            sw.Close();
            yield break;
        }
        yield return null;

        MapOptions.SetDynamicLightsEnabled(lightState);
        uvttExportRunning = false;
        OpenInFileBrowser.Open(path);
    }

    /// <summary>
    /// Writes one edge collider as an array of points in grid units. For a selection with xMin 10,
    /// yMin 20 and height 25.6, world point (15.12, 30.24) becomes (5.12, 10.24), y flips to
    /// 25.6-10.24 = 15.36, and dividing by 2.56 gives (2, 6).
    /// </summary>
    void CreateUVTTOcculuderLine(EdgeCollider2D c, bool lastItem)
    {
        sw.WriteLine("[");
        for (int i = 0; i < c.points.Length; i++)
        {
            Vector2 pointLocation = c.points[i];
            pointLocation = c.transform.TransformPoint(pointLocation);
            pointLocation -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
            pointLocation = new Vector2(pointLocation.x, lastSelectionArea.height - pointLocation.y);
            pointLocation /= 2.56f;
            sw.WriteLine("{");
            sw.WriteLine("\"x\": " + pointLocation.x.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + pointLocation.y.ToString(CultureInfo.InvariantCulture));
            if (i == c.points.Length - 1)
            {
                sw.WriteLine("}");
            }
            else
            {
                sw.WriteLine("},");
            }
        }
        // Arrays are separated by a comma except after the last collider, whose caller passes
        // lastItem as true.
        if (!lastItem)
        {
            sw.WriteLine("],");
        }
        else
        {
            sw.WriteLine("]");
        }
    }

    /// <summary>
    /// Writes one polygon like the edge version but repeats the first point at the end; a 4-point
    /// polygon produces 5 entries, so the outline is closed.
    /// </summary>
    void CreateUVTTOccluderPolygon(PolygonCollider2D c, bool lastItem)
    {
        sw.WriteLine("[");
        for (int i = 0; i < c.points.Length; i++)
        {
            Vector2 pointLocation = c.points[i];
            pointLocation = c.transform.TransformPoint(pointLocation);
            pointLocation -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
            pointLocation = new Vector2(pointLocation.x, lastSelectionArea.height - pointLocation.y);
            pointLocation /= 2.56f;
            sw.WriteLine("{");
            sw.WriteLine("\"x\": " + pointLocation.x.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + pointLocation.y.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine("},");
            //Polygons need to be closed with an extra point
            if (i == c.points.Length - 1)
            {
                // The closing point goes through the same local-to-grid conversion as the others
                // and ends without a comma, making it the last entry in the array.
                Vector2 pointLocation2 = c.points[0];
                pointLocation2 = c.transform.TransformPoint(pointLocation2);
                pointLocation2 -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
                pointLocation2 = new Vector2(pointLocation2.x, lastSelectionArea.height - pointLocation2.y);
                pointLocation2 /= 2.56f;
                sw.WriteLine("{");
                sw.WriteLine("\"x\": " + pointLocation2.x.ToString(CultureInfo.InvariantCulture) + ",");
                sw.WriteLine("\"y\": " + pointLocation2.y.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("}");
            }
        }
        // Same separator rule as the edge arrays: a comma follows every polygon except the last.
        if (!lastItem)
        {
            sw.WriteLine("],");
        }
        else
        {
            sw.WriteLine("]");
        }
    }

    void CreateUVTTPortal(DrasavoMapTileUpgradeBase preset, PolygonCollider2D c, bool lastItem)
    {
        Vector2 pointLocation = preset.TileInfo.Position.ToVector2();
        pointLocation -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
        pointLocation = new Vector2(pointLocation.x, lastSelectionArea.height - pointLocation.y);
        pointLocation /= 2.56f;
        //We have to make "fake" uvtt walls because foundry doesnt natively support wall types other than edge colliders
        //So we loop through collider points and create edge collider data for each segment. Doesnt work with complex polygon colliders but foundry doesnt
        //natively support anything other than lines or circles :(
        for (int i = 0; i < c.points.Length - 1; i++)
        {
            // One portal per consecutive point pair gives n-1 portals for n points; the segment
            // from the last point back to the first is not written.
            sw.WriteLine("{");
            sw.WriteLine("\"position\":{");
            Vector2 pointLocation2 = c.points[i];
            pointLocation2 = c.transform.TransformPoint(pointLocation2);
            pointLocation2 -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
            pointLocation2 = new Vector2(pointLocation2.x, lastSelectionArea.height - pointLocation2.y);
            pointLocation2 /= 2.56f;

            Vector2 pointLocation3 = c.points[i + 1];
            pointLocation3 = c.transform.TransformPoint(pointLocation3);
            pointLocation3 -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
            pointLocation3 = new Vector2(pointLocation3.x, lastSelectionArea.height - pointLocation3.y);
            pointLocation3 /= 2.56f;
            // position holds the absolute x and y distance between the segment's ends, for example
            // (2,6) and (5,2) give (3,4), while bounds lists the two endpoints themselves.
            float posX = Mathf.Max(pointLocation2.x, pointLocation3.x) - Mathf.Min(pointLocation2.x, pointLocation3.x);
            float posY = Mathf.Max(pointLocation2.y, pointLocation3.y) - Mathf.Min(pointLocation2.y, pointLocation3.y);
            sw.WriteLine("\"x\": " + posX.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + posY.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine("},");


            sw.WriteLine("\"bounds\":[");
            sw.WriteLine("{");
            sw.WriteLine("\"x\": " + pointLocation2.x.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + pointLocation2.y.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine("},");
            sw.WriteLine("{");
            sw.WriteLine("\"x\": " + pointLocation3.x.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + pointLocation3.y.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine("}");
            sw.WriteLine("],");
            sw.WriteLine("\"rotation\":0,");
            // A portal is written closed when its preset blocks anything, otherwise open, and
            // rotation is always 0.
            if (preset.TileInfo.Blocking.BlocksAnything)
            {
                sw.WriteLine("\"closed\":true,");
            }
            else
            {
                sw.WriteLine("\"closed\":false,");
            }
            sw.WriteLine("\"freestanding\":false");
            sw.WriteLine("}");
            // A comma follows each portal except the final segment of the last item, which is the
            // one with index points.Length - 2.
            if (!lastItem || i != c.points.Length - 2)
            {
                sw.Write(",");
            }
        }
    }

    /// <summary>
    /// Writes portals for an edge collider in the same way as for a polygon: one portal per
    /// consecutive point pair, in grid units measured from the selection's corner.
    /// </summary>
    void CreateUVTTPortal(DrasavoMapTileUpgradeBase preset, EdgeCollider2D c, bool lastItem)
    {
        Vector2 pointLocation = preset.TileInfo.Position.ToVector2();
        pointLocation -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
        pointLocation = new Vector2(pointLocation.x, lastSelectionArea.height - pointLocation.y);
        pointLocation /= 2.56f;

        // A two-point toggleable wall yields exactly one portal, since the loop runs while i is
        // less than 1.
        for (int i = 0; i < c.points.Length - 1; i++)
        {
            sw.WriteLine("{");
            sw.WriteLine("\"position\":{");
            Vector2 pointLocation2 = c.points[i];
            pointLocation2 = c.transform.TransformPoint(pointLocation2);
            pointLocation2 -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
            pointLocation2 = new Vector2(pointLocation2.x, lastSelectionArea.height - pointLocation2.y);
            pointLocation2 /= 2.56f;

            Vector2 pointLocation3 = c.points[i + 1];
            pointLocation3 = c.transform.TransformPoint(pointLocation3);
            pointLocation3 -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
            pointLocation3 = new Vector2(pointLocation3.x, lastSelectionArea.height - pointLocation3.y);
            pointLocation3 /= 2.56f;
            float posX = Mathf.Max(pointLocation2.x, pointLocation3.x) - Mathf.Min(pointLocation2.x, pointLocation3.x);
            float posY = Mathf.Max(pointLocation2.y, pointLocation3.y) - Mathf.Min(pointLocation2.y, pointLocation3.y);
            sw.WriteLine("\"x\": " + posX.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + posY.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine("},");


            sw.WriteLine("\"bounds\":[");
            sw.WriteLine("{");
            sw.WriteLine("\"x\": " + pointLocation2.x.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + pointLocation2.y.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine("},");
            sw.WriteLine("{");
            sw.WriteLine("\"x\": " + pointLocation3.x.ToString(CultureInfo.InvariantCulture) + ",");
            sw.WriteLine("\"y\": " + pointLocation3.y.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine("}");
            sw.WriteLine("],");
            sw.WriteLine("\"rotation\":0,");
            if (preset.TileInfo.Blocking.BlocksAnything)
            {
                sw.WriteLine("\"closed\":true,");
            }
            else
            {
                sw.WriteLine("\"closed\":false,");
            }
            sw.WriteLine("\"freestanding\":false");
            sw.WriteLine("}");
            // Same separator rule as the polygon version: there is no comma only after the final
            // segment of the last item.
            if (!lastItem || i != c.points.Length - 2)
            {
                sw.Write(",");
            }
        }
    }

    /// <summary>
    /// Writes one light in grid units using the same corner-relative, y-flipped conversion. The
    /// radius is divided by 2.56 as well, so 7.68 world units become a range of 3.
    /// </summary>
    void CreateUVTTLight(DrasavoTilePresetBase preset, bool lastItem)
    {
        Vector2 pointLocation = preset.Position.ToVector2();
        pointLocation -= new Vector2(lastSelectionArea.xMin, lastSelectionArea.yMin);
        pointLocation = new Vector2(pointLocation.x, lastSelectionArea.height - pointLocation.y);
        pointLocation /= 2.56f;
        float lightRadius = preset.LightRadius / 2.56f;
        string lightColor = ColorUtility.ToHtmlStringRGB(preset.LightColor);

        sw.WriteLine("{");
        sw.WriteLine("\"position\": {");
        sw.WriteLine("\"x\": " + pointLocation.x.ToString(CultureInfo.InvariantCulture) + ",");
        sw.WriteLine("\"y\": " + pointLocation.y.ToString(CultureInfo.InvariantCulture));
        sw.WriteLine("},");
        sw.WriteLine("\"range\": " + lightRadius.ToString(CultureInfo.InvariantCulture) + ",");
        sw.WriteLine("\"intensity\": 0.5,");
        // The colour is "ff" followed by the RGB hex, and intensity is fixed at 0.5 for every
        // light.
        sw.WriteLine("\"color\": \"ff" + lightColor + "\",");
        sw.WriteLine("\"shadows\": true");
        if (!lastItem)
        {
            sw.WriteLine("},");
        }
        else
        {
            sw.WriteLine("}");
        }
    }

    private IEnumerator StartFoundryVTTv10ModuleExport(string mapName, string path)
    {
        yield return null;
        // Spaces and both kinds of slash become hyphens before the general filename filter, so the
        // name works as the folder name, module id and image path prefix.
        mapName = mapName.Replace(' ', '-');
        mapName = mapName.Replace('/', '-');
        mapName = mapName.Replace('\\', '-');
        mapName = Utilities.AllowableFilenameString(mapName);
        bool lightState = MapOptions.dynamicLightEnabled;
        //Foundry does not have separate lighting on token vision, so export without lights and have foundry dynamically add them
        MapOptions.SetDynamicLightsEnabled(false);
        // Each export goes into its own folder under "FoundryVTT Exports", named after the map;
        // anything already there is left in place.
        FilesManager.CreateDirectory(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName);
        yield return null;
        yield return null;
        // SetExportArea must succeed here; the export texture's size becomes the pixel basis for
        // all light and wall coordinates below.
        if (!exportAreaProperties.SetExportArea(lastSelectionArea))
            yield break;
        Texture2D image = exportAreaProperties.GetExportTexture();
        imageWidth = image.width;
        imageHeight = image.height;
        // The order is manifest, then moving the saved file into the module, then writing
        // scenes.db, whose img path refers to the moved file's name.
        FoundryVTTv10CreateManifest(mapName);
        yield return null;
        FoundryVTTv10ExportMapImage(mapName, path);
        yield return null;
        FoundryVTTv10ExportPackData(mapName, path);
        yield return null;
        MapOptions.SetDynamicLightsEnabled(lightState);
        // The export texture is destroyed once the coordinates are written, and lights are
        // restored first.
        Destroy(image);
        FoundryVTTv10CreateReadme();
        OpenInFileBrowser.Open(FilePathLocation.dataPath + "FoundryVTT Exports/");
    }

    //When export is made, a readme is created with instructions on how to import the module, no need to do that multiple times
    void FoundryVTTv10CreateReadme()
    {
        // The readme is written only if absent, so one copy serves every module folder under the
        // export root.
        if (!FilesManager.FileExists(FilePathLocation.dataPath + "FoundryVTT Exports/Readme.txt"))
        {
            System.IO.File.WriteAllText(FilePathLocation.dataPath + "FoundryVTT Exports/Readme.txt", "Each folder is a separate FoundryVTT Module.\nCopy exported folders from this location to:\nC:/Users/<Your Username>/AppData/Local/FoundryVTT/data/modules/\n\nThey will be imported into FoundryVTT as compendiums");
        }
    }

    void FoundryVTTv10CreateManifest(string mapName)
    {
        // The module name, title, pack name and pack module field all use the sanitised map name,
        // and the pack points at packs/scenes.db inside the folder.
        sw = new System.IO.StreamWriter(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/module.json");
        sw.WriteLine("{");
        sw.WriteLine("\"name\": \"" + mapName +"\",");
        sw.WriteLine("\"title\": \"" + mapName + "\",");
        sw.WriteLine("\"description\": \"Created with the Quavobex Toolkit\",");
        sw.WriteLine("\"authors\":[");
        sw.WriteLine("{");
        sw.WriteLine("\"name\": \"" + MapManagerUpgrade.CurrentMapMeta.MapCreator + "\",");
        sw.WriteLine("\"discord\": \"\",");
        sw.WriteLine("\"flags\": {}");
        sw.WriteLine("}");
        sw.WriteLine("],");
        sw.WriteLine("\"version\": \"1.0.0\",");
        sw.WriteLine("\"compatibility\": {");
        sw.WriteLine("\"minimum\": \"10\",");
        sw.WriteLine("\"verified\": \"10\"");
        sw.WriteLine("},");
        sw.WriteLine("\"packs\": [");
        sw.WriteLine("{");
        sw.WriteLine("\"name\": \"" + mapName + "\",");
        sw.WriteLine("\"label\": \"" + mapName + "\",");
        sw.WriteLine("\"path\": \"packs/scenes.db\",");
        sw.WriteLine("\"type\": \"Scene\",");
        sw.WriteLine("\"entity\": \"Scene\",");
        sw.WriteLine("\"module\": \"" + mapName +"\"");
        sw.WriteLine("}");
        sw.WriteLine("]");
        sw.WriteLine("}");
        sw.Close();
        sw.Dispose();
    }

    void FoundryVTTv10ExportMapImage(string mapName, string path)
    {
        FilesManager.CreateDirectory(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/maps");
        // The destination file name has spaces replaced by hyphens, the same transformation the
        // scene's img path uses.
        string destination = FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/maps/" + System.IO.Path.GetFileName(path).Replace(' ','-');
        // An existing file at the destination is deleted first, since File.Move does not
        // overwrite; the original saved file no longer exists afterwards.
        if (System.IO.File.Exists(destination))
            System.IO.File.Delete(destination);
        System.IO.File.Move(path, destination);
    }

    //Foundry requires a plain text json document called a "DB". Each line is a different entity (lights, walls, scene, etc). The below code exports and sets all pertinent data and exports it into the 
    //scenes.db document in the specified folder.
    void FoundryVTTv10ExportPackData(string mapName,string path)
    {
        // Writes the scene as one JSON object in packs/scenes.db: header fields, then grid,
        // lights, walls and trailing fields, all through sw and in this exact order.
        FilesManager.CreateDirectory(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/packs");

        string jsonString = "{\"name\":\"" + mapName + "\",\"active\":false,\"navigation\":true,\"navOrder\":0,\"navName\":\"\",\"img\":\"modules/" + mapName + "/maps/" + System.IO.Path.GetFileName(path).Replace(' ', '-') + "\",\"foreground\":null,\"thumb\":\"data:image/jpg;base64,\",";
        sw = new System.IO.StreamWriter(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/packs/scenes.db");
        Rect exportArea = exportAreaSelection.GetRect();
        // Scene width and height come from the ceil-based selection formula rather than from
        // imageWidth and imageHeight.
        Vector2 imageSize = new Vector2(Mathf.CeilToInt((exportArea.width / 2.56f) * exportAreaProperties.DPI), Mathf.CeilToInt((exportArea.height / 2.56f) * exportAreaProperties.DPI));
        sw.Write(jsonString);
        jsonString = "";
        sw.Write("\"width\":" + imageSize.x.ToString() + ",");
        sw.Write("\"height\":" + imageSize.y.ToString() + ",");
        sw.Write("\"padding\":0,");
        sw.Write("\"initial\":null,");
        sw.Write("\"backgroundColor\":\"#" + ColorUtility.ToHtmlStringRGB(MapOptions.backgroundColor) + "\",");
        SetFoundryVTTv10Grid();

        sw.Write("\"tokenVision\":true,");
        sw.Write("\"fogExploration\":true,");
        // fogReset is set to the current time as a Windows file time in UTC.
        sw.Write("\"fogReset\":" + System.DateTime.Now.ToFileTimeUtc().ToString() + ",");
        sw.Write("\"globalLight\":true,");
        sw.Write("\"globalLightThreshold\":null,");
        sw.Write("\"darkness\":0,");
        sw.Write("\"drawings\":[],");
        sw.Write("\"tokens\":[],");
        //Create lights
        FoundryVTTv10CreateLights();
        sw.Write("\"notes\":[],");
        sw.Write("\"sounds\":[],");
        sw.Write("\"templates\":[],");
        sw.Write("\"tiles\":[],");
        FoundryVTTv10CreateWalls();
        sw.Write("\"playlist\":null,");
        sw.Write("\"playlistSound\":null,");
        sw.Write("\"journal\":null,");
        sw.Write("\"weather\":\"\",");
        sw.Write("\"folder\":null,");
        sw.Write("\"sort\":0,");
        // The permission key, sourceId and _id are separate random 16-character strings generated
        // on each export.
        sw.Write("\"permission\":{\"default\":0,\"" + StringUtilities.GenerateRandomString(16) +"\":3},");
        sw.Write("\"flags\":{\"core\":{\"sourceId\":\"Scene." + StringUtilities.GenerateRandomString(16) +"\"}},");
        sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\"");
        sw.Write("}");
        sw.Close();
        sw.Dispose();
    }

    void SetFoundryVTTv10Grid()
    {
        // Square grids are written as 1, hex grids as 4 and any other type as 0; the grid size is
        // the DPI text, with a distance of 5 ft per square.
        if(MapOptions.gridType == MapOptions.GridType.Square)
        {
            sw.Write("\"gridType\":1,");
        }
        else if(MapOptions.gridType == MapOptions.GridType.Hex)
        {
            sw.Write("\"gridType\":4,");
        }
        else
        {
            sw.Write("\"gridType\":0,");
        }
        sw.Write("\"grid\":" + ppiInput.text + ",");
        sw.Write("\"shiftX\":0,");
        sw.Write("\"shiftY\":0,");
        sw.Write("\"gridColor\":\"#" + ColorUtility.ToHtmlStringRGB(MapOptions.gridColour) + "\",");
        sw.Write("\"gridAlpha\":" + MapOptions.gridTransparency.ToString(CultureInfo.InvariantCulture) + ",");
        sw.Write("\"gridDistance\":5,");
        sw.Write("\"gridUnits\":\"ft\",");
    }

    void FoundryVTTv10CreateLights()
    {
        // Collects visible lit tiles first so that the last one can be told to omit its trailing
        // comma.
        sw.Write("\"lights\":[");
        List<DrasavoMapTileUpgradeBase> lightsToExport = new List<DrasavoMapTileUpgradeBase>();
        foreach (DrasavoMapTileUpgradeBase o in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            if (o.TileVisible(CameraManagement.GetCamera(CameraManagement.Cameras.Export),true) && o.TileInfo.HasLight)
            {
                lightsToExport.Add(o);
            }
        }
        //For foundry, the order the entities are arranged in the JSON does not matter becuase it has an underlying embedded database
        //So we loop back through any generic tilePreset and place all lights
        for (int i = 0; i < lightsToExport.Count; i++)
        {
            // Each light is written as one JSON object inline in the scene's lights array.
            DrasavoMapTileUpgradeBase o = lightsToExport[i];
            Collider2D col = o.MyObject.GetComponent<Collider2D>();
            FoundryVTTv10CreateSingleLight(o, i == lightsToExport.Count - 1);
        }
        sw.Write("],");
    }

    private void FoundryVTTv10CreateSingleLight(DrasavoMapTileUpgradeBase tile, bool lastLight)
    {
        sw.Write("{");
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Export);
        sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\",");
        // The viewport position is scaled to pixels, with y flipped so it counts down from the top
        // edge. On a 1200 by 800 image, viewport (0.25, 0.75) becomes x 300 and y 200.
        Vector2 pointLocation = cam.WorldToViewportPoint(tile.TileInfo.Position.ToVector2());
        int pointX = Mathf.FloorToInt(pointLocation.x * imageWidth);
        int pointY = Mathf.FloorToInt((1-pointLocation.y) * imageHeight);
        sw.Write("\"x\":" + pointX.ToString() + ",");
        sw.Write("\"y\":" + pointY.ToString() + ",");
        sw.Write("\"rotation\":0,");
        sw.Write("\"walls\":true,");
        sw.Write("\"vision\":false,");
        sw.Write("\"config\":{");
        sw.Write("\"alpha\":0.15,");
        sw.Write("\"angle\":0,");
        // Bright radius is LightRadiusSquares*5/2 and dim is LightRadiusSquares*5, so a 4-square
        // light gives bright 10 and dim 20, in the same 5-per-square units as gridDistance.
        sw.Write("\"bright\":" + (tile.TileInfo.LightRadiusSquares*5/2).ToString(CultureInfo.InvariantCulture) + ",");
        sw.Write("\"coloration\":0,");
        sw.Write("\"dim\":" + (tile.TileInfo.LightRadiusSquares * 5).ToString(CultureInfo.InvariantCulture) + ",");
        sw.Write("\"gradual\":true,");
        sw.Write("\"luminosity\":0.5,");
        sw.Write("\"saturation\":0,");
        sw.Write("\"contrast\":0,");
        sw.Write("\"shadows\":0,");
        sw.Write("\"animation\":{");
        sw.Write("\"speed\":5,");
        sw.Write("\"intensity\":5,");
        sw.Write("\"reverse\":false,");
        sw.Write("\"type\":\"torch\"");
        sw.Write("},");
        sw.Write("\"darkness\":{");
        sw.Write("\"min\":0,");
        sw.Write("\"max\":1");
        sw.Write("},");
        sw.Write("\"color\":\"#" + ColorUtility.ToHtmlStringRGB(tile.TileInfo.LightColor) + "\"");
        sw.Write("},");
        sw.Write("\"hidden\":false,");
        sw.Write("\"flags\":{}");
        sw.Write("}");
        // A comma separates lights, and the last one closes the array without one.
        if (!lastLight)
        {
            sw.Write(",");
        }
    }

    private void FoundryVTTv10CreateWalls()
    {
        // Walls use the same qualifying rule as the FGU occluders: the tile is visible and blocks,
        // is toggleable or is a barrier, with an edge or polygon collider.
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Export);
        sw.Write("\"walls\":[");
        List<DrasavoMapTileUpgradeBase> wallsToExport = new List<DrasavoMapTileUpgradeBase>();
        //First, sort the placed objects by collider type. It is much easier to create the json when the collider types are grouped together
        foreach (DrasavoMapTileUpgradeBase o in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            // Each visible qualifying tile is added once, whatever its collider type, and the
            // collider is fetched again when the wall is written.
            if (o.TileVisible(CameraManagement.GetCamera(CameraManagement.Cameras.Export),true))
            {
                if (o.TileInfo.Blocking.BlockingEnabled || o.TileInfo.Blocking.Toggleable || o._placementType == MapOptions.ObjectPlacementType.Barrier)
                {
                    Collider2D col = o.MyObject.GetComponent<Collider2D>();
                    if (col is EdgeCollider2D)
                    {
                        wallsToExport.Add(o);
                    }
                    else if (col is PolygonCollider2D)
                    {
                        wallsToExport.Add(o);
                    }
                }
            }
        }
        //For foundry, the order the entities are arranged in the JSON does not matter becuase it has an underlying embedded database
        //So we loop back through any generic tilePreset and place all walls
        for (int i = 0; i < wallsToExport.Count; i++)
        {
            // lastItem tells the single-wall writer when to leave off the final comma inside the
            // walls array.
            DrasavoMapTileUpgradeBase o = wallsToExport[i];
            Collider2D col = o.MyObject.GetComponent<Collider2D>();
            FoundryVTTv10CreateSingleWall(o.TileInfo, col, cam, i == wallsToExport.Count - 1);
        }
        sw.Write("],");
    }

    private void FoundryVTTv10CreateSingleWall(DrasavoTilePresetBase preset, Collider2D c, Camera cam, bool lastItem)
    {
        if (lastItem)
        {
            Debug.Log("Last item!");
        }
        // Edge colliders give one wall per consecutive point pair (pointCount - 1 walls), with
        // endpoints converted to top-down pixel coordinates as for lights.
        if (c is EdgeCollider2D)
        {
            for (int i = 0; i < (c as EdgeCollider2D).pointCount - 1; i++)
            {
                sw.Write("{");
                sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\",");
                //Create 4 point line wall data
                sw.Write("\"c\":[");
                Vector2 pointLocation = c.transform.TransformPoint((c as EdgeCollider2D).points[i]);
                pointLocation = cam.WorldToViewportPoint(pointLocation);
                Vector2 pointLocation2 = c.transform.TransformPoint((c as EdgeCollider2D).points[i + 1]);
                pointLocation2 = cam.WorldToViewportPoint(pointLocation2);
                int point1X = Mathf.FloorToInt(pointLocation.x * imageWidth);
                int point1Y = Mathf.FloorToInt((1f-pointLocation.y) * imageHeight);
                int point2X = Mathf.FloorToInt(pointLocation2.x * imageWidth);
                int point2Y = Mathf.FloorToInt((1f-pointLocation2.y) * imageHeight);
                sw.Write(point1X.ToString() + "," + point1Y.ToString() + "," + point2X.ToString() + "," + point2Y.ToString() + "],");

                //Create other wall data
                sw.Write("\"light\":" + (preset.Blocking.UILight ? 20:0).ToString() + ",");
                // Blocking flags become 20 when set and 0 when clear for light, movement, sight
                // and sound; door is 1 for toggleable presets, and ds is 1 only when toggleable
                // and blocking is enabled.
                sw.Write("\"move\":" + (preset.Blocking.Movement ? 20 : 0).ToString() + ", ");
                sw.Write("\"sight\":" + (preset.Blocking.UIVision ? 20 : 0).ToString() + ",");
                sw.Write("\"sound\":" + (preset.Blocking.UISound ? 20 : 0).ToString() + ",");
                //0 both, 1 normal, 2 reverse
                sw.Write("\"dir\":" + (preset.Blocking.OneWay? (preset.Blocking.OneWayDirection? 1 : 2) : 0).ToString() + ",");
                sw.Write("\"door\":" + (preset.Blocking.Toggleable ? 1 : 0).ToString() + ",");
                sw.Write("\"ds\":" + ((preset.Blocking.BlockingEnabled && preset.Blocking.Toggleable) ? 1 : 0).ToString() + ","); //0 = closed, 1 = open, 2 = locked also on = open normally
                sw.Write("\"flags\":{}}");
                // A comma follows each wall unless it is the last segment of the last item; the
                // Debug.Log calls only trace that decision.
                if (i + 1 != (c as EdgeCollider2D).pointCount - 1 || !lastItem)
                {
                    if (lastItem)
                    {
                        Debug.Log("Last item count: " + (i + 1).ToString() + " - " + (c as EdgeCollider2D).pointCount.ToString());
                    }
                    sw.Write(",");
                }
            }
        }
        else if (c is PolygonCollider2D)
        {
            // Every path of a polygon is walked, and the modulo index wraps the last point back to
            // the first, so a 4-point path gives 4 walls including the closing edge.
            for (int j = 0; j < (c as PolygonCollider2D).pathCount; j++)
            {
                for (int i = 0; i < (c as PolygonCollider2D).GetPath(j).Length; i++)
                {
                    sw.Write("{");
                    sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\",");
                    //Create 4 point line wall data
                    sw.Write("\"c\":[");
                    Vector2 pointLocation = c.transform.TransformPoint((c as PolygonCollider2D).GetPath(j)[i]);
                    pointLocation = cam.WorldToViewportPoint(pointLocation);
                    Vector2 pointLocation2 = c.transform.TransformPoint((c as PolygonCollider2D).GetPath(j)[(i + 1) % (c as PolygonCollider2D).GetPath(j).Length]);
                    pointLocation2 = cam.WorldToViewportPoint(pointLocation2);
                    int point1X = Mathf.FloorToInt(pointLocation.x * imageWidth);
                    int point1Y = Mathf.FloorToInt((1 - pointLocation.y) * imageHeight);
                    int point2X = Mathf.FloorToInt(pointLocation2.x * imageWidth);
                    int point2Y = Mathf.FloorToInt((1 - pointLocation2.y) * imageHeight);
                    sw.Write(point1X.ToString() + "," + point1Y.ToString() + "," + point2X.ToString() + "," + point2Y.ToString() + "],");
                    sw.Write("\"light\":" + (preset.Blocking.UILight ? 20 : 0).ToString() + ",");
                    sw.Write("\"move\":" + (preset.Blocking.Movement ? 20 : 0).ToString() + ", ");
                    sw.Write("\"sight\":" + (preset.Blocking.UIVision ? 20 : 0).ToString() + ",");
                    sw.Write("\"sound\":" + (preset.Blocking.UISound ? 20 : 0).ToString() + ",");
                    //0 both, 1 normal, 2 reverse
                    sw.Write("\"dir\":" + (preset.Blocking.OneWay ? (preset.Blocking.OneWayDirection ? 1 : 2) : 0).ToString() + ",");
                    sw.Write("\"door\":" + (preset.Blocking.Toggleable ? 1 : 0).ToString() + ",");
                    sw.Write("\"ds\":" + ((preset.Blocking.BlockingEnabled && preset.Blocking.Toggleable) ? 1 : 0).ToString() + ","); //0 = closed, 1 = open, 2 = locked also on = open normally
                    sw.Write("\"flags\":{}}");
                    // Within the last item, the comma is left off after the final segment of each
                    // path.
                    if (i + 1 != (c as PolygonCollider2D).GetPath(j).Length || !lastItem)
                    {
                        if (lastItem)
                        {
                            Debug.Log("Last item count: " + (i + 1).ToString() + " - " + ((c as PolygonCollider2D).GetPath(j).Length-1).ToString());
                        }
                        sw.Write(",");
                    }
                }
            }
        }
    }

    private IEnumerator StartFoundryVTTv11ModuleExport(string mapName, string path)
    {
        yield return null;
        // On top of the v10 renaming, apostrophes are removed before the filename filter, so the
        // name is also usable as the LevelDB pack folder and module id.
        mapName = mapName.Replace(' ', '-');
        mapName = mapName.Replace('/', '-');
        mapName = mapName.Replace('\\', '-');
        mapName = mapName.Replace("'", "");
        mapName = Utilities.AllowableFilenameString(mapName);
        bool lightState = MapOptions.dynamicLightEnabled;
        //Foundry does not have separate lighting on token vision, so export without lights and have foundry dynamically add them
        MapOptions.SetDynamicLightsEnabled(false);
        // Two frames pass with dynamic lights off before the area is applied and the texture is
        // read.
        yield return null;
        yield return null;
        if (!exportAreaProperties.SetExportArea(lastSelectionArea))
            yield break;
        Texture2D image = exportAreaProperties.GetExportTexture();
        imageWidth = image.width;
        imageHeight = image.height;
        //Delete old db and create a new one
        if (FilesManager.DirectoryExists(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName))
        {
            // Any earlier export folder of the same name is deleted recursively, so the new
            // LevelDB starts empty and the image move has no existing file to collide with.
            FilesManager.DeleteDirectory(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName, true);
        }
        // The database is created at packs/<name> with CreateIfMissing and no compression, and
        // strings are stored as UTF-8.
        FilesManager.CreateDirectory(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/packs");
        Options op = new Options();
        op.CreateIfMissing = true;
        op.CompressionLevel = CompressionLevel.NoCompression;
        foundryV11DB = new LevelDB.DB(op, FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/packs/" + mapName, System.Text.Encoding.UTF8);
        // A new scene id and empty id lists are made per export, so keys from earlier runs are
        // never mixed in.
        foundryV11SceneID = StringUtilities.GenerateRandomString(16);
        foundryV11LightIDs = new List<string>();
        foundryV11WallIDs = new List<string>();
        //Create DB and module.json
        FoundryVTTv11CreateManifest(mapName);
        // If the image cannot be moved, a failure prompt is shown and the export stops here.
        yield return null;
        //Export map image
        bool imageExportSuccess = FoundryVTTv11ExportMapImage(mapName, path);
        if(imageExportSuccess == false)
        {
            PromptManager.TempPrompt("Export failure", 0f);
            yield break;
        }
        yield return null;
        //Create Lights and add into Scene scope
        FoundryVTTv11CreateLights();
        // Lights and walls are put before the scene, because FoundryVTTv11ExportPackData lists
        // their ids gathered in these calls.
        FoundryVTTv11CreateWalls();
        yield return null;
        //Put scene into DB
        FoundryVTTv11ExportPackData(mapName, path);
        // Cleanup restores lights, destroys the texture, writes the readme if absent and closes
        // the database before the folder opens.
        yield return null;
        MapOptions.SetDynamicLightsEnabled(lightState);
        Destroy(image);
        FoundryVTTv11CreateReadme();
        foundryV11DB.Close();
        foundryV11DB.Dispose();
        OpenInFileBrowser.Open(FilePathLocation.dataPath + "FoundryVTT Exports/");
    }

    //When export is made, a readme is created with instructions on how to import the module, no need to do that multiple times
    void FoundryVTTv11CreateReadme()
    {
        // Same write-once readme as the v10 export, at the shared export root.
        if (!FilesManager.FileExists(FilePathLocation.dataPath + "FoundryVTT Exports/Readme.txt"))
        {
            System.IO.File.WriteAllText(FilePathLocation.dataPath + "FoundryVTT Exports/Readme.txt", "Each folder is a separate FoundryVTT Module.\nCopy exported folders from this location to:\nC:/Users/<Your Username>/AppData/Local/FoundryVTT/data/modules/\n\nThey will be imported into FoundryVTT as compendiums");
        }
    }

    void FoundryVTTv11CreateManifest(string mapName)
    {
        // The v11 manifest's pack path is packs/<name>, the folder where the LevelDB was created,
        // and its id is the sanitised map name.
        sw = new System.IO.StreamWriter(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/module.json");
        sw.WriteLine("{");
        sw.WriteLine("\"title\": \"" + mapName + "\",");
        sw.WriteLine("\"description\": \"Created with the Quavobex Toolkit\",");
        sw.WriteLine("\"authors\":[");
        sw.WriteLine("{");
        sw.WriteLine("\"name\": \"" + MapManagerUpgrade.CurrentMapMeta.MapCreator + "\"");
        sw.WriteLine("}");
        sw.WriteLine("],");
        sw.WriteLine("\"version\": \"1.0.0\",");
        sw.WriteLine("\"compatibility\": {");
        sw.WriteLine("\"minimum\": \"11\",");
        sw.WriteLine("\"verified\": \"11\"");
        sw.WriteLine("},");
        sw.WriteLine("\"packs\": [");
        sw.WriteLine("{");
        sw.WriteLine("\"name\": \"" + mapName + "\",");
        sw.WriteLine("\"label\": \"" + mapName + "\",");
        sw.WriteLine("\"path\": \"packs/" + mapName + "\",");
        sw.WriteLine("\"type\": \"Scene\"");
        sw.WriteLine("}");
        sw.WriteLine("],");
        sw.WriteLine("\"id\": \"" + mapName + "\"");
        sw.WriteLine("}");
        sw.Close();
        sw.Dispose();
    }

    bool FoundryVTTv11ExportMapImage(string mapName, string path)
    {
        FilesManager.CreateDirectory(FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/maps");
        try
        {
            // No delete is needed before the move, because the module folder was just recreated
            // empty; the file name gets hyphens for spaces, matching the img path.
            System.IO.File.Move(path, FilePathLocation.dataPath + "FoundryVTT Exports/" + mapName + "/maps/" + System.IO.Path.GetFileName(path).Replace(' ', '-'));
        }
        catch (Exception e)
        {
            // Two failure cases are recognised by lower-cased substrings in the exception message
            // and shown as prompts; every failure is logged and returns false.
            if (e.Message.ToLower().Contains("destination drive"))
            {
                PromptManager.TempPrompt("Error: Hard drive is full", 0f);
            }
            if (e.Message.ToLower().Contains("file in use"))
            {
                PromptManager.TempPrompt("Error: File in use", 0f);
            }
            Debug.Log("Foundry export error!");
            Debug.Log("Error type: " + e.GetType());
            Debug.Log("Message: " + e.Message);
            Debug.Log("Stack: " + e.StackTrace);
            return false;
        }
        return true;
    }

    //Foundry stores each entity (lights, walls, scene) as a separate json record in its LevelDB database. The below code builds the scene record
    //and puts it into the module's pack database.
    void FoundryVTTv11ExportPackData(string mapName, string path)
    {
        string jsonString = "{\"name\":\"" + mapName + "\",\"active\":false,\"navigation\":true,\"navOrder\":0,\"navName\":\"\",\"img\":\"modules/" + mapName + "/maps/" + System.IO.Path.GetFileName(path).Replace(' ', '-') + "\",\"foreground\":null,\"thumb\":\"modules/" + mapName + "/maps/" + System.IO.Path.GetFileName(path).Replace(' ', '-') + "\",";
        Rect exportArea = exportAreaSelection.GetRect();
        Vector2 imageSize = new Vector2(Mathf.CeilToInt((exportArea.width / 2.56f) * exportAreaProperties.DPI), Mathf.CeilToInt((exportArea.height / 2.56f) * exportAreaProperties.DPI));
        jsonString += "\"width\":" + imageSize.x.ToString() + ",";
        jsonString += "\"height\":" + imageSize.y.ToString() + ",";
        jsonString += "\"padding\":0,";
        jsonString += "\"initial\":null,";
        jsonString += "\"backgroundColor\":\"#" + ColorUtility.ToHtmlStringRGB(MapOptions.backgroundColor) + "\",";
        jsonString += SetFoundryVTTv11Grid();

        jsonString += "\"tokenVision\":true,";
        jsonString += "\"fogExploration\":true,";
        jsonString += "\"fogReset\":" + System.DateTime.Now.ToFileTimeUtc().ToString() + ",";
        jsonString += "\"globalLight\":true,";
        jsonString += "\"globalLightThreshold\":null,";
        jsonString += "\"darkness\":0,";
        jsonString += "\"drawings\":[],";
        jsonString += "\"tokens\":[],";
        jsonString += "\"notes\":[],";
        jsonString += "\"sounds\":[],";
        jsonString += "\"templates\":[],";
        jsonString += "\"tiles\":[],";
        jsonString += "\"lights\":[";
        // Lights and walls are listed by id rather than embedded, joined with commas; two lights
        // "a" and "b" give "lights":["a","b"], and none gives "lights":[].
        for(int i = 0; i < foundryV11LightIDs.Count; i++)
        {
            jsonString += "\"" + foundryV11LightIDs[i] + "\"";
            if(i < foundryV11LightIDs.Count - 1)
            {
                jsonString += ",";
            }
        }
        jsonString += "],";
        jsonString += "\"walls\":[";
        for (int i = 0; i < foundryV11WallIDs.Count; i++)
        {
            jsonString += "\"" + foundryV11WallIDs[i] + "\"";
            if (i < foundryV11WallIDs.Count - 1)
            {
                jsonString += ",";
            }
        }
        jsonString += "],";
        jsonString += "\"playlist\":null,";
        jsonString += "\"playlistSound\":null,";
        jsonString += "\"journal\":null,";
        jsonString += "\"weather\":\"\",";
        jsonString += "\"folder\":null,";
        jsonString += "\"sort\":0,";
        jsonString += "\"permission\":{\"default\":0,\"" + StringUtilities.GenerateRandomString(16) + "\":3},";
        jsonString += "\"flags\":{\"core\":{\"sourceId\":\"Scene." + StringUtilities.GenerateRandomString(16) + "\"}},";
        jsonString += "\"_id\":\"" + foundryV11SceneID + "\"";
        jsonString += "}";
        // The scene is stored under the key "!scenes!" plus the scene id, alongside the light and
        // wall records that share that id.
        foundryV11DB.Put("!scenes!" + foundryV11SceneID, jsonString);
    }

    /// <summary>
    /// Builds the same grid fields as the v10 writer but returns them as a string for the scene
    /// record; each field ends with a comma because more fields follow.
    /// </summary>
    string SetFoundryVTTv11Grid()
    {
        string retval = "";
        if (MapOptions.gridType == MapOptions.GridType.Square)
        {
            retval += "\"gridType\":1,";
        }
        else if (MapOptions.gridType == MapOptions.GridType.Hex)
        {
            retval += "\"gridType\":4,";
        }
        else
        {
            retval += "\"gridType\":0,";
        }
        retval += "\"grid\":" + ppiInput.text + ",";
        retval += "\"shiftX\":0,";
        retval += "\"shiftY\":0,";
        retval += "\"gridColor\":\"#" + ColorUtility.ToHtmlStringRGB(MapOptions.gridColour) + "\",";
        retval += "\"gridAlpha\":" + MapOptions.gridTransparency.ToString(CultureInfo.InvariantCulture) + ",";
        retval += "\"gridDistance\":5,";
        retval += "\"gridUnits\":\"ft\",";
        return retval;
    }

    void FoundryVTTv11CreateLights()
    {
        // The id list is reset here, so only lights put during this call appear in the scene.
        foundryV11LightIDs = new List<string>();
        List<DrasavoMapTileUpgradeBase> lightsToExport = new List<DrasavoMapTileUpgradeBase>();
        //Get all content with light and add to a list for export
        foreach (DrasavoMapTileUpgradeBase o in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            // Only lit tiles visible to the export camera are exported, matching the wall and UVTT
            // filters.
            if (o.TileVisible(CameraManagement.GetCamera(CameraManagement.Cameras.Export), true) && o.TileInfo.HasLight)
            {
                lightsToExport.Add(o);
            }
        }
        //For foundry, the order the entities are arranged in the JSON does not matter becuase it has an underlying embedded database
        //So we loop back through any generic tilePreset and place all lights
        for (int i = 0; i < lightsToExport.Count; i++)
        {
            // Each light becomes its own database record, so the order of the loop does not affect
            // the result.
            DrasavoMapTileUpgradeBase o = lightsToExport[i];
            FoundryVTTv11CreateSingleLight(o, i == lightsToExport.Count - 1);
        }
    }

    private void FoundryVTTv11CreateSingleLight(DrasavoMapTileUpgradeBase tile, bool lastLight)
    {
        string lightID = StringUtilities.GenerateRandomString(16);
        string jsonString = "{";
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Export);
        jsonString += "\"_id\":\"" + lightID + "\",";
        // Uses the same top-down pixel conversion as the v10 light writer, based on the texture
        // size captured at the start of the export.
        Vector2 pointLocation = cam.WorldToViewportPoint(tile.TileInfo.Position.ToVector2());
        int pointX = Mathf.FloorToInt(pointLocation.x * imageWidth);
        int pointY = Mathf.FloorToInt((1 - pointLocation.y) * imageHeight);
        jsonString += "\"x\":" + pointX.ToString() + ",";
        jsonString += "\"y\":" + pointY.ToString() + ",";
        jsonString += "\"rotation\":0,";
        jsonString += "\"walls\":true,";
        jsonString += "\"vision\":false,";
        jsonString += "\"config\":{";
        jsonString += "\"alpha\":0.15,";
        jsonString += "\"angle\":0,";
        jsonString += "\"bright\":" + (tile.TileInfo.LightRadiusSquares * 5 / 2).ToString(CultureInfo.InvariantCulture) + ",";
        jsonString += "\"coloration\":0,";
        jsonString += "\"dim\":" + (tile.TileInfo.LightRadiusSquares * 5).ToString(CultureInfo.InvariantCulture) + ",";
        jsonString += "\"gradual\":true,";
        jsonString += "\"luminosity\":0.5,";
        jsonString += "\"saturation\":0,";
        jsonString += "\"contrast\":0,";
        jsonString += "\"shadows\":0,";
        jsonString += "\"animation\":{";
        jsonString += "\"speed\":5,";
        jsonString += "\"intensity\":5,";
        jsonString += "\"reverse\":false,";
        jsonString += "\"type\":\"torch\"";
        jsonString += "},";
        jsonString += "\"darkness\":{";
        jsonString += "\"min\":0,";
        jsonString += "\"max\":1";
        jsonString += "},";
        jsonString += "\"color\":\"#" + ColorUtility.ToHtmlStringRGB(tile.TileInfo.LightColor) + "\"";
        jsonString += "},";
        jsonString += "\"hidden\":false,";
        jsonString += "\"flags\":{}";
        jsonString += "}";
        // The key "!scenes.lights!<sceneId>.<lightId>" attaches the light to this export's scene,
        // and the id is recorded for the scene's list.
        foundryV11DB.Put("!scenes.lights!" + foundryV11SceneID + "." + lightID, jsonString);
        foundryV11LightIDs.Add(lightID);
    }

    private void FoundryVTTv11CreateWalls()
    {
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Export);
        List<DrasavoMapTileUpgradeBase> wallsToExport = new List<DrasavoMapTileUpgradeBase>();
        //First, sort the placed objects by collider type. It is much easier to create the json when the collider types are grouped together
        foreach (DrasavoMapTileUpgradeBase o in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            // Uses the same wall filter as the v10 export and the FGU export: visible, and
            // blocking, toggleable or a barrier, with an edge or polygon collider.
            if (o.TileVisible(CameraManagement.GetCamera(CameraManagement.Cameras.Export), true))
            {
                if (o.TileInfo.Blocking.BlockingEnabled || o.TileInfo.Blocking.Toggleable || o._placementType == MapOptions.ObjectPlacementType.Barrier)
                {
                    Collider2D col = o.MyObject.GetComponent<Collider2D>();
                    if (col is EdgeCollider2D)
                    {
                        wallsToExport.Add(o);
                    }
                    else if (col is PolygonCollider2D)
                    {
                        wallsToExport.Add(o);
                    }
                }
            }
        }
        //For foundry, the order the entities are arranged in the JSON does not matter becuase it has an underlying embedded database
        //So we loop back through any generic tilePreset and place all walls
        for (int i = 0; i < wallsToExport.Count; i++)
        {
            // Each qualifying collider is passed on with its tile's blocking settings to be split
            // into one record per segment.
            DrasavoMapTileUpgradeBase o = wallsToExport[i];
            Collider2D col = o.MyObject.GetComponent<Collider2D>();
            FoundryVTTv11CreateSingleWall(o.TileInfo, col, cam, i == wallsToExport.Count - 1);
        }
    }


    private void FoundryVTTv11CreateSingleWall(DrasavoTilePresetBase preset, Collider2D c, Camera cam, bool lastItem)
    {
        if (c is EdgeCollider2D)
        {
            for (int i = 0; i < (c as EdgeCollider2D).pointCount - 1; i++)
            {
                //Loop through and create new wall objects
                string wallID = StringUtilities.GenerateRandomString(16);
                // Builds one edge-collider wall record per point pair with the same fields and
                // values as the v10 writer, but as a standalone record, so no separator commas are
                // needed.
                string jsonString = "{";
                jsonString += "\"_id\":\"" + wallID + "\",";
                //Create 4 point line wall data
                jsonString += "\"c\":[";
                Vector2 pointLocation = c.transform.TransformPoint((c as EdgeCollider2D).points[i]);
                pointLocation = cam.WorldToViewportPoint(pointLocation);
                Vector2 pointLocation2 = c.transform.TransformPoint((c as EdgeCollider2D).points[i + 1]);
                pointLocation2 = cam.WorldToViewportPoint(pointLocation2);
                int point1X = Mathf.FloorToInt(pointLocation.x * imageWidth);
                int point1Y = Mathf.FloorToInt((1 - pointLocation.y) * imageHeight);
                int point2X = Mathf.FloorToInt(pointLocation2.x * imageWidth);
                int point2Y = Mathf.FloorToInt((1 - pointLocation2.y) * imageHeight);
                jsonString += point1X.ToString() + "," + point1Y.ToString() + "," + point2X.ToString() + "," + point2Y.ToString() + "],";

                //Create other wall data
                jsonString += "\"light\":" + (preset.Blocking.UILight ? 20 : 0).ToString() + ",";
                jsonString += "\"move\":" + (preset.Blocking.Movement ? 20 : 0).ToString() + ", ";
                jsonString += "\"sight\":" + (preset.Blocking.UIVision ? 20 : 0).ToString() + ",";
                jsonString += "\"sound\":" + (preset.Blocking.UISound ? 20 : 0).ToString() + ",";
                //0 both, 1 normal, 2 reverse
                jsonString += "\"dir\":" + (preset.Blocking.OneWay ? (preset.Blocking.OneWayDirection ? 1 : 2) : 0).ToString() + ",";
                jsonString += "\"door\":" + (preset.Blocking.Toggleable ? 1 : 0).ToString() + ",";
                jsonString += "\"ds\":" + ((preset.Blocking.BlockingEnabled && preset.Blocking.Toggleable) ? 1 : 0).ToString() + ","; //0 = closed, 1 = open, 2 = locked also on = open normally
                jsonString += "\"flags\":{}}";
                // Each wall is stored under "!scenes.walls!<sceneId>.<wallId>" and its id added to
                // foundryV11WallIDs for the scene record.
                foundryV11DB.Put("!scenes.walls!" + foundryV11SceneID + "." + wallID, jsonString);
                foundryV11WallIDs.Add(wallID);
            }
        }
        else if (c is PolygonCollider2D)
        {
            // Polygon paths are split into segments that wrap the last point back to the first, so
            // a triangle path gives 3 wall records.
            for (int j = 0; j < (c as PolygonCollider2D).pathCount; j++)
            {
                for (int i = 0; i < (c as PolygonCollider2D).GetPath(j).Length; i++)
                {
                    //Create new wall id
                    string wallID = StringUtilities.GenerateRandomString(16);
                    //Loop through and create new wall objects
                    string jsonString = "{";
                    // Every segment gets its own random id, generated before its JSON is built, so
                    // the key and the _id field match.
                    jsonString += "\"_id\":\"" + wallID + "\",";
                    //Create 4 point line wall data
                    jsonString += "\"c\":[";
                    Vector2 pointLocation = c.transform.TransformPoint((c as PolygonCollider2D).GetPath(j)[i]);
                    pointLocation = cam.WorldToViewportPoint(pointLocation);
                    Vector2 pointLocation2 = c.transform.TransformPoint((c as PolygonCollider2D).GetPath(j)[(i + 1) % (c as PolygonCollider2D).GetPath(j).Length]);
                    pointLocation2 = cam.WorldToViewportPoint(pointLocation2);
                    int point1X = Mathf.FloorToInt(pointLocation.x * imageWidth);
                    int point1Y = Mathf.FloorToInt((1 - pointLocation.y) * imageHeight);
                    int point2X = Mathf.FloorToInt(pointLocation2.x * imageWidth);
                    int point2Y = Mathf.FloorToInt((1 - pointLocation2.y) * imageHeight);
                    jsonString += point1X.ToString() + "," + point1Y.ToString() + "," + point2X.ToString() + "," + point2Y.ToString() + "],";

                    //Create other wall data
                    jsonString += "\"light\":" + (preset.Blocking.UILight ? 20 : 0).ToString() + ",";
                    jsonString += "\"move\":" + (preset.Blocking.Movement ? 20 : 0).ToString() + ", ";
                    jsonString += "\"sight\":" + (preset.Blocking.UIVision ? 20 : 0).ToString() + ",";
                    jsonString += "\"sound\":" + (preset.Blocking.UISound ? 20 : 0).ToString() + ",";
                    //0 both, 1 normal, 2 reverse
                    jsonString += "\"dir\":" + (preset.Blocking.OneWay ? (preset.Blocking.OneWayDirection ? 1 : 2) : 0).ToString() + ",";
                    jsonString += "\"door\":" + (preset.Blocking.Toggleable ? 1 : 0).ToString() + ",";
                    jsonString += "\"ds\":" + ((preset.Blocking.BlockingEnabled && preset.Blocking.Toggleable) ? 1 : 0).ToString() + ","; //0 = closed, 1 = open, 2 = locked also on = open normally
                    jsonString += "\"flags\":{}}";
                    // Polygon segments use the same key format and id list as edge walls, so the
                    // scene lists both kinds in one walls array.
                    foundryV11DB.Put("!scenes.walls!" + foundryV11SceneID + "." + wallID, jsonString);
                    foundryV11WallIDs.Add(wallID);
                }
            }
        }
    }
}
