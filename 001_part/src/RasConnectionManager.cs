/*
 * Dials, watches and tears down one RAS connection through rasapi32 calls. BeginSession runs
 * ConnectWorker on a new thread, which runs optional scripts, probes the server, gets credentials
 * and starts RasDial with RasDial_Callback as notifier. Once the dial is Connected, the callback
 * matches the adapter, starts the one-second stats timer, reads the IP projection and sends
 * address, DNS, route, prefix and firewall changes to a service. Disconnect, or an unrequested
 * disconnection signaled on the thread pool, runs DisconnectWorker, which hangs up, undoes that
 * setup and reloads through DoInit. RasConnected, set under syncLock, marks a dial in progress;
 * clearing it stops the dial.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Timers;

/// <summary>
/// Helper class to connect using the Microsoft Remote Access Service.
/// </summary>
public sealed partial class RasConnectionManager : NetworkMonitor
{
    #region Variable Declarations

    /// <summary>
    /// ConnectWorker tests and sets it under syncLock, and RasDial_Callback reads it under the same
    /// lock; Disconnect, the error paths and DoInit clear it without the lock.
    /// </summary>
    private bool RasConnected = false;                           // Set while a dial is in progress.
    private RasHandle ConnectionHandle = null;                   // Holds the RAS connection opened.
    private RasConnectionConfig ConnectionPath;                  // Holds the RAS entry configuration.
    /// <summary>
    /// Kept in a field so the delegate handed to unmanaged RasDial stays reachable and is not
    /// collected while RAS can still call it.
    /// </summary>
    private RasInterop.DialEventCallback RasDialer;              // Holds the callback used for "RasDial()".
    /// <summary>
    /// Ticks every 1000 ms once started in the Connected handler; DisconnectWorker stops it first
    /// thing.
    /// </summary>
    private System.Timers.Timer ConnectionTimer;                 // Reports elapsed time and traffic data.
    /// <summary>
    /// Set only by Disconnect, so RasDisconnectNotification_Callback can tell a requested hang-up
    /// from a dropped link; DoInit resets it.
    /// </summary>
    private bool DisconnectRequested = false;
    /// <summary>
    /// Passed to RasDial as the phonebook file in which the entry is looked up by name.
    /// </summary>
    private string PhonebookPath = AppEnvironment.GetUserDataFilePath();
    /// <summary>
    /// Serializes the check-and-set in ConnectWorker with every RasDial_Callback invocation.
    /// </summary>
    private readonly object syncLock = new object();

    // From rasapi32.dll

    [DllImport("rasapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int RasGetProjectionInfo(RasHandle rasConnection, RasInterop.ProjectionInfoType rasProjection, IntPtr projectionInfo, ref IntPtr bufferLength);

    [DllImport("rasapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int RasGetEapUserData(IntPtr hToken, string pszPhonebook, string pszEntry, [Out] IntPtr pbEapData, ref IntPtr pdwSizeofEapData);

    /// <summary>
    /// Used to have safeWaiter signaled when the dialed connection ends.
    /// </summary>
    [DllImport("rasapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int RasConnectionNotification(RasHandle hrasconn, SafeHandle hEvent, RasInterop.NotificationKind dwFlags);

    [DllImport("rasapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int RasDial(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, RasInterop.DialFlags dwNotifierType, Delegate lpvNotifier, out RasHandle lphRasConn);

    [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int RasGetErrorString(int uErrorValue, [In, Out] string lpszErrorString, int cbErrorString);

    [DllImport("rasapi32.dll")]
    private static extern int RasHangUp(RasHandle hrasconn);

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="paramData">Holds the RAS entry configuration to initialize from.</param>
    public RasConnectionManager(RasConnectionConfig paramData)
    {
        // Setup the class variables.
        baseDirectory = paramData.EntryName;
        // settings and ConnectionPath refer to the same object, so values read through either come
        // from one configuration.
        settings = ConnectionPath = paramData;
        RasDialer = new RasInterop.DialEventCallback(RasDial_Callback);
        isPaused = SettingsStore.IsFlagSet(StringResolver.DecodeString(-814980967));
        // The timer is created here but started only when the dial reaches Connected.
        ConnectionTimer = new System.Timers.Timer(1000);
        ConnectionTimer.Elapsed += new ElapsedEventHandler(OnStatsTimerElapsed);
        DisconnectRequested = false;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="paramClientName">Holds the name of the client.</param>
    public RasConnectionManager(string paramClientName, int paramAdapterType)
    {
        DoInit(paramClientName, paramAdapterType);
        RasDialer = new RasInterop.DialEventCallback(RasDial_Callback);
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    /// <param name="paramClientName">Holds the name of the client.</param>
    private void DoInit(string paramClientName, int paramAdapterType)
    {
        baseDirectory = paramClientName;
        // Secondary selects a ConnectionAuthenticator under the tertiary store path and keeps it
        // as messageIndex; any other type selects a UserProfileStore under the secondary store
        // path and records Tertiary. Both combine the client name with the same fixed file name;
        // for UserProfileStore, true makes the constructor call Load.
        if (paramAdapterType == NetworkMonitor.Secondary)
        {
            messageIndex = paramAdapterType;
            settings = ConnectionPath = new ConnectionAuthenticator(Path.Combine(AppEnvironment.GetTertiaryStorePath(), Path.Combine(baseDirectory, StringResolver.DecodeString(-815004364))), true);
        }
        else
        {
            messageIndex = NetworkMonitor.Tertiary;
            settings = ConnectionPath = new UserProfileStore(Path.Combine(AppEnvironment.GetSecondaryStorePath(), Path.Combine(baseDirectory, StringResolver.DecodeString(-815004364))), true);
        }
        isPaused = SettingsStore.IsFlagSet(StringResolver.DecodeString(-814980967));
        // DoInit runs again after each teardown, so each call creates a new timer and drops the
        // previous one, which DisconnectWorker has already stopped.
        ConnectionTimer = new System.Timers.Timer(1000);
        ConnectionTimer.Elapsed += new ElapsedEventHandler(OnStatsTimerElapsed);
        DisconnectRequested = false;
        // Clearing the flag here is what lets the next BeginSession dial again.
        RasConnected = false;
    }

    /// <summary>
    /// Reinitializes the connection to RAS.
    /// </summary>
    private void DoInit()
    {
        // Rebuilds the configuration and timer from the stored client name and messageIndex,
        // discarding in-memory changes to the previous configuration object.
        DoInit(baseDirectory, messageIndex);
    }

    #endregion

    #region DoConnectionTimerElapsed

    /// <summary>
    /// Reports the elapsed time and the traffic data.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">Ignored.</param>
    public void OnStatsTimerElapsed(Object sender, ElapsedEventArgs e)
    {
        // Runs on a thread-pool thread every second; the elapsed-time message goes out even when
        // no adapter was matched.
        OnMessageReceived(FormatElapsed());

        // activeInterface is set only when the dial reached Connected and an adapter name matched.
        if (activeInterface != null)
        {
            try
            {
                IPv4InterfaceStatistics statistics = activeInterface.GetIPv4Statistics();
                // Statistics failures are swallowed so the timer keeps ticking.
                UpdateTraffic(statistics.BytesSent, statistics.BytesReceived);
            }
            catch (Exception)
            {
            }
        }
    }

    #endregion

    #region DoPing

    /// <summary>
    /// This will run a ping to see if the VPN server can be reached.
    /// </summary>
    /// <returns>A boolean indicating success or failure.</returns>
    public override bool TryResolveAddress()
    {
        IPAddress ipAddr;
        bool success = IPAddress.TryParse(pingAddress, out ipAddr);
        if (success)
        {
            List<String> serverIps = new List<String>();
            serverIps.Add(pingAddress);
            return ProbeHosts(serverIps);
        }
        else
        {
            List<String> serverIps = new List<String>();
            serverIps.Add(ConnectionPath.GetFirstLineParts()[0]);
            return ProbeHosts(serverIps);
        }
    }

    #endregion

    #region DoConnect

    /// <summary>
    /// Connect to RAS.
    /// </summary>
    public override void BeginSession()
    {
        // Returns immediately; the whole dial, including any credential prompt, runs on the new
        // thread.
        Thread triggerThread = new Thread(new ThreadStart(this.ConnectWorker));
        triggerThread.Start();
    }

    /// <summary>
    /// Connects to RAS.
    /// </summary>
    public void ConnectWorker()
    {
        // The test-and-set lets only one dial run at a time; a BeginSession made while
        // RasConnected is true returns without doing anything.
        lock (syncLock)
        {
            if (!RasConnected)
            {
                RasConnected = true;
            }
            else
            {
                // A dial is already in progress, don't try and connect again.
                return;
            }
        }

        SetState(NetworkMonitor.StateConnecting);

        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + string.Format(StringResolver.DecodeString(-814973059), StringTable.GetText01(), AppEnvironment.GetFileVersion()));
        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + string.Format(Localizer.Translate(StringResolver.DecodeString(-814973813), StringResolver.DecodeString(-814973790)), GetMessageName()));
        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + string.Format(Localizer.Translate(StringResolver.DecodeString(-814979418), StringResolver.DecodeString(-814979402)), AppEnvironment.GetHardwareIdentifier()));
        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + StringResolver.DecodeString(-814973747));

        string BalloonText;
        string BalloonCaption;
        // When the setting is non-empty and RunConnectScript returns false, the dial is abandoned
        // before any RAS call: state goes to disconnected, a balloon is forwarded for 5000 ms and
        // DoInit clears RasConnected.
        if (settings.GetSetting(StringResolver.DecodeString(-815003462)) != string.Empty && !RunConnectScript())
        {
            LogMessage(AppEnvironment.GetCurrentTimestamp() + Localizer.Translate(StringResolver.DecodeString(-814979389), StringResolver.DecodeString(-814979360)));
            SetState(NetworkMonitor.StateDisconnected);
            BalloonText = String.Format(Localizer.Translate(StringResolver.DecodeString(-814979557), StringResolver.DecodeString(-814979533)), GetCurrentConnectionName());
            BalloonCaption = String.Format(Localizer.Translate(StringResolver.DecodeString(-814979499), StringResolver.DecodeString(-814979479)), GetCurrentConnectionName());
            AppEnvironment.ForwardLogEntry(BalloonText, BalloonCaption, 5000);
            DoInit();
            return;
        }
        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + Localizer.Translate(StringResolver.DecodeString(-814979701), StringResolver.DecodeString(-814979671)));

        // If the server cannot be reached, nothing is dialed; the two optional actions that
        // DisconnectWorker also performs run here, then DoInit resets the flag and RunActivation
        // runs.
        if (!TryResolveAddress())
        {
            LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + Localizer.Translate(StringResolver.DecodeString(-814979611), StringResolver.DecodeString(-814979590)));
            if (SettingsStore.GetValue(StringResolver.DecodeString(-814979788)) != string.Empty)
            {
                TryResolveAddress();
            }
            if (settings.GetSetting(StringResolver.DecodeString(-815003404)) != string.Empty)
            {
                RunLaunchTool();
            }
            SetState(NetworkMonitor.StateDisconnected);
            DoInit();
            RunActivation();
            return;
        }

        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + Localizer.Translate(StringResolver.DecodeString(-814979765), StringResolver.DecodeString(-814979736)));

        // Disconnect can clear RasConnected from another thread at any time; this check and the
        // later ones stop the dial between steps.
        if (!RasConnected)
        {
            return;
        }

        // The entry is configured before dialing because RasDial finds it by EntryName in the
        // phonebook at PhonebookPath.
        ConnectionPath.ConfigureEntryFull();
        RasInterop.DialParams edpAdapterAuth = GetRasCredentials();
        // A null EntryName is how GetRasCredentials reports that the password prompt was
        // cancelled.
        if (edpAdapterAuth.EntryName == null)
        {
            LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + Localizer.Translate(StringResolver.DecodeString(-814973731), StringResolver.DecodeString(-814973719)));
            Disconnect();
            return;
        }

        if (!RasConnected)
        {
            return;
        }

        // From here on TryResolveAddress probes this resolved address whenever it parses as an IP.
        pingAddress = AppEnvironment.ResolveHostAddress(ConnectionPath.GetFirstLineParts()[0]);
        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + Localizer.Translate(StringResolver.DecodeString(-814973935), StringResolver.DecodeString(-814973912)) + StringResolver.DecodeString(-814998583) + pingAddress);

        // Set up the connection parameters
        RasInterop.DialExtensions connectionDialog = CreateDialExtensions();
        IntPtr connectionDialogPtr = IntPtr.Zero;
        RasHandle dialHandle = null;
        // Signaled by RAS when the connection ends, once RasConnectionNotification below registers
        // it.
        AutoResetEvent safeWaiter = new AutoResetEvent(false);
        RasInterop.NotificationKind initialNotify = RasInterop.NotificationKind.Disconnection;
        try
        {
            // Each structure's Size field is set to its marshaled size before it is copied to
            // unmanaged memory for RAS.
            int dialogSize = Marshal.SizeOf(typeof(RasInterop.DialExtensions));
            connectionDialog.Size = dialogSize;
            connectionDialogPtr = Marshal.AllocHGlobal(dialogSize);
            Marshal.StructureToPtr(connectionDialog, connectionDialogPtr, true);

            // Set up the connection info.
            IntPtr connectionInfoPtr = IntPtr.Zero;
            try
            {
                try
                {
                    int infoSize = Marshal.SizeOf(typeof(RasInterop.DialParams));
                    edpAdapterAuth.Size = infoSize;
                    connectionInfoPtr = Marshal.AllocHGlobal(infoSize);
                    Marshal.StructureToPtr(edpAdapterAuth, connectionInfoPtr, true);
                    if (!RasConnected)
                    {
                        return;
                    }

                    // With RasDialFunc2, RasDial returns once the dial has started and later
                    // reports each state change through RasDialer; a non-zero result means the
                    // dial could not start.
                    int successFail = RasDial(connectionDialogPtr, PhonebookPath, connectionInfoPtr, RasInterop.DialFlags.RasDialFunc2, RasDialer, out dialHandle);
                    if (successFail != 0)
                    {
                        LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + StringResolver.DecodeString(-814973868));
                        Disconnect();
                        return;
                    }

                    // Create an event handler that is signaled when RAS connection events occur.
                    successFail = RasConnectionNotification(dialHandle, safeWaiter.SafeWaitHandle, initialNotify);
                    // The thread-pool wait has no timeout (-1) and is not one-shot; the WaitState
                    // carries the event and registration so the callback can unregister it.
                    if (successFail == 0)
                    {
                        WaitState rasWatcher = new WaitState(initialNotify);
                        rasWatcher.SetWaitEvent(safeWaiter);
                        rasWatcher.SetRegistration(ThreadPool.RegisterWaitForSingleObject(safeWaiter, new WaitOrTimerCallback(RasDisconnectNotification_Callback), rasWatcher, -1, false));
                    }
                }
                catch
                {
                    // If an exception follows a valid handle, RasConnected is cleared so pending
                    // callbacks return false; the handle is still stored below.
                    if (dialHandle != null && !dialHandle.IsInvalid)
                    {
                        RasConnected = false;
                    }
                }
            }
            finally
            {
                // Both unmanaged buffers are freed on every path, including the early returns.
                if (connectionInfoPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(connectionInfoPtr);
                }
            }
        }
        finally
        {
            if (connectionDialogPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(connectionDialogPtr);
            }
        }
        // Assigned only after RasDial returns, so it stays null on every early return;
        // DisconnectWorker and ReadProjectionInfo use it.
        ConnectionHandle = dialHandle;
    }
    #endregion

    #region DoDisconnect

    /// <summary>
    /// Terminates an existing RAS connection.
    /// </summary>
    public override void Disconnect()
    {
        // A call made when state is already Disconnected or Failed does nothing.
        if (state == NetworkMonitor.StateDisconnected || state == NetworkMonitor.StateFailed)
        {
            return;
        }
        // DisconnectRequested keeps the disconnection callback from tearing down a second time;
        // clearing RasConnected aborts an unfinished ConnectWorker and makes RasDial_Callback
        // return false.
        DisconnectRequested = true;
        RasConnected = false;
        SetState(NetworkMonitor.StateFailed);
        Thread triggerThread = new Thread(new ThreadStart(this.DisconnectWorker));
        triggerThread.Start();
    }

    /// <summary>
    /// Terminates an existing RAS connection.
    /// </summary>
    public void DisconnectWorker()
    {
        // Undoes what the Connected handler set up, then resets through DoInit. It also runs
        // directly on the thread-pool thread of the disconnection callback.
        ConnectionTimer.Stop();
        int successFail;

        // Signal the connection to hang up and wait for it to do so.
        try
        {
            if (ConnectionHandle != null)
            {
                successFail = RasHangUp(ConnectionHandle);
                if (successFail == 0)
                {
                    // After a successful RasHangUp it waits 1500 ms, then marks the handle invalid
                    // so the SafeHandle will not release it again.
                    Thread.Sleep(1500);
                    ConnectionHandle.SetHandleAsInvalid();
                }
            }
        }
        catch { }

        ConnectionPath.DeleteEntry();
        RemoveFirewallRules();
        // The service command carries the adapter Id, or an empty string when no adapter was
        // matched.
        string[] cookie = new string[] { StringResolver.DecodeString(-814978116), activeInterface != null ? activeInterface.Id : string.Empty, StringResolver.DecodeString(-815004334) };
        AppEnvironment.RunServiceCommand(cookie, false);
        // The prefix command is sent whenever at least one prefix exists.
        if (GetSettings().GetPrefixes().Count > 0)
        {
            string[] astrLogLine = new string[] { StringResolver.DecodeString(-814978099), string.Join(StringResolver.DecodeString(-814978067), GetSettings().GetPrefixes().ToArray()) };
            AppEnvironment.RunServiceCommand(astrLogLine, false);
        }
        if (SettingsStore.GetValue(StringResolver.DecodeString(-814979788)) != string.Empty)
        {
            TryResolveAddress();
        }
        if (settings.GetSetting(StringResolver.DecodeString(-815003404)) != string.Empty)
        {
            RunLaunchTool();
        }
        Thread.Sleep(500);
        SetState(NetworkMonitor.StateDisconnected);
        AppEnvironment.ForwardLogEntry(String.Format(Localizer.Translate(StringResolver.DecodeString(-814979557), StringResolver.DecodeString(-814979533)), GetCurrentConnectionName()), string.Format(Localizer.Translate(StringResolver.DecodeString(-814979499), StringResolver.DecodeString(-814979479)), GetCurrentConnectionName()), 5000);
        // DoInit reloads the configuration, replaces the timer and clears DisconnectRequested and
        // RasConnected, readying the object for another BeginSession.
        DoInit();
    }

    #endregion

    #region GetRasCredentials

    /// <summary>
    /// Gets the credentials from the credential store or the user.
    /// </summary>
    /// <returns>The dial parameters; the entry name is null if the user cancelled.</returns>
    private RasInterop.DialParams GetRasCredentials()
    {
        // Stored credentials are looked up by message name, server and device name; if none are
        // found, a modal PasswordDialog asks for them, and with Remember checked they are saved
        // with a null device name.
        RasInterop.DialParams result;
        result = new RasInterop.DialParams();
        result.EntryName = ConnectionPath.EntryName;
        bool readFromRas = true;

        if (readFromRas)
        {
            string userName;
            string[] cookie = CredentialVault.FindCredentials(GetMessageName(), ConnectionPath.GetFirstLineParts()[0], ConnectionPath.GetDeviceName());
            if (cookie != null)
            {
                // The stored pair holds the user name at index 0 and the password at index 1.
                userName = cookie[0];
                result.Password = cookie[1];
            }
            else
            {
                PasswordDialog recRasCreds = new PasswordDialog();
                recRasCreds.ShowPrompt(GetCurrentConnectionName());
                recRasCreds.TopMost = true;
                recRasCreds.ShowDialog();
                if (recRasCreds.DialogResult == DialogResult.OK)
                {
                    userName = recRasCreds.UserNameBox.Text;
                    result.Password = recRasCreds.PasswordBox.Text;

                    if (recRasCreds.RememberCheckBox.Checked)
                    {
                        CredentialVault.AddEntry(GetMessageName(), ConnectionPath.GetFirstLineParts()[0], null, recRasCreds.UserNameBox.Text, recRasCreds.PasswordBox.Text);
                    }
                    recRasCreds.Dispose();
                }
                else
                {
                    recRasCreds.Dispose();
                    // Any dialog result other than OK counts as cancel and is reported by nulling
                    // EntryName, which ConnectWorker checks before dialing.
                    result.EntryName = null;
                    return result;
                }
            }
            result.UserName = userName;
            // Domain is set only when the settings hold a plain value for that key; otherwise it
            // stays null.
            if (GetSettings().ContainsPlainValue(StringResolver.DecodeString(-815003115)))
            {
                result.Domain = GetSettings().GetPlainValue(StringResolver.DecodeString(-815003115));
            }
        }
        return result;
    }

    /// <summary>
    /// Creates the dial extensions used by "RasDial()".
    /// </summary>
    /// <returns>The dial extensions without options.</returns>
    private RasInterop.DialExtensions CreateDialExtensions()
    {
        // ConnectWorker fills in only Size; no extension options are requested.
        return new RasInterop.DialExtensions() { Options = RasInterop.ExtensionOptions.None };
    }

    #endregion

    #region DoCallBack

    /// <summary>
    /// Reads the IP projection of the RAS connection.
    /// </summary>
    private void ReadProjectionInfo()
    {
        // Reads the PPP IP projection of ConnectionHandle into nameLabel and hostAddress, reports
        // nameLabel with pingAddress, and takes the adapter's first gateway as fallbackAddress.
        // Any exception is swallowed.
        int BufferLength = Marshal.SizeOf(typeof(RasInterop.DeviceInfo));
        RasInterop.DeviceInfo projectionInfo = new RasInterop.DeviceInfo();
        projectionInfo.Size = BufferLength;
        // Not a memory address: it holds the buffer size, used both for AllocHGlobal and as the
        // in/out length argument.
        IntPtr RasProjectInfoPtr = new IntPtr(BufferLength);
        IntPtr PointerType = IntPtr.Zero;

        try
        {
            PointerType = Marshal.AllocHGlobal(RasProjectInfoPtr);
            Marshal.StructureToPtr(projectionInfo, PointerType, true);
            int successFailure = RasGetProjectionInfo(ConnectionHandle, RasInterop.ProjectionInfoType.PppIp, PointerType, ref RasProjectInfoPtr);
            if (successFailure == 0)
            {
                RasInterop.DeviceInfo ipv4Projection = (RasInterop.DeviceInfo)Marshal.PtrToStructure(PointerType, typeof(RasInterop.DeviceInfo));
                nameLabel = ipv4Projection.Alias;
                hostAddress = ipv4Projection.Key;
                OnPairReported(nameLabel, pingAddress);

                if (activeInterface != null)
                {
                    IPInterfaceProperties properties = activeInterface.GetIPProperties();
                    GatewayIPAddressInformationCollection Gateways = properties.GatewayAddresses;
                    if (Gateways.Count > 0)
                    {
                        // Only the first gateway is kept; ApplyAddressSettings compares the
                        // configured gateway with it.
                        fallbackAddress = Gateways[0].Address.ToString();
                    }
                }
            }
        }
        catch { }
        finally
        {
            if (PointerType != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(PointerType);
            }
        }
    }

    /// <summary>
    /// The callback handler for RAS disconnects.
    /// </summary>
    /// <param name="state"></param>
    /// <param name="timedOut"></param>
    private void RasDisconnectNotification_Callback(object state, bool timedOut)
    {
        // Acts only on a disconnection that Disconnect did not request: it marks the state failed,
        // runs DisconnectWorker on this thread and dials again when the setting equals the
        // expected value.
        if (((WaitState)state).GetKind() == RasInterop.NotificationKind.Disconnection && !DisconnectRequested)
        {
            SetState(NetworkMonitor.StateFailed);
            DisconnectWorker();
            if (GetSettings().GetSetting(StringResolver.DecodeString(-815004346)) == StringResolver.DecodeString(-815004334))
            {
                BeginSession();
            }
        }
        ((WaitState)state).Unregister();
    }

    /// <summary>
    /// The callback handler used by "RasDial()".
    /// </summary>
    /// <returns>"true" while further notifications are wanted.</returns>
    private bool RasDial_Callback(IntPtr callbackId, int subEntry, IntPtr connection, int message, RasInterop.ConnectionState connectionState, int ErrorCode, int extendedErrorCode)
    {
        // Returning false tells RAS to stop notifying about this dial. That happens when
        // RasConnected is already false, after an error, and after Connected is handled.
        bool runVariable = true;

        lock (syncLock)
        {
            if (!RasConnected)
            {
                runVariable = false;
            }
            else
            {
                string ErrorType = null;

                if (ErrorCode != 0)
                {
                    try
                    {
                        // A 512-character buffer of NULs is passed and the text is cut at the
                        // first NUL; if the call fails, ErrorType stays null and the numeric code
                        // is logged.
                        string charBuffer = new string('\0', 512);
                        if (RasGetErrorString(ErrorCode, charBuffer, charBuffer.Length) == 0)
                        {
                            ErrorType = charBuffer.Substring(0, charBuffer.IndexOf('\0'));
                        }
                    }
                    catch { }
                }

                // 691 is the RAS authentication failure code. Stored credentials are removed so
                // the next attempt prompts again, and a different message is shown when nothing
                // was stored.
                if (ErrorCode == 691)
                {
                    if (CredentialVault.FindCredentials(GetMessageName(), ConnectionPath.GetFirstLineParts()[0], ConnectionPath.GetDeviceName()) != null)
                    {
                        // Remove the cached entry, so that the user can re-enter the credentials.
                        CredentialVault.RemoveEntry(GetMessageName(), ConnectionPath.GetFirstLineParts()[0], ConnectionPath.GetDeviceName());
                        AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814973568), StringResolver.DecodeString(-814992767)), Localizer.Translate(StringResolver.DecodeString(-814973538), StringResolver.DecodeString(-814973520)), false, null, null, true, false, false, false, false, false);
                    }
                    else
                    {
                        AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814973568), StringResolver.DecodeString(-814992767)), Localizer.Translate(StringResolver.DecodeString(-814973631), StringResolver.DecodeString(-814977739)), false, null, null, true, false, false, false, false, false);
                    }
                }

                // A state is logged unless its enum name equals the fixed string.
                if (connectionState.ToString() != StringResolver.DecodeString(-814973603))
                {
                    LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + RasInterop.GetDescription(connectionState));
                }

                if (ErrorCode != 0)
                {
                    LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + (ErrorType ?? ErrorCode.ToString()));
                    // Disconnect starts teardown on its own thread while this callback sleeps 1000
                    // ms, still holding syncLock.
                    Disconnect();
                    Thread.Sleep(1000);
                    RasConnected = false;
                    runVariable = false;
                }
                else if (connectionState == RasInterop.ConnectionState.Connected)
                {
                    // startTime is set here and again just before the connected state is
                    // announced, so elapsed time counts from the end of the setup.
                    startTime = DateTime.Now;
                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface adapter in adapters)
                    {
                        // Matches up adapter name to the RAS helper configuration:
                        if (adapter.Name == ConnectionPath.GetAdapterName())
                        {
                            activeInterface = adapter;
                            break;
                        }
                    }
                    ConnectionTimer.Start();

                    ReadProjectionInfo();
                    if (!String.IsNullOrEmpty(GetSettings().GetPlainValue(StringResolver.DecodeString(-815003472))) && activeInterface != null && AppEnvironment.IsWindowsVistaOrLater())
                    {
                        string[] astrLogLine = new string[] { StringResolver.DecodeString(-814973594), activeInterface.Name, GetSettings().GetPlainValue(StringResolver.DecodeString(-815003472)) };
                        AppEnvironment.RunServiceCommand(astrLogLine, false);
                    }

                    // After address changes are sent, the projection is read again so nameLabel
                    // reflects the new address.
                    if (GetSettings().GetSetting(StringResolver.DecodeString(-815003110)) == StringResolver.DecodeString(-815003657) && activeInterface != null && ApplyAddressSettings())
                    {
                        ReadProjectionInfo();
                    }

                    if (GetSettings().GetSetting(StringResolver.DecodeString(-815002689)) == StringResolver.DecodeString(-815003657) && !string.IsNullOrEmpty(GetSettings().GetSetting(StringResolver.DecodeString(-815002854))) && activeInterface != null)
                    {
                        string[] dnsCookie = new string[] { StringResolver.DecodeString(-814973569), activeInterface.Name, GetSettings().GetSetting(StringResolver.DecodeString(-815002854)) };
                        AppEnvironment.RunServiceCommand(dnsCookie, false);
                    }

                    // Post any routes if any are configured...
                    if (activeInterface != null && (GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) != StringResolver.DecodeString(-815003890) && GetSettings().ContainsPlainValue(StringResolver.DecodeString(-815002818)) && ConnectionPath.GetRouteList().Count > 0 || GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) != StringResolver.DecodeString(-815003890) && ConnectionPath.GetRouteList().Count > 2))
                    {
                        List<String> Ipv4Routes = new List<String>();
                        List<String> Ipv6Routes = new List<String>();
                        // Only entries that parse as IP addresses are kept, split by family;
                        // anything else in the list is skipped.
                        foreach (string Route in ConnectionPath.GetRouteList())
                        {
                            IPAddress ipAddr;
                            if (IPAddress.TryParse(Route, out ipAddr))
                            {
                                if (ipAddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    Ipv4Routes.Add(Route);
                                }
                                else if (ipAddr.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    Ipv6Routes.Add(Route);
                                }
                            }

                        }
                        // The adapter's DNS servers are added as routes of their own family,
                        // without duplicates.
                        if (GetSettings().ContainsPlainValue(StringResolver.DecodeString(-815002818)))
                        {
                            foreach (IPAddress dnsServerAddr in activeInterface.GetIPProperties().DnsAddresses)
                            {
                                if (dnsServerAddr.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    if (!Ipv4Routes.Contains(dnsServerAddr.ToString()))
                                    {
                                        Ipv4Routes.Add(dnsServerAddr.ToString());
                                    }
                                }
                                else if (dnsServerAddr.AddressFamily == AddressFamily.InterNetworkV6 && !Ipv6Routes.Contains(dnsServerAddr.ToString()))
                                {
                                    Ipv6Routes.Add(dnsServerAddr.ToString());
                                }
                            }
                        }
                        string adapterIndex = activeInterface.Id;
                        if (Ipv4Routes.Count > 0)
                        {
                            // Slots 2 to 4 stay null; slot 5 holds the IPv4 routes joined with the
                            // separator, and slot 6 holds the fixed trailing string.
                            string[] cookie = new string[7];
                            cookie[0] = StringResolver.DecodeString(-814978299);
                            cookie[1] = adapterIndex;
                            cookie[5] = string.Join(StringResolver.DecodeString(-814998583), Ipv4Routes.ToArray());
                            cookie[6] = StringResolver.DecodeString(-814999448);
                            // The second argument is true only when the mode setting equals the
                            // value that also triggers the adapter-Id command below.
                            AppEnvironment.RunServiceCommand(cookie, GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) == StringResolver.DecodeString(-815003783));
                        }
                        if (Ipv6Routes.Count > 0)
                        {
                            string[] v6cookie = new string[] { StringResolver.DecodeString(-814978274), activeInterface.Name, string.Join(StringResolver.DecodeString(-814998583), Ipv6Routes.ToArray()) };
                            AppEnvironment.RunServiceCommand(v6cookie, GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) == StringResolver.DecodeString(-815003783));
                        }
                    }

                    // The prefix command is sent only when more than one prefix exists.
                    if (GetSettings().GetPrefixes().Count > 1)
                    {
                        string[] astrLogLine = new string[] { StringResolver.DecodeString(-814978250), string.Join(StringResolver.DecodeString(-814978067), GetSettings().GetPrefixes().ToArray()) };
                        AppEnvironment.RunServiceCommand(astrLogLine, false);
                    }

                    Thread.Sleep(1000);
                    ApplyFirewallRules();

                    if (GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) == StringResolver.DecodeString(-815003783))
                    {
                        string[] astrLogLine = new string[] { StringResolver.DecodeString(-814978229), activeInterface != null ? activeInterface.Id : string.Empty };
                        AppEnvironment.RunServiceCommand(astrLogLine, false);
                    }

                    if (SettingsStore.GetValue(StringResolver.DecodeString(-814979028)) != string.Empty)
                    {
                        RunDefaultTool();
                    }

                    if (settings.GetSetting(StringResolver.DecodeString(-815003426)) != string.Empty)
                    {
                        RunConnectScript();
                    }

                    startTime = DateTime.Now;

                    SetState(NetworkMonitor.StateConnected);
                    string BalloonText = String.Format(Localizer.Translate(StringResolver.DecodeString(-814978214), StringResolver.DecodeString(-814978185)), GetCurrentConnectionName());
                    string BalloonCaption;
                    if (GetNameLabel() == string.Empty)
                    {
                        BalloonCaption = String.Format(Localizer.Translate(StringResolver.DecodeString(-814978930), StringResolver.DecodeString(-814978905)), GetCurrentConnectionName());
                    }
                    else
                    {
                        BalloonCaption = String.Format(Localizer.Translate(StringResolver.DecodeString(-814978865), StringResolver.DecodeString(-814978846)), GetCurrentConnectionName(), GetNameLabel());
                    }
                    AppEnvironment.ForwardLogEntry(BalloonText, BalloonCaption, 5000);

                    // The dial is complete, so the in-progress flag is cleared and no further
                    // notifications are requested.
                    RasConnected = false;
                    runVariable = false;
                }
            }
        }
        return runVariable;
    }

    /// <summary>
    /// Applies the configured address, mask and gateway to the connected adapter where they differ.
    /// </summary>
    /// <returns>"true" if a change was sent.</returns>
    private bool ApplyAddressSettings()
    {
        // Builds a seven-element command: the name and adapter Id, then address, mask and gateway,
        // each null when unset or already in effect, then null and a fixed string. It is sent only
        // if one of the three differs. Example: address equal to nameLabel, mask unset and gateway
        // different from fallbackAddress gives [cmd, id, null, null, gateway, null, tail], which
        // is sent.
        bool changed = false;
        string adapterIndex = activeInterface.Id;
        List<string> cookie = new List<string>();
        cookie.Add(StringResolver.DecodeString(-814978299));
        cookie.Add(adapterIndex);

        string address = GetSettings().GetSetting(StringResolver.DecodeString(-815002740));
        if (!string.IsNullOrEmpty(address) && address != nameLabel)
        {
            cookie.Add(address);
            changed = true;
        }
        else
        {
            cookie.Add(null);
        }

        string mask = GetSettings().GetSetting(StringResolver.DecodeString(-815002722));
        if (!string.IsNullOrEmpty(mask))
        {
            UnicastIPAddressInformationCollection unicastAddresses = activeInterface.GetIPProperties().UnicastAddresses;
            // Only the first unicast address's mask is compared; with no unicast addresses, any
            // configured mask counts as a change.
            if (unicastAddresses.Count > 0 && mask != unicastAddresses[0].IPv4Mask.ToString())
            {
                cookie.Add(mask);
                changed = true;
            }
            else if (unicastAddresses.Count <= 0)
            {
                cookie.Add(mask);
                changed = true;
            }
            else
            {
                cookie.Add(null);
            }
        }
        else
        {
            cookie.Add(null);
        }

        string gateway = GetSettings().GetSetting(StringResolver.DecodeString(-815002707));
        if (!string.IsNullOrEmpty(gateway) && gateway != fallbackAddress)
        {
            cookie.Add(gateway);
            changed = true;
        }
        else
        {
            cookie.Add(null);
        }

        cookie.Add(null);
        cookie.Add(StringResolver.DecodeString(-814999448));
        if (changed)
        {
            AppEnvironment.RunServiceCommand(cookie.ToArray(), true);
        }
        return changed;
    }

    #endregion

    /// <summary>
    /// Holds the state of a registered RAS connection notification.
    /// </summary>
    private sealed partial class WaitState
    {
        /// <summary>
        /// Holds the thread-pool registration and event for one dial's disconnection wait, together
        /// with the notification kind it was registered for.
        /// </summary>
        private RegisteredWaitHandle registration;
        private AutoResetEvent waitEvent;
        private RasInterop.NotificationKind kind;

        public WaitState(RasInterop.NotificationKind paramKind)
        {
            kind = paramKind;
        }
    }
}
