using System;
using System.IO;
using System.Reflection;
using FoW;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsTools
{
    /// <summary>
    /// Map tool jobs run as the main scene joins them, in a fresh folder (the exe's folder is
    /// &lt;folder&gt;/app, where config.cfg lives).
    /// </summary>
    public class MapsToolsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "maps-tools-" + Guid.NewGuid().ToString("N"));

        public MapsToolsTests()
        {
            EngineHost.Reset();
            DropHandlersOfDestroyedObjects();
            Directory.CreateDirectory(Path.Combine(folder, "app"));
            Application.SetDataPath(Path.Combine(folder, "app", "MastersToolkit_Data"));
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ConfigFileManager.Initialize();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            DropHandlersOfDestroyedObjects();
            Application.SetDataPath(null);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The scene's managers subscribe to static events for the life of the program; once a
        /// test's objects are destroyed their handlers are taken off, so no later test calls them.
        /// </summary>
        static void DropHandlersOfDestroyedObjects()
        {
            foreach (Type t in new[] { typeof(MapOptions), typeof(FogOfWarOptions), typeof(InputManager), typeof(MapManagerUpgrade), typeof(AmbientLight), typeof(DisplayManager), typeof(UISettings) })
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) || !(f.GetValue(null) is Delegate d))
                        continue;
                    foreach (Delegate h in d.GetInvocationList())
                    {
                        if (h.Target is UnityEngine.Object o && o == null)
                            d = Delegate.Remove(d, h);
                    }
                    f.SetValue(null, d);
                }
            }
        }

        /// <summary>A map saved with the old effect list opens with each old effect turned into its new kind, its values carried over: float up (and sideways for the horizontal one), rotate (about the pivot when its second value is 1, speed unsigned, a negative speed turning clockwise), shake, tile scroll (direction and speed from its x/y speeds).</summary>
        [Fact]
        public void OldEffectsAreConvertedWhenTheMapIsOpened()
        {
            var preset = new DrasavoTilePresetBase("Torch", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object);
            IObjectEffect[] old = { new TileEffectFloat(), new TileEffectHFloat(), new TileEffectRotate(), new TileEffectRotate(), new TileEffectShake(), new TileEffectTileScroll() };
            old[0].SetProperty1(0.8f);
            old[1].SetProperty2(3f);
            old[2].SetProperty1(-20f);
            old[3].SetProperty2(1f);
            old[4].SetProperty1(0.3f);
            old[5].SetProperty1(0f);
            old[5].SetProperty2(2f);
            typeof(DrasavoTilePresetBase).GetField("_effects", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(preset, new System.Collections.Generic.List<IObjectEffect>(old));
            FilePathLocation.SetPaths(Path.Combine(folder, "data"));
            var map = new ArkenMapUpgrade("Old");
            map.AddTile(new DrasavoMapTileUpgradeBase(preset));
            string path = FilePathLocation.ReturnMapBasePath() + "Old.rwmap";
            Assert.True(FilesManager.SaveFile(map, path));

            var effects = ((ArkenMapUpgrade)FilesManager.LoadFile(path)).AllTilesPlaced[0].TileInfo.AllEffectsNew;
            Assert.Equal(new[] { typeof(ObjectEffectFloat), typeof(ObjectEffectFloat), typeof(ObjectEffectRotate), typeof(ObjectEffectRotatePivot), typeof(ObjectEffectShake), typeof(ObjectEffectTileScroll) }, effects.ConvertAll(e => e.GetType()));
            var up = (ObjectEffectFloat)effects[0];
            var sideways = (ObjectEffectFloat)effects[1];
            Assert.Equal((0f, 0.8f, 1f), (up.Direction, up.Distance, up.Speed));
            Assert.Equal((90f, 0.5f, 3f), (sideways.Direction, sideways.Distance, sideways.Speed));
            Assert.Equal(20f, ((ObjectEffectRotate)effects[2]).Speed);
            Assert.Equal(20f, ((ObjectEffectRotatePivot)effects[3]).Speed);
            Assert.True(((ObjectEffectRotate)effects[2]).Clockwise);
            Assert.False(((ObjectEffectRotatePivot)effects[3]).Clockwise);
            Assert.Equal(0.3f, ((ObjectEffectShake)effects[4]).Intensity);
            var scroll = (ObjectEffectTileScroll)effects[5];
            Assert.Equal((180f, 2f), (scroll.Direction, scroll.Speed));
        }
    }
}
