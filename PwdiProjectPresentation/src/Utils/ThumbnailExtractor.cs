using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace PwdiProjectPresentation.Utils
{
    /// <summary>
    /// Thumbnails of files as the Windows shell draws them
    /// </summary>
    public static class ThumbnailExtractor
    {
        /// <summary>
        /// The shell image of the file at <paramref name="path"/>, at most width x height; null when
        /// the shell has none (with <see cref="ThumbnailOptions.ThumbnailOnly"/>, no icon stands in).
        /// </summary>
        public static BitmapSource GetThumbnail(string path, int width, int height, ThumbnailOptions options)
        {
            IShellItemImageFactory factory;
            var iid = typeof(IShellItemImageFactory).GUID;
            if (SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out factory) != 0 || factory == null)
                return null;
            try
            {
                IntPtr hBitmap;
                if (factory.GetImage(new NativeSize { Width = width, Height = height }, options, out hBitmap) != 0)
                    return null;
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(factory);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }

        [ComImport]
        [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage(NativeSize size, ThumbnailOptions flags, out IntPtr phbm);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        private static extern int SHCreateItemFromParsingName(string path, IntPtr pbc, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory shellItem);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
