/*
 * Fills an info buffer through ShellNative.SHGetFileInfo, then turns its handle into an Icon copy
 * and destroys the native handle.
 */
using System.Runtime.InteropServices;
using System.Drawing;

public sealed class IconLoader
{
    public IconLoader()
    {
    }

    public static Icon ExtractIconFromFile(string path)
    {
        bool smallIcon = false;

        ShellNative.FileInfoBuffer info = new ShellNative.FileInfoBuffer();

        uint flags = 0x110;
        if (smallIcon)
        {
            flags += 0x8000;
        }
        // With smallIcon false the branch is skipped, and flags ends as 0x111.
        flags++;

        ShellNative.SHGetFileInfo(path, 0x80, ref info, (uint)Marshal.SizeOf(info), flags);

        // Cloning before DestroyIcon keeps the returned Icon independent of the handle that is
        // released next.
        Icon icon = (Icon)Icon.FromHandle(info.Handle).Clone();

        NativeMethods.DestroyIcon(info.Handle);

        return icon;
    }
}
