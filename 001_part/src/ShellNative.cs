using System;
using System.Runtime.InteropServices;

/// <summary>
/// The shell call IconLoader uses to get a file's icon.
/// </summary>
public static class ShellNative
{
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref FileInfoBuffer psfi, uint cbFileInfo, uint uFlags);

    /// <summary>
    /// SHFILEINFO: the field order and sizes must match the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct FileInfoBuffer
    {
        public IntPtr Handle;
        public int IconIndex;
        public uint Attributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string TypeName;
    }
}
