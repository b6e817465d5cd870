using UnityEngine;

namespace LanreVel.Util
{
    /// <summary>
    /// Provide useful methods to handle Touch, Mouse, and Keyboard inputs through the Old Input Manager.
    /// </summary>
    public static class UnifyInputUtil
    {
        /// <summary>
        /// Fixed at false so that callers always take the legacy Input Manager path used by every
        /// method here.
        /// </summary>
        public static bool IsInputSystemEnabled
        {
            get
            {
                return false;
            }
        }

        public static bool IsLegacyInputEnabled
        {
            get
            {
                return true;
            }
        }

        //
        // https://docs.unity3d.com/Manual/ConventionalGameInput.html
        // https://docs.unity3d.com/Manual/SupportingMultipleControlSchemes.html
        //

        #region Keyboard methods

        /// <summary>
        /// Gets whether the key is down (once, hence only happens for a single frame).
        /// </summary>
        /// <param name="keyCode">The Key code to check</param>
        /// <returns>True when the key just got pressed</returns>
        public static bool GetKeyDown(KeyCode keyCode)
        {
            // True only in the frame the key went down, so poll it from Update; a check in
            // FixedUpdate can miss it.
            return Input.GetKeyDown(keyCode);
        }

        #endregion

        /// <summary>
        /// Get the current cursor position in screen space pixels.
        /// </summary>
        /// <returns></returns>
        public static Vector3 GetCursorPosition()
        {
            // Origin is the bottom-left of the screen and z is always 0.
            return Input.mousePosition;
        }

        /// <summary>
        /// Detect whether tap or mouse is pressed.
        /// </summary>
        /// <returns></returns>
        public static bool IsTouchOrMousePressed()
        {
            // Button 0 is the primary button, and with Unity's default touch-to-mouse simulation
            // the first touch also drives it, so this covers both mouse and tap.
            return Input.GetMouseButton(0);
        }

        /// <summary>
        /// Detect whether a tap or a mouse click happened in the current frame (useful for old Input Manager in Update()).
        /// </summary>
        /// <returns></returns>
        public static bool WasTouchOrMousePressed()
        {
            return Input.GetMouseButtonDown(0);
        }

        /// <summary>
        /// Detect whether a touch or a mouse click ended in the current frame (useful for old Input Manager in Update()).
        /// </summary>
        /// <returns></returns>
        public static bool WasTouchOrMouseReleased()
        {
            return Input.GetMouseButtonUp(0);
        }

        #region Touch methods

        public static int TouchCount
        {
            // Zero when no touch is active or the device has no touch screen.
            get { return Input.touchCount; }
        }

        /// <summary>
        /// Returns the cursor position in Screen coordinates.
        /// </summary>
        /// <param name="touchIndex">The index of the Touch.</param>
        /// <param name="touchPosition">Mouse cursor position in Screen space.</param>
        /// <returns>Always true.</returns>
        public static bool TryGetTouchPosition(int touchIndex, out Vector3 touchPosition)
        {
            /// NOTE: Here I am returning a mouse position.
            touchPosition = Input.mousePosition;

            return true;
        }

        #endregion
    }
}
