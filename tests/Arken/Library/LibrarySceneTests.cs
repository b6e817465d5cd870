/*
 * Runs export and Content Library jobs inside the started main scene by sending pointer events
 * straight to its objects and stepping frames by hand. The constructor connects a second display,
 * starts the scene, opens a blank map and shows the export widget. After one frame it keeps the
 * widget's ExportUI, which every export test drives. An export sets the widget up through
 * Category, DragArea or ExportFoundryModule, queues the path the file dialog will return and
 * clicks the export button. It then steps frames until the written file can be read. Library tests
 * instead write files into the data folders, open the library through a folder link and act on
 * what it lists.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Crosstales.FB;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>Jobs in the running main scene, started behind the gate, on a blank map: map exports from the export widget, drags in the Content Library.</summary>
    public class LibrarySceneTests : Tests.Arken.Core.ToolkitFolder
    {
        /// <summary>
        /// Found only after the widget was made active and a frame ran. Every export helper clicks
        /// its buttons and sets its dropdowns through it.
        /// </summary>
        readonly ExportUI export;

        public LibrarySceneTests()
        {
            // A constructor that throws leaves no object for the runner to dispose, so Dispose
            // runs here before the exception goes on, undoing what the base set up.
            try
            {
                // A second screen, for the player screen.
                Display.Connect(1280, 720);
                StartMainScene();
                MapManagerUpgrade.instance.NewMapPublic();
                // FindObjectOfType skips inactive objects, so the widget is switched on and a
                // frame is run before the lookup below.
                WidgetManager.instance.exportWidget.SetActive(true);
                EngineHost.RunFrame();
                export = Object.FindObjectOfType<ExportUI>();
            }
            catch { Dispose(); throw; }
        }

        /// <summary>
        /// ExecuteEvents delivers the click to the target itself, with no raycast, so the object's
        /// screen position and whatever covers it play no part. Only the button field is set on the
        /// event data.
        /// </summary>
        static void Click(GameObject target, UnityEngine.EventSystems.PointerEventData.InputButton button = UnityEngine.EventSystems.PointerEventData.InputButton.Left)
        {
            UnityEngine.EventSystems.ExecuteEvents.Execute(target,
                new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = button },
                UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Clicks the export widget's category button.</summary>
        void Category(string name)
        {
            // The button is found by its child path under the widget, Categories/<name>. A name
            // with no such child makes Find return null, and the .gameObject access then throws.
            Click(export.transform.Find("Categories/" + name).gameObject);
        }

        /// <summary>Select area, then a drag over the map with the left button.</summary>
        void DragArea(Vector2 from, Vector2 to)
        {
            // Each input state is held over a frame (press, then move, then release), so
            // frame-driven input reading sees them as separate steps. Two frames follow the
            // release. Both corners are screen positions.
            Click(export.selectAreaButton.gameObject);
            Input.SetMousePosition(from);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMousePosition(to);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
        }

        static void RunUntil(System.Func<bool> done)
        {
            // Steps at most 600 frames and returns either way. A job that never finishes is caught
            // by the test's assertions, not here.
            for (int i = 0; i < 600 && !done(); i++)
                EngineHost.RunFrame();
        }

        [Fact]
        public void APDFExportWritesOnePageWithItsImagePerPaperSheet()
        {
            Category("PDF");
            // Zoomed out, so the dragged area spans more than one sheet.
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize = 40;
            DragArea(new Vector2(100, 100), new Vector2(1500, 900));
            string pdf = Path.Combine(folder, "Map.pdf");

            // Queued before the click, so the save dialog that the export opens returns this path
            // at once.
            FileBrowser.QueueResult(pdf);
            Click(export.exportButton.gameObject);
            RunUntil(() => File.Exists(pdf));

            // ASCII decoding keeps the PDF keywords readable even though image streams turn to
            // noise, so the file's structure can be matched as text.
            string text = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-", text);
            // The trailing space keeps /Type /Pages, the page tree node, out of the count. The
            // tree's /Count must then equal that page count, and there must be exactly one image
            // per page.
            int pages = Regex.Matches(text, "/Type /Page ").Count;
            Assert.True(pages > 1);
            Assert.Contains("/Count " + pages + " ", text);
            Assert.Equal(pages, Regex.Matches(text, "/Subtype /Image").Count);
        }

        /// <summary>
        /// Exports the open map, named "Cave Level" as a saved map is (saving a map is the maps part's job), as a Foundry module
        /// in the image format and module version given; returns the module's folder.
        /// </summary>
        string ExportFoundryModule(string format, string version)
        {
            // The name decides the module's folder and file names, with the space turned into a
            // hyphen: Cave Level gives Cave-Level, as the path built below shows.
            MapManagerUpgrade.CurrentMapMeta.SetName("Cave Level");
            Category("VTT");
            // Options are picked by their label, not by their position in the list.
            export.vttPlatformDropdown.value = export.vttPlatformDropdown.options.FindIndex(o => o.text == "FoundryVTT");
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == format);
            // A click flips the toggle, so this turns module export on only when it starts off.
            Click(export.foundryModuleExportToggle.gameObject);
            export.foundryModuleOption.value = export.foundryModuleOption.options.FindIndex(o => o.text == version);
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            // Returned without waiting: the export finishes over later frames, and each caller
            // polls for the file it needs.
            string module = FilePathLocation.dataPath + "FoundryVTT Exports/Cave-Level/";

            // The dialog path names only the image file; the module itself is written under the
            // data path built above.
            FileBrowser.QueueResult(Path.Combine(folder, "Cave Level." + format.ToLowerInvariant()));
            Click(export.exportButton.gameObject);
            return module;
        }

        [Fact]
        public void AFoundryV11ModuleHoldsTheManifestTheMapImageAndTheSceneRecord()
        {
            string module = ExportFoundryModule("JPG", "v11");
            // Polls for the readme at the root of the exports folder rather than for a file inside
            // the module. The checks below assume the module is complete once the readme appears.
            RunUntil(() => File.Exists(FilePathLocation.dataPath + "FoundryVTT Exports/Readme.txt"));

            Assert.Contains("\"path\": \"packs/Cave-Level\",", File.ReadAllText(module + "module.json"));
            Assert.True(File.Exists(module + "maps/Cave-Level.jpg"));
            // The record log is read as UTF-8 bytes. The scene entry carries a !scenes! key and
            // points its img at the map image inside the module.
            string records = Encoding.UTF8.GetString(File.ReadAllBytes(module + "packs/Cave-Level/records.log"));
            Assert.Contains("!scenes!", records);
            Assert.Contains("\"img\":\"modules/Cave-Level/maps/Cave-Level.jpg\"", records);
        }

        [Fact]
        public void AnImageExportWritesAPNGOfTheSelectedArea()
        {
            Category("Image");
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == "PNG");
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            string png = Path.Combine(folder, "Map.png");

            FileBrowser.QueueResult(png);
            Click(export.exportButton.gameObject);
            RunUntil(() => File.Exists(png));

            // LoadImage replaces the texture's 2×2 size with the PNG's own. The dragged area runs
            // from (800,400) to (1100,600), 300 by 200 screen pixels, so the image must be wider
            // than it is tall.
            var image = new Texture2D(2, 2);
            Assert.True(image.LoadImage(File.ReadAllBytes(png)));
            Assert.True(image.width > image.height);
        }

        /// <summary>Exports the dragged area as UVTT through the export button and reads the file written.</summary>
        Newtonsoft.Json.Linq.JObject ExportUVTT()
        {
            Category("UVTT");
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            string uvtt = Path.Combine(folder, "Map.uvtt");

            FileBrowser.QueueResult(uvtt);
            Click(export.exportButton.gameObject);
            // Parsing waits until the file ends with a closing brace, so a file still being
            // written is never read half-way.
            RunUntil(() => File.Exists(uvtt) && File.ReadAllText(uvtt).TrimEnd().EndsWith("}"));
            return Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(uvtt));
        }

        [Fact]
        public void AUVTTExportHoldsTheMapSizeTheGridAndTheImage()
        {
            var json = ExportUVTT();
            // The grid size is compared as text: the JSON number, cast to string, must match what
            // the PPI field shows.
            Assert.Equal(export.ppiInput.text, (string)json["resolution"]["pixels_per_grid"]);
            Assert.True((float)json["resolution"]["map_size"]["x"] > 0);
            Assert.NotEmpty((string)json["image"]);
        }

        // On a system whose locale writes decimal commas, with a wall on the map
        [Fact]
        public void AUVTTExportInACommaDecimalLocaleIsValidJSON()
        {
            // The thread's culture is saved and put back in finally. Culture belongs to the thread
            // and would otherwise carry into later tests that run on it.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // A wall is drawn with the maps tests' helpers: two clicks inside the dragged area
                // (800 to 1100 by 400 to 600), then Escape. This gives line_of_sight an entry to
                // write.
                Tests.Arken.MapsModel.MapsModelScene.AfterStart();
                Tests.Arken.MapsModel.MapsModelScene.ClickIn(Tests.Arken.MapsModel.MapsModelScene.Menu.t2MapBuildingBarrier, "Wall");
                Tests.Arken.MapsModel.MapsModelScene.ClickMapAt(850f, 450f);
                Tests.Arken.MapsModel.MapsModelScene.ClickMapAt(1003f, 517f);
                Tests.Arken.MapsModel.MapsModelScene.PressKey(KeyCode.Escape);
                var json = ExportUVTT();
                // float.Parse reads the width field under de-DE, with a comma as the decimal mark.
                // The JSON number is read the same way in any culture, so the two agree only when
                // the export wrote a decimal point.
                Assert.Equal(float.Parse(export.selectedSquaresWidth.Text), (float)json["resolution"]["map_size"]["x"]);
                Assert.NotEmpty(json["line_of_sight"]);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // The scene record of a Foundry v10 module is one JSON object
        [Fact]
        public void AFoundryV10ScenesDBHoldsValidJSON()
        {
            string module = ExportFoundryModule("PNG", "v10");
            // Ten more frames pass after the database appears, so its writing has time to end
            // before it is parsed as one JSON object.
            RunUntil(() => File.Exists(module + "packs/scenes.db"));
            EngineHost.RunFrames(10);

            var scene = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(module + "packs/scenes.db"));
            Assert.Equal("Cave-Level", (string)scene["name"]);
            Assert.Equal("modules/Cave-Level/maps/Cave-Level.png", (string)scene["img"]);
        }

        [Fact]
        public void AFantasyGroundsExportPutsTheGridXMLNextToTheImage()
        {
            Category("VTT");
            export.vttPlatformDropdown.value = export.vttPlatformDropdown.options.FindIndex(o => o.text == "Fantasy Grounds Unity");
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == "JPG");
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            // The XML is written beside the image and named after it with the extension changed:
            // Map.jpg from the dialog gives Map.xml.
            string xml = Path.Combine(folder, "Map.xml");

            FileBrowser.QueueResult(Path.Combine(folder, "Map.jpg"));
            Click(export.exportButton.gameObject);
            // Waits for the closing </root>, so the XML is read only once it is whole.
            RunUntil(() => File.Exists(xml) && File.ReadAllText(xml).EndsWith("</root>"));

            Assert.True(File.Exists(Path.Combine(folder, "Map.jpg")));
            // The grid size is the PPI field's value twice, width then height, joined by a comma.
            Assert.Contains("<gridsize>" + export.ppiInput.text + "," + export.ppiInput.text + "</gridsize>", File.ReadAllText(xml));
        }

        [Fact]
        public void AFoundryV10ModuleHoldsTheSceneInItsScenesDB()
        {
            string module = ExportFoundryModule("PNG", "v10");
            RunUntil(() => File.Exists(module + "packs/scenes.db"));
            EngineHost.RunFrames(10);

            // Unlike the v11 manifest, which names a pack folder, the v10 manifest points straight
            // at the scenes.db file.
            Assert.Contains("\"path\": \"packs/scenes.db\",", File.ReadAllText(module + "module.json"));
            Assert.True(File.Exists(module + "maps/Cave-Level.png"));
            Assert.Contains("modules/Cave-Level/maps/Cave-Level.png", File.ReadAllText(module + "packs/scenes.db"));
        }

        [Fact]
        public void ANoteDraggedOntoAFolderOfTheLibraryMovesIntoIt()
        {
            // Empty arguments give the folder that the library shows as Encyclopedia/Notes. The
            // note is a .rwmeta and .rwnote pair with the same name.
            string notes = FilePathLocation.ReturnNotesPath("", "");
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), notes + "Goblin.rwmeta");
            File.WriteAllText(notes + "Goblin.rwnote", "note");
            Directory.CreateDirectory(notes + "Monsters");
            // The empty fields after the folder are where a pack link names its creator and pack,
            // so this opens the user's own notes.
            ContentLinkManager.ProcessLink("FOLDER|Encyclopedia/Notes||");
            ContentLibraryFileBrowser browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
            // Items appear over frames. Three more frames pass once the first viewer shows, before
            // it and the folder are taken.
            RunUntil(() => browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>() != null);
            EngineHost.RunFrames(3);
            ArkenFolderIconButton folder = browser.contentHolder.GetComponentInChildren<ArkenFolderIconButton>();
            GameObject note = browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>().gameObject;
            var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };

            // The note clicked, pressed, dragged and released over the folder.
            UnityEngine.EventSystems.ExecuteEvents.Execute(note, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            // The mouse rests on the folder's position through the press, the drag and the
            // release, so the release happens over the folder.
            Input.SetMousePosition(folder.transform.position);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            UnityEngine.EventSystems.ExecuteEvents.Execute(note, pointer, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);

            // The pair moves together: both files appear in Monsters and the meta is gone from the
            // old place. The dragging flag is cleared once the drop ends.
            Assert.True(File.Exists(notes + "Monsters/Goblin.rwmeta"));
            Assert.Equal("note", File.ReadAllText(notes + "Monsters/Goblin.rwnote"));
            Assert.False(File.Exists(notes + "Goblin.rwmeta"));
            Assert.False(DraggedContent.dragging);
        }

        // A folder dragged onto another folder of the library moves into it with its files
        [Fact]
        public void AFolderDraggedOntoAnotherFolderOfTheLibraryMovesIntoIt()
        {
            string notes = FilePathLocation.ReturnNotesPath("", "");
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Wolf"), notes + "Monsters/Wolf.rwmeta");
            File.WriteAllText(notes + "Monsters/Wolf.rwnote", "note");
            Directory.CreateDirectory(notes + "Places");
            ContentLinkManager.ProcessLink("FOLDER|Encyclopedia/Notes||");
            ContentLibraryFileBrowser browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
            // Looks a folder up by its label each time it is called, rather than holding a
            // reference across frames.
            ArkenFolderIconButton Folder(string name) => browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>().FirstOrDefault(f => f.GetComponent<DrasavoTextImageButton>().Text == name);
            RunUntil(() => Folder("Monsters") != null && Folder("Places") != null);
            // Laid apart from each other on the main screen (the stand-in lays nothing out).
            Folder("Monsters").transform.position = new Vector3(200, 300, 0);
            Folder("Places").transform.position = new Vector3(700, 300, 0);

            // Uses the window tests' Drag: click, press at the target, drag event, release, then
            // two frames.
            LibraryWindowTests.Drag(Folder("Monsters").gameObject, Folder("Places").gameObject);

            // The moved folder keeps its name and files under the target, so Monsters/Wolf becomes
            // Places/Monsters/Wolf.
            Assert.Equal("note", File.ReadAllText(notes + "Places/Monsters/Wolf.rwnote"));
            Assert.True(File.Exists(notes + "Places/Monsters/Wolf.rwmeta"));
            Assert.False(Directory.Exists(notes + "Monsters"));
        }

        [Fact]
        public void AnImageShownToPlayersOpensOnThePlayerScreenAndClosesFromTheList()
        {
            // Display 1 is the second screen that the constructor connected; the player screen is
            // activated there.
            DisplayManager.ActivateDisplay(1, "PlayerScreen");
            StoneInMedia();

            ContentLinkManager.ProcessLink("FOLDER|Media/Cartographer||");
            ContentLibraryFileBrowser browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
            RunUntil(() => browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>() != null);
            // A right click on the item opens its menu, which shows a frame later.
            Click(browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>().gameObject, UnityEngine.EventSystems.PointerEventData.InputButton.Right);
            EngineHost.RunFrame();
            // The menu row is chosen by its label.
            Click(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Show to players").gameObject);
            EngineHost.RunFrames(2);

            // The image window is looked for on the popup canvas of display 1. Its texture width
            // of 4 is the Stone image's.
            PlayerScreenImageWindow shown = CanvasManager.ExtendedCanvasForDisplay(1).popupCanvas.GetComponentInChildren<PlayerScreenImageWindow>();
            Assert.Equal(4, shown.img.texture.width);
            // The shown list has one row, labelled with the item's name; its Close child gets the
            // click directly.
            ShownContentButton row = Object.FindObjectOfType<ShownContentButton>();
            Assert.Equal("Stone", row.myText.Text);
            UnityEngine.EventSystems.ExecuteEvents.Execute(row.transform.Find("Close").gameObject,
                new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left },
                UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            // Unity's == reports a destroyed object as null, so this passes once the window is
            // destroyed. Assert.Null would still see the live C# reference.
            Assert.True(shown == null);
            Assert.False(WindowManager.WindowOpened("Shown Content", "shown content"));
        }

        /// <summary>A 4x2 image, Stone, in the library's media folder.</summary>
        internal static void StoneInMedia()
        {
            // Builds an image tile from a blank 4×2 texture encoded as PNG. It saves the tile as
            // the .rwfile and its meta as the .rwmeta beside it, the pair the library lists.
            string media = FilePathLocation.ReturnCartographerMediaPath("", "");
            DrasavoTileUpgrade tile = new DrasavoTileUpgrade("Stone", "", "", DrasavoTileUpgrade.TileCategory.Image);
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
            tile.SetObjectContent(image);
            FilesManager.SaveFile(tile, media + "Stone.rwfile");
            FilesManager.SaveFile(new ArkenTileMeta(tile), media + "Stone.rwmeta");
        }
    }
}
