using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Crosstales.FB;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>Map exports from the export widget of the running main scene, on a blank map.</summary>
    public class LibraryExportTests : Tests.Arken.Core.ToolkitFolder
    {
        readonly ExportUI export;

        public LibraryExportTests()
        {
            try
            {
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

        // library-21
        [Fact]
        public void AFoundryV11ModuleHoldsTheManifestTheMapImageAndTheSceneRecord()
        {
            // The open map's name, as a saved map has it (saving a map is the maps part's job).
            MapManagerUpgrade.CurrentMapMeta.SetName("Cave Level");
            export.SetExportCategory("VTT");
            export.vttPlatformDropdown.value = export.vttPlatformDropdown.options.FindIndex(o => o.text == "FoundryVTT");
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == "JPG");
            export.foundryModuleExportToggle.isOn = true;
            export.foundryModuleOption.value = 0;
            DragArea(new Vector2(800, 400), new Vector2(1100, 600));
            string module = FilePathLocation.dataPath + "FoundryVTT Exports/Cave-Level/";

            FileBrowser.QueueResult(Path.Combine(folder, "Cave Level.jpg"));
            export.ExportMap();
            RunUntil(() => File.Exists(FilePathLocation.dataPath + "FoundryVTT Exports/Readme.txt"));

            Assert.Contains("\"path\": \"packs/Cave-Level\",", File.ReadAllText(module + "module.json"));
            Assert.True(File.Exists(module + "maps/Cave-Level.jpg"));
            string records = Encoding.UTF8.GetString(File.ReadAllBytes(module + "packs/Cave-Level/records.log"));
            Assert.Contains("!scenes!", records);
            Assert.Contains("\"img\":\"modules/Cave-Level/maps/Cave-Level.jpg\"", records);
        }
    }
}
