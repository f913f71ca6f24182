/*
 * Declares P/Invoke signatures for user32 functions that send or post window messages, register a
 * named message, bring a window to the foreground and destroy an icon handle. Only SendMessage
 * sets SetLastError, so Marshal.GetLastWin32Error reports on that call alone.
 */
using System;
using System.Runtime.InteropServices;

public sealed class NativeMethods {
    [DllImport("user32.dll", CharSet=CharSet.Auto, EntryPoint="SendMessage", SetLastError=true)]
    public static extern IntPtr SendMessage(IntPtr windowHandle, uint message, IntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll", EntryPoint="SetForegroundWindow")]
    public static extern bool SetForegroundWindow(IntPtr windowHandle);
    [DllImport("user32", EntryPoint="PostMessage")]
    public static extern bool PostMessage(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam);
    [DllImport("user32", EntryPoint="RegisterWindowMessage")]
    public static extern int RegisterWindowMessage(string messageName);
    [DllImport("User32.dll", EntryPoint="DestroyIcon")]
    public static extern int DestroyIcon(IntPtr iconHandle);
}
