/*
 * Drives the started Toolkit's Content Library window, import window, packs window, map browser
 * and export panel through their UI, then checks the files on disk and the library's state. Each
 * test writes its content first, either through FilesManager or by serializing directly so the
 * library has not seen it. It then opens a window by link, hotkey or menu, acts through the Click,
 * RightClickPick, Answer, Press and Drag helpers, and runs engine frames between steps so the UI
 * can react. Open and FirstItemIn store the window they find in the browser field, and later steps
 * use that field. Background imports and scans are awaited with Until, which gives up quietly so
 * the asserts after it report the failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>Jobs run from the Content Library window and the import window of the started Toolkit.</summary>
    public class LibraryWindowTests : Tests.Arken.Core.ToolkitFolder
    {
        /// <summary>
        /// The Content Library window's browser component, set by Open, FirstItemIn,
        /// SelectFirstItemIn or a direct lookup; helpers and later asserts read it, so it must be
        /// set before any step that uses browser.
        /// </summary>
        ContentLibraryFileBrowser browser;

        /// <summary>
        /// If StartMainScene throws, the constructor calls Dispose itself and rethrows, because a
        /// constructor that fails leaves no instance for the test framework to dispose.
        /// </summary>
        public LibraryWindowTests()
        {
            try { StartMainScene(); }
            catch { Dispose(); throw; }
        }

        /// <summary>
        /// The inherited folder, used as the place where source files to import are written, apart
        /// from the library's own data paths.
        /// </summary>
        string root => folder;

        /// <summary>Opens the Content Library on the folder through a folder link, as a link button or hotkey does.</summary>
        void Open(string folder)
        {
            // A folder link carries pipe-separated fields after the folder; a plain folder gets
            // two empty fields, so "Encyclopedia/Notes" becomes "FOLDER|Encyclopedia/Notes||",
            // while a folder that already has pipes, like "Encyclopedia/Notes|Ann|Forest" or
            // "Deleted Content|?|?", is sent as it is.
            ContentLinkManager.ProcessLink("FOLDER|" + folder + (folder.Contains("|") ? "" : "||"));
            // Two frames let the link open or reuse the window and navigate before the window is
            // looked up.
            EngineHost.RunFrames(2);
            // Stores the browser so callers can reach its buttons and content holder after
            // navigating.
            browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
        }

        /// <summary>
        /// Runs frames until the condition holds or 600 frames have passed, and returns either way
        /// without failing, so a timeout shows up as a failing assert afterwards.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
            {
                EngineHost.RunFrame();
                // The 5 ms pause per frame gives work done off the main thread, such as imports
                // and scans, time to progress, putting the wait at a few seconds at most.
                System.Threading.Thread.Sleep(5);
            }
        }

        [Fact]
        public void ContentPickedInTheLibraryIsHandedToTheCaller()
        {
            // ReturnNotesPath("", "") is the notes root, and the note goes straight into it so it
            // is the first item shown there.
            string meta = FilePathLocation.ReturnNotesPath("", "") + "Goblin.rwmeta";
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), meta);
            List<ContentItem> picked = null;
            // Arms selection mode before the window opens: the callback keeps the chosen items,
            // and the list limits what may be chosen to note metas.
            ContentLibraryFileBrowser.PrepareFileSelectionAction("Pick a note", true, items => picked = items, new List<Type> { typeof(ArkenNoteUpgradeMeta) });

            // Clicking the item selects it; the selection button then hands the selection to the
            // callback set above.
            SelectFirstItemIn("Encyclopedia/Notes");
            Click(browser.fileSelectionButton);

            // Single also checks that exactly one item was handed over; if the callback never ran,
            // picked stays null and the test fails here.
            Assert.Equal(meta, picked.Single().FullFilePath);
        }

        // The Select button is hidden when the library is opened to browse, shown when a note's Set Background picks
        [Fact]
        public void TheSelectButtonShowsOnlyWhileANoteBackgroundIsPicked()
        {
            // The source image is written outside the library and imported into the encyclopedia
            // media folder, so the picker has an image to show.
            string png = Path.Combine(root, "Leaves.png");
            File.WriteAllBytes(png, new Texture2D(4, 4).EncodeToPNG());
            string picture = FilePathLocation.ReturnEncyclopediaMediaPath() + "Leaves.rwmeta";
            FileImporter.instance.ImportContent(new List<FileImporter.FileImport> { new FileImporter.FileImport(png, root, FilePathLocation.ReturnEncyclopediaMediaPath()) });
            // Import finishes off the main thread, so the test waits for the meta file to appear
            // before opening the library.
            Until(() => File.Exists(picture));
            // Opening by hotkey, with no selection action armed, must leave the Select button and
            // its prompt text hidden.
            InputManager.ExternalHotkeyPress("WINDOW|Content Library");
            EngineHost.RunFrames(2);
            browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
            Assert.False(browser.fileSelectionButton.activeInHierarchy);
            Assert.False(browser.fileSelectionActionTextHolder.activeInHierarchy);
            // Closes the browsing window so the later Set Background step opens it again in
            // selection mode.
            Click(Tests.Arken.Core.WindowFrameTests.Child(browser.gameObject, "Close"));

            Click(EncyclopediaMenu.instance.transform.Find("NewNoteButton").gameObject);
            EngineHost.RunFrames(2);
            CreateNewNotePanel create = UnityEngine.Object.FindObjectOfType<CreateNewNotePanel>();
            // The note is made from the "Empty note" preset and named Forest, so its saved file is
            // Forest.rwnote in the notes root.
            Click(create.presetHolder.GetComponentsInChildren<NotePresetButton>().First(b => b.myButton.Text == "Empty note").myButton);
            create.nameField.text = "Forest";
            Click(create.transform.Find("ConfirmButton").gameObject);
            // Five frames give the new note time to be created, saved and shown in the note panel
            // before it is right-clicked.
            EngineHost.RunFrames(5);
            // The note panel's menu is raised by a right pointer-down, not a click, so the event
            // is sent to the pointer-down handler.
            ExecuteEvents.Execute(EncyclopediaMenu.instance.notePanel.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerDownHandler);
            EngineHost.RunFrame();
            RightClickMenu2 menu = UnityEngine.Object.FindObjectOfType<RightClickMenu2>();
            // Hovering Set Background with a pointer-enter opens its submenu, which is a second
            // RightClickMenu2.
            ExecuteEvents.Execute(menu.buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Set Background").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            EngineHost.RunFrame();
            // The submenu is told apart from the first menu by reference, and its Static Image row
            // opens the library to pick the background.
            Click(UnityEngine.Object.FindObjectsOfType<RightClickMenu2>().First(m => m != menu).buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Static Image"));
            EngineHost.RunFrames(3);
            browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
            // Opened by this action, the library must show the Select button.
            Assert.True(browser.fileSelectionButton.activeInHierarchy);
            DrasavoBaseMetaViewer leaves = null;
            // Waits for the imported picture to be listed, since the listing fills over frames.
            Until(() => (leaves = browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>()) != null);
            Click(leaves);
            Click(browser.fileSelectionButton);

            // BGImage is stored relative to dataPath, so dataPath is put back in front before
            // comparing it with the full meta path.
            Assert.Equal(picture, FilePathLocation.dataPath + ((ArkenNoteUpgrade)FilesManager.LoadFile(FilePathLocation.ReturnNotesPath("", "") + "Forest.rwnote")).BGImage);
            // Once the pick is handed over, the Select button is hidden again.
            Assert.False(browser.fileSelectionButton.activeSelf);
        }

        /// <summary>Opens the folder in the window and gives the first item shown there.</summary>
        DrasavoBaseMetaViewer FirstItemIn(string folder)
        {
            // Opening also stores the window in browser for the caller.
            Open(folder);
            DrasavoBaseMetaViewer viewer = null;
            // Polls for up to 200 frames without sleeping, and returns null if nothing shows, so
            // callers that use the result fail with a null reference.
            for (int i = 0; i < 200 && viewer == null; i++)
            {
                EngineHost.RunFrame();
                viewer = browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>();
            }
            return viewer;
        }

        /// <summary>Opens the folder in the window and clicks the first item shown there.</summary>
        DrasavoBaseMetaViewer SelectFirstItemIn(string folder)
        {
            DrasavoBaseMetaViewer viewer = FirstItemIn(folder);
            Click(viewer.gameObject);
            return viewer;
        }

        /// <summary>A file written as another program would, unknown to the running library.</summary>
        static void Write(object o, string path)
        {
            // Creates the folder first, since FileMode.Create makes the file but not the folders
            // above it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Serializes with BinaryFormatter directly rather than through FilesManager, so the
            // library learns of the file only by scanning.
            using (FileStream f = new FileStream(path, FileMode.Create))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(f, o);
        }

        /// <summary>A note of Ann's Forest pack.</summary>
        static ArkenNoteUpgradeMeta PackNote(string name)
        {
            ArkenNoteUpgradeMeta note = new ArkenNoteUpgradeMeta(name);
            // The pack and creator match the pack folder the tests write the note into,
            // packsBasePath + "AnnForest/", so the note reads as that pack's content.
            note.SetPack("Forest");
            note.SetCreator("Ann");
            return note;
        }

        /// <summary>
        /// Saves a user note as a meta and a note pair; folder must be empty or end with "/", so
        /// UserNote("Wolf", "Monsters/") writes notes root + "Monsters/Wolf.rwmeta" and
        /// "Monsters/Wolf.rwnote", and returns the meta path.
        /// </summary>
        string UserNote(string name, string folder = "")
        {
            string meta = FilePathLocation.ReturnNotesPath("", "") + folder + name + ".rwmeta";
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta(name), meta);
            // The .rwnote path comes from the meta path with its extension replaced, so the two
            // files stay side by side with one name.
            FilesManager.SaveFile(new ArkenNoteUpgrade(name), Utilities.ReplaceExtension(meta, ".rwnote"));
            return meta;
        }

        static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            // Sends the click straight to the target's handlers through ExecuteEvents, with no
            // raycast, so the target's screen position and layout do not matter.
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = button }, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// Overload for components, so buttons and viewers can be passed without writing
        /// .gameObject.
        /// </summary>
        static void Click(Component target)
        {
            Click(target.gameObject);
        }

        /// <summary>Right-clicks the target and clicks the row of its menu.</summary>
        static void RightClickPick(GameObject target, string row)
        {
            // Right button, so the target opens its context menu.
            Click(target, PointerEventData.InputButton.Right);
            EngineHost.RunFrame();
            // FindObjectOfType takes whichever menu it finds, so this relies on one context menu
            // being open.
            RightClickMenu2 menu = UnityEngine.Object.FindObjectOfType<RightClickMenu2>();
            // Picks the row by its button text; First throws if no row has that text.
            Click(menu.buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == row));
            // Two frames let the chosen action run and its prompt or result appear before the
            // caller goes on.
            EngineHost.RunFrames(2);
        }

        /// <summary>Types the answer into the open text prompt and presses Return.</summary>
        static void Answer(string text)
        {
            // FindObjectOfType expects exactly one prompt to be open.
            UnityEngine.Object.FindObjectOfType<TextEntryPrompt>().textInput.text = text;
            // Return is held for one frame so the prompt reads it while the key is down, then
            // released with another frame so it is not read again.
            Input.SetKey(KeyCode.Return, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Return, false);
            EngineHost.RunFrame();
        }

        /// <summary>Presses on the item, drags it over the target and lets go there.</summary>
        internal static void Drag(GameObject item, GameObject target)
        {
            // The click first selects the item, as a user's press would.
            Click(item);
            // The mouse is placed over the target before the drag, so the drop lands there;
            // callers move drop targets to (3000, 3000) to keep them away from other items.
            Input.SetMousePosition(target.transform.position);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            // One drag event with the button held starts the drag; releasing the button afterwards
            // ends it at the mouse position.
            ExecuteEvents.Execute(item, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            // Two frames after release let the drop be handled and saved.
            EngineHost.RunFrames(2);
        }

        [Fact]
        public void CutFilesArePastedIntoAnotherFolderWithTheirPairAndLeaveTheOldFolder()
        {
            string notes = FilePathLocation.ReturnNotesPath("", "");
            // Goblin.rwnote is plain text, so the assert on its contents after the paste shows the
            // pair file is moved byte for byte.
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), notes + "Goblin.rwmeta");
            File.WriteAllText(notes + "Goblin.rwnote", "note");
            Directory.CreateDirectory(notes + "Monsters");

            SelectFirstItemIn("Encyclopedia/Notes");
            // The cut is held while the window navigates elsewhere, and the paste in the other
            // folder completes it.
            Click(browser.cutBtn.gameObject);
            Open("Encyclopedia/Notes/Monsters");
            Click(browser.pasteBtn.gameObject);

            // Both files of the pair arrive in Monsters and neither stays in the notes root.
            Assert.True(File.Exists(notes + "Monsters/Goblin.rwmeta"));
            Assert.Equal("note", File.ReadAllText(notes + "Monsters/Goblin.rwnote"));
            Assert.False(File.Exists(notes + "Goblin.rwmeta"));
            Assert.False(File.Exists(notes + "Goblin.rwnote"));
        }

        // A copy made after a cut pastes a copy; the copied file stays where it was
        [Fact]
        public void FilesCopiedAfterACutArePastedAsCopiesAndKeepTheirOriginals()
        {
            string notes = FilePathLocation.ReturnNotesPath("", "");
            // Goblin goes in the notes root and Orc in Beasts, so each is the first item in its
            // folder.
            UserNote("Goblin");
            UserNote("Orc", "Beasts/");
            Directory.CreateDirectory(notes + "Monsters");

            SelectFirstItemIn("Encyclopedia/Notes");
            Click(browser.cutBtn.gameObject);
            SelectFirstItemIn("Encyclopedia/Notes/Beasts");
            // The copy replaces the pending cut, so the paste copies Orc and Goblin is not moved.
            Click(browser.copyBtn.gameObject);
            Open("Encyclopedia/Notes/Monsters");
            Click(browser.pasteBtn.gameObject);

            // Orc is now in both folders with its pair kept in Beasts, and Goblin is still in the
            // notes root.
            Assert.True(File.Exists(notes + "Monsters/Orc.rwmeta"));
            Assert.True(File.Exists(notes + "Beasts/Orc.rwmeta"));
            Assert.True(File.Exists(notes + "Beasts/Orc.rwnote"));
            Assert.True(File.Exists(notes + "Goblin.rwmeta"));
        }

        [Fact]
        public void TagsAddedInTheTagPanelAreSavedInTheMetaAndIndexed()
        {
            string meta = FilePathLocation.ReturnNotesPath("", "") + "Goblin.rwmeta";
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), meta);

            // Set Tags opens the tag panel for the selected note.
            RightClickPick(SelectFirstItemIn("Encyclopedia/Notes").gameObject, "Set Tags");
            ContentTagsPanel panel = UnityEngine.Object.FindObjectOfType<ContentTagsPanel>();
            panel.tagField.text = "cave";
            Click(panel.transform.Find("AddTag").gameObject);
            // Adding the same tag a second time must be refused, so the saved list keeps a single
            // entry.
            panel.tagField.text = "cave"; // again: refused
            Click(panel.transform.Find("AddTag").gameObject);
            Click(panel.transform.Find("Close").gameObject);
            EngineHost.RunFrame();

            // The tag typed as "cave" is saved capitalised as "Cave", and the index still finds it
            // by "cave".
            ArkenNoteUpgradeMeta saved = (ArkenNoteUpgradeMeta)FilesManager.LoadFile(meta);
            Assert.Equal(new[] { "Cave" }, saved.Tags);
            Assert.NotNull(TagManager.GetTagForContentTypeAndName(DrasavoLibraryUpgrade.ContentNiceType(saved, meta), "cave"));
            // Unity's overloaded == makes a destroyed object equal null, so this checks that Close
            // destroyed the panel.
            Assert.True(panel == null);
        }

        // A folder dragged onto the shortcut box, its shortcut clicked, then removed from its menu
        [Fact]
        public void AFolderShortcutIsSavedOpensItsFolderAndIsRemoved()
        {
            // ReturnMapBasePath("", "") is the maps root, shown in the window as "Maps".
            Directory.CreateDirectory(FilePathLocation.ReturnMapBasePath("", "") + "Dungeons");
            Open("Maps");
            ArkenFolderIconButton dungeons = null;
            // The folder buttons are built over frames, so the test waits for the Dungeons button
            // by its text.
            Until(() => (dungeons = browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>().FirstOrDefault(f => f.GetComponent<DrasavoTextImageButton>().Text == "Dungeons")) != null);
            ContentLibraryShortcutPanel panel = browser.shortcutPanel;
            // File where the shortcut list is saved; it is read back to check that adding and
            // removing each reach disk.
            string saved = FilePathLocation.miscPath + "CLShortcuts.rwfile";
            // Laid apart from the folders (the stand-in lays nothing out).
            panel.dropBox.transform.position = new Vector3(3000, 3000, 0);

            // Dropping a folder on the box adds a shortcut to it.
            Drag(dungeons.gameObject, panel.dropBox.gameObject);

            // The saved list holds the folder's path from the library root, "Maps/Dungeons".
            var folders = (List<ContentLibraryFileBrowser.FolderNavigation>)FilesManager.LoadFile(saved);
            Assert.Equal("Maps/Dungeons", folders.Single()._filePath);
            ContentLibraryFolderShortcut shortcut = Assert.Single(panel.holder.GetComponentsInChildren<ContentLibraryFolderShortcut>());
            // Moves elsewhere first, so the shortcut's click has a folder change to make.
            Open("Encyclopedia/Notes");
            Click(shortcut.myBtn);
            EngineHost.RunFrame();
            Assert.Equal("Maps/Dungeons", browser.CurrentFolderOnly);

            // Removing through the menu clears the saved list and the widget.
            RightClickPick(shortcut.gameObject, "Remove shortcut");

            Assert.Empty((List<ContentLibraryFileBrowser.FolderNavigation>)FilesManager.LoadFile(saved));
            Assert.Empty(panel.holder.GetComponentsInChildren<ContentLibraryFolderShortcut>());
        }

        // The map browser's folder tree
        [Fact]
        public void AFolderTreeOpensOnItsFilesOfTheAllowedTypeAndHandsOnTheClickedOne()
        {
            string maps = FilePathLocation.ReturnMapBasePath("", "");
            var map = new ArkenMapUpgrade("Crypt");
            // A map and its meta share the name Crypt; the note meta beside them is of a type the
            // map browser does not list.
            FilesManager.SaveFile(map, maps + "Dungeons/Crypt.rwmap");
            FilesManager.SaveFile(new ArkenMapMeta(map), maps + "Dungeons/Crypt.rwmeta");
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Goblin"), maps + "Dungeons/Goblin.rwmeta");
            ContentLinkManager.ProcessLink("WINDOW|Map Browser");
            EngineHost.RunFrames(3);
            MapBrowserWindow window = UnityEngine.Object.FindObjectOfType<MapBrowserWindow>();
            // Single finds the Dungeons branch of the folder tree and fails if there is none or
            // more than one.
            DrasavoFolderHierarchyButton tree = window.folderArea.GetComponentsInChildren<DrasavoFolderHierarchyButton>().Single(b => b.Text == "Dungeons");

            Click(tree);
            EngineHost.RunFrames(3);
            // (The tree also lists the blank map the start opened, at its top.)
            DrasavoFileButton file = Assert.Single(window.folderArea.GetComponentsInChildren<DrasavoFileButton>(), b => b.GetComponent<TextButton>().Text != "New Map");
            Click(file);
            EngineHost.RunFrame();

            Assert.Equal("Crypt", file.GetComponent<TextButton>().Text);
            // Clicking the file puts the map's name in the selection panel.
            Assert.Equal("Crypt", window.selectionPanel.mapNameText.Text);
        }

        // A folder of images dropped from the desktop
        [Fact]
        public void AFolderDroppedFromTheDesktopOnTheImportFoldersHasItsImagesImportedThere()
        {
            // The source folder holds one PNG and one text file; the text file is not media.
            string source = Path.Combine(root, "in", "Stone.png");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, new Texture2D(4, 2).EncodeToPNG());
            File.WriteAllText(Path.Combine(root, "in", "notes.txt"), "not media");
            ContentLinkManager.ProcessLink("WINDOW|Import");
            EngineHost.RunFrames(3);
            FilesViewerPanel folders = UnityEngine.Object.FindObjectOfType<FilesViewerPanel>();
            ((RectTransform)folders.transform).sizeDelta = new Vector2(100000, 100000);
            // The drop is placed at the panel's position, where the panel must accept it.
            InputManager.mousePosition = folders.transform.position;
            bool done = false;
            // Import completion is signalled by a static event, so a local handler sets a flag.
            VoidEvent onDone = () => done = true;
            FileImporter.OnContentImportComplete += onDone;
            try
            {
                // Queues a drop of the whole source folder, as from the desktop.
                B83.Win32.UnityDragAndDropHook.QueueDrop(new List<string> { Path.GetDirectoryName(source) }, new B83.Win32.POINT(0, 0));
                for (int i = 0; i < 600 && !done; i++)
                {
                    EngineHost.RunFrame();
                    System.Threading.Thread.Sleep(5);
                }
            }
            finally
            {
                // The handler is unhooked even on failure, so the static event keeps no handler
                // from this test.
                FileImporter.OnContentImportComplete -= onDone;
            }

            // The panel's folder must be the cartographer media root, and the image is saved there
            // as Stone.rwfile with a Stone.rwmeta.
            Assert.Equal(FilePathLocation.ReturnCartographerMediaPath("", ""), folders.CurrentFolder);
            Assert.True(File.Exists(folders.CurrentFolder + "Stone.rwfile"));
            Assert.Equal("Stone", ((ArkenTileMeta)FilesManager.LoadFile(folders.CurrentFolder + "Stone.rwmeta")).Name);
        }

        [Fact]
        public void AFolderLinkOpensTheContentLibraryOnThatFolder()
        {
            Directory.CreateDirectory(FilePathLocation.ReturnNotesPath("", "") + "Monsters");

            // One frame is enough for the link to show the window on the folder.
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
            // First data offset: a header of 4 + 16 + 64 + 4 = 88 bytes, plus per entry 4 + name
            // bytes + 8 + 8 + 16; with pack.json (26-byte name) and "objects/Crate.png" (43-byte
            // name) the entries take 62 + 83 = 145, so data starts at 233.
            long offset = 4 + 16 + 64 + 4 + files.Sum(f => 4 + System.Text.Encoding.UTF8.GetByteCount(f.Key) + 8 + 8 + 16);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The header: a four-byte value, four ints, 64 zero bytes and the file count, 88
                // bytes in all, matching the sum above.
                w.Write(0x43504447);
                foreach (int version in new[] { 1, 3, 2, 0 }) w.Write(version);
                w.Write(new byte[64]);
                w.Write(files.Count);
                foreach (var f in files)
                {
                    byte[] name = System.Text.Encoding.UTF8.GetBytes(f.Key);
                    w.Write(name.Length);
                    w.Write(name);
                    // Each entry gives where its data starts and its length; the offset then moves
                    // past that data, so the files follow one another in list order.
                    w.Write(offset);
                    w.Write((long)f.Value.Length);
                    // 16 zero bytes close each entry, counted in the 16 of the offset sum.
                    w.Write(new byte[16]);
                    offset += f.Value.Length;
                }
                // The data is written in the same order as the entries, so each file starts at the
                // offset its entry gives.
                foreach (var f in files) w.Write(f.Value);
            }
        }

        [Fact]
        public void ADungeondraftPackIsImportedAsTilesOnlyWhenItAllowsThirdPartyReading()
        {
            // Forward slashes and a trailing slash let pack file paths be built by plain
            // concatenation.
            string input = Path.Combine(root, "in").Replace('\\', '/') + "/";
            Directory.CreateDirectory(input);
            var crate = new KeyValuePair<string, byte[]>("objects/Crate.png", new Texture2D(4, 2).EncodeToPNG());
            // Both packs hold the same crate texture; only the permission flag in pack.json
            // differs.
            WriteDungeondraftPack(input + "Props.dungeondraft_pack", "{\"name\": \"Props\", \"id\": \"dd01\", \"allow_3rd_party_mapping_software_to_read\": true}", crate);
            WriteDungeondraftPack(input + "Closed.dungeondraft_pack", "{\"name\": \"Closed\", \"id\": \"dd01\", \"allow_3rd_party_mapping_software_to_read\": false}", crate);
            string media = FilePathLocation.ReturnCartographerMediaPath("", "");

            ContentLinkManager.ProcessLink("WINDOW|Import");
            EngineHost.RunFrames(2);
            ImportPanelNew panel = UnityEngine.Object.FindObjectOfType<ImportPanelNew>();
            // Queues both packs as the answer of the file dialog that SelectFiles opens.
            Crosstales.FB.FileBrowser.QueueResult(input + "Props.dungeondraft_pack", input + "Closed.dungeondraft_pack");
            Click(panel.transform.Find("SelectFiles").gameObject);
            EngineHost.RunFrames(2);
            Click(panel.transform.Find("Import").gameObject);
            // Waits for both outcomes, the crate tile from the open pack and an alert for the
            // closed one, since the two can finish in either order.
            for (int i = 0; i < 600 && !(Directory.GetFiles(media, "Crate.rwmeta", SearchOption.AllDirectories).Length > 0 && UnityEngine.Object.FindObjectOfType<AlertPrompt>() != null); i++)
            {
                EngineHost.RunFrame();
                System.Threading.Thread.Sleep(5);
            }

            // The tile lands under a folder named for the pack, followed by the texture's own
            // subfolder.
            string tile = Directory.GetFiles(media, "Crate.rwmeta", SearchOption.AllDirectories).Single().Replace('\\', '/');
            Assert.Contains("/Props/objects/", tile);
            Assert.Equal("Crate", ((ArkenTileMeta)FilesManager.LoadFile(tile)).Name);
            Assert.Contains("may not be used in third party applications", UnityEngine.Object.FindObjectOfType<AlertPrompt>().promptText.Text);
            // The closed pack leaves no folder at all under media.
            Assert.Empty(Directory.GetDirectories(media, "Closed", SearchOption.AllDirectories));
        }

        // From the packs window
        [Fact]
        public void UntickingACreatorInThePacksWindowDisablesAllItsPacks()
        {
            foreach (string name in new[] { "Forest", "Swamp" })
            {
                // Each pack meta is written into packsBasePath + creator + pack name, such as
                // AnnForest.
                ArkenPackMeta pack = new ArkenPackMeta(name, "Ann");
                DrasavoImage image = new DrasavoImage();
                image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
                pack.SetImage(image);
                Directory.CreateDirectory(FilePathLocation.packsBasePath + "Ann" + name);
                using (FileStream f = File.Create(FilePathLocation.packsBasePath + "Ann" + name + "/" + name + ".rwmeta"))
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(f, pack);
            }
            string wolf = FilePathLocation.packsBasePath + "AnnSwamp/Encyclopedia/Notes/Wolf.rwmeta";
            // The wolf note belongs to the Swamp pack, so disabling Swamp must hide it.
            Write(new ArkenNoteUpgradeMeta("Wolf"), wolf);
            File.WriteAllText(Utilities.ReplaceExtension(wolf, ".rwnote"), "note");
            // Initialize rescans packs, so the directly written files are read in.
            DrasavoLibraryUpgrade.Initialize();
            ContentLinkManager.ProcessLink("WINDOW|Enabled Packs");
            EngineHost.RunFrames(3);
            EnabledPackCreatorBtn ann = UnityEngine.Object.FindObjectOfType<EnabledPackCreatorBtn>();
            // Clicking the creator lists that creator's packs and shows the enable-all toggle.
            Click(ann.btn.gameObject);
            EngineHost.RunFrames(3);

            // Unticking the creator's toggle disables every pack of that creator at once.
            Click(ann.enableAllPacksToggle.gameObject);

            Assert.Equal("Ann", ann.btn.Text);
            Assert.Empty(DrasavoLibraryUpgrade.AllPacks());
            // The default given is true, so a false result means false is stored for that pack.
            Assert.False(ConfigFileManager.GetVariable("PackEnabled-Ann-Swamp", true));
            // The files of a disabled pack read as absent.
            Assert.Null(DrasavoLibraryUpgrade.GetContentForFilepath(wolf));
            // Both pack rows are listed with their toggles off.
            Assert.Equal(new[] { false, false }, ann.contentHolder.GetComponentsInChildren<EnabledPackItem>().Select(i => i.packEnabledToggle.isOn));
        }

        // From the import window
        [Fact]
        public void AnImagePickedInTheImportWindowAsATokenIsImportedIntoTheTokenFolder()
        {
            string source = Path.Combine(root, "in", "Orc.png");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, new Texture2D(4, 2).EncodeToPNG());
            ContentLinkManager.ProcessLink("WINDOW|Import");
            EngineHost.RunFrames(2);
            ImportPanelNew panel = UnityEngine.Object.FindObjectOfType<ImportPanelNew>();
            string tokens = FilePathLocation.ReturnEncyclopediaTokenPath();

            Crosstales.FB.FileBrowser.QueueResult(source);
            Click(panel.transform.Find("SelectFiles").gameObject);
            EngineHost.RunFrames(2);
            // The third visual media option sends imported images to the token folder.
            Click(panel.visualMediaOptions.transform.Find("VisualMediaType3").gameObject);
            Click(panel.transform.Find("Import").gameObject);
            for (int i = 0; i < 600 && !File.Exists(tokens + "Orc.rwmeta"); i++)
            {
                EngineHost.RunFrame();
                System.Threading.Thread.Sleep(5);
            }

            // The import writes a token meta named after the file, with a thumbnail.
            ArkenTileMeta orc = (ArkenTileMeta)FilesManager.LoadFile(tokens + "Orc.rwmeta");
            Assert.Equal("Orc", orc.Name);
            Assert.NotNull(orc.Thumbnail);
            // After the import the count text returns to its prompt.
            Assert.Equal("Select files for import", panel.importCountText.Text);
        }

        // From the Content Library's import button: refused in a notes folder, taken in a map assets folder
        [Fact]
        public void AnImageImportedFromTheContentLibraryLandsInTheOpenFolderWhereItAcceptsImports()
        {
            string source = Path.Combine(root, "in", "Orc.png");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, new Texture2D(4, 2).EncodeToPNG());
            // In a notes folder the Import button is disabled.
            Open("Encyclopedia/Notes");
            TextButton import = browser.transform.Find("Import").GetComponent<TextButton>();
            Assert.False(import.interactable);

            // The same button object is reused, and in the cartographer media folder it becomes
            // enabled.
            Open("Media/Cartographer");
            Assert.True(import.interactable);
            Crosstales.FB.FileBrowser.QueueResult(source);
            Click(import);
            string meta = FilePathLocation.ReturnCartographerMediaPath("", "") + "Orc.rwmeta";
            // The import goes into the open folder, here the cartographer media root.
            Until(() => File.Exists(meta));

            Assert.Equal("Orc", ((ArkenTileMeta)FilesManager.LoadFile(meta)).Name);
        }

        // An image imported from the Content Library in a maps folder becomes a map named after it
        [Fact]
        public void AnImageImportedInAMapsFolderIsSavedAsAMapOfItsName()
        {
            string source = Path.Combine(root, "in", "Cave.png");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, new Texture2D(4, 2).EncodeToPNG());
            Open("Maps");
            Crosstales.FB.FileBrowser.QueueResult(source);
            Click(browser.transform.Find("Import").GetComponent<TextButton>());
            string maps = FilePathLocation.ReturnMapBasePath("", "");
            // The wait also stops if a meta with an empty name appears, so that case fails quickly
            // on the asserts below.
            Until(() => File.Exists(maps + "Cave.rwmeta") || File.Exists(maps + ".rwmeta"));

            // The map takes its name from the image file, and no nameless map file is written.
            Assert.Equal("Cave", ((ArkenMapUpgrade)FilesManager.LoadFile(maps + "Cave.rwmap")).Name);
            Assert.False(File.Exists(maps + ".rwmap"));
        }

        // Images with dots in their names imported into a maps folder become two maps named after them
        [Fact]
        public void ImagesWithDotsInTheirNamesImportedInAMapsFolderBecomeOneMapEach()
        {
            string[] sources = new[] { "Old.Town.png", "Old.Keep.png" }.Select(n => Path.Combine(root, "in", n)).ToArray();
            Directory.CreateDirectory(Path.Combine(root, "in"));
            foreach (string source in sources)
                File.WriteAllBytes(source, new Texture2D(4, 2).EncodeToPNG());
            Open("Maps");
            // Both files are queued as one result of the file dialog.
            Crosstales.FB.FileBrowser.QueueResult(sources);
            Click(browser.transform.Find("Import").GetComponent<TextButton>());
            string maps = FilePathLocation.ReturnMapBasePath("", "");
            // Only the last extension is stripped, so "Old.Town.png" becomes the map "Old.Town"
            // and the two do not collapse into one "Old".
            Until(() => File.Exists(maps + "Old.Town.rwmeta") && File.Exists(maps + "Old.Keep.rwmeta"));

            Assert.Equal("Old.Town", ((ArkenMapUpgrade)FilesManager.LoadFile(maps + "Old.Town.rwmap")).Name);
            Assert.Equal("Old.Keep", ((ArkenMapUpgrade)FilesManager.LoadFile(maps + "Old.Keep.rwmap")).Name);
        }

        // A map file that does not load is passed over, and the file picked after it is still imported
        [Fact]
        public void AMapFileThatDoesNotLoadLeavesTheFilesAfterItToBeImported()
        {
            string input = Path.Combine(root, "in");
            Directory.CreateDirectory(input);
            // Old.rwmap holds plain text, so it cannot load as a map.
            File.WriteAllText(Path.Combine(input, "Old.rwmap"), "map");
            File.WriteAllBytes(Path.Combine(input, "Cave.png"), new Texture2D(4, 2).EncodeToPNG());
            Open("Maps");
            // The broken map comes first, so the image after it must still be imported.
            Crosstales.FB.FileBrowser.QueueResult(Path.Combine(input, "Old.rwmap"), Path.Combine(input, "Cave.png"));
            Click(browser.transform.Find("Import").GetComponent<TextButton>());
            string maps = FilePathLocation.ReturnMapBasePath("", "");
            Until(() => File.Exists(maps + "Cave.rwmeta"));

            Assert.True(File.Exists(maps + "Cave.rwmap"));
            Assert.Equal("Cave", ((ArkenMapUpgrade)FilesManager.LoadFile(maps + "Cave.rwmap")).Name);
            // The map that does not load is not copied into the maps folder.
            Assert.False(File.Exists(maps + "Old.rwmap"));
        }

        // The list in the maps menu
        [Fact]
        public void TheAutosaveListOfTheMapsMenuShowsTheAutosavedMaps()
        {
            string autosave = FilePathLocation.ReturnMapBasePath("", "") + "Autosave/";
            // A note meta under the Autosave folder is enough for an entry to be listed.
            FilesManager.SaveFile(new ArkenNoteUpgradeMeta("Autosave 1"), autosave + "Autosave 1.rwmeta");

            ContentLinkManager.ProcessLink("Menu - Maps - New Map");
            EngineHost.RunFrames(3);

            // The New Map menu tier holds the autosave list, which lists what is in the Autosave
            // folder.
            AutosaveList list = CartographerTierMenuActivation.instance.t2MapsNewMap.objs[0].GetComponentInChildren<AutosaveList>();
            Assert.Equal("Autosave 1", list.holder.GetComponentInChildren<DrasavoTextImageButton>().Text);
        }

        /// <summary>Opens the content export panel (Content - Export) by its menu link; its list laid apart from the library window.</summary>
        static ContentExportPanel ExportPanel()
        {
            ContentLinkManager.ProcessLink("Menu - Content - Export");
            EngineHost.RunFrame();
            // The panel comes from the menu tier's first object.
            ContentExportPanel panel = CartographerTierMenuActivation.instance.t2ContentExport.objs[0].GetComponent<ContentExportPanel>();
            // The list is moved away from the library window so a drag ending over it drops there
            // and not on library items.
            panel.contentHolder.position = new Vector3(3000, 3000, 0);
            return panel;
        }

        [Fact]
        public void ANoteDroppedOnTheContentExportPanelIsExportedAsAnArkenpackOfItsFiles()
        {
            UserNote("Goblin");
            ContentExportPanel panel = ExportPanel();

            // Dragging the note onto the list adds it as one export item.
            Drag(FirstItemIn("Encyclopedia/Notes").gameObject, panel.contentHolder.gameObject);
            EngineHost.RunFrame();
            Assert.Equal("Goblin", panel.contentHolder.GetComponentInChildren<ContentExportItem>().myText.Text);
            panel.exportNameField.text = "Goblins";
            Click(panel.transform.Find("ExportAsArkenpack").gameObject);

            string pack = FilePathLocation.dataPath + "Export/Goblins.arkenpack";
            // The arkenpack is a zip whose entry names are paths from the data root; both files of
            // the pair are in it, sorted for comparison.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(pack))
                Assert.Equal(new[] { "Encyclopedia/Notes/Goblin.rwmeta", "Encyclopedia/Notes/Goblin.rwnote" },
                    zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n));
            // No folder named after the export is left in Export after packing.
            Assert.False(Directory.Exists(FilePathLocation.dataPath + "Export/Goblins"));
        }

        // As a folder: pack content dropped with it is refused
        [Fact]
        public void ExportingAsAFolderCopiesTheOwnFilesAndRefusesPackContent()
        {
            UserNote("Goblin");
            ArkenPackMeta forest = new ArkenPackMeta("Forest", "Ann");
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
            forest.SetImage(image);
            string pack = FilePathLocation.packsBasePath + "AnnForest/";
            // The pack and its note are written directly and then read in by Initialize, as an
            // installed pack would be.
            Write(forest, pack + "Forest.rwmeta");
            Write(PackNote("Wolf"), pack + "Encyclopedia/Notes/Wolf.rwmeta");
            File.WriteAllText(pack + "Encyclopedia/Notes/Wolf.rwnote", "note");
            DrasavoLibraryUpgrade.Initialize();
            ContentExportPanel panel = ExportPanel();

            Drag(FirstItemIn("Encyclopedia/Notes").gameObject, panel.contentHolder.gameObject);
            // Navigates the same window to the pack's notes, so browser still refers to it.
            ContentLinkManager.ProcessLink("FOLDER|Encyclopedia/Notes|Ann|Forest");
            DrasavoBaseMetaViewer wolf = null;
            // Waits for the pack's Wolf note among the shown items.
            Until(() => (wolf = browser.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>().FirstOrDefault(v => v.Content.FilePath.EndsWith("Wolf.rwmeta"))) != null);
            Drag(wolf.gameObject, panel.contentHolder.gameObject);
            EngineHost.RunFrame();
            // Only Goblin is on the list, so the pack note was refused.
            Assert.Equal(new[] { "Goblin" }, panel.contentHolder.GetComponentsInChildren<ContentExportItem>().Select(i => i.myText.Text));
            panel.exportNameField.text = "Mine";
            Click(panel.transform.Find("ExportAsFolder").gameObject);

            string export = FilePathLocation.dataPath + "Export/Mine/";
            // The folder export copies Goblin's pair under Export/Mine with its path from the data
            // root.
            Assert.Equal(new[] { "Goblin.rwmeta", "Goblin.rwnote" }, Directory.GetFiles(export + "Encyclopedia/Notes").Select(Path.GetFileName).OrderBy(n => n));
            // The only meta anywhere in the export is Goblin's.
            Assert.Single(Directory.GetFiles(export, "*.rwmeta", SearchOption.AllDirectories));
            // The pack's own note stays where it was.
            Assert.True(File.Exists(pack + "Encyclopedia/Notes/Wolf.rwmeta"));
        }

        // List view, size, sort by name descending, up a folder and a folder opened from its menu
        [Fact]
        public void TheLibraryShowsItsItemsAsAListSizesThemFlipsTheSortOrderAndGoesUp()
        {
            UserNote("Goblin");
            UserNote("Wolf");
            // Opens the notes folder and waits for its items.
            FirstItemIn("Encyclopedia/Notes");
            GameObject window = browser.gameObject;

            Click(window.transform.Find("ListView").gameObject);
            // List view rebuilds the items as list viewers, told apart by their object names.
            Until(() => browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>()?.name.StartsWith("BaseMetaViewerList") == true);
            Click(window.transform.Find("SizeUp").gameObject);
            // Sorting by name descends here, so the order turns to Wolf then Goblin.
            Click(window.transform.Find("SortName").gameObject);
            Func<string[]> shown = () => browser.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>().Select(v => ((ArkenBaseMeta)v.Content.Content).Name).ToArray();
            Until(() => shown().SequenceEqual(new[] { "Wolf", "Goblin" }));

            Assert.All(browser.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>(), v => Assert.StartsWith("BaseMetaViewerList", v.name));
            // The size step applies to the list view's setting only, which reads 1.1 to three
            // places, while the icon setting stays 1.0.
            Assert.Equal(1.1f, ConfigFileManager.GetVariable("ContentLibrarySizeList", 0f), 3);
            Assert.Equal(1.0f, ConfigFileManager.GetVariable("ContentLibrarySizeIcon", 1.0f), 3);
            Assert.Equal("Name", browser.SortType);
            Assert.False(browser.OrderAscending);
            Assert.Equal(new[] { "Wolf", "Goblin" }, shown());

            // Up goes to the parent folder, so Encyclopedia is shown.
            Click(window.transform.Find("Up").gameObject);
            Assert.Equal("Encyclopedia", browser.CurrentFolderOnly);
            ArkenFolderIconButton notes = null;
            Until(() => (notes = browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>().FirstOrDefault(f => f.GetComponent<DrasavoTextImageButton>().Text == "Notes")) != null);
            // Open folder from the folder's menu goes back into Notes.
            RightClickPick(notes.gameObject, "Open folder");
            Assert.Equal("Encyclopedia/Notes", browser.CurrentFolderOnly);
        }

        // The browser's new-folder button, and a folder duplicated from its menu (onto a used name it is refused)
        [Fact]
        public void ANewFolderIsMadeFromTheLibraryAndADuplicateLandsBesideTheFolder()
        {
            UserNote("Wolf", "Monsters/");
            Open("Encyclopedia/Notes");
            EngineHost.RunFrames(2);

            // The new-folder button opens a text prompt for the name.
            Click(browser.newFolderButton);
            EngineHost.RunFrame();
            Answer("Places");
            ArkenFolderIconButton monsters = null;
            Until(() => (monsters = browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>().FirstOrDefault(f => f.GetComponent<DrasavoTextImageButton>().Text == "Monsters")) != null);
            // Duplicating a folder copies it and its content beside it under the name given.
            RightClickPick(monsters.gameObject, "Duplicate");
            Answer("Beasts");
            // Duplicated onto a name in use: the warning ends it.
            Until(() => (monsters = browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>().FirstOrDefault(f => f.GetComponent<DrasavoTextImageButton>().Text == "Monsters")) != null);
            RightClickPick(monsters.gameObject, "Duplicate");
            // Places is already in use, so this duplicate is refused and Places stays empty.
            Answer("Places");

            string notes = FilePathLocation.ReturnNotesPath("", "");
            Assert.True(Directory.Exists(notes + "Places"));
            Assert.True(File.Exists(notes + "Beasts/Wolf.rwnote"));
            Assert.True(File.Exists(notes + "Monsters/Wolf.rwnote"));
            Assert.Empty(Directory.GetFileSystemEntries(notes + "Places"));
        }

        // The star of an item
        [Fact]
        public void TheStarOfALibraryItemIsSavedInItsMeta()
        {
            string meta = UserNote("Goblin");

            // Clicking the Star child stars the item and saves it in its meta.
            Click(FirstItemIn("Encyclopedia/Notes").transform.Find("Star").gameObject);

            Assert.True(((ArkenNoteUpgradeMeta)FilesManager.LoadFile(meta)).Starred);
        }

        // name_N images merged into one animated file's frames
        [Fact]
        public void ImagesNamedWithAnUnderscoreNumberAreMergedIntoOneFileWhenChosen()
        {
            string input = Path.Combine(root, "in");
            Directory.CreateDirectory(input);
            // The frames share the prefix Fire and differ by their number after the underscore.
            foreach (string frame in new[] { "Fire_1.png", "Fire_2.png" })
                File.WriteAllBytes(Path.Combine(input, frame), new Texture2D(4, 2).EncodeToPNG());
            ContentLinkManager.ProcessLink("WINDOW|Import");
            EngineHost.RunFrames(2);
            ImportPanelNew panel = UnityEngine.Object.FindObjectOfType<ImportPanelNew>();
            string media = FilePathLocation.ReturnCartographerMediaPath();

            Crosstales.FB.FileBrowser.QueueResult(Path.Combine(input, "Fire_1.png"), Path.Combine(input, "Fire_2.png"));
            Click(panel.transform.Find("SelectFiles").gameObject);
            EngineHost.RunFrames(2);
            // With this option the frames are merged into one file named after the prefix.
            Click(panel.visualUnderscoreOptions.transform.Find("UnderscoreSameFile").gameObject);
            Click(panel.transform.Find("Import").gameObject);
            Func<string[]> imported = () => Directory.GetFiles(media, "*.rwfile", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
            // The wait also checks that both frames are in the file, not only that a file exists.
            Until(() => imported().Length > 0 && ((DrasavoTileUpgrade)FilesManager.LoadFile(Directory.GetFiles(media, "*.rwfile", SearchOption.AllDirectories)[0])).AnimationContent?.Count == 2);

            // A single Fire.rwfile results, with no file per frame.
            Assert.Equal(new[] { "Fire.rwfile" }, imported());
            Assert.Equal(2, ((DrasavoTileUpgrade)FilesManager.LoadFile(Directory.GetFiles(media, "Fire.rwfile", SearchOption.AllDirectories)[0])).AnimationContent.Count);
        }

        /// <summary>
        /// Holds a key for one frame and releases it over another, as Answer does with Return.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.RunFrame();
            Input.SetKey(key, false);
            EngineHost.RunFrame();
        }

        [Fact]
        public void TheContentLibraryWindowOpensOnTheHomeFolders()
        {
            ContentLinkManager.ProcessLink("WINDOW|Content Library");
            EngineHost.RunFrames(3);
            browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();

            // The home view lists these three folders in this order.
            Assert.Equal(new[] { "Content Packs", "User Content", "Deleted Content" },
                browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>().Select(f => f.GetComponent<DrasavoTextImageButton>().Text));
        }

        [Fact]
        public void ContentOfATypeIsScannedOnAThreadAndFiledOnTheNextFrame()
        {
            string meta = FilePathLocation.ReturnNotesPath("", "") + "Goblin.rwmeta";
            // Written directly, so the scan has to find it.
            Write(new ArkenNoteUpgradeMeta("Goblin"), meta);
            File.WriteAllText(Utilities.ReplaceExtension(meta, ".rwnote"), "note");
            // Orphan has a meta but no .rwnote beside it.
            string orphan = FilePathLocation.ReturnNotesPath("", "") + "Orphan.rwmeta";
            Write(new ArkenNoteUpgradeMeta("Orphan"), orphan);
            List<string> loaded = new List<string>();
            // The loaded event reports each item found, and its path is collected.
            ContentItemEvent onLoaded = c => loaded.Add(c.FilePath);
            DrasavoLibraryUpgrade.OnContentLoaded += onLoaded;
            try
            {
                // This call starts the scan and does not wait for it; results arrive through the
                // event.
                DrasavoLibraryUpgrade.GetContentForType("note");
                // Waits for a loaded item and for the orphan to be moved away.
                Until(() => loaded.Count > 0 && !File.Exists(orphan));
            }
            finally
            {
                DrasavoLibraryUpgrade.OnContentLoaded -= onLoaded;
            }

            // Only Goblin is reported, by its path relative to dataPath.
            Assert.Equal(new[] { meta.Substring(FilePathLocation.dataPath.Length) }, loaded);
            // A meta under MyAssets with no file beside it is moved to Temp/Delete while scanning.
            Assert.False(File.Exists(orphan));
            Assert.True(File.Exists(FilePathLocation.deletePath + "Orphan.rwmeta"));
            // Asking again returns the filed content, and exactly one note of it lies under
            // MyAssets/.
            ContentItem found = Assert.Single(DrasavoLibraryUpgrade.GetContentForType("note"), c => c.FilePath.StartsWith("MyAssets/"));
            Assert.Equal("Goblin", ((ArkenNoteUpgradeMeta)found.Content).Name);
        }

        [Fact]
        public void TagsOfLoadedContentAreCollectedByTypeAndDropWithTheirLastItem()
        {
            ArkenNoteUpgradeMeta goblin = new ArkenNoteUpgradeMeta("Goblin");
            // Two tags on one note, so each tag has a single path.
            goblin.SetTags(new List<string> { "Undead", "Cave" });
            string meta = FilePathLocation.ReturnNotesPath("", "") + "Goblin.rwmeta";
            Write(goblin, meta);
            File.WriteAllText(Utilities.ReplaceExtension(meta, ".rwnote"), "note");
            // Tags are kept by the note's content type as the library names it.
            string type = DrasavoLibraryUpgrade.ContentNiceType(goblin, meta);
            string relative = meta.Substring(FilePathLocation.dataPath.Length);

            DrasavoLibraryUpgrade.GetContentForType("note");
            // The scan runs off the main thread and tags arrive as items load, so the test waits
            // for both.
            Until(() => TagManager.TagsForContentType(type).Count == 2);

            Assert.Equal(new[] { "Cave", "Undead" }, TagManager.TagsForContentType(type).Select(t => t.TagName).OrderBy(t => t));
            Assert.Equal(new[] { relative }, TagManager.GetTagForContentTypeAndName(type, "undead").Paths);
            // Removing the tag's last path drops the tag from its type.
            TagManager.RemoveTag("Undead", relative, type);
            Assert.Equal(new[] { "Cave" }, TagManager.TagsForContentType(type).Select(t => t.TagName));
        }

        // Deleted from the item's menu, restored from Deleted Content
        [Fact]
        public void DeletedContentMovesToTempDeleteWithItsPairAndIsRestoredToWhereItWas()
        {
            string meta = UserNote("Goblin");
            string notes = Path.GetDirectoryName(meta) + "/";

            RightClickPick(SelectFirstItemIn("Encyclopedia/Notes").gameObject, "Delete");
            // Pressing Y confirms the delete prompt.
            Press(KeyCode.Y);

            Assert.False(File.Exists(meta));
            Assert.False(File.Exists(notes + "Goblin.rwnote"));
            string deleted = FilePathLocation.deletePath + "Goblin.rwmeta";
            Assert.True(File.Exists(FilePathLocation.deletePath + "Goblin.rwnote"));
            // The deleted meta remembers its former folder, with a trailing slash, which restore
            // uses.
            Assert.Equal(notes, ((ArkenBaseMeta)FilesManager.LoadFile(deleted)).PrevPathIfDeleted);

            // Deleted Content is opened through a folder link with "?" in the two later fields.
            RightClickPick(SelectFirstItemIn("Deleted Content|?|?").gameObject, "Restore Content");

            // Restore puts the pair back where they were and removes the copy in the delete
            // folder.
            Assert.True(File.Exists(meta));
            Assert.True(File.Exists(notes + "Goblin.rwnote"));
            Assert.False(File.Exists(deleted));
        }

        // Pack content stays for a user who is no admin
        [Fact]
        public void PackContentIsNotDeletedForAUserWhoIsNoAdmin()
        {
            ArkenPackMeta forest = new ArkenPackMeta("Forest", "Ann");
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(new Texture2D(4, 2).EncodeToPNG(), -1, -1);
            forest.SetImage(image);
            string pack = FilePathLocation.packsBasePath + "AnnForest/";
            Write(forest, pack + "Forest.rwmeta");
            string wolf = pack + "Encyclopedia/Notes/Wolf.rwmeta";
            Write(PackNote("Wolf"), wolf);
            File.WriteAllText(pack + "Encyclopedia/Notes/Wolf.rwnote", "note");
            // A meta beside it holding a type no library file holds: never read into that type
            Write(new Tests.Arken.Launcher.ImportPackTests.Stranger(), pack + "Encyclopedia/Notes/Yeti.rwmeta");
            // The counter is reset before the scan, so any construction during it shows up.
            Tests.Arken.Launcher.ImportPackTests.Stranger.built = 0;
            DrasavoLibraryUpgrade.Initialize();

            // The link opens the pack's notes, where Wolf is the first item.
            SelectFirstItemIn("Encyclopedia/Notes|Ann|Forest");
            Click(browser.deleteBtn);
            Press(KeyCode.Y);

            // The pack note stays for a user who is no admin, and the stranger meta was never
            // built.
            Assert.True(File.Exists(wolf));
            Assert.Equal(0, Tests.Arken.Launcher.ImportPackTests.Stranger.built);
        }

        // Renamed and duplicated from the item's menu
        [Fact]
        public void RenamingMovesTheFileAndItsPairAndDuplicatingKeepsBoth()
        {
            string meta = UserNote("Goblin");
            // Backslashes are turned to forward slashes so paths can be built by concatenation.
            string dir = Path.GetDirectoryName(meta).Replace('\\', '/') + "/";

            RightClickPick(SelectFirstItemIn("Encyclopedia/Notes").gameObject, "Rename");
            // Renaming moves both files of the pair and sets the name inside the meta.
            Answer("Orc");

            Assert.False(File.Exists(meta));
            Assert.False(File.Exists(dir + "Goblin.rwnote"));
            Assert.True(File.Exists(dir + "Orc.rwnote"));
            Assert.Equal("Orc", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(dir + "Orc.rwmeta")).Name);

            // Orc is the only item now, so the first item is Orc.
            RightClickPick(SelectFirstItemIn("Encyclopedia/Notes").gameObject, "Duplicate");
            // Duplicating keeps Orc and adds a Troll pair named in its meta.
            Answer("Troll");

            Assert.True(File.Exists(dir + "Orc.rwmeta"));
            Assert.True(File.Exists(dir + "Troll.rwnote"));
            Assert.Equal("Troll", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(dir + "Troll.rwmeta")).Name);
        }

        // A folder renamed from its menu
        [Fact]
        public void RenamingAFolderMovesItsContent()
        {
            UserNote("Wolf", "Monsters/");
            string notes = FilePathLocation.ReturnNotesPath("", "");
            Open("Encyclopedia/Notes");
            ArkenFolderIconButton monsters = null;
            Until(() => (monsters = browser.contentHolder.GetComponentsInChildren<ArkenFolderIconButton>().FirstOrDefault(f => f.GetComponent<DrasavoTextImageButton>().Text == "Monsters")) != null);

            // Renaming the folder moves its content along with it.
            RightClickPick(monsters.gameObject, "Rename");
            Answer("Beasts");

            Assert.True(File.Exists(notes + "Beasts/Wolf.rwnote"));
            Assert.False(File.Exists(notes + "Monsters/Wolf.rwnote"));
        }

        // A UVTT map picked in the import window
        [Fact]
        public void AnImportedUVTTFileBecomesAMapWithItsBackgroundAndWalls()
        {
            string source = Path.Combine(root, "in", "Cave.uvtt");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            // The JSON gives a 2 by 1 grid at 2 pixels per grid, which matches the 4 by 2 image
            // embedded as base64, and one wall line from (0,0) to (2,0).
            File.WriteAllText(source, "{\"format\": 0.3, \"resolution\": {\"map_origin\": {\"x\": 0, \"y\": 0}, \"map_size\": {\"x\": 2, \"y\": 1}, \"pixels_per_grid\": 2}, "
                + "\"line_of_sight\": [[{\"x\": 0, \"y\": 0}, {\"x\": 2, \"y\": 0}]], \"objects_line_of_sight\": [], \"portals\": [], \"lights\": [], "
                + "\"image\": \"" + Convert.ToBase64String(new Texture2D(4, 2).EncodeToPNG()) + "\"}");
            string maps = FilePathLocation.ReturnMapBasePath("", "");
            ContentLinkManager.ProcessLink("WINDOW|Import");
            EngineHost.RunFrames(2);
            ImportPanelNew panel = UnityEngine.Object.FindObjectOfType<ImportPanelNew>();

            Crosstales.FB.FileBrowser.QueueResult(source);
            Click(panel.transform.Find("SelectFiles").gameObject);
            EngineHost.RunFrames(2);
            Click(panel.transform.Find("Import").gameObject);
            // The map lands somewhere under the maps root, so it is searched for by name.
            Func<string> found = () => Directory.GetFiles(maps, "Cave.rwmeta", SearchOption.AllDirectories).FirstOrDefault();
            Until(() => found() != null);

            string meta = found().Replace('\\', '/');
            ArkenMapUpgrade map = (ArkenMapUpgrade)FilesManager.LoadFile(Utilities.ReplaceExtension(meta, ".rwmap"));
            // The map has two placed tiles, one Single and one Polygon, which OrderBy puts in enum
            // order.
            Assert.Equal(new[] { MapOptions.PlacementType.Single, MapOptions.PlacementType.Polygon }, map.AllTilesPlaced.Select(t => t._brushType).OrderBy(t => t).ToArray());
            Assert.Equal("Cave", ((ArkenMapMeta)FilesManager.LoadFile(meta)).Name);
            // The image is saved in media as Cave_BGImage.rwfile.
            Assert.Single(Directory.GetFiles(FilePathLocation.ReturnCartographerMediaPath("", ""), "Cave_BGImage.rwfile", SearchOption.AllDirectories));
        }
    }
}
