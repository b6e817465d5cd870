using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>Jobs run from the Content Library window, opened on the main scene.</summary>
    public class LibraryWindowTests : LibraryFolder
    {
        readonly ContentLibraryFileBrowser browser;

        public LibraryWindowTests() : base("arken-libwindow")
        {
            DrasavoLibraryUpgrade.Initialize();
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            EngineHost.RunFrame();
            GameObjectReference references = new GameObject("References").AddComponent<GameObjectReference>();
            references.drasavoTextButton = Resources.Load<GameObject>("Prefabs/UI/DrasavoTextButton");
            references.drasavoText = Resources.Load<GameObject>("Prefabs/UI/ArkenText");
            references.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
            references.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
            LibraryViews.AddToMainScene(references);
            CanvasManager.Initialize();
            GameObject window = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Windows/Content Library"), GameObject.FindGameObjectWithTag("MainMenuCanvas").transform) as GameObject;
            window.SetActive(true);
            EngineHost.RunFrames(3);
            browser = window.GetComponent<ContentLibraryFileBrowser>();
        }

        // library-10
        [Fact]
        public void ContentPickedInTheLibraryIsHandedToTheCaller()
        {
            string meta = FilePathLocation.ReturnNotesPath("", "") + "Goblin.rwmeta";
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), meta);
            List<ContentItem> picked = null;
            ContentLibraryFileBrowser.PrepareFileSelectionAction("Pick a note", true, items => picked = items, new List<Type> { typeof(ArkenNoteUpgradeMeta) });

            SelectFirstItemIn("Encyclopedia/Notes");
            browser.SelectContent();

            Assert.Equal(meta, picked.Single().FullFilePath);
        }

        /// <summary>Opens the folder in the window and clicks the first item shown there.</summary>
        void SelectFirstItemIn(string folder)
        {
            browser.FolderChangedExternal(folder, "", "");
            DrasavoBaseMetaViewer viewer = null;
            for (int i = 0; i < 200 && viewer == null; i++)
            {
                EngineHost.RunFrame();
                viewer = browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>();
            }
            Click(viewer.gameObject);
        }

        static void Click(GameObject target)
        {
            UnityEngine.EventSystems.ExecuteEvents.Execute(target,
                new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left },
                UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        }

        // library-18
        [Fact]
        public void CutFilesArePastedIntoAnotherFolderWithTheirPairAndLeaveTheOldFolder()
        {
            string notes = FilePathLocation.ReturnNotesPath("", "");
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), notes + "Goblin.rwmeta");
            File.WriteAllText(notes + "Goblin.rwnote", "note");
            Directory.CreateDirectory(notes + "Monsters");

            SelectFirstItemIn("Encyclopedia/Notes");
            Click(browser.cutBtn.gameObject);
            browser.FolderChangedExternal("Encyclopedia/Notes/Monsters", "", "");
            EngineHost.RunFrame();
            Click(browser.pasteBtn.gameObject);

            Assert.True(File.Exists(notes + "Monsters/Goblin.rwmeta"));
            Assert.Equal("note", File.ReadAllText(notes + "Monsters/Goblin.rwnote"));
            Assert.False(File.Exists(notes + "Goblin.rwmeta"));
            Assert.False(File.Exists(notes + "Goblin.rwnote"));
        }

        // library-8
        [Fact]
        public void TagsAddedInTheTagPanelAreSavedInTheMetaAndIndexed()
        {
            string meta = FilePathLocation.ReturnNotesPath("", "") + "Goblin.rwmeta";
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), meta);
            TagManager.Initialize();

            SelectFirstItemIn("Encyclopedia/Notes");
            RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("changetagsselected"));
            ContentTagsPanel panel = UnityEngine.Object.FindObjectOfType<ContentTagsPanel>();
            panel.tagField.text = "cave";
            Click(panel.transform.Find("AddTag").gameObject);
            Click(panel.transform.Find("Close").gameObject);
            EngineHost.RunFrame();

            ArkenNoteUpgradeMeta saved = (ArkenNoteUpgradeMeta)FilesManager.LoadFile(meta);
            Assert.Equal(new[] { "Cave" }, saved.Tags);
            Assert.NotNull(TagManager.GetTagForContentTypeAndName(DrasavoLibraryUpgrade.ContentNiceType(saved, meta), "cave"));
            Assert.True(panel == null);
        }

        // library-11
        [Fact]
        public void FolderShortcutsAreSavedAndRemoved()
        {
            ContentLibraryShortcutPanel panel = browser.shortcutPanel;
            string saved = FilePathLocation.miscPath + "CLShortcuts.rwfile";

            panel.AddShortcut(new List<ContentItem> { new ContentItem("folder|Maps/Dungeons||") });
            EngineHost.RunFrame();

            var folders = (List<ContentLibraryFileBrowser.FolderNavigation>)FilesManager.LoadFile(saved);
            Assert.Equal("Maps/Dungeons", folders.Single()._filePath);
            Assert.Single(panel.holder.GetComponentsInChildren<ContentLibraryFolderShortcut>());

            panel.RemoveShortcut(panel.ShortcutFolders[0]);
            EngineHost.RunFrame();

            Assert.Empty((List<ContentLibraryFileBrowser.FolderNavigation>)FilesManager.LoadFile(saved));
            Assert.Empty(panel.holder.GetComponentsInChildren<ContentLibraryFolderShortcut>());
        }

        // library-12
        [Fact]
        public void AFolderTreeOpensOnItsFilesOfTheAllowedTypeAndHandsOnTheClickedOne()
        {
            string notes = FilePathLocation.ReturnNotesPath("", "");
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), notes + "Monsters/Goblin.rwmeta");
            File.WriteAllText(notes + "Monsters/Goblin.rwnote", "note");
            GameObject row = UnityEngine.Object.Instantiate(GameObjectReference.instance.folderButton, browser.contentHolder);
            row.AddComponent<MultiMenuHighlight>().SetButtonGroup("Tree");
            DrasavoFolderHierarchyButton tree = row.GetComponent<DrasavoFolderHierarchyButton>();
            string picked = null;
            tree.SetSingleClickAction(path => picked = path);
            tree.Initialize(notes + "Monsters", new List<string> { ".rwmeta" }, new List<Type> { typeof(ArkenNoteUpgradeMeta) }, notes, "", "Tree", true, true);

            Click(row);
            EngineHost.RunFrames(3);
            DrasavoFileButton file = browser.contentHolder.GetComponentInChildren<DrasavoFileButton>();
            Click(file.gameObject);

            Assert.Equal("Goblin", file.GetComponent<TextButton>().Text);
            Assert.Equal(notes + "Monsters/Goblin.rwmeta", picked);
        }

        // library-16
        [Fact]
        public void AnImageDroppedFromTheDesktopOnTheImportFoldersIsImportedThere()
        {
            string source = Path.Combine(root, "in", "Stone.png");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, new Texture2D(4, 2).EncodeToPNG());
            WindowManager.OpenWindow("Import", "import");
            EngineHost.RunFrames(3);
            FilesViewerPanel folders = UnityEngine.Object.FindObjectOfType<FilesViewerPanel>();
            ((RectTransform)folders.transform).sizeDelta = new Vector2(100000, 100000);
            InputManager.mousePosition = folders.transform.position;
            bool done = false;
            VoidEvent onDone = () => done = true;
            FileImporter.OnContentImportComplete += onDone;
            try
            {
                B83.Win32.UnityDragAndDropHook.QueueDrop(new List<string> { source }, new B83.Win32.POINT(0, 0));
                for (int i = 0; i < 600 && !done; i++)
                {
                    EngineHost.RunFrame();
                    System.Threading.Thread.Sleep(5);
                }
            }
            finally
            {
                FileImporter.OnContentImportComplete -= onDone;
            }

            Assert.Equal(FilePathLocation.ReturnCartographerMediaPath("", ""), folders.CurrentFolder);
            Assert.True(File.Exists(folders.CurrentFolder + "Stone.rwfile"));
            Assert.Equal("Stone", ((ArkenTileMeta)FilesManager.LoadFile(folders.CurrentFolder + "Stone.rwmeta")).Name);
        }

        // library-25
        [Fact]
        public void AFolderLinkOpensTheContentLibraryOnThatFolder()
        {
            Directory.CreateDirectory(FilePathLocation.ReturnNotesPath("", "") + "Monsters");

            ContentLinkManager.ProcessLink("FOLDER|Encyclopedia/Notes/Monsters||");
            EngineHost.RunFrame();

            GameObject window = WindowManager.WindowObjectForName("Content Library", "content library");
            Assert.True(window.activeInHierarchy);
            Assert.Equal("Encyclopedia/Notes/Monsters", window.GetComponent<ContentLibraryFileBrowser>().CurrentFolderOnly);
        }

        /// <summary>A Dungeondraft pack: a Godot PCK holding pack.json and the given textures.</summary>
        static void WriteDungeondraftPack(string path, string json, params KeyValuePair<string, byte[]>[] textures)
        {
            var files = new List<KeyValuePair<string, byte[]>> { new KeyValuePair<string, byte[]>("res://packs/dd01/pack.json", System.Text.Encoding.UTF8.GetBytes(json)) };
            files.AddRange(textures.Select(t => new KeyValuePair<string, byte[]>("res://packs/dd01/textures/" + t.Key, t.Value)));
            long offset = 4 + 16 + 64 + 4 + files.Sum(f => 4 + System.Text.Encoding.UTF8.GetByteCount(f.Key) + 8 + 8 + 16);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(0x43504447);
                foreach (int version in new[] { 1, 3, 2, 0 }) w.Write(version);
                w.Write(new byte[64]);
                w.Write(files.Count);
                foreach (var f in files)
                {
                    byte[] name = System.Text.Encoding.UTF8.GetBytes(f.Key);
                    w.Write(name.Length);
                    w.Write(name);
                    w.Write(offset);
                    w.Write((long)f.Value.Length);
                    w.Write(new byte[16]);
                    offset += f.Value.Length;
                }
                foreach (var f in files) w.Write(f.Value);
            }
        }

        // library-15
        [Fact]
        public void ADungeondraftPackIsImportedAsTilesOnlyWhenItAllowsThirdPartyReading()
        {
            string input = Path.Combine(root, "in").Replace('\\', '/') + "/";
            Directory.CreateDirectory(input);
            var crate = new KeyValuePair<string, byte[]>("objects/Crate.png", new Texture2D(4, 2).EncodeToPNG());
            WriteDungeondraftPack(input + "Props.dungeondraft_pack", "{\"name\": \"Props\", \"id\": \"dd01\", \"allow_3rd_party_mapping_software_to_read\": true}", crate);
            WriteDungeondraftPack(input + "Closed.dungeondraft_pack", "{\"name\": \"Closed\", \"id\": \"dd01\", \"allow_3rd_party_mapping_software_to_read\": false}", crate);
            string media = FilePathLocation.ReturnCartographerMediaPath("", "");

            FileImporter.instance.ImportContent(new List<string> { input + "Props.dungeondraft_pack", input + "Closed.dungeondraft_pack" }, false, input, media, "cartographer");
            for (int i = 0; i < 600 && !(Directory.GetFiles(media, "Crate.rwmeta", SearchOption.AllDirectories).Length > 0 && UnityEngine.Object.FindObjectOfType<AlertPrompt>() != null); i++)
            {
                EngineHost.RunFrame();
                System.Threading.Thread.Sleep(5);
            }

            string tile = Directory.GetFiles(media, "Crate.rwmeta", SearchOption.AllDirectories).Single().Replace('\\', '/');
            Assert.Contains("/Props/objects/", tile);
            Assert.Equal("Crate", ((ArkenTileMeta)FilesManager.LoadFile(tile)).Name);
            Assert.Contains("may not be used in third party applications", UnityEngine.Object.FindObjectOfType<AlertPrompt>().promptText.Text);
            Assert.False(Directory.Exists(media + "Closed"));
        }

        // library-22, from the packs window
        [Fact]
        public void UntickingACreatorInThePacksWindowDisablesAllItsPacks()
        {
            foreach (string name in new[] { "Forest", "Swamp" })
            {
                ArkenPackMeta pack = new ArkenPackMeta(name, "Ann");
                DrasavoImage image = new DrasavoImage();
                image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
                pack.SetImage(image);
                Directory.CreateDirectory(FilePathLocation.packsBasePath + "Ann" + name);
                using (FileStream f = File.Create(FilePathLocation.packsBasePath + "Ann" + name + "/" + name + ".rwmeta"))
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(f, pack);
            }
            DrasavoLibraryUpgrade.Initialize();
            WindowManager.OpenWindow("Enabled Packs", "enabled packs");
            EngineHost.RunFrames(3);
            EnabledPackCreatorBtn ann = UnityEngine.Object.FindObjectOfType<EnabledPackCreatorBtn>();
            Click(ann.btn.gameObject);
            EngineHost.RunFrames(3);

            Click(ann.enableAllPacksToggle.gameObject);

            Assert.Equal("Ann", ann.btn.Text);
            Assert.Empty(DrasavoLibraryUpgrade.AllPacks());
            Assert.False(ConfigFileManager.GetVariable("PackEnabled-Ann-Swamp", true));
            Assert.Equal(new[] { false, false }, ann.contentHolder.GetComponentsInChildren<EnabledPackItem>().Select(i => i.packEnabledToggle.isOn));
        }

        // library-13, from the import window
        [Fact]
        public void AnImagePickedInTheImportWindowAsATokenIsImportedIntoTheTokenFolder()
        {
            string source = Path.Combine(root, "in", "Orc.png");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, new Texture2D(4, 2).EncodeToPNG());
            WindowManager.OpenWindow("Import", "import");
            EngineHost.RunFrames(2);
            ImportPanelNew panel = UnityEngine.Object.FindObjectOfType<ImportPanelNew>();
            string tokens = FilePathLocation.ReturnEncyclopediaTokenPath();

            Crosstales.FB.FileBrowser.QueueResult(source);
            Click(panel.transform.Find("SelectFiles").gameObject);
            EngineHost.RunFrames(2);
            Click(panel.visualMediaOptions.transform.Find("VisualMediaType3").gameObject);
            Click(panel.transform.Find("Import").gameObject);
            for (int i = 0; i < 600 && !File.Exists(tokens + "Orc.rwmeta"); i++)
            {
                EngineHost.RunFrame();
                System.Threading.Thread.Sleep(5);
            }

            Assert.Equal("Orc", ((ArkenTileMeta)FilesManager.LoadFile(tokens + "Orc.rwmeta")).Name);
            Assert.Equal("Select files for import", panel.importCountText.Text);
        }

        // library-28
        [Fact]
        public void TheAutosaveListShowsTheAutosavedMaps()
        {
            string autosave = FilePathLocation.ReturnMapBasePath("", "") + "Autosave/";
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Autosave 1"), autosave + "Autosave 1.rwmeta");
            GameObject panel = new GameObject("Autosaves", typeof(RectTransform));
            panel.SetActive(false);
            AutosaveList list = panel.AddComponent<AutosaveList>();
            list.holder = new GameObject("Holder", typeof(RectTransform)).transform;
            list.holder.SetParent(panel.transform, false);

            panel.SetActive(true);
            EngineHost.RunFrames(3);

            Assert.Equal("Autosave 1", list.holder.GetComponentInChildren<DrasavoTextImageButton>().Text);
        }
    }
}
