/*
 * Builds the library's UI in code rather than from authored prefab assets. Register stores a
 * factory for each resource path. Each factory creates a hierarchy with CoreViews' Node, Text and
 * Window helpers, adds the scripts, fills their fields (two private ones by reflection) and hooks
 * button, toggle, dropdown and slider events to those scripts' methods. The AddToMainScene
 * overloads and AddToLauncherScene load some of these paths into a scene's GameObjectReference, or
 * build panels straight into a scene's menus and canvases. The static ftpBase field is read from
 * ARKEN_FTP_BASE and shared with FtpBase, which redirects requests made under one registered ftp
 * prefix.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static CoreViews;

/// <summary>
/// The library part's prefabs: the file and folder buttons of the browsers, the content library
/// shortcut and filter buttons, the tag panel and its buttons, the export list row, the menus'
/// folder trees, the import window and the map export panel.
/// </summary>
public static class LibraryViews
{
    /// <summary>The library's entries in the main scene's object references.</summary>
    public static void AddToMainScene(GameObjectReference references)
    {
        // Each path here matches a factory registered in Register below, so the loaded object is
        // the one that factory builds; renaming a path on one side only leaves the matching
        // reference field unset.
        references.drasavoBaseMetaViewerGrid = Resources.Load<GameObject>("Prefabs/UI/ContentLibrary/BaseMetaViewerGrid");
        references.drasavoBaseMetaViewerList = Resources.Load<GameObject>("Prefabs/UI/ContentLibrary/BaseMetaViewerList");
        references.packFolderHierarchyBase = Resources.Load<GameObject>("Prefabs/UI/Files/PackFolderHierarchyBase");
        references.creatorFolderButton = Resources.Load<GameObject>("Prefabs/UI/Files/CreatorFolderButton");
        references.userFolderButton = Resources.Load<GameObject>("Prefabs/UI/Files/UserFolderButton");
        references.folderButton = Resources.Load<GameObject>("Prefabs/UI/Files/FolderButton");
        references.fileButton = Resources.Load<GameObject>("Prefabs/UI/Files/FileButton");
        references.folderNest = Resources.Load<GameObject>("Prefabs/UI/Files/FolderNest");
        references.enabledPacksCreatorButton = Resources.Load<GameObject>("Prefabs/UI/Packs/EnabledPackCreatorBtn");
        references.enabledPacksPackButton = Resources.Load<GameObject>("Prefabs/UI/Packs/EnabledPackItem");
    }

    /// <summary>
    /// The library's objects of the main scene: the desktop drop hook and its importer, which
    /// looks for the drop target under the main canvas's raycaster; the map export panel in the
    /// export widget; in the side menu, the content export panel, the autosave list and the
    /// community upload. With ARKEN_FTP_BASE set
    /// (e.g. ftp://127.0.0.1:2121), the community map upload's ftp://HOST/PATH goes to
    /// ARKEN_FTP_BASE/HOST/PATH.
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        // An unset variable keeps the field's earlier value, so a later call without the variable
        // does not clear a base set by an earlier call; the field starts out null.
        ftpBase = Environment.GetEnvironmentVariable("ARKEN_FTP_BASE") ?? ftpBase;
        if (ftpBase != null)
            System.Net.WebRequest.RegisterPrefix("ftp://maps.example/", new FtpBase());
        // The importer's caster is the canvas's own GraphicRaycaster; if the canvas has none, the
        // field gets null.
        var drop = new GameObject("DragDropImporter");
        drop.AddComponent<DragDropImporter>().caster = canvas.GetComponent<GraphicRaycaster>();
        // The drop hook sits on the same object as the importer it serves.
        drop.AddComponent<FileDragDropInitializer>();
        // The map export panel sits in the export widget.
        WidgetManager widgets = canvas.GetComponentInChildren<WidgetManager>(true);
        // GetComponentInChildren with true also finds a WidgetManager on an inactive object;
        // without one, the export panel is skipped and the rest still runs.
        if (widgets != null)
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Widgets/Export"), widgets.exportWidget.transform).SetActive(true);

        // The side menu's panels (each copy's, while the scene holds a second copy of the menu).
        foreach (var menu in UnityEngine.Object.FindObjectsOfType<CartographerTierMenuActivation>())
            AddToSideMenu(menu);
    }

    /// <summary>
    /// Fills one side menu copy, reaching its panels through the first object of each of its t2
    /// entries (objs[0]), so each of those lists must hold at least one object. FindObjectsOfType
    /// in the caller returns only active objects, so a menu copy that is inactive at that moment
    /// gets none of these panels.
    /// </summary>
    static void AddToSideMenu(CartographerTierMenuActivation menu)
    {
        // The content export panel (Content - Export): the rows of the files to export, which
        // library items are dropped on ("ContentPanel-Content-ArkenExport"), the drop box, the
        // name, the linked-content option and its buttons.
        Transform panel = menu.t2ContentExport.objs[0].transform;
        // The export component sits on the panel object itself, and every part below is created as
        // the panel's child.
        var export = panel.gameObject.AddComponent<ContentExportPanel>();
        export.contentHolder = Node("ContentPanel-Content-ArkenExport", panel, typeof(Image), typeof(VerticalLayoutGroup)).transform;
        // The drop box holds its own image and text, as the shortcut box does further down.
        export.contentDropBox = Node("DropBox", panel, typeof(DrasavoUIImage), typeof(ArkenDropContentBox)).GetComponent<ArkenDropContentBox>();
        // The export box gets an empty allowed list, where the shortcut box gets one entry.
        export.contentDropBox.allowedContent = new List<string>();
        export.contentDropBox.oneItemOnly = false;
        export.contentDropBox.dropBoxImg = export.contentDropBox.GetComponent<DrasavoUIImage>();
        export.contentDropBox.myText = Text(export.contentDropBox.gameObject);
        export.exportNameField = TextField("ExportName", panel);
        export.linkContentAutomatically = Checkbox("LinkContentAutomatically", panel);
        // The four buttons are not kept in fields; each exists only to call its export method.
        TextButton("FindLinkedContent", panel).onClick.AddListener(export.FindLinkedContent);
        TextButton("RemoveAll", panel).onClick.AddListener(export.RemoveAllFiles);
        TextButton("ExportAsFolder", panel).onClick.AddListener(export.ExportAsFolder);
        TextButton("ExportAsArkenpack", panel).onClick.AddListener(export.ExportAsArkenpack);

        // The autosaved maps, listed in the maps menu (Maps - New Map) beside the new map.
        Transform maps = menu.t2MapsNewMap.objs[0].transform;
        // The list's holder is its own child, so rows added later stack under the list object.
        var autosaves = Node("AutosaveList", maps, typeof(AutosaveList)).GetComponent<AutosaveList>();
        autosaves.holder = Node("Autosaves", autosaves.transform, typeof(VerticalLayoutGroup)).transform;

        // The community upload of the open map (Export Map - Export): the accept box enables the
        // upload button.
        Transform mapExport = menu.t2MapExport.objs[0].transform;
        // Status text, slider, checkbox and button all sit under the upload object, not directly
        // under the export panel.
        var upload = Node("CommunityUpload", mapExport, typeof(CommunityUpload)).GetComponent<CommunityUpload>();
        upload.statusText = Text(upload.gameObject);
        upload.progressSlider = Slider("Progress", upload.transform);
        upload.acceptCheckbox = Checkbox("Accept", upload.transform);
        // SetAccept gets the checkbox's new bool on every change, both on and off.
        upload.acceptCheckbox.onValueChanged.AddListener(upload.SetAccept);
        upload.uploadButton = TextButton("Upload", upload.transform);
        upload.uploadButton.onClick.AddListener(upload.StartMapUpload);
    }

    /// <summary>
    /// The Launcher's pack store: the "CONTENT PACKS" section of the main window (as the Launcher's
    /// own prompts name it) with its install-all and update-all buttons, one row per creator and a
    /// tile per pack from the prefabs the scene's object references hold. A tile finds the Launcher
    /// by the "Launcher" tag of the object holding it; the pack image queue checks cached art.
    /// </summary>
    public static void AddToLauncherScene(GameObject managers, Transform mainCanvas)
    {
        // Tiles find the Launcher through this tag, so it must be set before any tile looks for
        // it. Unity throws when a tag is not defined in the project's tag list.
        managers.tag = "Launcher";
        managers.AddComponent<PackImageQueue>();
        // The managers object must already hold a GameObjectReference; otherwise this is null and
        // the next line throws.
        GameObjectReference references = managers.GetComponent<GameObjectReference>();
        references.contentCreatorBtn = Resources.Load<GameObject>("Prefabs/UI/Packs/ContentCreatorBtn");
        references.contentPackNest = Resources.Load<GameObject>("Prefabs/UI/Packs/ContentPackNest");
        references.contentPackBtn = Resources.Load<GameObject>("Prefabs/UI/Packs/ContentPackBtn");

        // The panel is created under the main canvas; its creators holder and both bulk buttons
        // are its children.
        var packs = Node("ContentPacks", mainCanvas, typeof(ContentPackPanel)).GetComponent<ContentPackPanel>();
        packs.holder = Node("Creators", packs.transform, typeof(VerticalLayoutGroup)).transform;
        var installAll = TextButton("InstallAll", packs.transform);
        installAll.onClick.AddListener(packs.InstallAllAvailablePacks);
        // The panel keeps each bulk button as a GameObject, while its click is hooked here on the
        // TextButton.
        packs.installAllBtn = installAll.gameObject;
        var updateAll = TextButton("UpdateAll", packs.transform);
        updateAll.onClick.AddListener(packs.UpdateAllAvailablePacks);
        packs.updateAllBtn = updateAll.gameObject;
    }

    /// <summary>
    /// Shared by AddToMainScene, which sets it, and FtpBase.Create, which reads it each time a
    /// request is created. It is null until ARKEN_FTP_BASE has been seen.
    /// </summary>
    static string ftpBase;

    /// <summary>
    /// Registered for one ftp prefix only when ftpBase is set. It swaps the request's scheme and
    /// authority for ftpBase and keeps the host as the first path segment.
    /// </summary>
    class FtpBase : System.Net.IWebRequestCreate
    {
        public System.Net.WebRequest Create(Uri uri)
        {
            return System.Net.WebRequest.Create(ftpBase.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery);
        }
    }

    /// <summary>
    /// Only registers factories; each lambda runs later, when its path is loaded. Values a lambda
    /// captures, such as the loop variables, are fixed per registration.
    /// </summary>
    public static void Register()
    {
        // The map export panel: the selected area and its properties, the type and file format,
        // the DPI, paper and VTT choices, the option toggles and the export button.
        RegisterOnUILayer("Prefabs/UI/Widgets/Export", () =>
        {
            // Built as a root object and left inactive; AddToMainScene activates the copy it
            // places in the export widget.
            var g = Node("ExportUI", null);
            g.SetActive(false);
            var e = g.AddComponent<ExportUI>();
            var area = g.AddComponent<SelectExportArea>();
            var properties = g.AddComponent<SetExportProperties>();
            // These two fields are private instance fields of ExportUI, so they are reached
            // through NonPublic and Instance flags. If a field is renamed, GetField returns null
            // and SetValue throws when the factory runs.
            typeof(ExportUI).GetField("exportAreaSelection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(e, area);
            typeof(ExportUI).GetField("exportAreaProperties", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(e, properties);
            e.videoExportScript = g.AddComponent<VideoExport>();
            e.foundryModuleExporter = g.AddComponent<FoundryExporter>();
            e.pdfSettings = Node("PDFSettings", g.transform);
            e.videoSettings = Node("VideoSettings", g.transform);
            // The list has a single holder, and the option controls below are created under it.
            e.allOptionsHolder = new List<GameObject> { Node("Options", g.transform) };
            Transform options = e.allOptionsHolder[0].transform;
            foreach (string list in new[] { "imageOnlyOptions", "gifOnlyOptions", "gifR20OnlyOptions", "uvttOnlyOptions", "timedOptions", "specificVTTOptions", "foundryVTTOptions" })
                typeof(ExportUI).GetField(list).SetValue(e, new List<GameObject>());
            e.specificVTTOptions.Add(Node("VTTOptions", options));
            e.foundryVTTOptions.Add(Node("FoundryOptions", options));
            e.selectAreaButton = TextButton("SelectArea", g.transform);
            e.selectAreaButton.onClick.AddListener(e.SelectArea);
            e.clearSelectionButton = TextButton("ClearSelection", g.transform).gameObject;
            // The clear button is kept only as a GameObject, so its TextButton is fetched back to
            // hook the click.
            e.clearSelectionButton.GetComponent<TextButton>().onClick.AddListener(e.CancelSelection);
            e.exportButton = TextButton("Export", g.transform);
            e.exportButton.onClick.AddListener(e.ExportMap);
            // One button per export category ExportUI knows.
            Transform categories = Node("Categories", g.transform).transform;
            // C# gives each foreach pass its own category variable, so each button's lambda passes
            // its own name, for example "PDF" for the third button.
            foreach (string category in new[] { "Image", "Video", "PDF", "UVTT", "VTT" })
                TextButton(category, categories).onClick.AddListener(() => e.SetExportCategory(category));
            e.ppiInput = TextField("PPI", options);
            e.secondsField = TextField("Seconds", e.videoSettings.transform);
            e.paperMarginWidthInput = TextField("PaperMargin", e.pdfSettings.transform);
            // The paper margin field starts out with the text 0.25.
            e.paperMarginWidthInput.text = "0.25";
            e.paperTypeDropdown = Dropdown("PaperType", e.pdfSettings.transform);
            e.fileFormatDropdown = Dropdown("FileFormat", options);
            e.fileFormatDropdown.onValueChanged.AddListener(e.SetFileExportType);
            e.vttPlatformDropdown = Dropdown("VTTPlatform", e.specificVTTOptions[0].transform);
            // Option 0 is a prompt, so each platform's index is its place in the list plus one;
            // Roll20 is fourth, so SetVTTExportType receives 4 for it.
            e.vttPlatformDropdown.options = new List<TMP_Dropdown.OptionData> { new TMP_Dropdown.OptionData("Select a VTT platform") };
            foreach (string platform in new[] { "FoundryVTT", "Fantasy Grounds Classic", "Fantasy Grounds Unity", "Roll20", "D20 Pro", "Battlegrounds VTT", "D&D Beyond Maps", "Owlbear Rodeo", "Cauldron VTT", "Quest Portal" })
                e.vttPlatformDropdown.options.Add(new TMP_Dropdown.OptionData(platform));
            e.vttPlatformDropdown.onValueChanged.AddListener(e.SetVTTExportType);
            e.foundryModuleOption = Dropdown("FoundryModuleVersion", e.foundryVTTOptions[0].transform);
            // ExportUI reads 0 as the v11 module, 1 as v10.
            e.foundryModuleOption.options = new List<TMP_Dropdown.OptionData> { new TMP_Dropdown.OptionData("v11"), new TMP_Dropdown.OptionData("v10") };
            // Each checkbox is named after the public ExportUI field it fills and is placed under
            // the options holder; a name with no matching field makes SetValue throw.
            foreach (string toggle in new[] { "exportGridToggle", "exportHiddenToggle", "exportTokensToggle", "exportOnlyThisLevelToggle", "exportLightingToggle", "exportDropShadowsToggle", "exportUpperLevelShadowsToggle", "foundryModuleExportToggle", "showFileAfterExportToggle" })
                typeof(ExportUI).GetField(toggle).SetValue(e, Checkbox(toggle, options));
            // These six texts sit directly under the root, outside the options holder.
            foreach (string text in new[] { "selectionWidthText", "selectionHeightText", "selectedSquaresWidth", "selectedSquaresHeight", "pageUsageText", "exportStatusText" })
                typeof(ExportUI).GetField(text).SetValue(e, Node(text, g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>());
            e.exportPercentageSlider = Slider("ExportPercentage", g.transform);
            return g;
        });
        // The import panel: picked files and folders, their options, the progress bar and the
        // folder the media goes to ("ImportToolkitFolders", a drop target).
        Resources.Register("Prefabs/UI/Windows/Import", () =>
        {
            // Unlike the export panel, this factory uses the shared Window helper and registers
            // through Resources.Register, not RegisterOnUILayer.
            var g = CoreViews.Window("Import", "import");
            g.SetActive(false);
            var p = g.AddComponent<ImportPanelNew>();
            p.generalImportOptions = Node("GeneralOptions", g.transform);
            p.visualMediaOptions = Node("VisualMediaOptions", g.transform);
            p.visualUnderscoreOptions = Node("VisualUnderscoreOptions", g.transform);
            p.audioOptions = Node("AudioOptions", g.transform);
            p.audioUnderscoreOptions = Node("AudioUnderscoreOptions", g.transform);
            // The underscore choices: name_N files as 1 separate files (the default), 2 one file's
            // frames or tracks.
            p.visualMediaUnderscoreDefaultCheckbox = Checkbox("UnderscoreDefault", p.visualUnderscoreOptions.transform);
            // Each underscore listener acts only when its checkbox turns on; turning one off calls
            // nothing.
            p.visualMediaUnderscoreDefaultCheckbox.onValueChanged.AddListener(on => { if (on) p.SetVisualMediaUnderscoreSetting(1); });
            Checkbox("UnderscoreSameFile", p.visualUnderscoreOptions.transform).onValueChanged.AddListener(on => { if (on) p.SetVisualMediaUnderscoreSetting(2); });
            Checkbox("AudioUnderscoreDefault", p.audioUnderscoreOptions.transform).onValueChanged.AddListener(on => { if (on) p.SetAudioUnderscoreSetting(1); });
            Checkbox("AudioUnderscoreSameFile", p.audioUnderscoreOptions.transform).onValueChanged.AddListener(on => { if (on) p.SetAudioUnderscoreSetting(2); });
            p.deleteOriginalFileToggle = Checkbox("DeleteOriginal", p.generalImportOptions.transform);
            // The choices, one checkbox each: visual media as 1 map assets, 2 maps, 3 tokens,
            // 4 encyclopedia media; audio as 1 sound effects, 2 songs.
            foreach (int type in new[] { 1, 2, 3, 4 })
                Checkbox("VisualMediaType" + type, p.visualMediaOptions.transform).onValueChanged.AddListener(on => { if (on) p.SetVisualMediaImportType(type); });
            foreach (int type in new[] { 1, 2 })
                Checkbox("AudioType" + type, p.audioOptions.transform).onValueChanged.AddListener(on => { if (on) p.SetAudioImportType(type); });
            p.importCountText = Text(g);
            var progress = Node("ImportProgress", g.transform, typeof(ImportProgressBar));
            var bar = progress.GetComponent<ImportProgressBar>();
            bar.progressText = Text(progress);
            bar.progressBar = Slider("Progress", progress.transform);
            // The bar keeps a reference to its own panel object.
            bar.importProgressPanel = progress;
            bar.contentLibraryBtn = TextButton("ContentLibrary", progress.transform).gameObject;
            p.importProgressBar = progress;
            progress.SetActive(false);
            TextButton("SelectFiles", g.transform).onClick.AddListener(p.SelectFilesForImport);
            TextButton("SelectFolder", g.transform).onClick.AddListener(p.SelectFolderForImport);
            TextButton("Clear", g.transform).onClick.AddListener(p.ClearSelectedFiles);
            TextButton("Import", g.transform).onClick.AddListener(p.ProcessImports);
            // A file viewer inside the window lists cartographer content; its clickthrough sits on
            // its content holder.
            var folders = Node("ImportToolkitFolders", g.transform, typeof(Image), typeof(FilesViewerPanel)).GetComponent<FilesViewerPanel>();
            folders.contentType = "cartographer";
            folders.contentHolder = Node("Content", folders.transform).transform;
            folders.filePathHolder = Node("FilePath", folders.transform).transform;
            folders.clickthrough = folders.contentHolder.gameObject.AddComponent<PassClickToOther>();
            return g;
        });
        // Builds the grid and list viewer with the same tree, differing only in the root's name,
        // which is each pass's viewer value.
        foreach (string viewer in new[] { "BaseMetaViewerGrid", "BaseMetaViewerList" })
            RegisterOnUILayer("Prefabs/UI/ContentLibrary/" + viewer, () =>
            {
                var g = Node(viewer, null, typeof(DrasavoText), typeof(DrasavoTextImageButton), typeof(MultiSelectable), typeof(DrasavoBaseMetaViewer));
                var b = g.GetComponent<DrasavoTextImageButton>();
                // The same DrasavoText serves as both the label and the target graphic, and the
                // three image lists start empty.
                b.targetGraphic = b.textComponent = g.GetComponent<DrasavoText>();
                b.extraImages = new List<Graphic>();
                b.backgroundImages = new List<Graphic>();
                b.otherImages = new List<Graphic>();
                var v = g.GetComponent<DrasavoBaseMetaViewer>();
                // The content image sits in a Frame child, one level below the viewer.
                v.myContentImg = Node("Image", Node("Frame", g.transform).transform, typeof(RawImage)).GetComponent<RawImage>();
                v.contentTypeImg = Node("Type", g.transform, typeof(Image), typeof(TooltipTextObject)).GetComponent<Image>();
                v.contentTypeIcon = v.contentTypeImg.gameObject;
                v.playStopBtn = Node("PlayStop", g.transform, typeof(DrasavoUIImage), typeof(Button)).GetComponent<DrasavoUIImage>();
                // The play button's click targets the DrasavoUIImage on its own object.
                v.playStopBtn.GetComponent<Button>().targetGraphic = v.playStopBtn;
                v.playStopBtn.GetComponent<Button>().onClick.AddListener(v.ActivateFromButton);
                TextButton("Star", g.transform).onClick.AddListener(v.ToggleStar);
                return g;
            });
        RegisterOnUILayer("Prefabs/UI/Files/FileIconButton", () =>
        {
            // TextImageButton adds the two scripts next to the button; the icon's myText is the
            // button's own label.
            var g = TextImageButton("FileIconButton", typeof(DrasavoFileIconButton), typeof(MultiSelectable));
            var f = g.GetComponent<DrasavoFileIconButton>();
            f.myText = g.GetComponent<DrasavoTextImageButton>().textComponent;
            f.myContentImg = Node("ContentImage", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            f.contentTypeIcon = Node("ContentTypeIcon", g.transform);
            // The content type image is nested inside the content type icon object.
            f.contentTypeImg = Node("ContentTypeImage", f.contentTypeIcon.transform, typeof(Image), typeof(TooltipTextObject)).GetComponent<Image>();
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Files/FileListButton", () =>
        {
            var g = TextImageButton("FileListButton", typeof(DrasavoFileListButton), typeof(MultiSelectable), typeof(TooltipTextObject));
            // The list variant only needs its raw image; its text is the button's label.
            g.GetComponent<DrasavoFileListButton>().contentImg = Node("ContentImage", g.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            return g;
        });
        // The icon and list variants share one builder each and differ only in the root object's
        // name.
        RegisterOnUILayer("Prefabs/UI/Files/FolderIconButton", () => FolderButton("FolderIconButton"));
        RegisterOnUILayer("Prefabs/UI/Files/FolderListButton", () => FolderButton("FolderListButton"));
        RegisterOnUILayer("Prefabs/UI/Files/NewFolderIconButton", () => NewFolderButton("NewFolderIconButton"));
        RegisterOnUILayer("Prefabs/UI/Files/NewFolderListButton", () => NewFolderButton("NewFolderListButton"));

        // The packs window: one row per creator with its "all packs" toggle, one item per pack
        // with its enabled toggle.
        Resources.Register("Prefabs/UI/Windows/Enabled Packs", () =>
        {
            // The window starts inactive, like the other windows registered here.
            var g = CoreViews.Window("Enabled Packs", "enabled packs");
            g.SetActive(false);
            var p = g.AddComponent<EnabledPacksPanel>();
            p.holder = Node("Creators", g.transform, typeof(VerticalLayoutGroup)).transform;
            var all = Checkbox("AllPacks", g.transform);
            all.onValueChanged.AddListener(p.ToggleAllPacks);
            TextButton("OpenPacksFolder", g.transform).onClick.AddListener(p.OpenPacksFolderInBrowser);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Packs/EnabledPackCreatorBtn", () =>
        {
            var g = Node("EnabledPackCreatorBtn", null, typeof(EnabledPackCreatorBtn));
            var c = g.GetComponent<EnabledPackCreatorBtn>();
            // ArkenTextImageButton is not one of TreeButton's four types, so the arrow is created
            // but stored in no field.
            c.btn = TreeButton<ArkenTextImageButton>("Creator", g.transform);
            c.enableAllPacksToggle = Checkbox("EnableAllPacks", g.transform);
            c.enableAllPacksToggle.onValueChanged.AddListener(c.SetAllPacksEnabledState);
            // The creator's packs are shown once its row is opened.
            c.contentHolder = Node("Packs", g.transform, typeof(VerticalLayoutGroup)).transform;
            // The packs holder starts hidden, and each click of the creator button flips its
            // active state.
            c.contentHolder.gameObject.SetActive(false);
            c.btn.onClick.AddListener(() => c.contentHolder.gameObject.SetActive(!c.contentHolder.gameObject.activeSelf));
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Packs/EnabledPackItem", () =>
        {
            var g = Node("EnabledPackItem", null, typeof(EnabledPackItem));
            var item = g.GetComponent<EnabledPackItem>();
            item.packNameText = Text(g);
            item.packEnabledToggle = Checkbox("Enabled", g.transform);
            // The pack image carries a tooltip object next to it.
            item.packImage = Node("Image", g.transform, typeof(ArkenUIRawImage), typeof(TooltipTextObject)).GetComponent<ArkenUIRawImage>();
            return g;
        });

        // The Launcher's pack store: a creator row (opens its nest of pack tiles below it, with the
        // creator's install-all and update-all buttons), the nest, and a pack tile with its art, name,
        // version, status, install, update, delete and store buttons and its progress bars.
        RegisterOnUILayer("Prefabs/UI/Packs/ContentCreatorBtn", () =>
        {
            // A creator row for the Launcher store; its two bulk buttons are kept as GameObjects.
            var g = Node("ContentCreatorBtn", null, typeof(PackCreatorUI));
            var c = g.GetComponent<PackCreatorUI>();
            c.myButton = TreeButton<DrasavoTextImageButton>("Creator", g.transform);
            c.myButton.onClick.AddListener(c.Select);
            // Finds the arrow TreeButton created under the name "OpenIndicator"; if that name
            // changes, Find returns null.
            c.openArrow = c.myButton.transform.Find("OpenIndicator");
            var installAll = TextButton("InstallAll", g.transform);
            installAll.onClick.AddListener(c.InstallAllFromCreator);
            c.installAllPacksBtn = installAll.gameObject;
            var updateAll = TextButton("UpdateAll", g.transform);
            updateAll.onClick.AddListener(c.UpdateAllFromCreator);
            c.updateAllPacksBtn = updateAll.gameObject;
            return g;
        });
        // The nest is a grid, so the pack tiles placed in it lay out in rows and columns.
        RegisterOnUILayer("Prefabs/UI/Packs/ContentPackNest", () => Node("ContentPackNest", null, typeof(GridLayoutGroup)));
        RegisterOnUILayer("Prefabs/UI/Packs/ContentPackBtn", () =>
        {
            // A pack tile starts with its update status, purchase button, updating animation and
            // both bars hidden, leaving install, update and delete visible.
            var g = Node("ContentPackBtn", null, typeof(Image), typeof(PackUI));
            var p = g.GetComponent<PackUI>();
            p.myPackArt = Node("Art", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            p.packName = Node("Name", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.packVersion = Node("Version", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.packUpdateStatus = Node("UpdateStatus", g.transform, typeof(Image)).GetComponent<Image>();
            p.packUpdateStatus.gameObject.SetActive(false);
            var install = TextButton("Install", g.transform);
            install.onClick.AddListener(p.Install);
            p.packInstallButton = install.gameObject;
            var update = TextButton("Update", g.transform);
            update.onClick.AddListener(p.UpdatePack);
            p.packUpdateButton = update.gameObject;
            var delete = TextButton("Delete", g.transform);
            delete.onClick.AddListener(p.DeletePack);
            p.packDeleteButton = delete.gameObject;
            var purchase = TextButton("Purchase", g.transform);
            // The purchase click goes to an OpenURL added to the same button, and its address is
            // not set here.
            purchase.onClick.AddListener(purchase.gameObject.AddComponent<OpenURL>().GoToURL);
            p.packPurchaseButton = purchase.gameObject;
            p.packPurchaseButton.SetActive(false);
            p.packUpdatingAnimation = Node("Updating", g.transform);
            p.packUpdatingAnimation.SetActive(false);
            p.topSlider = Slider("TopBar", g.transform);
            p.topSlider.gameObject.SetActive(false);
            p.bottomSlider = Slider("BottomBar", g.transform);
            p.bottomSlider.gameObject.SetActive(false);
            return g;
        });

        // Showing content to players: the window on the player screen, the list window and its rows.
        Resources.Register("Prefabs/UI/Windows/PlayerImageWindow", () =>
        {
            // Registered directly, not through Window or on the UI layer; the window keeps its own
            // RectTransform in t.
            var g = Node("PlayerImageWindow", null, typeof(PlayerScreenImageWindow));
            var w = g.GetComponent<PlayerScreenImageWindow>();
            w.t = (RectTransform)g.transform;
            w.frame = Node("Frame", g.transform, typeof(Image)).GetComponent<Image>();
            w.img = Node("Image", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            // The video player starts inactive, next to the raw image.
            w.myImgVideo = Node("Video", g.transform, typeof(RenderHeads.Media.AVProVideo.MediaPlayer)).GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            w.myImgVideo.gameObject.SetActive(false);
            return g;
        });
        Resources.Register("Prefabs/UI/Windows/Shown Content", () =>
        {
            var g = CoreViews.Window("Shown Content", "shown content");
            g.SetActive(false);
            var w = g.AddComponent<ShownContentWindow>();
            w.holder = Node("Items", g.transform, typeof(VerticalLayoutGroup)).transform;
            w.clearContentWhenMinimisedToggle = Checkbox("ClearWhenMinimised", g.transform);
            // The toggle's bool goes to SetShowContentWhenMinimised on every change.
            w.clearContentWhenMinimisedToggle.onValueChanged.AddListener(w.SetShowContentWhenMinimised);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/ShownContent/ShownContentItem", () =>
        {
            var g = Node("ShownContentItem", null, typeof(ShownContentButton));
            var b = g.GetComponent<ShownContentButton>();
            b.myText = Text(g);
            b.contentImg = Node("Image", g.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            b.sizeSlider = Slider("Size", g.transform);
            // The size slider's value goes to SetContentSize each time it changes.
            b.sizeSlider.onValueChanged.AddListener(b.SetContentSize);
            TextButton("Close", g.transform).onClick.AddListener(b.Close);
            TextButton("Rotate", g.transform).onClick.AddListener(b.RotateContent);
            TextButton("MoveToTop", g.transform).onClick.AddListener(b.MoveToTop);
            return g;
        });

        // The menus' folder trees: the root of the packs, a creator's folder, a user folder, a
        // folder, a file and the nest a folder's children go in.
        RegisterOnUILayer("Prefabs/UI/Files/PackFolderHierarchyBase", () => TreeButton<ArkenPackFolderHierarchyBase>("PackFolderHierarchyBase").gameObject);
        RegisterOnUILayer("Prefabs/UI/Files/CreatorFolderButton", () => TreeButton<DrasavoCreatorFolderHierarchyButton>("CreatorFolderButton").gameObject);
        RegisterOnUILayer("Prefabs/UI/Files/UserFolderButton", () => TreeButton<ArkenUserFolderHierarchyButton>("UserFolderButton").gameObject);
        RegisterOnUILayer("Prefabs/UI/Files/FolderButton", () => TreeButton<DrasavoFolderHierarchyButton>("FolderButton").gameObject);
        RegisterOnUILayer("Prefabs/UI/Files/FileButton", () =>
        {
            // A file row adds layout, highlight and multi-select scripts, plus an Image child for
            // its picture.
            var g = TextImageButton("FileButton", typeof(DrasavoFileButton), typeof(LayoutElement), typeof(MultiMenuHighlight), typeof(MultiSelectable));
            g.GetComponent<DrasavoFileButton>().myImg = Node("Image", g.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            return g;
        });
        // A nest is a vertical layout for a folder's children.
        RegisterOnUILayer("Prefabs/UI/Files/FolderNest", () => Node("FolderNest", null, typeof(VerticalLayoutGroup), typeof(FolderNest)));

        RegisterOnUILayer("Prefabs/UI/ContentLibrary/ContentLibraryFolderButton", () =>
        {
            // The shortcut's hover text is the tooltip on its own root object, not on the button
            // child.
            var g = Node("ContentLibraryFolderButton", null, typeof(ContentLibraryFolderShortcut), typeof(TooltipTextObject));
            var s = g.GetComponent<ContentLibraryFolderShortcut>();
            s.myBtn = TextButton("Button", g.transform);
            s.myBtn.onClick.AddListener(s.FolderSelected);
            s.hoverText = g.GetComponent<TooltipTextObject>();
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/ContentLibrary/SearchFilterBtn", () =>
        {
            var g = Node("SearchFilterBtn", null, typeof(SearchFilterBtn));
            var b = g.GetComponent<SearchFilterBtn>();
            b.myText = Text(g);
            // The remove button is the filter's only hooked control.
            TextButton("Remove", g.transform).onClick.AddListener(b.RemoveFilter);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/ContentLibrary/SuggestedSearchFilterBtn", () =>
        {
            var g = Node("SuggestedSearchFilterBtn", null, typeof(SuggestedSearchFilterBtn));
            var b = g.GetComponent<SuggestedSearchFilterBtn>();
            // Here myText holds a TextButton whose click selects the suggested filter.
            b.myText = TextButton("Button", g.transform);
            b.myText.onClick.AddListener(b.SelectFilter);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/ContentLibrary/ContentExportItem", () =>
        {
            var g = Node("ContentExportItem", null, typeof(ContentExportItem));
            var e = g.GetComponent<ContentExportItem>();
            e.myText = Text(g);
            // The row has an icon image and a separate hover image.
            e.fileIconImg = Node("FileIcon", g.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            e.fileHoverImg = Node("FileHover", g.transform, typeof(DrasavoUIImage)).GetComponent<DrasavoUIImage>();
            TextButton("Remove", g.transform).onClick.AddListener(e.RemoveContentItem);
            return g;
        });

        RegisterOnUILayer("Prefabs/UI/TagsPanel", () =>
        {
            var g = Node("TagsPanel", null, typeof(ContentTagsPanel));
            var p = g.GetComponent<ContentTagsPanel>();
            p.presetHolder = Node("Tags", g.transform).transform;
            // The tag field needs a text child before it can show typed text, as TextField does
            // for other fields.
            p.tagField = Node("TagField", g.transform, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
            p.tagField.textComponent = Text(p.tagField.gameObject);
            TextButton("AddTag", g.transform).onClick.AddListener(p.AddTag);
            TextButton("Close", g.transform).onClick.AddListener(p.Close);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/TagsPanelTagButton", () =>
        {
            var g = Node("TagsPanelTagButton", null, typeof(ContentTagButton));
            var b = g.GetComponent<ContentTagButton>();
            b.tagName = Text(g);
            TextButton("Remove", g.transform).onClick.AddListener(b.RemoveTag);
            return g;
        });
        // This tag button lives under Files/ContentLibrary, not beside TagsPanelTagButton.
        RegisterOnUILayer("Prefabs/UI/Files/ContentLibrary/TagButton", () =>
        {
            var g = Node("TagButton", null, typeof(TagSelectionButton));
            var b = g.GetComponent<TagSelectionButton>();
            b.myText = Text(g);
            TextButton("Remove", g.transform).onClick.AddListener(b.RemoveTag);
            return g;
        });

        Resources.Register("Prefabs/UI/Windows/Content Library", () =>
        {
            // The browser's controls are all the window's children, apart from the shortcuts,
            // which OnUILayer moves out at the end.
            var g = CoreViews.Window("Content Library", "content library");
            g.SetActive(false);
            var b = g.AddComponent<ContentLibraryFileBrowser>();
            b.contentHolder = Node("Content", g.transform).transform;
            b.filePathHolder = Node("FilePath", g.transform).transform;
            b.fileNavigationSectionWidth = (RectTransform)Node("FilePathSection", g.transform).transform;
            // The navigation section starts at 800 by 40.
            b.fileNavigationSectionWidth.sizeDelta = new Vector2(800, 40);
            // The path holder and its GameObject are kept in two fields.
            b.filePathNavigationObj = b.filePathHolder.gameObject;
            b.contentScrollbar = Node("Scrollbar", g.transform, typeof(Scrollbar)).GetComponent<Scrollbar>();
            b.searchField = Node("Search", g.transform, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
            b.searchField.textComponent = Text(b.searchField.gameObject);
            b.searchFilterObj = Node("SearchFilters", g.transform);
            b.searchFilterHolder = b.searchFilterObj.transform;
            b.suggestedSearchObj = Node("SuggestedFilters", g.transform);
            b.suggestedSearchFilterHolder = b.suggestedSearchObj.transform;
            // The search button collapses the filter object under the section name
            // ContentLibrarySearch, using its own Arrow child.
            var search = Node("SearchSection", g.transform, typeof(Button), typeof(T3CollapsibleBtn)).GetComponent<T3CollapsibleBtn>();
            search.collapsibleSection = b.searchFilterObj;
            search.dropdownSectionName = "ContentLibrarySearch";
            search.dropdownArrow = Node("Arrow", search.transform).transform;
            b.searchSectionButton = search;
            b.prevButton = TextButton("Back", g.transform);
            b.prevButton.onClick.AddListener(b.GoToPreviousFolder);
            b.nextButton = TextButton("Next", g.transform);
            b.nextButton.onClick.AddListener(b.GoToNextFolder);
            TextButton("Up", g.transform).onClick.AddListener(b.GoUpOneFolder);
            b.newFolderButton = TextButton("NewFolder", g.transform);
            b.newFolderButton.gameObject.AddComponent<TooltipTextObject>();
            b.newFolderButton.onClick.AddListener(b.CreateNewFolder);
            TextButton("IconView", g.transform).onClick.AddListener(b.SetIconView);
            TextButton("ListView", g.transform).onClick.AddListener(b.SetListView);
            TextButton("SizeUp", g.transform).onClick.AddListener(b.SizeUp);
            TextButton("SizeDown", g.transform).onClick.AddListener(b.SizeDown);
            // The sort header of the browser's one order, "Name", with its direction arrow.
            var sort = TextButton("SortName", g.transform).gameObject.AddComponent<FilePanelOrdering>();
            sort.order = "Name";
            sort.orderEnabled = Node("Arrow", sort.transform);
            sort.myPanelWithInterface = g;
            sort.GetComponent<TextButton>().onClick.AddListener(sort.FilterPressed);
            b.copyBtn = TextButton("Copy", g.transform);
            b.copyBtn.onClick.AddListener(b.CopySelectedFiles);
            b.cutBtn = TextButton("Cut", g.transform);
            b.cutBtn.onClick.AddListener(b.CutSelectedFiles);
            b.pasteBtn = TextButton("Paste", g.transform);
            b.pasteBtn.onClick.AddListener(b.PasteSelectedFiles);
            b.deleteBtn = TextButton("Delete", g.transform);
            b.deleteBtn.onClick.AddListener(b.DeleteSelectedFiles);
            // The clickthrough goes on the content holder, as in the import window's file viewer.
            b.clickthrough = b.contentHolder.gameObject.AddComponent<PassClickToOther>();
            b.fileSelectionActionTextHolder = Node("FileSelection", g.transform);
            b.fileSelectionActionTextText = Text(b.fileSelectionActionTextHolder);
            b.fileSelectionButton = TextButton("SelectFiles", g.transform).gameObject;
            // Hidden until a pick is set up (PrepareFileSelectionAction, OnEnable), hidden again when it ends.
            b.fileSelectionActionTextHolder.SetActive(false);
            b.fileSelectionButton.SetActive(false);
            b.fileSelectionButton.GetComponent<TextButton>().onClick.AddListener(b.SelectContent);
            // Both import buttons share these header and divider objects.
            b.importingHeader = Node("ImportingHeader", g.transform);
            b.importingDivider = Node("ImportingDivider", g.transform);
            // The import buttons of the open folder: its files, or a PNG sequence (media folders).
            foreach (bool png in new[] { false, true })
            {
                var importButton = TextButton(png ? "ImportPNGSequence" : "Import", g.transform);
                importButton.gameObject.AddComponent<TooltipTextObject>();
                var import = importButton.gameObject.AddComponent<ImportContentToLibrary>();
                import.browser = b;
                import.myBtn = importButton;
                import.importingHeader = b.importingHeader;
                import.importingDivider = b.importingDivider;
                import.pngImport = png;
                importButton.onClick.AddListener(png ? import.SelectPNGFilesToImport : import.SelectFilesForImport);
            }
            // The shortcut panel and the browser point at each other, through shortcuts.browser
            // and b.shortcutPanel.
            var shortcuts = Node("Shortcuts", g.transform, typeof(ContentLibraryShortcutPanel)).GetComponent<ContentLibraryShortcutPanel>();
            // The shortcut side bar, left of the content.
            shortcuts.transform.localPosition = new Vector3(-600, 0, 0);
            shortcuts.holder = Node("Holder", shortcuts.transform).transform;
            shortcuts.browser = b;
            // The box's image is on the box, so a drop hits the object holding ArkenDropContentBox.
            shortcuts.dropBox = Node("DropBox", shortcuts.transform, typeof(DrasavoUIImage), typeof(ArkenDropContentBox)).GetComponent<ArkenDropContentBox>();
            shortcuts.dropBox.dropBoxImg = shortcuts.dropBox.GetComponent<DrasavoUIImage>();
            shortcuts.dropBox.myText = Text(shortcuts.dropBox.gameObject);
            // The one allowed entry is the lower-cased nice name FilesManager gives the
            // ArkenFolderIconButton type's name.
            shortcuts.dropBox.allowedContent = new List<string> { FilesManager.TypeNiceName(typeof(ArkenFolderIconButton).ToString()).ToLower() };
            b.shortcutPanel = shortcuts;
            OnUILayer(shortcuts.transform); // it stands outside the window's frame, over the map
            return g;
        });
    }

    /// <summary>
    /// Shared by the folder icon and folder list buttons; an Image is added next to the button, and
    /// the folder icon is a separate Image child. Both folder sprites are loaded when the button is
    /// built, for the script to choose between.
    /// </summary>
    static GameObject FolderButton(string name)
    {
        var g = TextImageButton(name, typeof(Image), typeof(ArkenFolderIconButton), typeof(MultiSelectable));
        var f = g.GetComponent<ArkenFolderIconButton>();
        f.myText = g.GetComponent<DrasavoTextImageButton>().textComponent;
        f.folderIcon = Node("FolderIcon", g.transform, typeof(Image)).GetComponent<Image>();
        f.cleanFolder = Resources.Load<Sprite>("Sprites/UI/Folder");
        f.protectedFolder = Resources.Load<Sprite>("Sprites/UI/ProtectedFolder");
        return g;
    }

    /// <summary>
    /// The checkbox's target graphic is the Image on its own object; no separate checkmark child is
    /// created.
    /// </summary>
    internal static ArkenCheckbox Checkbox(string name, Transform parent)
    {
        var box = Node(name, parent, typeof(Image), typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
        box.targetGraphic = box.GetComponent<Image>();
        return box;
    }

    /// <summary>
    /// The text child is created inside the field's own object and set as its text component.
    /// </summary>
    internal static DrasavoInputField TextField(string name, Transform parent)
    {
        var field = Node(name, parent, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
        field.textComponent = Text(field.gameObject);
        return field;
    }

    /// <summary>A dropdown with its caption, its arrow (second child) and the item template.</summary>
    internal static ArkenDropdown Dropdown(string name, Transform parent)
    {
        // The order of creation matters: Label, Arrow, then Template, which makes Arrow the second
        // child. The template is hidden before the dropdown is added, and the dropdown component
        // goes on last, once all its parts exist.
        var g = Node(name, parent);
        var caption = Node("Label", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
        Node("Arrow", g.transform, typeof(Image));
        var template = Node("Template", g.transform);
        template.SetActive(false);
        var item = Node("Item", template.transform, typeof(ArkenDropdownOption));
        var d = g.AddComponent<ArkenDropdown>();
        d.captionText = caption;
        d.targetGraphic = caption;
        // The item label sits under Item inside the template.
        d.itemText = Node("ItemLabel", item.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
        d.template = (RectTransform)template.transform;
        return d;
    }

    /// <summary>A slider with its track, fill and handle images.</summary>
    static DrasavoSlider Slider(string name, Transform parent)
    {
        // Fill and handle are direct children of the slider, and the slider's own Image is its
        // target graphic.
        var slider = Node(name, parent, typeof(Image), typeof(DrasavoSlider)).GetComponent<DrasavoSlider>();
        slider.targetGraphic = slider.GetComponent<Image>();
        slider.fillRect = Node("Fill", slider.transform, typeof(Image)).GetComponent<RectTransform>();
        slider.handleRect = Node("Handle", slider.transform, typeof(Image)).GetComponent<RectTransform>();
        return slider;
    }

    /// <summary>A folder row of a tree: the button with its label, folder icon and open arrow.</summary>
    static T TreeButton<T>(string name, Transform parent = null) where T : DrasavoTextImageButton
    {
        // Builds a row of type T as a root object unless a parent is given. The row gets empty
        // image lists, a label that is also its target graphic, a FolderIcon child and an
        // OpenIndicator child. Only the four types checked below keep the arrow in
        // folderOpenIndicator; any other T gets the child with no field pointing at it.
        var g = Node(name, parent, typeof(T));
        var b = g.GetComponent<T>();
        b.extraImages = new List<Graphic>();
        b.backgroundImages = new List<Graphic>();
        b.otherImages = new List<Graphic>();
        b.textComponent = Text(g);
        b.targetGraphic = b.textComponent;
        Node("FolderIcon", g.transform, typeof(DrasavoUIImage));
        var arrow = Node("OpenIndicator", g.transform, typeof(DrasavoUIImage)).GetComponent<DrasavoUIImage>();
        // Each check stands alone, so a type deriving from more than one of these would set the
        // field once per match.
        if (b is ArkenPackFolderHierarchyBase) (b as ArkenPackFolderHierarchyBase).folderOpenIndicator = arrow;
        if (b is DrasavoCreatorFolderHierarchyButton) (b as DrasavoCreatorFolderHierarchyButton).folderOpenIndicator = arrow;
        if (b is ArkenUserFolderHierarchyButton) (b as ArkenUserFolderHierarchyButton).folderOpenIndicator = arrow;
        if (b is DrasavoFolderHierarchyButton) (b as DrasavoFolderHierarchyButton).folderOpenIndicator = arrow;
        return b;
    }

    /// <summary>
    /// The button's own click calls Clicked on the NewFolderButton script placed next to it.
    /// </summary>
    static GameObject NewFolderButton(string name)
    {
        var g = TextImageButton(name, typeof(NewFolderButton));
        g.GetComponent<DrasavoTextImageButton>().onClick.AddListener(g.GetComponent<NewFolderButton>().Clicked);
        return g;
    }

    /// <summary>
    /// A DrasavoTextImageButton whose label is its target graphic, with the given scripts beside it.
    /// </summary>
    static GameObject TextImageButton(string name, params Type[] scripts)
    {
        // Always a root object (parent null), unlike TreeButton. The extra scripts go on after the
        // button and its label, in the order given; for FolderButton that is Image,
        // ArkenFolderIconButton, then MultiSelectable.
        var g = Node(name, null, typeof(DrasavoTextImageButton));
        var b = g.GetComponent<DrasavoTextImageButton>();
        b.extraImages = new List<Graphic>();
        b.backgroundImages = new List<Graphic>();
        b.otherImages = new List<Graphic>();
        b.textComponent = Text(g);
        b.targetGraphic = b.textComponent;
        foreach (Type t in scripts)
            g.AddComponent(t);
        return g;
    }
}
