using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace PwdiProjectPresentation.Utils
{
    /// <summary>
    /// File-system symbolic links over the Windows API
    /// </summary>
    public static class SymbolicLink
    {
        /// <summary>
        /// The final path that <paramref name="path"/> resolves to (the path itself for a plain
        /// file); null when it does not exist or cannot be resolved.
        /// </summary>
        public static string GetTarget(string path)
        {
            using (var handle = CreateFile(path, 0, FileShareAll, IntPtr.Zero, OpenExisting, FileFlagBackupSemantics, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    return null;
                var sb = new StringBuilder(1024);
                var length = GetFinalPathNameByHandle(handle, sb, sb.Capacity, 0);
                if (length == 0 || length >= sb.Capacity)
                    return null;
                var target = sb.ToString();
                if (target.StartsWith(@"\\?\UNC\"))
                    return @"\" + target.Substring(7);
                return target.StartsWith(@"\\?\") ? target.Substring(4) : target;
            }
        }

        /// <summary>
        /// Creates the file link <paramref name="linkPath"/> pointing at <paramref name="targetPath"/>.
        /// </summary>
        public static bool CreateFileLink(string linkPath, string targetPath)
        {
            return CreateSymbolicLink(linkPath, targetPath, SymbolicLinkFlagFile);
        }

        private const uint FileShareAll = 7;
        private const uint OpenExisting = 3;
        private const uint FileFlagBackupSemantics = 0x02000000;
        private const uint SymbolicLinkFlagFile = 0;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
            IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetFinalPathNameByHandle(SafeFileHandle file, StringBuilder filePath, int filePathSize, uint flags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CreateSymbolicLink(string symlinkFileName, string targetFileName, uint flags);
    }
}
