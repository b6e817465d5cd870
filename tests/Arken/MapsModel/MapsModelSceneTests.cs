using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsModel
{
    /// <summary>Map editor jobs in the running main scene, started behind the gate.</summary>
    public class MapsModelSceneTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapsModelSceneTests() { StartMainScene(); }

        /// <summary>maps-model-1: a blank map opens unnamed with nothing written; once edited, another new map first asks about the unsaved changes, and opens when they are dropped; the next edited map is asked about again.</summary>
        [Fact]
        public void BlankMapOpensUnnamedAndUnsavedChangesAreAskedAbout()
        {
            MapManagerUpgrade.UnloadMap(); // the map a former start left open
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrame();
            ArkenMapUpgrade blank = MapManagerUpgrade.CurrentMap;
            Assert.NotNull(blank);
            Assert.Equal("", blank.Name);
            Assert.Empty(blank.AllTilesPlaced);
            Assert.Empty(Directory.GetFiles(FilePathLocation.ReturnMapBasePath(), "*.rwmap"));

            blank.AddTile(new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase("Crate", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object)));
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrame();
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
            Assert.Same(blank, MapManagerUpgrade.CurrentMap);

            // "No": the edits are dropped and the new blank map opens.
            Input.SetKey(KeyCode.N, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.N, false);
            EngineHost.RunFrames(2);
            Assert.NotSame(blank, MapManagerUpgrade.CurrentMap);
            Assert.Empty(MapManagerUpgrade.CurrentMap.AllTilesPlaced);

            // The answer is used up: the next edited map is asked about again.
            MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
            MapManagerUpgrade.instance.NewMapPublic();
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
        }
    }
}
