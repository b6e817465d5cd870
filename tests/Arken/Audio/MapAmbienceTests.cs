using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Audio
{
    /// <summary>Positional ambience on the map, in the Toolkit's running main scene, started behind the gate.</summary>
    public class MapAmbienceTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapAmbienceTests() { StartMainScene(); }

        static void Click(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
        }

        static void Answer(string text)
        {
            TextEntryPrompt prompt = UnityEngine.Object.FindObjectOfType<TextEntryPrompt>();
            prompt.textInput.ActivateInputField();
            prompt.textInput.text = text;
            prompt.textInput.DeactivateInputField();
            Click(prompt.confirmButton.gameObject);
            EngineHost.RunFrames(5);
        }

        /// <summary>
        /// On a new map, the map menu's Audio tab (opened by its button): its ambience menu's New button makes the preset
        /// "Stream", and its row, clicked, offers "Add to map", which puts the marker under the screen's centre.
        /// </summary>
        internal static MapObjectUpgrade PlaceStreamMarker()
        {
            MapManagerUpgrade.UnloadMap();
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrames(2);
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            Click(menu.t1Audio.gameObject);
            EngineHost.RunFrames(3);
            Transform ambienceMenu = menu.t1Audio.objs[0].transform.Find("AmbienceMenu");
            Click(ambienceMenu.Find("NewPreset").gameObject);
            Answer("Stream");
            Click(Assert.Single(ambienceMenu.Find("Files").GetComponentsInChildren<DrasavoFileButton>()).gameObject);
            Click(Array.Find(UnityEngine.Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == "Add to map").gameObject);
            return Assert.Single(UnityEngine.Object.FindObjectsOfType<MapObjectUpgrade>());
        }

        /// <summary>
        /// Positional: the Toolkit's Ambience marker placed from the ambience menu is heard by a listener token at
        /// the volume its distance gives, and not at all once a sound-blocking wall stands between them.
        /// </summary>
        [Fact]
        public void MapAmbienceIsHeardByAListenerTokenUnlessASoundBlockingWallStandsBetween()
        {
            // The volume passes run in the frame loop, whose exceptions are logged.
            string errors = "";
            Application.LogCallback logged = (c, st, t) => { if (t == LogType.Exception) errors += c + "\n" + st; };
            Application.logMessageReceived += logged;
            MapObjectUpgrade marker = PlaceStreamMarker();
            ContentItem stream = DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.ReturnAmbiencePresetBasePath() + "Stream.rwamb");
            Assert.True(marker.MyTile.TileInfo.Ambience.Active);
            Vector2 at = marker.transform.position;
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();

            // The settings' map ambience volume at a half, and a note with a listening field placed as a token 19.2 units to
            // the right (as the map's "Create note" places one, without opening its window): radius 12.8, falloff 25.6 and
            // volume 1 give 0.5 of that half.
            menu.ExternalMenuOpen("Menu - Settings - Audio");
            EngineHost.RunFrames(2);
            menu.t2SettingsAudio.objs[0].transform.Find("MapAmbienceVolume").GetComponent<UnityEngine.UI.Slider>().value = 0.5f;
            ArkenNoteUpgrade scout = new ArkenNoteUpgrade("Scout");
            scout.Fields.AddListenerField();
            string note = FilePathLocation.ReturnNotesPath() + "Scout";
            FilesManager.SaveFile(scout, note + ".rwnote");
            ArkenNoteUpgradeMeta meta = new ArkenNoteUpgradeMeta(scout);
            FilesManager.SaveFile(meta, note + ".rwmeta");
            Transform holder = GameObject.FindGameObjectWithTag("MapTileHolder").transform;
            GameObject token = UnityEngine.Object.Instantiate(GameObjectReference.instance.mapBaseObject, holder);
            token.transform.position = at + new Vector2(19.2f, 0f);
            DrasavoMapTileUpgradeBase tile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(new ContentItem(note + ".rwmeta", meta)), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);
            tile.TileInfo.SetPosition(token.transform.position);
            token.GetComponent<MapObjectUpgrade>().Initialize(tile);
            EngineHost.RunFrames(2);
            Assert.Equal(0.25f, stream.As<AmbiencePreset>().Volume, 2);

            // A wall drawn across the line between them with the barrier tool (sound blocking on by default).
            BarrierTilePlacement wall = new BarrierTilePlacement();
            wall.StartPlacement(null, at + new Vector2(8f, -5f), holder);
            wall.StartPlacement(null, at + new Vector2(8f, 5f), holder);
            wall.EndPlacement(null, at + new Vector2(8f, 5f), holder);
            MapManagerUpgrade.ListenerUpdateRequired(); // as dragging the token raises
            EngineHost.RunFrames(2);
            Assert.Equal(0f, stream.As<AmbiencePreset>().Volume);
            Application.logMessageReceived -= logged;
            Assert.True(errors == "", errors);
        }

        /// <summary>
        /// With the Stream marker selected, the Customize menu's Ambience tab opens on it without an exception and
        /// draws its inner and falloff circles, sized by its radii, where it stands.
        /// </summary>
        [Fact]
        public void AmbienceTabOpensOnAnObjectWithAmbienceAndDrawsItsRadiusCircles()
        {
            string errors = "";
            Application.LogCallback logged = (c, st, t) => { if (t == LogType.Exception) errors += c + "\n" + st; };
            Application.logMessageReceived += logged;
            MapObjectUpgrade marker = PlaceStreamMarker();
            TileManager.SelectTile(marker);
            Tests.Arken.MapsTools.Scene.Open<CustomiseAmbiencePanel>("Menu - Customize - Ambience");
            Application.logMessageReceived -= logged;

            Assert.True(errors == "", errors);
            AmbiencePresetRadiusIndicator circles = Assert.Single(UnityEngine.Object.FindObjectsOfType<AmbiencePresetRadiusIndicator>());
            TileAmbienceProperties ambience = marker.MyTile.TileInfo.Ambience;
            Assert.Equal(ambience.Radius * 2 / 2.56f, circles.innerRadius.transform.localScale.x, 3);
            Assert.Equal(ambience.FalloffRadius * 2 / 2.56f, circles.falloffRadius.transform.localScale.x, 3);
            Assert.Equal((Vector2)marker.transform.position, (Vector2)circles.transform.position);
        }

        /// <summary>
        /// With the Stream marker selected and the Customize menu's Ambience tab open, the map's Select All (which takes
        /// in a second Stream marker) leaves one pair of radius circles per selected marker, not a second pair on the
        /// marker already selected.
        /// </summary>
        [Fact]
        public void SelectAllWithTheAmbienceTabOpenDrawsOnePairOfCirclesPerMarker()
        {
            MapObjectUpgrade first = PlaceStreamMarker();
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            Transform ambienceMenu = menu.t1Audio.objs[0].transform.Find("AmbienceMenu");
            Click(Assert.Single(ambienceMenu.Find("Files").GetComponentsInChildren<DrasavoFileButton>()).gameObject);
            Click(Array.Find(UnityEngine.Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == "Add to map").gameObject);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<MapObjectUpgrade>().Length);
            TileManager.SelectTile(first);
            Tests.Arken.MapsTools.Scene.Open<CustomiseAmbiencePanel>("Menu - Customize - Ambience");
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AmbiencePresetRadiusIndicator>());

            InputManager.ExternalHotkeyPress("Select All");
            EngineHost.RunFrames(5);
            Assert.Equal(2, SelectedContentManager.NoOfSelectedContent);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<AmbiencePresetRadiusIndicator>().Length);
        }

        /// <summary>
        /// The Ambience tab's warning follows the map ambience volume while the tab is open; once the tab is left for the
        /// Settings' Audio tab, a map ambience volume of 0 set there no longer reaches the closed tab, which shows the
        /// warning when opened again.
        /// </summary>
        [Fact]
        public void ClosedAmbienceTabNoLongerFollowsTheMapAmbienceVolumeUntilOpenedAgain()
        {
            CustomiseAmbiencePanel panel = Tests.Arken.MapsTools.Scene.Open<CustomiseAmbiencePanel>("Menu - Customize - Ambience");
            Assert.False(panel.mapAmbienceVolumeWarning.activeSelf);

            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            menu.ExternalMenuOpen("Menu - Settings - Audio");
            EngineHost.RunFrames(2);
            Assert.False(panel.gameObject.activeInHierarchy);
            menu.t2SettingsAudio.objs[0].transform.Find("MapAmbienceVolume").GetComponent<UnityEngine.UI.Slider>().value = 0f;
            Assert.False(panel.mapAmbienceVolumeWarning.activeSelf);

            Tests.Arken.MapsTools.Scene.Open<CustomiseAmbiencePanel>("Menu - Customize - Ambience");
            Assert.True(panel.gameObject.activeInHierarchy);
            Assert.True(panel.mapAmbienceVolumeWarning.activeSelf);
        }

        /// <summary>
        /// An object's own ambience: with a map object selected, the Customize menu's Ambience tab takes a sound
        /// dragged from the library into its box as the object's generated ambience preset; its volume slider sets the
        /// object's volume and its Clear button unlinks it.
        /// </summary>
        [Fact]
        public void SoundDroppedIntoTheAmbienceTabBecomesTheSelectedObjectsGeneratedAmbience()
        {
            MapManagerUpgrade.UnloadMap();
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrames(2);
            DrasavoAudio water = new DrasavoAudio("Water", "", "", false);
            water.AddTrack("Water 1", "Water 1.wav", new byte[44]);
            string sfx = FilePathLocation.ReturnNewSFXPath("", "") + "Water.rwmeta";
            FilesManager.SaveFile(water, System.IO.Path.ChangeExtension(sfx, ".rwfile"));
            FilesManager.SaveFile(new ArkenAudioMeta(water), sfx);
            DrasavoTilePresetBase crate = new DrasavoTilePresetBase("Crate", "", "", DrasavoTile.TileType.Object);
            crate.SetUID(42);
            SelectedContentManager.AddSelectedContent(crate);
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            menu.ExternalMenuOpen("Menu - Customize - Ambience");
            EngineHost.RunFrames(2);
            Transform panel = menu.t2CustomizeAmbience.objs[0].transform.Find("CustomiseAmbience");
            ArkenDropContentBox box = panel.Find("DropAmbience").GetComponent<ArkenDropContentBox>();

            // The sound dragged from the Content Library, opened on the SFX folder by a folder link, onto the box.
            ContentLinkManager.ProcessLink("FOLDER|Audio/SFX||");
            DrasavoBaseMetaViewer row = null;
            for (int i = 0; i < 200 && row == null; i++)
            {
                EngineHost.RunFrame();
                row = WindowManager.WindowObjectForName("Content Library", "content library").GetComponentInChildren<DrasavoBaseMetaViewer>();
            }
            Tests.Arken.Library.LibraryWindowTests.Drag(row.gameObject, box.gameObject);
            panel.Find("Volume").GetComponent<UnityEngine.UI.Slider>().value = 0.3f;

            string generated = FilePathLocation.ReturnAmbiencePresetBasePath() + "Generated/" + Utilities.AllowableFilenameString(MapManagerUpgrade.CurrentMap.Name) + "/" + crate.UID + "-Water";
            Assert.Equal("Water", ((AmbiencePreset)FilesManager.LoadFile(generated + ".rwamb")).AllTracks[0].As<AmbienceTrack>().Name);
            Assert.True(System.IO.File.Exists(generated + ".rwmeta"));
            Assert.True(crate.Ambience.Active);
            Assert.Equal(generated + ".rwamb", FilePathLocation.dataPath + crate.Ambience.Path);
            Assert.Equal(0.3f, crate.Ambience.Volume);
            Assert.Equal("Water", box.myText.Text);
            Assert.True(panel.Find("Clear").gameObject.activeSelf);

            Click(panel.Find("Clear").gameObject);
            Assert.True(string.IsNullOrEmpty(crate.Ambience.Path));
            Assert.False(panel.Find("Clear").gameObject.activeSelf);
        }
    }
}
