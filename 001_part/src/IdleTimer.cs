/*
 * Reports the milliseconds since the last user input by using GetLastInputInfo.
 */
using System;
using System.Runtime.InteropServices;

public sealed class IdleTimer
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct LastInputInfo
    {
        public uint StructSize;

        public uint LastInputTime;
    }

    public IdleTimer()
    {
    }

    [DllImport("User32.dll")]
    private static extern bool GetLastInputInfo(ref LastInputInfo info);

    public static uint GetIdleTime()
    {
        var info = new LastInputInfo();

        // GetLastInputInfo requires this size field to be set before the call.
        info.StructSize = (uint)Marshal.SizeOf(typeof(LastInputInfo));

        GetLastInputInfo(ref info);

        // The unsigned subtraction stays correct across tick-count wraparound; for example, 5000 −
        // 3500 = 1500.
        return ((uint)Environment.TickCount - info.LastInputTime);
    }
}
