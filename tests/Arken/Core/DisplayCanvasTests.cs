/*
 * Tests that switching on display 1 builds a separate canvas set for it, registered under that
 * number and named after the label given. Activating it again under a new name keeps the same set
 * and only renames it. The popup canvas and the raycaster then follow whichever display the mouse
 * is over, one frame after the mouse moves.
 */
using UnityEngine;
using Xunit;

namespace Tests.Arken.Core
{
    public class DisplayCanvasTests : ToolkitFolder
    {
        /// <summary>A display switched on gets its own canvas set, registered under its number and named; popups follow the screen under the mouse.</summary>
        [Fact]
        public void EachDisplayGetsItsCanvasesAndPopupsFollowTheMouse()
        {
            // The display is connected before the scene starts, so the canvas manager can find
            // display 1 when it is activated.
            Display.Connect(1280, 720);
            StartMainScene();
            DisplayManager.ActivateDisplay(1, "Table");
            var extended = CanvasManager.ExtendedCanvasForDisplay(1);
            Assert.Equal("Table", extended.displayName.Text);
            Assert.Equal(1, CanvasManager.PopupCanvasForDisplay(1).GetComponent<Canvas>().targetDisplay);
            Assert.Same(extended.popunderCanvas.transform, CanvasManager.PopunderCanvasForDisplay(1));
            // A second activation of the same number must reuse the existing extended canvas
            // rather than build another, and only update the shown name.
            DisplayManager.ActivateDisplay(1, "Board");
            Assert.Same(extended, CanvasManager.ExtendedCanvasForDisplay(1));
            Assert.Equal("Board", extended.displayName.Text);

            // x = 2000 lies past 1280, the width passed to Connect, so after a frame the test
            // expects display 1's popup canvas to be current.
            Input.SetMousePosition(new Vector3(2000, 100, 0));
            EngineHost.RunFrame();
            Assert.Same(extended.popupCanvas.transform, CanvasManager.PopupCanvas);
            Input.SetMousePosition(new Vector3(100, 100, 0));
            EngineHost.RunFrame();
            Assert.Same(CanvasManager.PopupCanvasForDisplay(0), CanvasManager.PopupCanvas);
            // Back on display 0, the raycaster in use is the one on the object tagged
            // MainMenuCanvas.
            Assert.Same(GameObject.FindWithTag("MainMenuCanvas").GetComponent<UnityEngine.UI.GraphicRaycaster>(), CanvasManager.CanvasRaycaster);
        }
    }
}
