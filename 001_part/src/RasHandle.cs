using System;
using System.Runtime.InteropServices;

/// <summary>
/// Holds a RAS connection handle (HRASCONN). The connection is ended with "RasHangUp()", which marks
/// the handle invalid; the handle itself has nothing to close.
/// </summary>
public sealed class RasHandle : SafeHandle
{
    public RasHandle() : base(IntPtr.Zero, true)
    {
    }

    public override bool IsInvalid
    {
        get { return handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle()
    {
        handle = IntPtr.Zero;
        return true;
    }
}
