using UnityEngine;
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
                EngineHost.RunFrame();
            }
            catch { Dispose(); throw; }
        }

        static Camera Cam(CameraManagement.Cameras c) => CameraManagement.GetCamera(c);

        /// <summary>maps-tools-41: the main scene holds the tools' managers; the rotation panel turns both cameras the other way and stores the angle in the map; reset turns back north.</summary>
        [Fact]
        public void RotationPanelTurnsBothCamerasAndStoresTheAngle()
        {
            Assert.NotNull(WidgetManager.instance);
            Assert.NotNull(OverlayManager.instance);
            Assert.NotNull(GridManagement.instance);
            Assert.NotNull(MapMovement.instance);
            Assert.NotNull(RotateMap.instance);

            var panel = new GameObject("MapRotationPanel").AddComponent<MapRotationPanel>();
            panel.r = RotateMap.instance;
            int rotated = 0;
            VoidEvent count = () => rotated++;
            RotateMap.OnMapRotated += count;
            try
            {
                panel.SetMapRotation(90f);
                Assert.Equal(270f, Cam(CameraManagement.Cameras.Main).transform.eulerAngles.z, 3);
                Assert.Equal(270f, Cam(CameraManagement.Cameras.Player).transform.eulerAngles.z, 3);
                Assert.Equal(90f, MapManagerUpgrade.CurrentMap.MapRotation);

                panel.ResetMapRotation();
                Assert.Equal(0f, Cam(CameraManagement.Cameras.Main).transform.eulerAngles.z, 3);
                Assert.Equal(0f, MapManagerUpgrade.CurrentMap.MapRotation);
                Assert.Equal(2, rotated);
            }
            finally { RotateMap.OnMapRotated -= count; }
        }
    }
}
