using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>
    /// A window opened from its Arkenbar link in the running main scene, worked through its frame,
    /// its taskbar button and the Arkenbar button's menu.
    /// </summary>
    public class WindowFrameTests : ToolkitFolder
    {
        const string Name = "Enabled Packs";
        readonly ArkenBarButton barButton;

        public WindowFrameTests()
        {
            try
            {
                StartMainScene();
                // What a window link dropped on the bar pins.
                DrasavoBar.instance.AddButton("WINDOW|" + Name, 0);
                barButton = DrasavoBar.instance.holder.GetComponentInChildren<ArkenBarButton>();
            }
            catch { Dispose(); throw; }
        }

        internal static PointerEventData Pointer(Vector2 position, PointerEventData.InputButton button = PointerEventData.InputButton.Left, int clicks = 1)
        {
            return new PointerEventData(EventSystem.current) { button = button, position = position, clickCount = clicks };
        }

        internal static void Click(GameObject g, PointerEventData.InputButton button = PointerEventData.InputButton.Left, int clicks = 1)
        {
            ExecuteEvents.Execute(g, Pointer(g.transform.position, button, clicks), ExecuteEvents.pointerClickHandler);
        }

        internal static GameObject Child(GameObject root, string name)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t.gameObject;
            return null;
        }

        /// <summary>Presses on the object, moves the mouse by the offset over a few frames dragging it, and lets go.</summary>
        static void Drag(GameObject g, Vector2 from, Vector2 by)
        {
            Input.SetMousePosition(from);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(g, Pointer(from), ExecuteEvents.pointerDownHandler);
            for (int i = 1; i <= 4; i++)
            {
                Input.SetMousePosition(from + by * (i / 4f));
                EngineHost.RunFrame();
                ExecuteEvents.Execute(g, Pointer(from + by * (i / 4f)), ExecuteEvents.dragHandler);
            }
            ExecuteEvents.Execute(g, Pointer(from + by), ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(g, Pointer(from + by), ExecuteEvents.endDragHandler);
            EngineHost.RunFrame();
        }

        GameObject OpenFromBar()
        {
            Click(barButton.gameObject);
            EngineHost.RunFrames(3);
            return WindowManager.WindowObjectForName(Name, Name.ToLower());
        }

        /// <summary>core-9/6: a left click on the Arkenbar's window link opens the window and plays the button's fade.</summary>
        [Fact]
        public void ArkenbarLinkOpensItsWindowWithTheFade()
        {
            Assert.False(WindowManager.WindowOpened(Name, Name.ToLower()));
            UISettings.selectionFadeEffect = true;
            Assert.NotNull(OpenFromBar());
            SidePanelButtonFade fade = barButton.fadebutton;
            Assert.True(fade.gameObject.activeSelf);
            Assert.InRange(fade.transform.localPosition.x, 1f, 149f);
            Assert.Same(barButton.GetComponent<DrasavoUIRawImage>().texture, fade.GetComponent<DrasavoUIRawImage>().texture);
        }

        /// <summary>core-7: the header drags the window and the position is kept in config; the corner handle resizes it and the size is kept.</summary>
        [Fact]
        public void HeaderMovesAndCornerResizesTheWindow()
        {
            GameObject window = OpenFromBar();
            var ui = window.GetComponent<ArkenWindowUI>();
            Vector3 before = window.transform.localPosition;
            GameObject header = Child(window, "Header");
            Drag(header, header.transform.position, new Vector2(60, -40));
            Assert.Equal(before + new Vector3(60, -40, 0), window.transform.localPosition);
            Assert.Equal(before.x + 60, ConfigFileManager.GetVariable(Name + "WindowPosX", 0f), 3);
            Assert.Equal(before.y - 40, ConfigFileManager.GetVariable(Name + "WindowPosY", 0f), 3);

            ExecuteEvents.Execute(ui.resizer.gameObject, Pointer(ui.resizer.position), ExecuteEvents.pointerEnterHandler);
            Assert.Equal(CursorManager.CursorHovering.ResizeableTopLeft, CursorManager.CurrentCursor);
            Vector2 corner = window.transform.position + new Vector3(100, -100);
            ui.resizer.position = corner;
            Drag(ui.resizer.gameObject, corner, new Vector2(400, -350));
            var size = window.GetComponent<RectTransform>().sizeDelta;
            Assert.Equal(new Vector2(500, 450), size);
            Assert.Equal(500f, ConfigFileManager.GetVariable(Name + "WindowSizeX", 0f));
            Assert.Equal(450f, ConfigFileManager.GetVariable(Name + "WindowSizeY", 0f));
            Assert.Equal(Vector2.zero, ui.resizer.anchoredPosition);
        }

        /// <summary>core-7/8: a double click on the header and the fullscreen button toggle fullscreen; minimise hides it, its taskbar button brings it back, then minimises the front window; the taskbar's close button closes it.</summary>
        [Fact]
        public void FullscreenMinimiseAndTaskbar()
        {
            GameObject window = OpenFromBar();
            ArkenWindow state = WindowManager.WindowForName(Name, Name.ToLower());
            Click(Child(window, "Header"), clicks: 2);
            Assert.True(state.IsFullScreen);
            Assert.Equal("Set windowed", Child(window, "Fullscreen").GetComponent<TooltipTextObject>().highlightText);
            Click(Child(window, "Fullscreen"));
            Assert.False(state.IsFullScreen);

            Click(Child(window, "Minimise"));
            Assert.False(window.activeSelf);
            Assert.True(state.IsMinimised);
            var taskbarButton = Object.FindObjectOfType<TaskbarWindowButton>();
            Assert.Equal(Name, taskbarButton.GetComponent<DrasavoTextImageButton>().Text);
            Assert.False(taskbarButton.GetComponent<DrasavoTextImageButton>().toggledOn);
            Click(taskbarButton.gameObject);
            Assert.True(window.activeSelf);
            Assert.False(state.IsMinimised);
            Click(taskbarButton.gameObject);
            Assert.False(window.activeSelf);

            string closed = null;
            StringStringEvent onClosed = (n, t) => closed = n;
            WindowManager.OnWindowClosed += onClosed;
            try
            {
                Click(taskbarButton.closeBtn);
                EngineHost.RunFrame();
            }
            finally { WindowManager.OnWindowClosed -= onClosed; }
            Assert.Equal(Name, closed);
            Assert.False(WindowManager.WindowOpened(Name, Name.ToLower()));
            Assert.True(taskbarButton == null);
        }

        /// <summary>core-7: dragging the link button drags a "WINDOW|" link (Escape drops it); the taskbar's minimise-all button hides every window; the close button closes it and it reopens where it was.</summary>
        [Fact]
        public void LinkMinimiseAllAndCloseButtons()
        {
            GameObject window = OpenFromBar();
            GameObject link = Child(window, "Link");
            ContentItem started = null;
            ContentItemEvent onStarted = c => started = c;
            DraggedContent.OnContentDragStarted += onStarted;
            try { ExecuteEvents.Execute(link, Pointer(link.transform.position), ExecuteEvents.dragHandler); }
            finally { DraggedContent.OnContentDragStarted -= onStarted; }
            var dragged = Object.FindObjectOfType<DraggedContent>();
            Assert.NotNull(dragged);
            Assert.Equal("WINDOW|" + Name, started.FilePath);
            // Escape drops it; the drag ends with the next release of the left button.
            Input.SetKey(KeyCode.Escape, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Escape, false);
            EngineHost.RunFrame();
            Assert.True(dragged == null);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
            Assert.False(DraggedContent.dragging);

            Click(GameObject.Find("MinimiseAllWindows"));
            Assert.False(window.activeSelf);
            Assert.True(WindowManager.WindowForName(Name, Name.ToLower()).IsMinimised);
            Click(Object.FindObjectOfType<TaskbarWindowButton>().gameObject);
            Assert.True(window.activeSelf);

            Drag(Child(window, "Header"), Child(window, "Header").transform.position, new Vector2(30, -20));
            Vector3 kept = window.transform.localPosition;
            Click(Child(window, "Close"));
            EngineHost.RunFrame();
            Assert.False(WindowManager.WindowOpened(Name, Name.ToLower()));
            Assert.Equal(kept, OpenFromBar().transform.localPosition);
        }

        /// <summary>core-9/13: a right click on the Arkenbar button opens its menu (rows and a divider); "Remove from Arkenbar" removes the button and saves the bar.</summary>
        [Fact]
        public void ArkenbarMenuRemovesTheButton()
        {
            Click(barButton.gameObject, PointerEventData.InputButton.Right);
            EngineHost.RunFrame();
            var menu = Object.FindObjectOfType<RightClickMenu2>();
            Assert.Equal("Arkenbar button", menu.myHeadingText.text);
            var rows = menu.buttonList.GetComponentsInChildren<RightClickButton2>();
            Assert.Equal(3, rows.Length);
            Assert.Equal(4, menu.buttonList.childCount);
            Click(rows[2].gameObject);
            EngineHost.RunFrames(2);
            Assert.True(menu == null);
            Assert.Empty(DrasavoBar.instance.holder.GetComponentsInChildren<ArkenBarButton>());
            Assert.DoesNotContain("Enabled Packs", System.IO.File.ReadAllText(FilePathLocation.miscPath + "DrasavoBar.rwbar"));
        }

        /// <summary>core-14: hovering the Arkenbar button shows its tooltip on the popup canvas; leaving removes it.</summary>
        [Fact]
        public void TooltipShowsOnHoverAndGoesOnExit()
        {
            GameObject button = barButton.gameObject;
            Input.SetMousePosition(button.transform.position);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(button, Pointer(button.transform.position), ExecuteEvents.pointerEnterHandler);
            // (A box the start left under the resting pointer may be open too.)
            var box = System.Array.Find(Object.FindObjectsOfType<TooltipText>(), t => t.myText.text == "UI Window: " + Name);
            Assert.NotNull(box);
            Assert.Same(CanvasManager.PopupCanvas, box.transform.parent);

            Input.SetMousePosition(new Vector2(-500, -500));
            ExecuteEvents.Execute(button, Pointer(new Vector2(-500, -500)), ExecuteEvents.pointerExitHandler);
            EngineHost.RunFrame();
            Assert.True(box == null);
        }
    }
}
