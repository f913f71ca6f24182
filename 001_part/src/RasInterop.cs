/*
 * Mirrors native RAS types so they can be marshaled into rasapi32.dll calls, and GetDescription
 * turns a dial state into log text. Enum values and struct fields cross the boundary as raw
 * numbers and raw memory. So each value must equal its native number and each struct must keep
 * native field order and buffer sizes: renaming is harmless, but renumbering or reordering breaks
 * the calls.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Structures, values and the dial callback of the Remote Access Service API (rasapi32.dll).
/// </summary>
public static class RasInterop
{
    /// <summary>
    /// The "RasDialFunc2" callback that "RasDial()" calls with the progress of a dial.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool DialEventCallback(IntPtr callbackId, int subEntry, IntPtr connection, int message, ConnectionState connectionState, int errorCode, int extendedErrorCode);

    /// <summary>
    /// The states of a connection (RASCONNSTATE).
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Values are compared with the numbers the native dial reports, so each must equal its
        /// RASCONNSTATE counterpart.
        /// </summary>
        OpenPort = 0,
        PortOpened = 1,
        ConnectDevice = 2,
        DeviceConnected = 3,
        AllDevicesConnected = 4,
        Authenticate = 5,
        AuthNotify = 6,
        AuthRetry = 7,
        AuthCallback = 8,
        AuthChangePassword = 9,
        AuthProject = 10,
        AuthLinkSpeed = 11,
        AuthAck = 12,
        ReAuthenticate = 13,
        Authenticated = 14,
        PrepareForCallback = 15,
        WaitForModemReset = 16,
        WaitForCallback = 17,
        Projected = 18,
        StartAuthentication = 19,
        CallbackComplete = 20,
        LogonNetwork = 21,
        SubEntryConnected = 22,
        SubEntryDisconnected = 23,
        ApplySettings = 24,
        /// <summary>
        /// Paused states carry the 0x1000 bit, e.g. 0x1001 &amp; 0x1000 is nonzero; they pair with
        /// the PausedStates option below.
        /// </summary>
        Interactive = 0x1000,
        RetryAuthentication = 0x1001,
        CallbackSetByCaller = 0x1002,
        PasswordExpired = 0x1003,
        InvokeEapUI = 0x1004,
        /// <summary>
        /// Final states carry the 0x2000 bit: both 0x2000 and 0x2001 pass a test of state &amp;
        /// 0x2000, which marks a dial as ended.
        /// </summary>
        Connected = 0x2000,
        Disconnected = 0x2001
    }

    /// <summary>
    /// The projection asked of "RasGetProjectionInfo()" (RASPROJECTION).
    /// </summary>
    public enum ProjectionInfoType
    {
        /// <summary>
        /// These are the native numbers, not a 0-based sequence, so the enum must not be
        /// renumbered.
        /// </summary>
        Amb = 0x10000,
        PppNbf = 0x803F,
        PppIpx = 0x802B,
        PppIp = 0x8021,
        PppCcp = 0x80FD,
        PppLcp = 0xC021,
        PppIpv6 = 0x8057
    }

    /// <summary>
    /// The events "RasConnectionNotification()" signals (RASCN_*).
    /// </summary>
    [Flags]
    public enum NotificationKind
    {
        /// <summary>
        /// Flags: one registration may watch several events, e.g. Connection | Disconnection is
        /// 0x3.
        /// </summary>
        Connection = 0x1,
        Disconnection = 0x2,
        BandwidthAdded = 0x4,
        BandwidthRemoved = 0x8
    }

    /// <summary>
    /// The kind of notifier passed to "RasDial()" (dwNotifierType).
    /// </summary>
    public enum DialFlags
    {
        RasDialFunc = 0,
        RasDialFunc1 = 1,
        /// <summary>
        /// The notifier type must be RasDialFunc2 when DialEventCallback is passed, since only that
        /// type matches its seven parameters; the delegate must also stay referenced while a dial
        /// can call it, or the collector may free it.
        /// </summary>
        RasDialFunc2 = 2
    }

    /// <summary>
    /// The options of RASDIALEXTENSIONS (RDEOPT_*).
    /// </summary>
    [Flags]
    public enum ExtensionOptions
    {
        /// <summary>
        /// Flags are OR-ed together, e.g. DisableConnectedUI | DisableReconnectUI gives 0xC0.
        /// </summary>
        None = 0x0,
        UsePrefixSuffix = 0x1,
        PausedStates = 0x2,
        IgnoreModemSpeaker = 0x4,
        SetModemSpeaker = 0x8,
        IgnoreSoftwareCompression = 0x10,
        SetSoftwareCompression = 0x20,
        DisableConnectedUI = 0x40,
        DisableReconnectUI = 0x80,
        DisableReconnect = 0x100,
        NoUser = 0x200,
        PauseOnScript = 0x400,
        Router = 0x800,
        CustomDial = 0x1000,
        UseCustomScripting = 0x2000
    }

    /// <summary>
    /// RASEAPINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EapInfo
    {
        /// <summary>
        /// Size counts the bytes at Data, not the size of this struct.
        /// </summary>
        public int Size;
        public IntPtr Data;
    }

    /// <summary>
    /// RASDEVSPECIFICINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceSpecificInfo
    {
        /// <summary>
        /// As in EapInfo, Size is the byte count of the buffer at Data.
        /// </summary>
        public int Size;
        public IntPtr Data;
    }

    /// <summary>
    /// RASDIALEXTENSIONS (Windows 7 and later layout).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DialExtensions
    {
        /// <summary>
        /// Must be set to Marshal.SizeOf of this struct before the call; with three pointers in the
        /// layout the value differs between 32-bit and 64-bit processes.
        /// </summary>
        public int Size;
        public ExtensionOptions Options;
        public IntPtr ParentHandle;
        public IntPtr Reserved;
        public IntPtr Reserved1;
        public EapInfo EapInfo;
        /// <summary>
        /// A C# bool marshals by default as a 4-byte Win32 BOOL, which matches the native field.
        /// </summary>
        public bool SkipPppAuthentication;
        public DeviceSpecificInfo DeviceSpecificInfo;
    }

    /// <summary>
    /// RASDIALPARAMSW (Windows 7 and later layout).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DialParams
    {
        /// <summary>
        /// Also set to Marshal.SizeOf(typeof(DialParams)); with CharSet.Unicode each string buffer
        /// is SizeConst UTF-16 characters.
        /// </summary>
        public int Size;
        /// <summary>
        /// SizeConst counts the terminating null, so an entry name holds at most 256 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
        public string EntryName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
        public string PhoneNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
        public string CallbackNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
        public string UserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
        public string Password;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Domain;
        public int SubEntry;
        /// <summary>
        /// Handed back as the first argument of DialEventCallback, so the callback can tell which
        /// dial it reports on.
        /// </summary>
        public IntPtr CallbackId;
        public int InterfaceIndex;
    }

    /// <summary>
    /// RASPPPIPW, the IP projection: "Alias" is the client's address, "Key" the server's.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DeviceInfo
    {
        public int Size;
        /// <summary>
        /// Nonzero when the IP projection failed; the addresses are then not meaningful.
        /// </summary>
        public int Error;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Alias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Key;
        public int Options;
        public int ServerOptions;
    }

    /// <summary>
    /// Gives a readable description of a connection state for the log.
    /// </summary>
    /// <param name="state">The state reported by the dial callback.</param>
    /// <returns>The description.</returns>
    public static string GetDescription(ConnectionState state)
    {
        // States without a case here, such as WaitForCallback or the paused ones, fall to the
        // default and log their enum name.
        switch (state)
        {
            case ConnectionState.OpenPort: return "Opening the port";
            case ConnectionState.PortOpened: return "Port opened";
            case ConnectionState.ConnectDevice: return "Connecting the device";
            case ConnectionState.DeviceConnected: return "Device connected";
            case ConnectionState.AllDevicesConnected: return "All devices connected";
            case ConnectionState.Authenticate: return "Authenticating";
            case ConnectionState.AuthNotify: return "Authentication event";
            case ConnectionState.AuthRetry: return "Retrying authentication";
            case ConnectionState.AuthCallback: return "Callback requested";
            case ConnectionState.AuthChangePassword: return "Changing password";
            case ConnectionState.AuthProject: return "Starting projection";
            case ConnectionState.AuthLinkSpeed: return "Calculating link speed";
            case ConnectionState.AuthAck: return "Authentication acknowledged";
            case ConnectionState.ReAuthenticate: return "Authenticating again after callback";
            case ConnectionState.Authenticated: return "Authenticated";
            case ConnectionState.Projected: return "Projection complete";
            case ConnectionState.StartAuthentication: return "Starting user authentication";
            case ConnectionState.LogonNetwork: return "Logging on to the network";
            case ConnectionState.ApplySettings: return "Applying settings";
            case ConnectionState.Connected: return "Connected";
            case ConnectionState.Disconnected: return "Disconnected";
            // A number with no enum member prints as the number itself, e.g. 25 gives "25".
            default: return state.ToString();
        }
    }
}
