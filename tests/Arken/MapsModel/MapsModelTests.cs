/*
 * Writes a map and a tile preset through FilesManager, reads them back, and checks that the
 * content survives, including defaults applied to older preset values. xUnit builds a new instance
 * for every test, so each test gets its own temporary folder. The constructor resets the engine
 * host and points the application data path at folder/app/MastersToolkit_Data. It clears
 * FilePathLocation's cached static path, sets the data paths under folder/data, and initializes
 * the config, upgrade and index singletons. Dispose undoes the data path and deletes the whole
 * folder, so no file written by a test outlasts it.
 */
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
        /// <summary>
        /// The folder name carries a fresh GUID, so tests never read each other's files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "mapsmodel-" + Guid.NewGuid().ToString("N"));

        public MapsModelTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(Path.Combine(folder, "app"));
            Application.SetDataPath(Path.Combine(folder, "app", "MastersToolkit_Data"));
            // localPath is static and lives as long as the process, so it is reset to null by
            // reflection. Otherwise a path left by an earlier test class could be reused instead
            // of one under this test's folder.
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ConfigFileManager.Initialize();
            // Data goes to folder/data, next to the app folder rather than inside it.
            FilePathLocation.SetPaths(Path.Combine(folder, "data"));
            DrasavoLibraryUpgrade.Initialize();
            DrasavoIndex.Initialize();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Application.SetDataPath(null);
            // The delete is recursive and takes every map, meta and temp file the test wrote.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Builds an Object-type preset at (x, 2) with the given sort order and wraps it as a
        /// single placed object tile. For example, PlacedTile("Barrel", -3f, 1) gives a tile at
        /// (-3, 2), the position checked after loading.
        /// </summary>
        static DrasavoMapTileUpgradeBase PlacedTile(string name, float x, int sortingOrder)
        {
            var preset = new DrasavoTilePresetBase(name, "Dungeon Pack", "Someone", DrasavoTile.TileType.Object);
            preset.SetPosition(new Vector2(x, 2f));
            preset.SetSortOrder(sortingOrder);
            return new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
        }

        /// <summary>A map with placed tiles written to the map folder as .rwmap and .rwmeta reads back with the same tiles.</summary>
        [Fact]
        public void SavedMapOpensWithTheSameTiles()
        {
            var map = new ArkenMapUpgrade("Crypt");
            map.AddTile(PlacedTile("Crate", 1f, 0));
            map.AddTile(PlacedTile("Barrel", -3f, 1));
            // Both files share this base path and differ only in extension, so the map and its
            // meta sit side by side.
            string path = FilePathLocation.ReturnMapBasePath() + "Crypt";
            Assert.True(FilesManager.SaveFile(map, path + ".rwmap"));
            Assert.True(FilesManager.SaveFile(new ArkenMapMeta(map), path + ".rwmeta"));

            // LoadFile returns an object, which is cast to the type each file was saved as.
            var loaded = (ArkenMapUpgrade)FilesManager.LoadFile(path + ".rwmap");
            var meta = (ArkenMapMeta)FilesManager.LoadFile(path + ".rwmeta");
            Assert.Equal("Crypt", loaded.Name);
            Assert.Equal("Crypt", meta.Name);
            List<DrasavoMapTileUpgradeBase> tiles = loaded.AllTilesPlaced;
            // The names must come back in insertion order, Crate then Barrel.
            Assert.Equal(new[] { "Crate", "Barrel" }, tiles.ConvertAll(t => t.TileInfo.PresetName));
            // The == operator is used instead of Assert.Equal, so the check relies on whatever
            // equality that operator defines between the reloaded preset and the original.
            Assert.True(tiles[1].TileInfo == map.AllTilesPlaced[1].TileInfo);
            Assert.Equal(new Vector2(-3f, 2f), tiles[1].TileInfo.Position.ToVector2());
        }

        /// <summary>Presets read from older files take the current defaults: an undefined placement becomes Object, and a sound-only collider mode constant is the box mode.</summary>
        [Fact]
        public void OldPresetValuesTakeTheCurrentDefaults()
        {
            var preset = new DrasavoTilePresetBase("Crate", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object);
            preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Undefined);
            // The preset goes in a Temp subfolder of the data path rather than the map folder.
            string path = FilePathLocation.dataPath + "Temp/preset.rwfile";
            FilesManager.SaveFile(preset, path);
            var loaded = (DrasavoTilePresetBase)FilesManager.LoadFile(path);
            Assert.Equal(MapOptions.ObjectPlacementType.Object, loaded.DefaultPlacement);

            // ColliderMode reads back as a raw int, so after setting the LineOfMovement mode the
            // check compares it with the literal 2 rather than an enum member.
            loaded.Blocking.SetColliderMode(DrasavoTilePresetMask.ColliderMode.LineOfMovement);
            Assert.Equal(2, loaded.Blocking.ColliderMode);
        }
    }
}
