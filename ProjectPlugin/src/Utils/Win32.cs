/*
 * Hides a top-level window by making it a layered window with zero alpha. Shows it again by
 * restoring full alpha and then clearing the layered style. The handle must be a top-level window.
 */
using System;
using System.Runtime.InteropServices;

namespace ProjectPlugin.Utils
{
    /// <summary>
    /// user32 calls that hide a top-level window by making it a fully transparent layered window,
    /// and show it again.
    /// </summary>
    public static class Win32
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_LAYERED = 0x80000;
        private const uint LWA_ALPHA = 0x2;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetLayeredWindowAttributes(IntPtr hWnd, uint crKey, byte bAlpha, uint dwFlags);

        public static void MakeTransparent(IntPtr hWnd)
        {
            // The current extended style is ORed in so that its other bits are kept.
            // SetLayeredWindowAttributes only takes effect once WS_EX_LAYERED is set, so the style
            // is changed first.
            SetWindowLong(hWnd, GWL_EXSTYLE, GetWindowLong(hWnd, GWL_EXSTYLE) | WS_EX_LAYERED);
            SetLayeredWindowAttributes(hWnd, 0, 0, LWA_ALPHA);
        }

        public static void MakeVisible(IntPtr hWnd)
        {
            // Alpha 255 is fully opaque. It is set while the window is still layered, and then
            // only the layered bit is masked off.
            SetLayeredWindowAttributes(hWnd, 0, 255, LWA_ALPHA);
            SetWindowLong(hWnd, GWL_EXSTYLE, GetWindowLong(hWnd, GWL_EXSTYLE) & ~WS_EX_LAYERED);
        }
    }
}
