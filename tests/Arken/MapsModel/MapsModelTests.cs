using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsModel
{
    /// <summary>Map editor jobs run through the project's own code, in a fresh folder (the exe's folder is &lt;folder&gt;/app).</summary>
    public class MapsModelTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "mapsmodel-" + Guid.NewGuid().ToString("N"));

        public MapsModelTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(Path.Combine(folder, "app"));
            Application.SetDataPath(Path.Combine(folder, "app", "MastersToolkit_Data"));
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ConfigFileManager.Initialize();
            FilePathLocation.SetPaths(Path.Combine(folder, "data"));
            DrasavoLibraryUpgrade.Initialize();
            DrasavoIndex.Initialize();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Application.SetDataPath(null);
            Directory.Delete(folder, true);
        }

        static DrasavoMapTileUpgradeBase PlacedTile(string name, float x, int sortingOrder)
        {
            var preset = new DrasavoTilePresetBase(name, "Dungeon Pack", "Someone", DrasavoTile.TileType.Object);
            preset.SetPosition(new Vector2(x, 2f));
            preset.SetSortOrder(sortingOrder);
            return new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
        }

        /// <summary>maps-model-3/2: a map with placed tiles written to the map folder as .rwmap and .rwmeta reads back with the same tiles.</summary>
        [Fact]
        public void SavedMapOpensWithTheSameTiles()
        {
            var map = new ArkenMapUpgrade("Crypt");
            map.AddTile(PlacedTile("Crate", 1f, 0));
            map.AddTile(PlacedTile("Barrel", -3f, 1));
            string path = FilePathLocation.ReturnMapBasePath() + "Crypt";
            Assert.True(FilesManager.SaveFile(map, path + ".rwmap"));
            Assert.True(FilesManager.SaveFile(new ArkenMapMeta(map), path + ".rwmeta"));

            var loaded = (ArkenMapUpgrade)FilesManager.LoadFile(path + ".rwmap");
            var meta = (ArkenMapMeta)FilesManager.LoadFile(path + ".rwmeta");
            Assert.Equal("Crypt", loaded.Name);
            Assert.Equal("Crypt", meta.Name);
            List<DrasavoMapTileUpgradeBase> tiles = loaded.AllTilesPlaced;
            Assert.Equal(new[] { "Crate", "Barrel" }, tiles.ConvertAll(t => t.TileInfo.PresetName));
            Assert.True(tiles[1].TileInfo == map.AllTilesPlaced[1].TileInfo);
            Assert.Equal(new Vector2(-3f, 2f), tiles[1].TileInfo.Position.ToVector2());
        }

        class CountedAction : MapAction
        {
            public int undone, redone, leftUndo, leftRedo;
            public CountedAction() : base(new MapObjectUpgrade[0]) { }
            public override void Undo() { undone++; }
            public override void Redo() { redone++; }
            public override void LeaveUndo() { leftUndo++; }
            public override void LeaveRedo() { leftRedo++; }
        }

        /// <summary>maps-model-24: undo and redo step through the history; a new edit drops what could be redone.</summary>
        [Fact]
        public void UndoRedoStepThroughTheHistory()
        {
            new GameObject("MapActionManager").AddComponent<MapActionManager>();
            var first = new CountedAction();
            var second = new CountedAction();
            MapActionManager.AddAction(first);
            MapActionManager.AddAction(second);

            MapActionManager.Undo();
            MapActionManager.Undo();
            MapActionManager.Undo();
            Assert.Equal(1, second.undone);
            Assert.Equal(1, first.undone);
            MapActionManager.Redo();
            Assert.Equal(1, first.redone);
            Assert.Equal(0, second.redone);

            MapActionManager.AddAction(new CountedAction());
            Assert.Equal(1, second.leftRedo);
            MapActionManager.Redo();
            Assert.Equal(0, second.redone);
        }

        /// <summary>Undo history keeps the configured number of edits; the oldest is let go when the limit is passed.</summary>
        [Fact]
        public void UndoHistoryKeepsTheConfiguredNumberOfEdits()
        {
            ConfigFileManager.SetConfigVariable("UndoRedoQueueSize", 2);
            new GameObject("MapActionManager").AddComponent<MapActionManager>();
            var actions = new[] { new CountedAction(), new CountedAction(), new CountedAction() };
            foreach (var a in actions)
                MapActionManager.AddAction(a);

            Assert.Equal(1, actions[0].leftUndo);
            for (int i = 0; i < 3; i++)
                MapActionManager.Undo();
            Assert.Equal(new[] { 0, 1, 1 }, Array.ConvertAll(actions, a => a.undone));
        }

        /// <summary>maps-model-27: an options checkbox sets the map option and keeps it in the config file.</summary>
        [Fact]
        public void OptionCheckboxSetsAndKeepsTheMapOption()
        {
            MapOptions.SetAutoScroll(false);
            var box = new GameObject("AutoScroll", typeof(RectTransform)).AddComponent<ArkenCheckbox>();
            var option = box.gameObject.AddComponent<SetMapOption>();
            option.myOption = "AutoScrollEncounter";
            box.onValueChanged.AddListener(option.SetAutoScroll);
            EngineHost.RunFrame();
            Assert.False(box.isOn);

            box.isOn = true;
            Assert.True(MapOptions.autoScroll);
            Assert.True(ConfigFileManager.GetVariable("AutoScrollEncounter", false));
        }

        /// <summary>Presets read from older files take the current defaults: an undefined placement becomes Object, and a sound-only collider mode constant is the box mode.</summary>
        [Fact]
        public void OldPresetValuesTakeTheCurrentDefaults()
        {
            var preset = new DrasavoTilePresetBase("Crate", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object);
            preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Undefined);
            string path = FilePathLocation.dataPath + "Temp/preset.rwfile";
            FilesManager.SaveFile(preset, path);
            var loaded = (DrasavoTilePresetBase)FilesManager.LoadFile(path);
            Assert.Equal(MapOptions.ObjectPlacementType.Object, loaded.DefaultPlacement);

            loaded.Blocking.SetColliderMode(DrasavoTilePresetMask.ColliderMode.LineOfMovement);
            Assert.Equal(2, loaded.Blocking.ColliderMode);
        }
    }
}
