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
        readonly ExportUI export;

        public LibrarySceneTests()
        {
            try
            {
                // A second screen, for the player screen.
                Display.Connect(1280, 720);
                StartMainScene();
                MapManagerUpgrade.instance.NewMapPublic();
                WidgetManager.instance.exportWidget.SetActive(true);
                EngineHost.RunFrame();
                export = Object.FindObjectOfType<ExportUI>();
            }
            catch { Dispose(); throw; }
        }

        /// <summary>Select area, then a drag over the map with the left button.</summary>
        void DragArea(Vector2 from, Vector2 to)
        {
            export.SelectArea();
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
            for (int i = 0; i < 600 && !done(); i++)
                EngineHost.RunFrame();
        }

        // library-20
        [Fact]
        public void APDFExportWritesOnePageWithItsImagePerPaperSheet()
        {
            export.SetExportCategory("PDF");
            // Zoomed out, so the dragged area spans more than one sheet.
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize = 40;
            DragArea(new Vector2(100, 100), new Vector2(1500, 900));
            string pdf = Path.Combine(folder, "Map.pdf");

            FileBrowser.QueueResult(pdf);
            export.ExportMap();
            RunUntil(() => File.Exists(pdf));

            string text = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-", text);
            int pages = Regex.Matches(text, "/Type /Page ").Count;
            Assert.True(pages > 1);
            Assert.Contains("/Count " + pages + " ", text);
            Assert.Equal(pages, Regex.Matches(text, "/Subtype /Image").Count);
        }

        /// <summary>
        /// Exports the open map, named "Cave Level" as a saved map is (saving a map is the maps part's job), as a Foundry module
        /// in the image format and module option given; returns the module's folder.
        /// </summary>
        string ExportFoundryModule(string format, int option)
        {
            MapManagerUpgrade.CurrentMapMeta.SetName("Cave Level");
            export.SetExportCategory("VTT");
            export.vttPlatformDropdown.value = export.vttPlatformDropdown.options.FindIndex(o => o.text == "FoundryVTT");
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == format);
            export.foundryModuleExportToggle.isOn = true;
            export.foundryModuleOption.value = option;
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            string module = FilePathLocation.dataPath + "FoundryVTT Exports/Cave-Level/";

            FileBrowser.QueueResult(Path.Combine(folder, "Cave Level." + format.ToLowerInvariant()));
            export.ExportMap();
            return module;
        }

        // library-21
        [Fact]
        public void AFoundryV11ModuleHoldsTheManifestTheMapImageAndTheSceneRecord()
        {
            string module = ExportFoundryModule("JPG", 0);
            RunUntil(() => File.Exists(FilePathLocation.dataPath + "FoundryVTT Exports/Readme.txt"));

            Assert.Contains("\"path\": \"packs/Cave-Level\",", File.ReadAllText(module + "module.json"));
            Assert.True(File.Exists(module + "maps/Cave-Level.jpg"));
            string records = Encoding.UTF8.GetString(File.ReadAllBytes(module + "packs/Cave-Level/records.log"));
            Assert.Contains("!scenes!", records);
            Assert.Contains("\"img\":\"modules/Cave-Level/maps/Cave-Level.jpg\"", records);
        }

        // library-20
        [Fact]
        public void AnImageExportWritesAPNGOfTheSelectedArea()
        {
            export.SetExportCategory("Image");
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == "PNG");
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            string png = Path.Combine(folder, "Map.png");

            FileBrowser.QueueResult(png);
            export.ExportMap();
            RunUntil(() => File.Exists(png));

            var image = new Texture2D(2, 2);
            Assert.True(image.LoadImage(File.ReadAllBytes(png)));
            Assert.True(image.width > image.height);
        }

        // library-21
        [Fact]
        public void AUVTTExportHoldsTheMapSizeTheGridAndTheImage()
        {
            export.SetExportCategory("UVTT");
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            string uvtt = Path.Combine(folder, "Map.uvtt");

            FileBrowser.QueueResult(uvtt);
            export.ExportMap();
            RunUntil(() => File.Exists(uvtt) && File.ReadAllText(uvtt).TrimEnd().EndsWith("}"));

            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(uvtt));
            Assert.Equal(export.ppiInput.text, (string)json["resolution"]["pixels_per_grid"]);
            Assert.True((float)json["resolution"]["map_size"]["x"] > 0);
            Assert.NotEmpty((string)json["image"]);
        }

        // library-21
        [Fact]
        public void AFantasyGroundsExportPutsTheGridXMLNextToTheImage()
        {
            export.SetExportCategory("VTT");
            export.vttPlatformDropdown.value = export.vttPlatformDropdown.options.FindIndex(o => o.text == "Fantasy Grounds Unity");
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == "JPG");
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            string xml = Path.Combine(folder, "Map.xml");

            FileBrowser.QueueResult(Path.Combine(folder, "Map.jpg"));
            export.ExportMap();
            RunUntil(() => File.Exists(xml) && File.ReadAllText(xml).EndsWith("</root>"));

            Assert.True(File.Exists(Path.Combine(folder, "Map.jpg")));
            Assert.Contains("<gridsize>" + export.ppiInput.text + "," + export.ppiInput.text + "</gridsize>", File.ReadAllText(xml));
        }

        // library-21
        [Fact]
        public void AFoundryV10ModuleHoldsTheSceneInItsScenesDB()
        {
            string module = ExportFoundryModule("PNG", 1);
            RunUntil(() => File.Exists(module + "packs/scenes.db"));
            EngineHost.RunFrames(10);

            Assert.Contains("\"path\": \"packs/scenes.db\",", File.ReadAllText(module + "module.json"));
            Assert.True(File.Exists(module + "maps/Cave-Level.png"));
            Assert.Contains("modules/Cave-Level/maps/Cave-Level.png", File.ReadAllText(module + "packs/scenes.db"));
        }

        // library-17
        [Fact]
        public void ANoteDraggedOntoAFolderOfTheLibraryMovesIntoIt()
        {
            string notes = FilePathLocation.ReturnNotesPath("", "");
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), notes + "Goblin.rwmeta");
            File.WriteAllText(notes + "Goblin.rwnote", "note");
            Directory.CreateDirectory(notes + "Monsters");
            WindowManager.OpenWindow("Content Library", "content library");
            ContentLibraryFileBrowser browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
            EngineHost.RunFrames(3);
            browser.FolderChangedExternal("Encyclopedia/Notes", "", "");
            RunUntil(() => browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>() != null);
            ArkenFolderIconButton folder = browser.contentHolder.GetComponentInChildren<ArkenFolderIconButton>();
            GameObject note = browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>().gameObject;
            var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };

            // The note clicked, pressed, dragged and released over the folder.
            UnityEngine.EventSystems.ExecuteEvents.Execute(note, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Input.SetMousePosition(folder.transform.position);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            UnityEngine.EventSystems.ExecuteEvents.Execute(note, pointer, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);

            Assert.True(File.Exists(notes + "Monsters/Goblin.rwmeta"));
            Assert.Equal("note", File.ReadAllText(notes + "Monsters/Goblin.rwnote"));
            Assert.False(File.Exists(notes + "Goblin.rwmeta"));
            Assert.False(DraggedContent.dragging);
        }

        // library-32
        [Fact]
        public void CtrlSpaceRipsThePackImagesAndSpaceDeletesTheConfiguredFile()
        {
            string packs = Path.Combine(folder, "packs");
            Directory.CreateDirectory(Path.Combine(packs, "AnnForest"));
            ArkenPackMeta forest = new ArkenPackMeta("Forest", "Ann");
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
            forest.SetImage(image);
            using (FileStream f = File.Create(Path.Combine(packs, "AnnForest", "Forest.rwmeta")))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(f, forest);
            string old = Path.Combine(folder, "old.txt");
            File.WriteAllText(old, "old");
            GameObject tools = new GameObject("DeveloperTools");
            tools.AddComponent<RipPackMetaImages>().path = packs;
            tools.AddComponent<DeleteFile>().path = old;

            Input.SetKey(KeyCode.LeftControl, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Space, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Space, false);
            Input.SetKey(KeyCode.LeftControl, false);

            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(packs, "AnnForest", "Forest.jpg")).Take(2));
            Assert.False(File.Exists(old));
        }

        // library-27
        [Fact]
        public void AnImageShownToPlayersOpensOnThePlayerScreenAndClosesFromTheList()
        {
            DisplayManager.ActivateDisplay(1, "PlayerScreen");
            string media = FilePathLocation.ReturnCartographerMediaPath("", "");
            DrasavoTileUpgrade tile = new DrasavoTileUpgrade("Stone", "", "", DrasavoTileUpgrade.TileCategory.Image);
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
            tile.SetObjectContent(image);
            FilesManager.SaveFile(tile, media + "Stone.rwfile");
            FilesManager.SaveFile(new ArkenTileMeta(tile), media + "Stone.rwmeta");

            ShownContentManager.AddShowContent(DrasavoLibraryUpgrade.GetContentForFilepath(media + "Stone.rwmeta"));
            EngineHost.RunFrames(2);

            PlayerScreenImageWindow shown = CanvasManager.ExtendedCanvasForDisplay(1).popupCanvas.GetComponentInChildren<PlayerScreenImageWindow>();
            Assert.Equal(4, shown.img.texture.width);
            ShownContentButton row = Object.FindObjectOfType<ShownContentButton>();
            Assert.Equal("Stone", row.myText.Text);
            UnityEngine.EventSystems.ExecuteEvents.Execute(row.transform.Find("Close").gameObject,
                new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left },
                UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            Assert.True(shown == null);
            Assert.False(WindowManager.WindowOpened("Shown Content", "shown content"));
        }
    }
}
