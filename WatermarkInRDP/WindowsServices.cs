/*
 * Makes a window click-through by reading its extended window style and writing it back with the
 * transparent bit added, so the bits already set are kept.
 */
using System;
using System.Runtime.InteropServices;

namespace WatermarkInRDP
{
    public static class WindowsServices
    {
        #region Properties

        /// <summary>
        /// With a layered window, which WinForms makes when Opacity or TransparencyKey is set, this
        /// bit lets mouse input fall through.
        /// </summary>
        private const int WS_EX_TRANSPARENT = 0x00000020;
        /// <summary>
        /// Index that selects the extended style rather than the basic one.
        /// </summary>
        private const int GWL_EXSTYLE = -20;

        #endregion

        #region Native

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        #endregion

        #region Methods

        /// <summary>
        /// Makes the window click-through: mouse input passes to the windows below it.
        /// </summary>
        public static void SetWindowExTransparent(IntPtr hwnd)
        {
            // Read before writing so the layered and topmost bits stay in place.
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);
        }

        #endregion
    }
}
