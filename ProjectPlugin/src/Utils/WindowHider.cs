/*
 * Calls Win32.MakeTransparent when constructed and Win32.MakeVisible on Dispose, so wrapping work
 * in a using block hides the window only for that block.
 */
using System;

namespace ProjectPlugin.Utils
{
    public class WindowHider : IDisposable
    {
        private IntPtr _hWnd;
        public WindowHider(IntPtr hWnd)
        {
            _hWnd = hWnd;
            Win32.MakeTransparent(_hWnd);
        }

        public void Dispose()
        {
            Win32.MakeVisible(_hWnd);
        }
    }
}
