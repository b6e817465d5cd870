using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.MapsTools
{
    /// <summary>Map tool jobs in the running main scene, started behind the gate, on a blank map.</summary>
    public class MapsToolsSceneTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapsToolsSceneTests()
        {
            try
            {
                StartMainScene();
                MapManagerUpgrade.instance.NewMapPublic();
                EngineHost.RunFrames(10);
            }
            catch { Dispose(); throw; }
        }

        static Camera Cam(CameraManagement.Cameras c) => CameraManagement.GetCamera(c);

        /// <summary>The main scene holds the tools' managers; the rotation panel's slider turns both cameras the other way and stores the angle in the map; its reset turns back north.</summary>
        [Fact]
        public void RotationPanelTurnsBothCamerasAndStoresTheAngle()
        {
            Assert.NotNull(WidgetManager.instance);
            Assert.NotNull(OverlayManager.instance);
            Assert.NotNull(GridManagement.instance);
            Assert.NotNull(MapMovement.instance);
            Assert.NotNull(RotateMap.instance);

            MapRotationPanel panel = Scene.Open<MapRotationPanel>("Menu - Map Tools - Map Rotation");
            int rotated = 0;
            VoidEvent count = () => rotated++;
            RotateMap.OnMapRotated += count;
            try
            {
                panel.mapRotationSlider.value = 90f;
                Assert.Equal(270f, Cam(CameraManagement.Cameras.Main).transform.eulerAngles.z, 3);
                Assert.Equal(270f, Cam(CameraManagement.Cameras.Player).transform.eulerAngles.z, 3);
                Assert.Equal(90f, MapManagerUpgrade.CurrentMap.MapRotation);

                Scene.Click(panel, "ResetRotation");
                Assert.Equal(0f, Cam(CameraManagement.Cameras.Main).transform.eulerAngles.z, 3);
                Assert.Equal(0f, MapManagerUpgrade.CurrentMap.MapRotation);
                Assert.Equal(2, rotated);
            }
            finally { RotateMap.OnMapRotated -= count; }
        }

        /// <summary>A map turned with the rotate hotkey and saved opens turned the same way, not mirrored.</summary>
        [Fact]
        public void MapTurnedByHotkeyReopensTurnedTheSameWay()
        {
            for (int i = 0; i < 20; i++)
                InputManager.ExternalHotkeyPress("Rotate Map Clockwise");
            float turned = Cam(CameraManagement.Cameras.Main).transform.eulerAngles.z;
            Assert.True(turned > 180f && turned < 359f);

            SaveAndReopen("Turned");
            Assert.Equal("Turned", MapManagerUpgrade.CurrentMap.Name);

            Assert.Equal(turned, Cam(CameraManagement.Cameras.Main).transform.eulerAngles.z, 2);
            Assert.Equal(turned, Cam(CameraManagement.Cameras.Player).transform.eulerAngles.z, 2);
        }

        /// <summary>Saves the open map under a name and opens the saved map again.</summary>
        static void SaveAndReopen(string name)
        {
            string path = FilePathLocation.ReturnMapBasePath("", "") + name;
            ArkenMapUpgrade map = MapManagerUpgrade.CurrentMap;
            map.SetName(name);
            FilesManager.SaveFile(map, path + ".rwmap");
            FilesManager.SaveFile(new ArkenMapMeta(map), path + ".rwmeta");
            MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(path + ".rwmeta"));
            EngineHost.RunFrame();
            // The changed map is not saved: opening goes on to the saved copy.
            Scene.Answer(false);
            EngineHost.RunFrames(30);
        }

        /// <summary>The bookmark tab's add button and a map click ask for a name and file the bookmark with its icon where clicked; its row in the tab's list goes to it on both cameras; the row's delete button removes it from the map.</summary>
        [Fact]
        public void BookmarkIsPlacedVisitedAndDeleted()
        {
            ArkenMapUpgrade map = MapManagerUpgrade.CurrentMap;
            int before = map.Bookmarks.Count;
            BookmarkPanel panel = Scene.Open<BookmarkPanel>("Menu - Map Tools - Bookmarks");
            Scene.Click(panel.transform.parent, "AddBookmark");
            Vector2 clicked = Click(0.75f, 0.25f);

            var prompt = Object.FindObjectOfType<BookmarkCreationPrompt>();
            prompt.bookmarkNameInput.text = "Cave";
            prompt.bookmarkDescriptionInput.text = "Entrance";
            Scene.Click(prompt.confirmButton);
            EngineHost.RunFrames(2);
            Assert.Null(Object.FindObjectOfType<BookmarkCreationPrompt>());
            Assert.Equal(before + 1, map.Bookmarks.Count);
            MapBookmark bookmark = map.Bookmarks.Find(b => b.Name == "Cave");
            Assert.Equal("Entrance", bookmark.Description);
            Assert.Equal(clicked.x, bookmark.Position.x, 3);
            Assert.Equal(clicked.y, bookmark.Position.y, 3);
            Assert.NotNull(Object.FindObjectOfType<MapBookmarkIndicatorIcon>());

            MapBookmarkButton row = panel.bookmarkHolder.GetComponentsInChildren<MapBookmarkButton>().Single(b => b.myText.Text.Contains("Cave"));
            Scene.Click(row.myText);
            foreach (var cam in new[] { CameraManagement.Cameras.Main, CameraManagement.Cameras.Player })
                Assert.Equal(new Vector2(clicked.x, clicked.y), (Vector2)Cam(cam).transform.position);

            row.deleteButton.SetActive(true);
            Scene.Click(row.deleteButton.transform);
            Assert.DoesNotContain(bookmark, map.Bookmarks);
        }

        /// <summary>A left click at the given share of the screen; returns the map point under it.</summary>
        static Vector2 Click(float x, float y)
        {
            Input.SetMousePosition(new Vector3(Screen.width * x, Screen.height * y, 0f));
            Vector2 point = Cam(CameraManagement.Cameras.Main).ScreenToWorldPoint(Input.mousePosition);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
            return point;
        }

        /// <summary>The light tool as its panel arms it (radius 4 typed, flickering, not blinking), clicked at 60%/40% of the screen.</summary>
        internal static MapObjectUpgrade PlaceLight(out Vector2 clicked)
        {
            LightPlacementPanel panel = Scene.Open<LightPlacementPanel>("Menu - Builder - Light");
            Scene.Type(panel.lightRadiusInput, "4");
            if (!panel.flickerToggle.isOn)
                Scene.Click(panel.flickerToggle);
            if (panel.blinkToggle.isOn)
                Scene.Click(panel.blinkToggle);
            Scene.Click(panel, "PlaceLight");
            Assert.True(PlaceMapTile.instance.IsStandaloneLightPlacement());
            clicked = Click(0.6f, 0.4f);
            return System.Array.Find(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o.MyTile?.TileInfo.PresetName == "Light Source");
        }

        /// <summary>With the light tool (its preset selected, which asks the side menu for the light panel) a click puts a "Light Source" lit as the placement options say (radius x2.56x1.125, flicker); undo hides it.</summary>
        [Fact]
        public void LightSourceIsPlacedAndUndone()
        {
            MapObjectUpgrade light = PlaceLight(out Vector2 clicked);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            Assert.True(preset.HasLight);
            Assert.Equal(4f * 2.56f * 1.125f, preset.LightRadius, 3);
            Assert.IsType<ObjectEffectLightFlicker>(Assert.Single(preset.AllEffectsNew));
            Assert.Equal(clicked, (Vector2)light.transform.position);
            Assert.Equal(1, MapActionManager.UndoQueueSize);

            InputManager.ExternalHotkeyPress("Undo");
            Assert.False(light.gameObject.activeSelf);
        }

        /// <summary>A placed object's effects run each frame: flicker sets the light flickering until the effect is switched off; a rotation turns it by its speed per physics step (clockwise = negative).</summary>
        [Fact]
        public void ObjectEffectsRunEachFrame()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            EngineHost.RunFrame();
            Assert.True(preset.LightProperties._flicker);

            // Added and switched off from the effects panel of the selected light.
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EffectsPanel panel = Scene.Open<EffectsPanel>("Menu - Customize - Effects");
            Scene.Click(panel, "AddEffect");
            Scene.Click(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Rotate - Regular"));
            Assert.IsType<ObjectEffectRotate>(preset.AllEffectsNew.Last());
            float before = light.transform.eulerAngles.z;
            EngineHost.RunFrames(3);
            Assert.Equal(Mathf.Repeat(before - 3 * 30f * Time.fixedDeltaTime, 360f), light.transform.eulerAngles.z, 2);

            Scene.Click(panel.GetComponentInChildren<LightFlickerEffectUI>().effectEnabledToggle);
            EngineHost.RunFrame();
            Assert.False(preset.LightProperties._flicker);
        }

        /// <summary>A rotation removed again from the effects panel leaves the object where it was placed.</summary>
        [Fact]
        public void ARemovedRotationLeavesTheObjectWhereItWasPlaced()
        {
            MapObjectUpgrade light = PlaceLight(out Vector2 clicked);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EffectsPanel panel = Scene.Open<EffectsPanel>("Menu - Customize - Effects");
            Scene.Click(panel, "AddEffect");
            Scene.Click(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Rotate - Regular"));
            Assert.IsType<ObjectEffectRotate>(preset.AllEffectsNew.Last());
            EngineHost.RunFrames(3);

            Scene.Click(panel.GetComponentInChildren<RotateEffectUI>(), "Remove");
            Scene.Answer(true);

            Assert.DoesNotContain(preset.AllEffectsNew, e => e is ObjectEffectRotate);
            Assert.Equal(clicked, preset.Position.ToVector2());
        }

        /// <summary>The bulk lock hotkeys lock the map's objects (no longer clickable), leave other kinds alone, and unlock everything.</summary>
        [Fact]
        public void BulkLockHotkeysLockAndUnlockContent()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            InputManager.ExternalHotkeyPress("Lock all tiles");
            Assert.False(preset.Locked);

            InputManager.ExternalHotkeyPress("Lock all objects");
            Assert.True(preset.Locked);
            Assert.False(light.GetComponent<MapClickableObject>().enabled);

            InputManager.ExternalHotkeyPress("Unlock all content");
            Assert.False(preset.Locked);
            Assert.True(light.GetComponent<MapClickableObject>().enabled);
        }

        /// <summary>The customize light panel changes the selected object's light (radius typed in squares, x1.125); switching the light off is undoable.</summary>
        [Fact]
        public void LightingPanelChangesTheSelectedLight()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            LightingPanel panel = Scene.Open<LightingPanel>("Menu - Customize - Light");

            Scene.Type(panel.lightRadiusInput, "2");
            panel.lightFOVSlider.value = 90.6f;
            panel.lightIntensitySlider.value = 0.5f;
            Assert.Equal(2f * 1.125f * 2.56f, preset.LightRadius, 3);
            Assert.Equal(90, preset.LightProperties.FOV);
            Assert.Equal(0.5f, ContentEditingManager.LightIntensity);

            Assert.True(panel.lightOnToggle.isOn);
            Scene.Click(panel.lightOnToggle);
            Assert.False(preset.HasLight);
            InputManager.ExternalHotkeyPress("Undo");
            Assert.True(light.MyTile.TileInfo.HasLight);
        }

        /// <summary>Presses the left button at one share of the screen and moves to another, still held.</summary>
        static void Press(float x0, float y0, float x1, float y1)
        {
            Input.SetMousePosition(new Vector3(Screen.width * x0, Screen.height * y0, 0f));
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMousePosition(new Vector3(Screen.width * x1, Screen.height * y1, 0f));
            EngineHost.RunFrames(2);
        }

        static void Release()
        {
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
        }

        static MeasurementPanel Panel() => Scene.Open<MeasurementPanel>("Menu - Live Play - Measurement");

        /// <summary>The widget's 90 degree choice draws a quarter sector from the pressed point, its edges as long as its radius.</summary>
        [Fact]
        public void ArcMeasurementDrawsTheChosenSector()
        {
            MeasurementWidget widget = Scene.Widget("Measurement").GetComponent<MeasurementWidget>();
            MeasurementPanel panel = Panel();
            if (panel.persistentCheckbox.isOn || MeasurementPanel.persistent)
            {
                Scene.Click(panel.persistentCheckbox);
                if (MeasurementPanel.persistent) Scene.Click(panel.persistentCheckbox);
            }
            Scene.Click(widget, "Measurement2");
            Assert.Equal(90f, MeasurementPanel.arcSize);

            Press(0.5f, 0.5f, 0.7f, 0.5f);
            var arc = CanvasManager.PopunderCanvas.GetComponentInChildren<MeasurementArcTool>();
            Assert.Equal(0.25f, arc.GetComponent<DrasavoUIImage>().fillAmount);
            var sector = arc.GetComponent<RectTransform>().sizeDelta;
            Assert.True(sector.x > 0f);
            Assert.Equal(sector.x / 2f, arc.line1.sizeDelta.x, 3);
            Release();
            Assert.True(arc == null);
        }

        /// <summary>Kept measurements stay after release, with their twin, until the panel's clear button; the choice is kept in config.</summary>
        [Fact]
        public void KeptMeasurementsStayUntilCleared()
        {
            MeasurementPanel panel = Panel();
            try
            {
                int before = MeasurementPanel.PersistentMeasurements.Count;
                var kept = KeptStraightMeasurement(panel);
                Assert.NotNull(kept);
                Assert.True(kept.clearMeasurementBtn.activeSelf);
                Assert.True(MeasurementPanel.PersistentMeasurements.Count > before);
                Assert.True(ConfigFileManager.GetVariable("MeasurementPersistent", false));

                Assert.True(panel.clearPersistentMeasurementsBtn.activeSelf);
                Scene.Click(panel.clearPersistentMeasurementsBtn.transform);
                EngineHost.RunFrame();
                Assert.True(kept == null);
                Assert.Equal(before, MeasurementPanel.PersistentMeasurements.Count);
            }
            finally { if (MeasurementPanel.persistent) Scene.Click(panel.persistentCheckbox); }
        }

        /// <summary>Ticks the panel's keep checkbox and draws a straight measurement, which stays after release.</summary>
        MeasurementToolStraight KeptStraightMeasurement(MeasurementPanel panel)
        {
            if (!MeasurementPanel.persistent)
                Scene.Click(panel.persistentCheckbox);
            Assert.True(MeasurementPanel.persistent);
            Scene.Click(panel, "Straight");
            Press(0.4f, 0.4f, 0.6f, 0.6f);
            Release();
            return CanvasManager.PopunderCanvas.GetComponentInChildren<MeasurementToolStraight>();
        }

        /// <summary>A kept measurement's move button, pressed and dragged, moves it by the drag; its X removes it.</summary>
        [Fact]
        public void KeptMeasurementIsMovedAndRemovedByItsButtons()
        {
            MeasurementPanel panel = Panel();
            try
            {
                int before = MeasurementPanel.PersistentMeasurements.Count;
                var kept = KeptStraightMeasurement(panel);
                Vector3 at = kept.transform.position;

                GameObject move = kept.moveMeasurementBtn;
                Input.SetMousePosition(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
                EngineHost.RunFrame();
                ExecuteEvents.Execute(move, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerDownHandler);
                Input.SetMousePosition(new Vector3(Screen.width * 0.5f + 100f, Screen.height * 0.5f + 50f, 0f));
                EngineHost.RunFrame();
                ExecuteEvents.Execute(move, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.dragHandler);
                EngineHost.RunFrames(2);
                Assert.Equal(at.x + 100f, kept.transform.position.x, 0);
                Assert.Equal(at.y + 50f, kept.transform.position.y, 0);

                Scene.Click(kept.clearMeasurementBtn.transform);
                EngineHost.RunFrame();
                Assert.True(kept == null);
                Assert.Equal(before, MeasurementPanel.PersistentMeasurements.Count);
            }
            finally { if (MeasurementPanel.persistent) Scene.Click(panel.persistentCheckbox); }
        }

        /// <summary>The bookmark tab's start point button and a map click move the map's one start point there; the tab's list shows it.</summary>
        [Fact]
        public void StartPointIsSetAndListed()
        {
            BookmarkPanel panel = Scene.Open<BookmarkPanel>("Menu - Map Tools - Bookmarks");
            Scene.Click(panel.transform.parent, "SetStartPoint");
            Vector2 clicked = Click(0.3f, 0.7f);

            ArkenMapUpgrade map = MapManagerUpgrade.CurrentMap;
            Assert.Equal(clicked, map.StartPoint);
            Assert.Single(map.Bookmarks, b => b.Description == "StartPoint");
            Assert.Equal(map.Bookmarks.Count, panel.bookmarkHolder.childCount);
        }

        /// <summary>The bookmarks widget's visibility button, pressed.</summary>
        static BookmarksWidget ToggleBookmarks()
        {
            BookmarksWidget widget = Scene.Widget("Bookmarks").GetComponent<BookmarksWidget>();
            Scene.Click(widget.bookmarksVisibleBtn);
            return widget;
        }

        /// <summary>The bookmarks widget's button shows one icon per bookmark, each only on its own level (also after the level widget goes up and back down), and takes them away again.</summary>
        [Fact]
        public void BookmarkIconsShowOnTheirLevelOnly()
        {
            ArkenMapUpgrade map = MapManagerUpgrade.CurrentMap;
            map.AddBookmark(new MapBookmark("U", "Upstairs", new Vector2(5f, 5f), 1));
            if (MapOptions.bookmarksVisible)
                ToggleBookmarks();
            BookmarksWidget widget = ToggleBookmarks();
            try
            {
                Assert.True(MapOptions.bookmarksVisible);
                EngineHost.RunFrame();
                var icons = Object.FindObjectsOfType<MapBookmarkIndicatorIcon>();
                Assert.Equal(map.Bookmarks.Count - 1, icons.Length);
                Assert.DoesNotContain(icons, i => i.bookmarkNameText.Text == "U");

                Transform levels = WidgetManager.instance.levelsWidget.transform;
                Scene.Click(levels.Find("MoveUp"));
                EngineHost.RunFrame();
                Assert.Single(Object.FindObjectsOfType<MapBookmarkIndicatorIcon>(), i => i.bookmarkNameText.Text == "U");
                Scene.Click(levels.Find("MoveDown"));
                EngineHost.RunFrame();
                Assert.Equal(icons.Length, Object.FindObjectsOfType<MapBookmarkIndicatorIcon>().Length);
            }
            finally { if (MapOptions.bookmarksVisible) Scene.Click(widget.bookmarksVisibleBtn); }
            EngineHost.RunFrame();
            Assert.Empty(Object.FindObjectsOfType<MapBookmarkIndicatorIcon>());
        }

        /// <summary>Right-clicks the bookmark icon and picks the entry of its menu.</summary>
        static void IconMenu(MapBookmarkIndicatorIcon icon, string entry)
        {
            ExecuteEvents.Execute(icon.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            RightClickButton2 button = Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == entry);
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
        }

        /// <summary>A bookmark icon's right-click menu sets the bookmark's description (answering the prompt) and its rim colour, each marking the map unsaved; "Remove bookmark" takes it off the map with its icon.</summary>
        [Fact]
        public void BookmarkIconMenuEditsAndRemovesTheBookmark()
        {
            ArkenMapUpgrade map = MapManagerUpgrade.CurrentMap;
            var bookmark = new MapBookmark("C", "Cave", new Vector2(1f, 2f), 0);
            map.AddBookmark(bookmark);
            if (MapOptions.bookmarksVisible)
                ToggleBookmarks();
            BookmarksWidget widget = ToggleBookmarks();
            try
            {
                MapBookmarkIndicatorIcon icon = Object.FindObjectsOfType<MapBookmarkIndicatorIcon>().First(i => i.bookmarkNameText.Text == "C");
                map.RemoveUnsavedFlag();
                IconMenu(icon, "Set Description");
                TextEntryPrompt prompt = Object.FindObjectOfType<TextEntryPrompt>();
                Assert.Equal("Cave", prompt.textInput.text);
                Scene.Type(prompt.textInput, "Lower cave");
                Scene.Click(prompt.confirmButton);
                EngineHost.RunFrames(2);
                Assert.Equal("Lower cave", bookmark.Description);
                Assert.Equal("Lower cave", icon.bookmarkDescriptionText.Text);
                Assert.True(map.UnsavedChanges);

                map.RemoveUnsavedFlag();
                IconMenu(icon, "Rim colour");
                PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(Color.red); // the wheel: the outside picker's part
                Assert.Equal(Color.red, bookmark.RimColour);
                Assert.Equal(Color.red, icon.rimImage.color);
                Assert.True(map.UnsavedChanges);

                IconMenu(icon, "Remove bookmark");
                Assert.DoesNotContain(bookmark, map.Bookmarks);
                Assert.True(icon == null);
            }
            finally { if (MapOptions.bookmarksVisible) Scene.Click(widget.bookmarksVisibleBtn); }
        }

        /// <summary>An installed pack tile of the given kind (its content in .rwfile, its meta beside it; a video as the content browser picks its variant), placed on the map with "Placement: Object Single" and a click, then selected.</summary>
        static MapObjectUpgrade PlacePackTile(string name, DrasavoTileUpgrade.TileCategory category, object content)
        {
            string pack = FilePathLocation.ReturnPackPath("Someone", "Dungeon Pack");
            var tile = new DrasavoTileUpgrade(name, "Dungeon Pack", "Someone", category);
            tile.SetContent(content);
            var meta = new ArkenTileMeta(tile);
            string path = pack + "Media/Cartographer/" + name;
            FilesManager.SaveFile(new ArkenPackMeta("Dungeon Pack", "Someone"), pack + "Dungeon Pack.rwmeta", false, true);
            FilesManager.SaveFile(tile, path + ".rwfile", false, true);
            FilesManager.SaveFile(meta, path + ".rwmeta", false, true);
            DrasavoLibraryUpgrade.LoadPackMetas(pack);
            DrasavoTilePresetBase preset = category == DrasavoTileUpgrade.TileCategory.Video ? new ArkenTilePresetVideo(meta) : new DrasavoTilePresetBase(meta);
            preset.SetFilepath(path + ".rwmeta");
            preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Object);
            SelectedContentManager.SetContentSelected(new System.Collections.Generic.List<DrasavoTilePresetBase> { preset });
            InputManager.ExternalHotkeyPress("Placement: Object Single");
            Click(0.5f, 0.5f);
            PlaceMapTile.instance.HardCancel();
            MapObjectUpgrade placed = Object.FindObjectsOfType<MapObjectUpgrade>().Single(o => o.MyTile.TileInfo.PresetName == name);
            TileManager.SelectTile(placed);
            EngineHost.RunFrame();
            return placed;
        }

        /// <summary>A placed animated tile holds the frame the animation panel goes to, then steps its frames at the rate the panel sets (a negative rate plays backwards, wrapping to the last frame); with looping off it stops on its last frame, and "destroy after playing" then removes it.</summary>
        [Fact]
        public void AnimatedTileStepsAtThePanelsRate()
        {
            EngineHost.FrameDeltaTime = 0.1f;
            var frames = new System.Collections.Generic.List<DrasavoImage>();
            for (int i = 0; i < 4; i++)
            {
                var image = new DrasavoImage();
                image.SetTexRAW(new byte[4 * 4 * 4], 4, 4);
                frames.Add(image);
            }
            MapObjectUpgrade flame = PlacePackTile("Flame", DrasavoTileUpgrade.TileCategory.Animated, frames);
            TileAnimationProperties animation = flame.MyTile.TileInfo.Animation;
            Assert.NotNull(flame.GetComponent<MapObjectAnimator>());
            Assert.Equal(4, animation._noOfFrames);
            AnimationPanel panel = Scene.Open<AnimationPanel>("Menu - Customize - Animation");
            panel.goToFrameSlider.value = 2f;
            panel.goToFrameSlider.value = 1f;
            EngineHost.RunFrame();
            Assert.Equal(0, animation._currentFrame);
            Scene.Type(panel.animationFramerateInput, "-10");
            if (panel.animationPlaying.isOn)
                Scene.Click(panel.animationPlaying);
            Scene.Click(panel.animationPlaying);
            Assert.Equal(3, animation._currentFrame);
            EngineHost.RunFrame();
            Assert.Equal(2, animation._currentFrame);

            // Paused, played forward once with "destroy after playing": it stops on its last frame and goes.
            Scene.Click(panel.animationPlaying);
            Assert.Equal(2, animation._currentFrame);
            Scene.Type(panel.animationFramerateInput, "10");
            if (panel.animationLooping.isOn)
                Scene.Click(panel.animationLooping);
            Scene.Click(panel.animationDestroyAfterPlaying);
            Scene.Click(panel.animationPlaying);
            EngineHost.RunFrame();
            Assert.Equal(3, animation._currentFrame);
            Assert.False(animation._playing);
            Assert.False(flame.gameObject.activeSelf);
        }

        static byte[] Big(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static byte[] Box(string type, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            return Big(8 + body.Length).Concat(System.Text.Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        /// <summary>A minimal MP4 file: its movie header (the length in ms, at 1000 per second) and one video track header (width x height).</summary>
        static byte[] Mp4(int width, int height, int lengthMs)
        {
            return Box("moov", Box("mvhd", new byte[12], Big(1000), Big(lengthMs), new byte[80]), Box("trak", Box("tkhd", new byte[76], Big(width << 16), Big(height << 16))));
        }

        /// <summary>A pack video of 100x50 pixels lasting a second, placed on the map and selected.</summary>
        MapObjectUpgrade PlaceVideo()
        {
            string file = System.IO.Path.Combine(folder, "Falls.mp4");
            System.IO.File.WriteAllBytes(file, Mp4(100, 50, 1000));
            var video = new DrasavoVideo();
            video.SetVideo(file);
            return PlacePackTile("Falls", DrasavoTileUpgrade.TileCategory.Video, video);
        }

        /// <summary>A placed video converted to a note through its right-click menu becomes a content link that shows the note's icon video, playing, in the object's player.</summary>
        [Fact]
        public void VideoConvertedToANoteShowsItsVideoAsTheLink()
        {
            MapObjectUpgrade falls = PlaceVideo();
            // Right-clicked where it was placed (it is selected).
            InputManager.doubleRightClicked = false;
            Input.SetMousePosition(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(1, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(1, false);
            EngineHost.RunFrame();
            RightClickButton2 convert = Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Convert to note/token");
            ExecuteEvents.Execute(convert.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(3);

            Assert.IsType<TileRendererContentLinkVideo>(falls.Renderer);
            Assert.True(falls.GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>().Control.IsPlaying());
            Assert.NotNull(falls.GetComponent<BoxCollider2D>());

            // Seen from the level below, with upper levels not see-through, the link is hidden.
            Scene.Click(WidgetManager.instance.levelsWidget.transform, "MoveDown");
            Assert.False(falls.Renderer.MyRenderer().enabled);
        }

        /// <summary>A placed video tile plays its file in the tile's video player, sized from the video's frame at 50 pixels an inch and clickable; it loops, and once the video panel turns looping off with "destroy after playing" on, it is removed when the video ends.</summary>
        [Fact]
        public void VideoTilePlaysAtItsSizeAndGoesAfterOnePlay()
        {
            MapObjectUpgrade falls = PlaceVideo();
            var player = falls.GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            Assert.True(player.Control.IsPlaying());
            float inch = UnitConversion.ConvertDistanceUnit(1f, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            Assert.Equal(2f * inch, falls.MyTile.TileInfo.Scale.x, 4);
            Assert.Equal(1f * inch, falls.MyTile.TileInfo.Scale.y, 4);
            Assert.NotNull(falls.GetComponent<BoxCollider2D>());

            VideoPanel panel = Scene.Open<VideoPanel>("Menu - Customize - Video");
            EngineHost.FrameDeltaTime = 0.1f;
            EngineHost.RunFrames(15);
            Assert.True(falls.gameObject.activeSelf);
            Assert.True(panel.videoLooping.isOn);
            Scene.Click(panel.videoLooping);
            Scene.Click(panel.videoDestroyAfterPlayingCheckbox);
            EngineHost.RunFrames(11);
            Assert.False(falls.gameObject.activeSelf);
        }

        /// <summary>A video paused in the video panel stays paused when the view goes up a level and shows it below.</summary>
        [Fact]
        public void PausedVideoStaysPausedSeenFromTheLevelAbove()
        {
            var player = PlaceVideo().GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            Scene.Click(Scene.Open<VideoPanel>("Menu - Customize - Video").videoPlaying);
            Assert.False(player.Control.IsPlaying());
            Scene.Click(WidgetManager.instance.levelsWidget.transform, "MoveUp");
            Assert.False(player.Control.IsPlaying());
        }

        /// <summary>A .webm tile plays through Unity's video player, sized from the frame in its header at 50 pixels an inch.</summary>
        [Fact]
        public void WebmTilePlaysAtItsSize()
        {
            // EBML elements (one-byte sizes): header, then Segment > Tracks > TrackEntry > Video > PixelWidth, PixelHeight.
            System.Func<byte[], byte[], byte[]> el = (id, body) => id.Concat(new[] { (byte)(0x80 | body.Length) }).Concat(body).ToArray();
            byte[] video = el(new byte[] { 0xE0 }, el(new byte[] { 0xB0 }, new byte[] { 0, 100 }).Concat(el(new byte[] { 0xBA }, new byte[] { 0, 50 })).ToArray());
            byte[] webm = el(new byte[] { 0x1A, 0x45, 0xDF, 0xA3 }, System.Text.Encoding.ASCII.GetBytes("webm"))
                .Concat(el(new byte[] { 0x18, 0x53, 0x80, 0x67 }, el(new byte[] { 0x16, 0x54, 0xAE, 0x6B }, el(new byte[] { 0xAE }, video)))).ToArray();
            string file = System.IO.Path.Combine(folder, "Falls.webm");
            System.IO.File.WriteAllBytes(file, webm);
            var clip = new DrasavoVideo();
            clip.SetVideo(file);
            MapObjectUpgrade falls = PlacePackTile("Falls", DrasavoTileUpgrade.TileCategory.Video, clip);
            EngineHost.RunFrames(5);

            Assert.NotNull(falls.GetComponentInChildren<UnityEngine.Video.VideoPlayer>());
            float inch = UnitConversion.ConvertDistanceUnit(1f, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            Assert.Equal(2f * inch, falls.MyTile.TileInfo.Scale.x, 4);
            Assert.Equal(1f * inch, falls.MyTile.TileInfo.Scale.y, 4);
            Assert.NotNull(falls.GetComponent<BoxCollider2D>());
        }

        /// <summary>An imported video becomes a video tile whose thumbnail, a frame of the video's size (scaled to 128 wide), is saved in the tile and in its meta.</summary>
        [Fact]
        public void ImportedVideoGetsAThumbnailOfItsFrame()
        {
            string source = System.IO.Path.Combine(folder, "in", "Falls.mp4");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(source));
            System.IO.File.WriteAllBytes(source, Mp4(160, 90, 1000));
            string media = FilePathLocation.ReturnCartographerMediaPath("", "");
            // Picked and imported in the Import window.
            ContentLinkManager.ProcessLink("WINDOW|Import");
            EngineHost.RunFrames(2);
            ImportPanelNew import = Object.FindObjectOfType<ImportPanelNew>();
            Crosstales.FB.FileBrowser.QueueResult(source);
            Scene.Click(import, "SelectFiles");
            EngineHost.RunFrames(2);
            Scene.Click(import, "Import");
            System.Func<string> target = () => System.IO.Directory.Exists(media) ? System.IO.Directory.GetFiles(media, "Falls.rwmeta", System.IO.SearchOption.AllDirectories).Select(f => f.Substring(0, f.Length - "rwmeta".Length)).FirstOrDefault() : null;
            for (int i = 0; i < 200 && (target() == null || ((ArkenTileMeta)FilesManager.LoadFile(target() + "rwmeta"))?.Thumbnail == null); i++)
                EngineHost.RunFrame();

            Texture2D thumbnail = ((ArkenTileMeta)FilesManager.LoadFile(target() + "rwmeta")).Thumbnail.GetTexture();
            Assert.Equal((128, 72), (thumbnail.width, thumbnail.height));
            Assert.NotNull(((DrasavoTileUpgrade)FilesManager.LoadFile(target() + "rwfile")).Thumbnail);
        }

        /// <summary>The transform hotkeys move the selection a square and turn it 45 degrees (clockwise = negative), about its centre and about its pivot.</summary>
        [Fact]
        public void TransformHotkeysMoveAndTurnTheSelection()
        {
            MapObjectUpgrade light = PlaceLight(out Vector2 placed);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EngineHost.RunFrame();

            InputManager.ExternalHotkeyPress("Move right one square");
            EngineHost.RunFrames(3);
            Assert.Equal(placed + new Vector2(2.56f, 0f), preset.Position.ToVector2());
            InputManager.ExternalHotkeyPress("Rotate 45 CW");
            EngineHost.RunFrames(3);
            Assert.Equal(315f, Mathf.Repeat(preset.Rotation, 360f), 2);
            InputManager.ExternalHotkeyPress("Rotate Pivot 45 CW");
            EngineHost.RunFrames(3);
            Assert.Equal(270f, Mathf.Repeat(preset.Rotation, 360f), 2);
        }

        /// <summary>Dragging the selection's rotation handle a quarter turn clockwise about the pivot turns it; the Customize - Transforms page moves it to a typed position and flips it.</summary>
        [Fact]
        public void RotationHandleAndTransformsPageTurnMoveAndFlipTheSelection()
        {
            MapObjectUpgrade light = PlaceLight(out Vector2 placed);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EngineHost.RunFrames(2);

            MapObjectTransforms transforms = MapObjectTransforms.instance;
            Vector3 pivot = transforms.pivotObj.position, arm = transforms.rotationObj.position - pivot;
            Assert.True(arm.magnitude > 1f);
            GameObject grip = transforms.rotationObj.gameObject;
            Input.SetMousePosition(pivot + arm);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(grip, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerDownHandler);
            Input.SetMousePosition(pivot + new Vector3(arm.y, -arm.x, 0f));
            EngineHost.RunFrame();
            ExecuteEvents.Execute(grip, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(grip, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerUpHandler);
            EngineHost.RunFrame();
            Assert.Equal(270f, Mathf.Repeat(preset.Rotation, 360f), 1);

            TransformPanel panel = Scene.Open<TransformPanel>("Menu - Customize - Transforms");
            Scene.Type(panel.posXInput, "4");
            Assert.Equal(4f * 2.56f, preset.Position.x, 2);
            bool flipped = preset.FlipH;
            Scene.Click(panel.flipXBtn);
            Assert.Equal(!flipped, preset.FlipH);
        }

        /// <summary>On the Customize - Transforms page, an offset slider dragged after a typed position moves the selection from the typed place.</summary>
        [Fact]
        public void OffsetSliderMovesFromTheTypedPosition()
        {
            TransformPanel panel = TransformsPageOnALight(out DrasavoTilePresetBase preset);
            Scene.Type(panel.posXInput, "4");
            Scene.Type(panel.posYInput, "-2");
            GameObject slider = panel.positionXOffsetSlider.gameObject;
            ExecuteEvents.Execute(slider, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerDownHandler);
            panel.positionXOffsetSlider.value = 1f;
            ExecuteEvents.Execute(slider, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerUpHandler);
            EngineHost.RunFrame();
            Assert.Equal(5f * 2.56f, preset.Position.x, 2);
            Assert.Equal(-2f * 2.56f, preset.Position.y, 2);
        }

        /// <summary>With the Customize - Transforms page open, the selection moved by a hotkey and flipped upside down, a typed X scale leaves its Y scale.</summary>
        [Fact]
        public void TypedScaleOnAFlippedObjectLeavesTheOtherAxis()
        {
            TransformPanel panel = TransformsPageOnALight(out DrasavoTilePresetBase preset);
            InputManager.ExternalHotkeyPress("Move right one square");
            EngineHost.RunFrames(3);
            Scene.Click(panel.flipYBtn);
            Scene.Type(panel.scaleXInput, "2");
            Assert.Equal(new Vector2(2f, -1f), preset.ScaleAsVector2);
        }

        static TransformPanel TransformsPageOnALight(out DrasavoTilePresetBase preset)
        {
            MapObjectUpgrade light = PlaceLight(out _);
            preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            return Scene.Open<TransformPanel>("Menu - Customize - Transforms");
        }

        /// <summary>A bookmark row's right-click "Copy URI string" copies the link that opens this map at this bookmark: "&lt;map .rwmeta path&gt;|B|&lt;description&gt;".</summary>
        [Fact]
        public void BookmarkUriNamesTheMapAndTheBookmark()
        {
            MapManagerUpgrade.CurrentMapMetaContent.SetFilePath(FilePathLocation.dataPath + "Maps/Cave.rwmeta");
            var bookmark = new MapBookmark("E", "Entrance", new Vector2(1f, 2f), 0);
            MapManagerUpgrade.CurrentMap.AddBookmark(bookmark);
            BookmarkPanel panel = Scene.Open<BookmarkPanel>("Menu - Map Tools - Bookmarks");
            MapBookmarkButton button = panel.bookmarkHolder.GetComponentsInChildren<MapBookmarkButton>().Single(b => b.myText.Text == "E: Entrance");

            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerDownHandler);
            EngineHost.RunFrame();
            RightClickButton2 copy = Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Copy URI string");
            ExecuteEvents.Execute(copy.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
            Assert.Equal("QuavobexMT:Maps/Cave.rwmeta|B|Entrance", GUIUtility.systemCopyBuffer);
        }

        /// <summary>With the grid scaling panel's placing button, two clicked grid corners on the selected image and its confirm button, the image is scaled so their spacing becomes one 2.56 square on each axis.</summary>
        [Fact]
        public void GridScalingFitsTheImageToTheGrid()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            GridScalingPanel panel = Scene.Open<GridScalingPanel>("Menu - Customize - Grid Scaling");
            Vector2 scale = preset.Scale.ToVector2();

            Scene.Click(panel.placingBtn);
            Vector2 a = Click(0.5f, 0.5f), b = Click(0.55f, 0.6f);
            Assert.True(panel.confirmBtn.activeSelf);
            Scene.Click(panel.confirmBtn.transform);

            Assert.Equal(scale.x * 2.56f / Mathf.Abs(b.x - a.x), preset.Scale.x, 3);
            Assert.Equal(scale.y * 2.56f / Mathf.Abs(b.y - a.y), preset.Scale.y, 3);
        }

        /// <summary>Grid corners clicked out of order (the one two squares away before the one between) still give one square's spacing, the wider gap left out; two points on almost one spot give no size and leave the image's scale.</summary>
        [Fact]
        public void GridScalingTakesOneSquareFromCornersClickedOutOfOrder()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            GridScalingPanel panel = Scene.Open<GridScalingPanel>("Menu - Customize - Grid Scaling");
            Vector2 scale = preset.Scale.ToVector2();

            Scene.Click(panel.placingBtn);
            Vector2 a = Click(0.5f, 0.5f), far = Click(0.6f, 0.7f), b = Click(0.55f, 0.6f);
            Scene.Click(panel.confirmBtn.transform);
            Assert.Equal(scale.x * 2.56f / Mathf.Abs(b.x - a.x), preset.Scale.x, 2);
            Assert.Equal(scale.y * 2.56f / Mathf.Abs(b.y - a.y), preset.Scale.y, 2);

            scale = preset.Scale.ToVector2();
            EngineHost.RunFrames(2);
            Scene.Click(panel.placingBtn);
            Click(0.3f, 0.3f);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            Click(0.3f + 1f / Screen.width, 0.3f + 1f / Screen.height);
            Scene.Click(panel.confirmBtn.transform);
            Assert.Equal(scale, preset.Scale.ToVector2());
        }

        /// <summary>For an export the small square grid is laid over the whole area (256-unit tiles from the rounded-out corners), the coarser grids off.</summary>
        [Fact]
        public void ExportGridCoversTheWholeArea()
        {
            MapOptions.SetGridType(MapOptions.GridType.Square);
            GridManagement grid = GridManagement.instance;
            grid.ActivateFullGridForExport(new Rect(0f, 0f, 1000f, 600f));

            Assert.True(grid.smallGridHolder.gameObject.activeSelf);
            Assert.False(grid.mediumGridHolder.gameObject.activeSelf);
            Assert.False(grid.bigGridHolder.gameObject.activeSelf);
            var tiles = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < grid.smallGridHolder.childCount; i++)
                tiles.Add(grid.smallGridHolder.GetChild(i).localPosition);
            for (float x = -512f; x <= 512f; x += 256f)
                for (float y = -512f; y <= 512f; y += 256f)
                    Assert.Contains(new Vector3(x, y, 0f), tiles);
        }

        /// <summary>The customize shadow panel gives the selected object its shadow object, and its overrides set the shadow's size, strength and offset; back on the map default, the map's follow-sun setting rules.</summary>
        [Fact]
        public void DropShadowPanelShadowsTheSelection()
        {
            MapObjectUpgrade light = PlaceLight(out Vector2 placed);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            DropShadowPanel panel = Scene.Open<DropShadowPanel>("Menu - Customize - Shadows");

            Scene.Click(panel.dropShadowEnabledCheckbox);
            Assert.True(preset.HasDropShadow);
            var shadow = light.GetComponentInChildren<MapDropShadowUpgrade>();
            Assert.NotNull(shadow);

            Scene.Click(panel.sizeOverrideCheckbox);
            panel.sizeField.value = 1.5f;
            Scene.Click(panel.strengthOverrideCheckbox);
            panel.strengthField.value = 0.3f;
            EngineHost.RunFrame();
            Assert.Equal(1.5f, preset.DropShadowProperties.ShadowSize);
            Assert.Equal(Vector3.one * 1.5f, shadow.transform.localScale);
            Assert.Equal(0.3f, shadow.GetComponent<SpriteRenderer>().material.color.a, 3);
            Assert.Equal(placed + preset.DropShadowProperties.DropShadowDirectionVector, (Vector2)shadow.transform.position);

            // With the map's shadows off the sun, an object back on the map default leaves its own follow-sun choice.
            TimeOfDayPanel time = Scene.Open<TimeOfDayPanel>("Menu - Map Tools - Time of Day");
            if (time.shadowFollowsSunCheckbox.isOn) Scene.Click(time.shadowFollowsSunCheckbox);
            Scene.Open<DropShadowPanel>("Menu - Customize - Shadows");
            Scene.Click(panel.followsSunOverrideCheckbox);
            Scene.Click(panel.followsSunField);
            Scene.Click(panel.followsSunOverrideCheckbox);
            TileDropShadowProperties own = preset.DropShadowProperties;
            Assert.Equal(placed + MathUtilities.RotateVector(Vector2.up * own.ShadowDistance, -own.ShadowDirection), (Vector2)shadow.transform.position);
        }

        /// <summary>The blur brush, opened at the slider's strength, paints a blur area where dragged; the customize blur panel changes the selected area's strength.</summary>
        [Fact]
        public void BlurIsPaintedAndItsStrengthChanged()
        {
            // The brush takes the slider's strength when the blur tab opens.
            BlurPlacementPanel brush = Scene.Open<BlurPlacementPanel>("Menu - Builder - Blur");
            brush.blurStrengthField.value = 0.6f;
            Scene.Open<ShadowPlacementPanel>("Menu - Builder - Shadows");
            Scene.Open<BlurPlacementPanel>("Menu - Builder - Blur");
            Assert.True(PlaceMapTile.instance.IsBlurPlacement());
            Press(0.4f, 0.4f, 0.6f, 0.6f);
            Release();

            MapObjectUpgrade blur = System.Array.Find(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o.MyTile?.TileInfo is DrasavoTilePresetTileableBlur);
            var preset = (DrasavoTilePresetTileableBlur)blur.MyTile.TileInfo;
            Assert.Equal(0.6f, preset.BlurStrength, 3);

            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(blur);
            BlurPanel panel = Scene.Open<BlurPanel>("Menu - Customize - Blur");
            panel.blurStrengthSlider.value = 0.2f;
            Assert.Equal(0.2f, preset.BlurStrength, 3);
        }

        /// <summary>The shadow panel arms a soft black shadow brush, its width in squares and a third of the chosen strength as opacity, and a drag paints shadow.</summary>
        [Fact]
        public void ShadowBrushPaintsShadow()
        {
            ShadowPlacementPanel panel = Scene.Open<ShadowPlacementPanel>("Menu - Builder - Shadows");
            panel.shadowWidthSlider.value = 2f;
            panel.shadowStrenthSlider.value = 0.6f;

            Assert.Equal("BrushShadow", SelectedContentManager.CurrentlySelectedPreset.PresetName);
            Assert.Equal(5.12f, MapPlacementOptions.tileBrushWidth, 3);
            Assert.Equal(0.2f, MapPlacementOptions.tileOpacity, 3);
            Assert.True(MapOptions.softBrush);

            Press(0.4f, 0.4f, 0.6f, 0.6f);
            Release();
            Assert.Contains(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o.MyTile?.TileInfo.PresetName == "BrushShadow");
        }

        /// <summary>The effects panel lists the selection's effects, adds one from its add button's menu, switches them all off and clears them.</summary>
        [Fact]
        public void EffectsPanelAddsTogglesAndClearsEffects()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EffectsPanel panel = Scene.Open<EffectsPanel>("Menu - Customize - Effects");
            Assert.IsType<LightFlickerEffectUI>(Assert.Single(panel.effectsHolder.GetComponentsInChildren<EffectUIBase>()));

            Scene.Click(panel, "AddEffect");
            RightClickButton2 shake = Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "Shake");
            Scene.Click(shake);
            EngineHost.RunFrame();
            Assert.Contains(preset.AllEffectsNew, e => e is ObjectEffectShake);
            Assert.Equal(2, panel.effectsHolder.GetComponentsInChildren<EffectUIBase>().Length);

            Scene.Click(panel, "AllEffects");
            Assert.True(preset.AllEffectsNew.TrueForAll(e => !e.Enabled));
            Scene.Click(panel, "ClearEffects");
            Assert.Empty(preset.AllEffectsNew);
        }

        /// <summary>A shake added from the effects panel shakes the selected object off its place; once the panel switches its effects off it is back in its place.</summary>
        [Fact]
        public void ShakenObjectIsBackInPlaceWhenItsEffectIsOff()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EffectsPanel panel = Scene.Open<EffectsPanel>("Menu - Customize - Effects");
            AddEffect<ShakeEffectUI>(panel, "Shake");
            EngineHost.RunFrames(3);
            Assert.NotEqual(preset.Position.ToVector2(), (Vector2)light.transform.position);

            Scene.Click(panel, "AllEffects");
            EngineHost.RunFrames(2);
            Assert.Equal(preset.Position.ToVector2(), (Vector2)light.transform.position);
        }

        /// <summary>The selected light's effect row added from the effects panel's menu.</summary>
        static T AddEffect<T>(EffectsPanel panel, string entry) where T : EffectUIBase
        {
            Scene.Click(panel, "AddEffect");
            Scene.Click(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == entry));
            EngineHost.RunFrame();
            return panel.effectsHolder.GetComponentInChildren<T>();
        }

        /// <summary>A rotate row's slider holds the default speed of 30 and sets 60; its remove button, confirmed, removes the effect and the row.</summary>
        [Fact]
        public void EffectRowSetsItsSpeedAndIsRemovedByItsButton()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EffectsPanel panel = Scene.Open<EffectsPanel>("Menu - Customize - Effects");
            RotateEffectUI row = AddEffect<RotateEffectUI>(panel, "Rotate - Regular");
            ObjectEffectRotate rotate = (ObjectEffectRotate)preset.AllEffectsNew.Single(e => e is ObjectEffectRotate);
            Assert.Equal(30f, row.speedSlider.value);

            row.speedSlider.value = 60f;
            Assert.Equal(60f, rotate.Speed);

            Scene.Click(row, "Remove");
            Scene.Answer(true);
            Assert.DoesNotContain(rotate, preset.AllEffectsNew);
            Assert.True(row == null);
        }

        /// <summary>A sound trigger row's Select picks a sound effect in the content library; its Play previews it and its Stop stops it; its volume slider sets the effect's volume.</summary>
        [Fact]
        public void SoundTriggerRowPlaysItsPickedEffect()
        {
            ContentItem door = Tests.Arken.Audio.AudioTests.SaveSFX("Door", 2f, "Creak");
            MapObjectUpgrade light = PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EffectsPanel panel = Scene.Open<EffectsPanel>("Menu - Customize - Effects");
            SoundTriggerEffectUI row = AddEffect<SoundTriggerEffectUI>(panel, "Sound Trigger");
            var trigger = (ObjectEffectSoundTrigger)preset.AllEffectsNew.Single(e => e is ObjectEffectSoundTrigger);
            row.volumeSlider.value = 0.5f;
            Assert.Equal(0.5f, trigger.Volume);

            Scene.Click(row, "Select");
            Scene.Click(Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == "From Content Library"));
            EngineHost.RunFrames(3);
            ContentLibraryFileBrowser browser = Object.FindObjectOfType<ContentLibraryFileBrowser>();
            browser.FolderChangedExternal("Audio/SFX", "", "");
            DrasavoBaseMetaViewer viewer = null;
            for (int i = 0; i < 200 && viewer == null; i++)
            {
                EngineHost.RunFrame();
                viewer = browser.contentHolder.GetComponentInChildren<DrasavoBaseMetaViewer>();
            }
            Scene.Click(viewer);
            Scene.Click(browser.fileSelectionButton.transform);
            Assert.EndsWith("Door.rwmeta", trigger.SFXPath);

            Scene.Click(row, "Play");
            EngineHost.RunFrames(3);
            Assert.True(OnceOffSFXPlay.TrackIsPlaying(door));
            Scene.Click(row, "Stop");
            EngineHost.RunFrames(3);
            Assert.False(OnceOffSFXPlay.TrackIsPlaying(door));
        }

        /// <summary>A sound trigger turned down to 0.1 keeps that volume when its saved map reopens, also after a later change to the object was undone.</summary>
        [Fact]
        public void SoundTriggerTurnedDownKeepsItsVolumeWhenTheMapReopens()
        {
            MapObjectUpgrade light = PlaceLight(out _);
            PlaceMapTile.instance.HardCancel();
            TileManager.SelectTile(light);
            EffectsPanel panel = Scene.Open<EffectsPanel>("Menu - Customize - Effects");
            AddEffect<SoundTriggerEffectUI>(panel, "Sound Trigger").volumeSlider.value = 0.1f;
            // The undo puts back copies of the object's effects as they were before the rotation.
            AddEffect<RotateEffectUI>(panel, "Rotate - Regular");
            InputManager.ExternalHotkeyPress("Undo");

            SaveAndReopen("Quiet");

            Assert.Equal("Quiet", MapManagerUpgrade.CurrentMap.Name);
            ObjectEffectSoundTrigger trigger = Object.FindObjectsOfType<MapObjectUpgrade>().Where(o => o.MyTile != null).SelectMany(o => o.MyTile.TileInfo.AllEffectsNew).OfType<ObjectEffectSoundTrigger>().Single();
            Assert.Equal(0.1f, trigger.Volume);
        }

        /// <summary>The player screen panel's button shows the player view box, which takes the GM view to the player camera; dragging the box by its header moves the player camera, its link button makes the box follow the GM view, and its one-inch button sets the player zoom.</summary>
        [Fact]
        public void PlayerViewBoxMovesThePlayerCamera()
        {
            Camera player = Cam(CameraManagement.Cameras.Player), gm = Cam(CameraManagement.Cameras.Main);
            player.transform.position = new Vector3(10f, 5f, -100f);
            PlayerMapPanel panel = Scene.Open<PlayerMapPanel>("Menu - Live Play - Player Screen");
            Scene.Click(panel.showMapProjectionBoxBtn);
            PlayerMapBoxUI box = panel.playerBox.GetComponent<PlayerMapBoxUI>();
            Assert.True(box.gameObject.activeInHierarchy);
            Assert.Equal(new Vector2(10f, 5f), (Vector2)gm.transform.position);
            EngineHost.RunFrame();

            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(box.header.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            box.transform.position = MapRaycast.MapToScreen(new Vector2(20f, 5f), gm);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(box.header.gameObject, pointer, ExecuteEvents.pointerUpHandler);
            Assert.Equal(20f, player.transform.position.x, 2);
            Assert.Equal(5f, player.transform.position.y, 2);

            Scene.Click(box.playerScreenLinkBtn);
            Assert.True(MapOptions.playerFollowDM);
            EngineHost.RunFrame();
            Assert.Equal(new Vector2(3840f, 2160f), box.GetComponent<RectTransform>().sizeDelta);
            Scene.Click(box, "OneInch");
            Assert.False(MapOptions.playerFollowDM);
            Assert.Equal(DisplayManager.playerMapSetSize, player.orthographicSize);
        }

        /// <summary>The player screen panel sets the player view's width in squares, the map's camera follow, and a filter only while filters are on.</summary>
        [Fact]
        public void ProjectionPanelSetsThePlayerView()
        {
            PlayerMapPanel panel = Scene.Open<PlayerMapPanel>("Menu - Live Play - Player Screen");
            Camera player = Cam(CameraManagement.Cameras.Player);
            Scene.Type(panel.playerViewWidthInput, "10");
            Assert.Equal(10f / player.aspect * 1.28f, player.orthographicSize, 3);

            if (!panel.linkToMapObjectMasterToggle.isOn)
                Scene.Click(panel.linkToMapObjectMasterToggle);
            Assert.True(MapManagerUpgrade.CurrentMap.PlayerCameraFollowObjectEnabled);

            try
            {
                if (!panel.showFiltersMasterToggle.isOn)
                    Scene.Click(panel.showFiltersMasterToggle);
                Assert.True(panel.showFiltersSubToggle.isOn);
                panel.playerMapFilterDropdown.value = 2;
                Scene.Click(panel.showFiltersMasterToggle);
                panel.playerMapFilterDropdown.value = 3;
                Assert.Equal(2, ConfigFileManager.GetVariable("PlayerMapFilter", 0));
                Assert.False(ConfigFileManager.GetVariable("PlayerMapFilterEnabled", true));
            }
            finally { MapOptions.SetPlayerMapFilterEnabled(false); }
        }

        /// <summary>The Player Screen page opens with no exception, its splash-image drop boxes showing their text.</summary>
        [Fact]
        public void PlayerScreenPageOpensWithoutException()
        {
            string errors = "";
            Application.LogCallback logged = (c, st, t) => { if (t == LogType.Exception) errors += c + "\n" + st; };
            Application.logMessageReceived += logged;
            try { Scene.Open<PlayerMapPanel>("Menu - Live Play - Player Screen"); }
            finally { Application.logMessageReceived -= logged; }
            Assert.Equal("", errors);
        }

        /// <summary>
        /// An image (Stone, in the media folder) and a sound (Water, in the SFX folder) in the
        /// library; the Player Screen page open, its map splash box where the pointer goes.
        /// </summary>
        internal static PlayerMapPanel SplashBoxAndContent()
        {
            Tests.Arken.Library.LibrarySceneTests.StoneInMedia();
            DrasavoAudio water = new DrasavoAudio("Water", "", "", false);
            water.AddTrack("Water 1", "Water 1.wav", new byte[44]);
            string sfx = FilePathLocation.ReturnNewSFXPath("", "") + "Water";
            FilesManager.SaveFile(water, sfx + ".rwfile");
            FilesManager.SaveFile(new ArkenAudioMeta(water), sfx + ".rwmeta");
            PlayerMapPanel panel = Scene.Open<PlayerMapPanel>("Menu - Live Play - Player Screen");
            panel.mapOverlayDropBox.transform.position = new Vector3(3000, 3000, 0);
            return panel;
        }

        /// <summary>Drags the item of the given type from the content library, opened on the folder by a folder link, onto the box.</summary>
        internal static void DropFromLibrary<T>(string folder, Component box)
        {
            ContentLinkManager.ProcessLink("FOLDER|" + folder + "||");
            ContentLibraryFileBrowser browser = Object.FindObjectOfType<ContentLibraryFileBrowser>();
            DrasavoBaseMetaViewer viewer = null;
            for (int i = 0; i < 200 && viewer == null; i++)
            {
                EngineHost.RunFrame();
                viewer = browser.contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>().FirstOrDefault(v => v.Content.Content is T);
            }
            Tests.Arken.Library.LibraryWindowTests.Drag(viewer.gameObject, box.gameObject);
        }

        /// <summary>On the Player Screen page's map splash box, a sound dragged from the content library is refused and an image becomes the map's splash image.</summary>
        [Fact]
        public void ImageDroppedOnTheSplashBoxIsSet()
        {
            PlayerMapPanel panel = SplashBoxAndContent();
            DropFromLibrary<ArkenAudioMeta>("Audio/SFX", panel.mapOverlayDropBox);
            Assert.Null(MapManagerUpgrade.CurrentMap.PlayerSplashScreen);

            EngineHost.RunFrames(30); // half a second: the next press is no double click
            DropFromLibrary<ArkenTileMeta>("Media/Cartographer", panel.mapOverlayDropBox);
            Assert.EndsWith("Stone.rwmeta", MapManagerUpgrade.CurrentMap.PlayerSplashScreen);
        }

        /// <summary>An MP4 export of a dragged area, to a picked file, records for the typed seconds on the export camera and completes with no exception.</summary>
        [Fact]
        public void Mp4ExportRecordsToThePickedFile()
        {
            ExportUI export = Scene.Widget("Export").GetComponentInChildren<ExportUI>();
            Scene.Click(export.transform.Find("Categories/Video"));
            export.fileFormatDropdown.value = export.fileFormatDropdown.options.FindIndex(o => o.text == "MP4");
            Scene.Type(export.secondsField, "0.2");
            Scene.Click(export.selectAreaButton);
            Press(0.4f, 0.4f, 0.6f, 0.6f);
            Release();

            string errors = "";
            Application.LogCallback logged = (c, st, t) => { if (t == LogType.Exception) errors += c + "\n" + st; };
            Application.logMessageReceived += logged;
            try
            {
                Crosstales.FB.FileBrowser.QueueResult(FilePathLocation.dataPath + "Cave.mp4");
                Scene.Click(export.exportButton);
                for (int i = 0; i < 300 && export.exportButton.Text != "Export complete!"; i++)
                    EngineHost.RunFrame();
            }
            finally { Application.logMessageReceived -= logged; }
            Assert.Equal("", errors);
            Assert.Equal("Export complete!", export.exportButton.Text);
        }

        /// <summary>With the lock overlay always on, a locked object shows a lock icon; clicking it unlocks the object (undoably) and the icon goes.</summary>
        [Fact]
        public void LockIconClickUnlocksTheObject()
        {
            var states = new System.Collections.Generic.Dictionary<string, int>(MapOptions.overlayState);
            try
            {
                foreach (string overlay in states.Keys)
                    MapOptions.overlayState[overlay] = overlay == "Locked" ? 2 : 0;
                MapObjectUpgrade light = PlaceLight(out _);
                InputManager.ExternalHotkeyPress("Lock all objects");
                EngineHost.RunFrames(3);
                MapOverlayIcon icon = Assert.Single(Object.FindObjectsOfType<MapOverlayIcon>());

                ExecuteEvents.Execute(icon.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
                EngineHost.RunFrame();
                Assert.False(light.MyTile.TileInfo.Locked);
                Assert.True(light.GetComponent<MapClickableObject>().enabled);
                Assert.True(icon == null);
                MapActionManager.Undo();
                Assert.True(light.MyTile.TileInfo.Locked);
            }
            finally
            {
                foreach (var state in states)
                    MapOptions.overlayState[state.Key] = state.Value;
            }
        }

        /// <summary>The painter link panel shows the linked folder (kept in config with a trailing slash); its find button opens the file browser (which shows nothing on the popup canvas), whose picked dps.exe links its folder; its unlink button forgets it.</summary>
        [Fact]
        public void PainterIsLinkedByThePickedExeShownAndUnlinked()
        {
            AccountManager.SetDPSBaseFolder(folder + "\\DPS");
            Assert.Equal(folder + "/DPS/", ConfigFileManager.GetVariable("DPSBaseFolder", ""));
            DPSPanel panel = Scene.Open<DPSPanel>("Menu - Content - Packs");
            Assert.Equal(folder + "/DPS/", panel.dpsLocationField.text);

            string dps = System.IO.Path.Combine(folder, "Painter");
            System.IO.Directory.CreateDirectory(dps + "/data/collections");
            System.IO.File.WriteAllText(dps + "/dps.exe", "");
            Crosstales.FB.FileBrowser.QueueResult(dps + "/dps.exe");
            Scene.Click(panel, "FindDPS");
            Assert.False(CanvasManager.PopupCanvas.Find("FileBrowser(Clone)").gameObject.activeSelf);
            Assert.Equal(dps + "/", ConfigFileManager.GetVariable("DPSBaseFolder", ""));
            Assert.Equal(dps, panel.dpsLocationField.text);
            Scene.Click(panel, "UnlinkDPS");
            Assert.Equal("", panel.dpsLocationField.text);
            Assert.Equal("", AccountManager.DPSBaseFolder);
            Assert.False(ConfigFileManager.VariableExists("DPSBaseFolder"));
        }

        /// <summary>The customize video panel's controls change the selected video's looping and volume; an image in the selection is skipped.</summary>
        [Fact]
        public void VideoPanelChangesTheSelectedVideo()
        {
            var video = new ArkenTilePresetVideo(new DrasavoTilePresetBase("Waterfall", "Pack", "Someone", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Video));
            var image = new DrasavoTilePresetBase("Crate", "Pack", "Someone", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image);
            video.SetVideoLoop(true);
            SelectedContentManager.SetContentSelected(new System.Collections.Generic.List<DrasavoTilePresetBase> { video, image });
            try
            {
                VideoPanel panel = Scene.Open<VideoPanel>("Menu - Customize - Video");
                Assert.True(panel.videoLooping.isOn);
                Scene.Click(panel.videoLooping);
                Assert.False(video.Loop);
                Scene.Click(panel.videoLooping);
                Assert.True(video.Loop);
                panel.videoVolume.value = 0.3f;
                Assert.Equal(0.3f, video.Volume);
            }
            finally { SelectedContentManager.SetContentSelected(null); }
        }

        /// <summary>The time-of-day panel's shadow settings go into the current map (distance in squares, direction a whole step) and tell the drawn shadows to move.</summary>
        [Fact]
        public void MapDropShadowSettingsAreStoredInTheMap()
        {
            TimeOfDayPanel panel = Scene.Open<TimeOfDayPanel>("Menu - Map Tools - Time of Day");
            int moved = 0;
            VoidEvent count = () => moved++;
            MapOptions.OnDropShadowDirectionChanged += count;
            try
            {
                if (!panel.dropShadowsEnabledCheckbox.isOn)
                    Scene.Click(panel.dropShadowsEnabledCheckbox);
                panel.shadowDistanceSlider.value = 2f;
                panel.shadowDirectionSlider.value = 3.7f;
                panel.shadowStrengthSlider.value = 0.4f;
            }
            finally { MapOptions.OnDropShadowDirectionChanged -= count; }

            MapDropShadowProperties shadows = MapManagerUpgrade.CurrentMap.DropShadowProperties;
            Assert.True(shadows.DropShadowsEnabled);
            Assert.Equal(5.12f, shadows.DropShadowDistance, 3);
            Assert.Equal(3, shadows.DropShadowDirectionValue);
            Assert.Equal(0.4f, shadows.DropShadowStrength);
            Assert.True(moved >= 2);
        }

        /// <summary>The player view hotkeys move the player camera a square, zoom it a square (never under 5) and copy the GM view; the player UI camera follows.</summary>
        [Fact]
        public void PlayerViewHotkeysMoveAndZoomThePlayerCamera()
        {
            Camera player = Cam(CameraManagement.Cameras.Player), gm = Cam(CameraManagement.Cameras.Main);
            player.transform.position = new Vector3(0f, 0f, -100f);
            player.orthographicSize = 10f;
            InputManager.ExternalHotkeyPress("Move player view up one square");
            InputManager.ExternalHotkeyPress("Move player view right one square");
            InputManager.ExternalHotkeyPress("Zoom in player view");
            EngineHost.RunFrame();
            Assert.Equal(new Vector3(2.56f, 2.56f, -100f), player.transform.position);
            Assert.Equal(7.44f, player.orthographicSize, 3);
            Camera ui = Cam(CameraManagement.Cameras.PlayerUI);
            Assert.Equal(player.transform.position, ui.transform.position);
            Assert.Equal(player.orthographicSize, ui.orthographicSize);

            InputManager.ExternalHotkeyPress("Zoom in player view");
            Assert.Equal(5f, player.orthographicSize);

            gm.transform.position = new Vector3(20f, -4f, -100f);
            gm.orthographicSize = 30f;
            InputManager.ExternalHotkeyPress("Set player view to DM view");
            Assert.Equal(gm.transform.position, player.transform.position);
            Assert.Equal(30f, player.orthographicSize);
        }
    }
}
