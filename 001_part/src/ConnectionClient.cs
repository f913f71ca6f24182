using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

public sealed class ConnectionClient : NetworkMonitor
{
	/// <summary>
	/// Counts timer ticks spent looking for a local address. It runs 1 to 30 while polling and is
	/// set to 31 once a fallback label is chosen, which stops further polling.
	/// </summary>
	private int addressPollCount;
	/// <summary>
	/// Management port to connect to. Initialize sets it to 6060 plus the instance number, and
	/// HandleHelperLine overwrites it with the first number the helper prints.
	/// </summary>
	private int port;
	private string managementAddress;
	private int remotePort;
	private ConfigFile profile;
	/// <summary>
	/// Set by Disconnect, by helper or management lines that signal an end, and when the helper
	/// cannot be started. Both read loops test it only between lines, and the connect loop tests it
	/// after a failed attempt.
	/// </summary>
	private bool stopRequested;
	/// <summary>
	/// Raised only by Disconnect. RunSession checks it after the host probe and again once the
	/// management stream is open.
	/// </summary>
	private bool disconnectRequested;
	private TcpClient tcpClient;
	private NetworkStream networkStream;
	/// <summary>
	/// Process id taken from a management message and read by WatchParentProcess.
	/// </summary>
	private int helperProcessId;
	/// <summary>
	/// Traffic totals filled by ParseStatistics. GetTrafficCounters hands out this same instance,
	/// and RunSession replaces it with an empty dictionary once the management connection ends.
	/// </summary>
	private Dictionary<string, long> trafficCounters;
	private StreamWriter writer;
	private StreamReader reader;
	private StreamReader helperReader;
	private NamedPipeClientStream helperPipe;
	private System.Timers.Timer statsTimer;
	/// <summary>
	/// True until the helper prints a line whose first word parses as a number. Until then
	/// HandleHelperLine treats helper lines as the handshake.
	/// </summary>
	private bool awaitingHandshake;
	/// <summary>
	/// Whether the last credentials sent came from the vault rather than from a dialog. Failure
	/// handling uses it to pick the message and the stored entry to drop.
	/// </summary>
	private bool usedStoredCredentials;
	/// <summary>
	/// Set after a failure with vault credentials, so the next username prompt is filled from the
	/// vault instead of the credentials being resent automatically. It is cleared when that prompt
	/// is built or a connected state arrives.
	/// </summary>
	private bool reuseSavedCredentials;
	private bool reconnectRequested;
	/// <summary>
	/// True between a challenge that needed a typed response and the next credential message, which
	/// then sends the queued answer.
	/// </summary>
	private bool challengePending;
	/// <summary>
	/// Secrets waiting for the management side to ask for them, keyed by request name. Each is
	/// removed right after it is written.
	/// </summary>
	private Dictionary<string, SecureString> pendingSecrets;

	public ConnectionClient(string parent, int instance = 0, bool isConnectWindow = false, bool isElevatedMode = false)
	{
		messageIndex = Primary;
		Initialize(parent, instance, isConnectWindow, isElevatedMode);
	}

	/// <summary>
	/// Resets every per-session field, and both the constructor and Restart go through it. With
	/// instance 2 the port becomes 6062.
	/// </summary>
	private void Initialize(string parent, int instance, bool isConnectWindow, bool isElevatedMode)
	{
		port = 6060 + instance;
		managementAddress = "127.0.0.1";
		state = StateDisconnected;
		baseDirectory = parent;
		remotePort = 0;
		// The inherited settings field and profile point to one ConfigFile, built from the store
		// path, the profile directory and a fixed file name.
		settings = profile = new ConfigFile(Path.Combine(AppEnvironment.GetPrimaryStorePath(), Path.Combine(baseDirectory, StringResolver.DecodeString(-815004364))), true, null);
		stopRequested = false;
		// When this flag is set, HandleHelperLine and DispatchMessage log every raw line they
		// receive.
		isPaused = SettingsStore.IsFlagSet(StringResolver.DecodeString(-814980967));
		challengePending = false;
		trafficCounters = new Dictionary<string, long>();
		pendingSecrets = new Dictionary<string, SecureString>();
		// A timer left running by a session that ended without a stop is stopped here.
		statsTimer?.Dispose();
		// Ticks every 1000 ms once HandleStateChange starts it for a connected state.
		statsTimer = new System.Timers.Timer(1000d);
		statsTimer.Elapsed += OnStatsTimerElapsed;
		// A fresh, unconnected client, so WriteManagement skips writing until RunSession connects
		// it.
		tcpClient = new TcpClient();
		disconnectRequested = false;
		usedStoredCredentials = false;
		reconnectRequested = false;
		awaitingHandshake = true;
		addressPollCount = 0;
	}

	public void Restart()
	{
		// Rebuilds all per-session state from scratch, using the instance number recovered from
		// the current port (6062 - 6060 = 2). A fresh TcpClient and timer are created, and the old
		// timer is disposed, so no socket or timer is reused.
		Initialize(baseDirectory, port - 6060, isReady, isEnabled);
	}

	/// <summary>
	/// Runs once a second on a thread-pool thread while connected. It posts the elapsed-time text,
	/// feeds the interface byte totals to UpdateTraffic, polls for a local address while the name
	/// label is empty, and writes one fixed command to the management connection.
	/// </summary>
	public void OnStatsTimerElapsed(object source, ElapsedEventArgs e)
	{
		OnMessageReceived(FormatElapsed());

		if (activeInterface != null)
		{
			IPv4InterfaceStatistics statistics = activeInterface.GetIPv4Statistics();
			UpdateTraffic(statistics.BytesSent, statistics.BytesReceived);
			// Polling stops after the thirtieth tick or once a label exists. Trace: the count goes
			// from 0 to 1 on the first tick, a fallback is chosen on the tick that reaches 30, and
			// the count is then set to 31 so this test fails from then on.
			if (addressPollCount <= 30 && GetNameLabel() == string.Empty)
			{
				addressPollCount++;
				try
				{
					UnicastIPAddressInformationCollection addresses = activeInterface.GetIPProperties().UnicastAddresses;
					string otherAddress = string.Empty;
					string linkLocalAddress = string.Empty;
					foreach (IPAddressInformation info in addresses)
					{
						// The first IPv4 address that starts with neither excluded prefix wins and
						// ends the search. IPv4 addresses with those prefixes are skipped and
						// never kept as a fallback.
						if (!info.Address.IsIPv6LinkLocal && info.Address.AddressFamily == AddressFamily.InterNetwork)
						{
							if (info.Address.ToString().StartsWith(StringResolver.DecodeString(-814980947)) || info.Address.ToString().StartsWith(StringResolver.DecodeString(-814980938)))
							{
								continue;
							}
							nameLabel = info.Address.ToString();
							OnPairReported(nameLabel, pingAddress);
							break;
						}
						// Any non-link-local IPv6 address is accepted in the same way as a usable
						// IPv4 one.
						if (!info.Address.IsIPv6LinkLocal && info.Address.AddressFamily == AddressFamily.InterNetworkV6)
						{
							nameLabel = info.Address.ToString();
							OnPairReported(nameLabel, pingAddress);
							break;
						}
						// Only link-local IPv6 addresses and addresses of other families get here.
						// The last of each kind is remembered for the fallback.
						if (info.Address.IsIPv6LinkLocal)
						{
							linkLocalAddress = info.Address.ToString();
						}
						else
						{
							otherAddress = info.Address.ToString();
						}
					}
					// On the last polling tick a label is forced: another address first, then a
					// link-local one, then a fixed text.
					if (addressPollCount >= 30)
					{
						if (otherAddress != string.Empty)
						{
							nameLabel = otherAddress;
						}
						else if (linkLocalAddress != string.Empty)
						{
							nameLabel = linkLocalAddress;
						}
						else
						{
							nameLabel = StringResolver.DecodeString(-814981346);
						}
						OnPairReported(nameLabel, pingAddress);
						addressPollCount = 31;
					}
				}
				catch { }
			}
			try
			{
				// Written on every tick that has an interface. WriteManagement drops it when the
				// client is not connected.
				WriteManagement(StringResolver.DecodeString(-814980256));
			}
			catch { }
		}
	}

	/// <summary>
	/// Works out the helper's launch mode from settings and the profile, checks a resource file,
	/// then opens the helper through PipeClient and starts ReadHelperOutput on a new thread. If the
	/// pipe cannot be opened, it tries once more after RelaunchAsAdmin returns true. When
	/// RelaunchAsAdmin returns false, it logs and sets stopRequested, which makes the connect loop
	/// in RunSession give up after its next failed attempt.
	/// </summary>
	public void LaunchHelper()
	{
		string configPath = Path.Combine(AppEnvironment.GetPrimaryStorePath(), baseDirectory);
		StreamWriter helperWriter;
		string mode = SettingsStore.GetValue(StringResolver.DecodeString(-814991280));

		// In this automatic setting the mode is turned on only when the profile shows a need for
		// it. That need is a certain plain value, any suffix entries, a header whose third
		// space-separated word matches either of two kinds, or a first multi-value that does not
		// start with '/' once two substrings are removed. Otherwise the mode argument is null.
		if (mode == StringResolver.DecodeString(-815003710))
		{
			bool needsMode = false;
			if (profile.ContainsPlainValue(StringResolver.DecodeString(-814982110)))
			{
				needsMode = true;
			}
			if (!needsMode && ((IniFile)profile).GetSuffixes().Count > 0)
			{
				needsMode = true;
			}
			if (!needsMode)
			{
				foreach (string define in ((IniFile)profile).GetHeaders())
				{
					string kind = define.Split(' ')[2];
					if (kind == StringResolver.DecodeString(-815000150) || kind == StringResolver.DecodeString(-815000111))
					{
						needsMode = true;
						break;
					}
				}
			}
			if (!needsMode)
			{
				string value;
				// A missing value or an empty list throws here and is treated as an empty string,
				// which does not set the mode.
				try
				{
					value = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814980935))[0].Replace(StringResolver.DecodeString(-814998346), string.Empty).Replace(StringResolver.DecodeString(-814998583), string.Empty);
				}
				catch (Exception)
				{
					value = string.Empty;
				}
				if (value != string.Empty && value[0] != '/')
				{
					needsMode = true;
				}
			}
			mode = needsMode ? StringResolver.DecodeString(-814980918) : null;
		}
		else if (mode == StringResolver.DecodeString(-814990523))
		{
			mode = StringResolver.DecodeString(-814980918);
		}
		else
		{
			mode = null;
		}

		bool resourceExists;
		try
		{
			resourceExists = File.Exists(AppEnvironment.GetResourcePath());
		}
		catch (Exception)
		{
			resourceExists = false;
		}

		// When the resource file is absent or cannot be checked, FindFirstPresentKey returns a
		// flag and a key. A true flag shows a dialog naming the key, disconnects and returns
		// before any helper is started.
		if (!resourceExists)
		{
			object[] missing = profile.FindFirstPresentKey();
			if ((bool)missing[0])
			{
				string key = missing[1].ToString();
				string title = Localizer.Translate(StringResolver.DecodeString(-814980901), StringResolver.DecodeString(-814980871));
				string text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981074), StringResolver.DecodeString(-814981053)), key);
				AppEnvironment.ShowOptionsDialog(title, text, false, null, null, true, false, false, false, false, false);
				Disconnect();
				return;
			}
		}

		// Both open attempts use the same three arguments, and a null mode is passed through as a
		// null entry.
		string[] arguments = new string[] { StringResolver.DecodeString(-814979445), configPath, mode };
		if (PipeClient.OpenPipe(arguments, out helperPipe, out helperReader, out helperWriter))
		{
			new Thread(new ThreadStart(ReadHelperOutput)).Start();
			return;
		}
		if (AppEnvironment.RelaunchAsAdmin())
		{
			string[] retryArguments = new string[] { StringResolver.DecodeString(-814979445), configPath, mode };
			if (PipeClient.OpenPipe(retryArguments, out helperPipe, out helperReader, out helperWriter))
			{
				new Thread(new ThreadStart(ReadHelperOutput)).Start();
				return;
			}
		}
		else
		{
			LogMessage(DateTime.Now.ToString(StringResolver.DecodeString(-814981470)) + Localizer.Translate(StringResolver.DecodeString(-814981399), string.Empty));
			stopRequested = true;
		}
	}

	/// <summary>
	/// Only sets a flag. RunSession reads it on its next run and then clears it.
	/// </summary>
	public void RequestReconnect()
	{
		reconnectRequested = true;
	}

	/// <summary>
	/// Ignored unless the state is disconnected, so a second call while a session runs starts
	/// nothing. The flags are reset before the worker starts so it does not see a stop left over
	/// from the previous session.
	/// </summary>
	public override void BeginSession()
	{
		if (state != StateDisconnected)
		{
			return;
		}
		disconnectRequested = false;
		SetState(StateConnecting);
		stopRequested = false;
		StartWorkerThread();
	}

	/// <summary>
	/// Chooses which hosts ProbeHosts checks and returns its result. An IP literal in pingAddress
	/// is probed alone. Otherwise, a profile entry whose first field is one of two values takes the
	/// host from the system proxy settings, and a missing entry takes the first word of one of two
	/// multi-values. A host of one character or less, or any other case, falls back to probing
	/// every profile header.
	/// </summary>
	public override bool TryResolveAddress()
	{
		IPAddress parsed;
		if (IPAddress.TryParse(pingAddress, out parsed))
		{
			List<string> direct = new List<string>();
			direct.Add(pingAddress);
			return ProbeHosts(direct);
		}

		string[] fields = ((IniFile)profile).GetEntry();
		string[] parts = null;
		if (fields != null)
		{
			if (fields[0] == StringResolver.DecodeString(-814999471) || fields[0] == StringResolver.DecodeString(-814999452))
			{
				parts = AppEnvironment.GetProxySettings();
			}
		}
		else
		{
			List<string> values = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814999437));
			if (values != null)
			{
				parts = values[0].Split(' ');
			}
			else
			{
				values = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814999121));
				if (values != null)
				{
					parts = values[0].Split(' ');
				}
			}
		}

		if (parts != null)
		{
			string host = parts[0];
			if (host != null && host != string.Empty && host.Length > 1)
			{
				List<string> hosts = new List<string>();
				hosts.Add(host);
				return ProbeHosts(hosts);
			}
		}
		return ProbeHosts(((IniFile)GetProfile()).GetHeaders());
	}

	/// <summary>
	/// The thread is a background thread, so an unfinished session does not keep the process alive
	/// on exit.
	/// </summary>
	public void StartWorkerThread()
	{
		Thread worker = new Thread(new ThreadStart(RunSession));
		worker.IsBackground = true;
		worker.Start();
	}

	/// <summary>
	/// Body of one session, run on the worker thread. The order is: log versions, run an optional
	/// profile script, handle a pending reconnect, run the adapter script, probe the remote host,
	/// start the helper, connect to the management port, read until the session ends, then undo
	/// network changes and reset. A failed script or probe ends the session early with a notice and
	/// Restart, while a failed adapter script returns without Restart.
	/// </summary>
	public void RunSession()
	{
		string timeFormat = StringResolver.DecodeString(-814981470);
		LogMessage(AppEnvironment.GetCurrentTimestamp() + AppEnvironment.GetProductVersionText(false, false, false));
		LogMessage(DateTime.Now.ToString(timeFormat) + string.Format(Localizer.Translate(StringResolver.DecodeString(-814979418), StringResolver.DecodeString(-814979402)), AppEnvironment.GetHardwareIdentifier()));

		// The script runs only when its setting is non-empty, and a false result ends the session
		// here.
		if (profile.GetSetting(StringResolver.DecodeString(-815003462)) != string.Empty && !RunProfileScript())
		{
			LogMessage(AppEnvironment.GetCurrentTimestamp() + Localizer.Translate(StringResolver.DecodeString(-814979389), StringResolver.DecodeString(-814979360)));
			SetState(StateDisconnected);
			string title = string.Format(Localizer.Translate(StringResolver.DecodeString(-814979557), StringResolver.DecodeString(-814979533)), GetDisplayName());
			string text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814979499), StringResolver.DecodeString(-814979479)), GetDisplayName());
			AppEnvironment.ForwardLogEntry(title, text, 5000);
			Restart();
			return;
		}

		// A requested reconnect first runs an InstanceLauncher for this profile, then the state is
		// set back to connecting.
		if (reconnectRequested)
		{
			LogMessage(AppEnvironment.GetCurrentTimestamp() + Localizer.Translate(StringResolver.DecodeString(-814979175), StringResolver.DecodeString(-814979151)));
			InstanceLauncher launcher = new InstanceLauncher(baseDirectory, -1, true);
			launcher.Run(true);
			LogMessage(AppEnvironment.GetCurrentTimestamp() + Localizer.Translate(StringResolver.DecodeString(-814979301), StringResolver.DecodeString(-814979277)));
			SetState(StateConnecting);
		}
		reconnectRequested = false;

		LogMessage(DateTime.Now.ToString(timeFormat) + Localizer.Translate(StringResolver.DecodeString(-814979203), StringResolver.DecodeString(-814979953)));

		List<string> adapterNames = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814998976));
		// Unless this setting has the given value, the adapter script result is checked, and
		// either of two results stops the session before the probe. With no adapter entry only a
		// notice is logged. With that value the script still runs, but its result is ignored.
		if (profile.GetSetting(StringResolver.DecodeString(-814999087)) != StringResolver.DecodeString(-814999059))
		{
			if (adapterNames != null && adapterNames.Count > 0)
			{
				string result = AppEnvironment.RunScriptCommand(adapterNames[0], true, true);
				if (result == StringResolver.DecodeString(-814981415))
				{
					LogMessage(DateTime.Now.ToString(timeFormat) + Localizer.Translate(StringResolver.DecodeString(-814981399), string.Empty));
					LogMessage(DateTime.Now.ToString(timeFormat) + Localizer.Translate(StringResolver.DecodeString(-814979922), StringResolver.DecodeString(-814979900)));
					SetState(StateDisconnected);
					return;
				}
				if (result == StringResolver.DecodeString(-814981473))
				{
					LogMessage(DateTime.Now.ToString(timeFormat) + Localizer.Translate(StringResolver.DecodeString(-814979922), StringResolver.DecodeString(-814979900)));
					SetState(StateDisconnected);
					return;
				}
			}
			else
			{
				LogMessage(DateTime.Now.ToString(timeFormat) + string.Format(Localizer.Translate(StringResolver.DecodeString(-814980089), StringResolver.DecodeString(-814980068)), StringTable.GetText01()));
			}
		}
		else if (adapterNames != null && adapterNames.Count > 0)
		{
			AppEnvironment.RunScriptCommand(adapterNames[0], true, true);
		}

		LogMessage(DateTime.Now.ToString(timeFormat) + Localizer.Translate(StringResolver.DecodeString(-814979701), StringResolver.DecodeString(-814979671)));

		// When no host answers, the session is reported as ended, optional tools run, and Restart
		// and RunActivation are called before returning.
		if (!TryResolveAddress())
		{
			LogMessage(DateTime.Now.ToString(timeFormat) + Localizer.Translate(StringResolver.DecodeString(-814979611), StringResolver.DecodeString(-814979590)));
			SetState(StateDisconnected);
			string failTitle = string.Format(Localizer.Translate(StringResolver.DecodeString(-814979557), StringResolver.DecodeString(-814979533)), GetDisplayName());
			string failText = string.Format(Localizer.Translate(StringResolver.DecodeString(-814979499), StringResolver.DecodeString(-814979479)), GetDisplayName());
			AppEnvironment.ForwardLogEntry(failTitle, failText, 5000);
			if (SettingsStore.GetValue(StringResolver.DecodeString(-814979788)) != string.Empty)
			{
				TryResolveAddress();
			}
			if (profile.GetSetting(StringResolver.DecodeString(-815003404)) != string.Empty)
			{
				RunLaunchTool();
			}
			Restart();
			RunActivation();
			return;
		}

		LogMessage(DateTime.Now.ToString(timeFormat) + Localizer.Translate(StringResolver.DecodeString(-814979765), StringResolver.DecodeString(-814979736)));

		// A disconnect that came in during the probe stops here. The adapter script runs with its
		// first flag false and no helper is started.
		if (disconnectRequested)
		{
			List<string> cancelAdapters = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814998976));
			if (cancelAdapters != null && cancelAdapters.Count > 0)
			{
				AppEnvironment.RunScriptCommand(cancelAdapters[0], false, true);
			}
			SetState(StateDisconnected);
			// Disconnect disposed the stats timer; the next session gets a new one.
			Restart();
			return;
		}

		LaunchHelper();

		// Makes up to 40 attempts, each after a 250 ms pause and each waiting at most 5 s, so the
		// loop gives up after about 40 x 5.25 = 210 s. A timeout is thrown into the catch like any
		// connect error, so stopRequested is checked after every failed attempt. The port is read
		// anew each time, so a port set by the helper handshake is picked up.
		for (int attempt = 0; attempt < 40; attempt++)
		{
			Thread.Sleep(250);
			IAsyncResult pending = tcpClient.BeginConnect(managementAddress, port, null, null);
			WaitHandle waitHandle = pending.AsyncWaitHandle;
			try
			{
				if (!pending.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5d), false))
				{
					// The timed-out client is closed, and the next try takes a new one.
					tcpClient.Close();
					tcpClient = new TcpClient();
					throw new TimeoutException();
				}
				tcpClient.EndConnect(pending);
				if (tcpClient.Connected)
				{
					break;
				}
			}
			catch
			{
				if (stopRequested)
				{
					break;
				}
			}
			finally
			{
				// The wait handle is closed on every path, including a successful connect.
				waitHandle.Close();
			}
		}

		// If the loop ends without a connection, stopRequested is set and a notice is logged, then
		// the same cleanup as a normal end follows.
		if (!tcpClient.Connected)
		{
			stopRequested = true;
			string message = StringResolver.DecodeString(-814993133) + string.Format(Localizer.Translate(StringResolver.DecodeString(-814978388), StringResolver.DecodeString(-814978375)), StringTable.GetText05()) + StringResolver.DecodeString(-814993133);
			LogMessage(message);
		}
		else
		{
			networkStream = tcpClient.GetStream();
			reader = new StreamReader(networkStream);
			writer = new StreamWriter(networkStream);
			// A disconnect that arrives while the connection is being set up is honoured as soon
			// as the stream exists. The stop command is sent, the read loop returns at once and the
			// session is torn down.
			if (disconnectRequested)
			{
				WriteManagement(StringResolver.DecodeString(-814978137));
				SetState(StateDisconnected);
			}
			// Blocks this thread until stopRequested is set or the stream ends, and the streams
			// are closed only after it returns.
			ReadManagement();
			reader.Close();
			writer.Close();
			networkStream.Close();
			tcpClient.Close();
		}

		// The counters are replaced rather than cleared, so a caller still holding the old
		// dictionary keeps the last totals.
		trafficCounters = new Dictionary<string, long>();
		List<string> closingAdapters = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814998976));
		if (closingAdapters != null && closingAdapters.Count > 0)
		{
			AppEnvironment.RunScriptCommand(closingAdapters[0], false, true);
		}

		// Sends the same two service commands as the third state name in HandleStateChange: one
		// with the interface id, and one with all prefixes joined when any exist.
		string[] resetCommand = new string[] { StringResolver.DecodeString(-814978116), activeInterface != null ? activeInterface.Id : string.Empty, StringResolver.DecodeString(-815004334) };
		AppEnvironment.RunServiceCommand(resetCommand, false);
		if (GetSettings().GetPrefixes().Count > 0)
		{
			string[] routeCommand = new string[] { StringResolver.DecodeString(-814978099), string.Join(StringResolver.DecodeString(-814978067), GetSettings().GetPrefixes().ToArray()) };
			AppEnvironment.RunServiceCommand(routeCommand, false);
		}
		if (SettingsStore.GetValue(StringResolver.DecodeString(-814979788)) != string.Empty)
		{
			TryResolveAddress();
		}
		if (profile.GetSetting(StringResolver.DecodeString(-815003404)) != string.Empty)
		{
			RunLaunchTool();
		}
		// Restart at the end leaves the object disconnected, with new flags, client and timer,
		// ready for BeginSession.
		SetState(StateDisconnected);
		AppEnvironment.ForwardLogEntry(string.Format(Localizer.Translate(StringResolver.DecodeString(-814979557), StringResolver.DecodeString(-814979533)), GetDisplayName()), string.Format(Localizer.Translate(StringResolver.DecodeString(-814979499), StringResolver.DecodeString(-814979479)), GetDisplayName()), 5000);
		Restart();
	}

	/// <summary>
	/// Has no effect unless IsOperational is true. It sets both stop flags, marks the state failed,
	/// writes the stop command, then stops and disposes the stats timer and runs the adapter script
	/// with its first flag false. The read loops notice stopRequested only after their current
	/// ReadLine returns.
	/// </summary>
	public override void Disconnect()
	{
		if (!IsOperational())
		{
			return;
		}
		stopRequested = true;
		disconnectRequested = true;
		SetState(StateFailed);
		WriteManagement(StringResolver.DecodeString(-814978137));
		statsTimer.Stop();
		statsTimer.Dispose();
		List<string> adapterNames = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814998976));
		if (adapterNames != null && adapterNames.Count > 0)
		{
			AppEnvironment.RunScriptCommand(adapterNames[0], false, true);
		}
	}

	/// <summary>
	/// Called from DispatchMessage on the management read thread with the second, third and fourth
	/// comma fields of a state message. Four state names are handled: one sets up the connected
	/// session, one marks connecting, one sends undo commands and may wait, and one stops the stats
	/// timer. Any other name does nothing.
	/// </summary>
	private void HandleStateChange(string stateName, string detail, string localAddress)
	{
		if (stateName == StringResolver.DecodeString(-814978059))
		{
			reuseSavedCredentials = false;
			startTime = DateTime.Now;
			nameLabel = localAddress;
			OnPairReported(nameLabel, pingAddress);

			// Every interface is checked and the last match wins. Without an adapter entry in the
			// profile, the match is by a unicast address equal to the name label; with one, it is
			// by an interface id equal to the entry's first value.
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (((IniFile)GetProfile()).GetMultiValue(StringResolver.DecodeString(-814998976)) == null)
				{
					foreach (IPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
					{
						string address = info.Address.ToString();
						if (address == GetNameLabel())
						{
							activeInterface = nic;
						}
					}
				}
				else if (nic.Id == ((IniFile)GetProfile()).GetMultiValue(StringResolver.DecodeString(-814998976))[0])
				{
					activeInterface = nic;
				}
			}

			// Read once and passed as the second argument of every DNS service command below.
			bool dnsPinned = GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) == StringResolver.DecodeString(-815003783);
			// There are two DNS sources. The settings' suffix list is used when one setting
			// differs from a given value, another equals a given value and the list is non-empty.
			// The system DNS addresses from NetworkHelper are used when the first setting has that
			// value. Entries are split by family, unparsable suffix entries are dropped, and a
			// family with no entries sends no command.
			if (activeInterface != null && GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) != StringResolver.DecodeString(-815003890) && GetSettings().GetSetting(StringResolver.DecodeString(-815002818)) == StringResolver.DecodeString(-815004315) && GetSettings().GetSuffixes().Count > 0)
			{
				List<string> v4Servers = new List<string>();
				List<string> v6Servers = new List<string>();
				foreach (string server in GetSettings().GetSuffixes())
				{
					IPAddress parsed;
					if (IPAddress.TryParse(server, out parsed))
					{
						if (parsed.AddressFamily == AddressFamily.InterNetwork)
						{
							v4Servers.Add(server);
						}
						if (parsed.AddressFamily == AddressFamily.InterNetworkV6)
						{
							v6Servers.Add(server);
						}
					}
				}
				string interfaceId = activeInterface.Id;
				if (v4Servers.Count > 0)
				{
					string[] v4Command = new string[] { StringResolver.DecodeString(-814978299), interfaceId, null, null, null, string.Join(StringResolver.DecodeString(-814998583), v4Servers.ToArray()), StringResolver.DecodeString(-814999059) };
					AppEnvironment.RunServiceCommand(v4Command, dnsPinned);
				}
				if (v6Servers.Count > 0)
				{
					string[] v6Command = new string[] { StringResolver.DecodeString(-814978274), activeInterface.Name, string.Join(StringResolver.DecodeString(-814998583), v6Servers.ToArray()) };
					AppEnvironment.RunServiceCommand(v6Command, dnsPinned);
				}
			}
			else if (activeInterface != null && GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) == StringResolver.DecodeString(-815003890))
			{
				IPAddressCollection dnsAddresses = NetworkHelper.GetDnsAddresses();
				List<string> v4Servers = new List<string>();
				List<string> v6Servers = new List<string>();
				foreach (IPAddress address in dnsAddresses)
				{
					if (address.AddressFamily == AddressFamily.InterNetwork)
					{
						v4Servers.Add(address.ToString());
					}
					if (address.AddressFamily == AddressFamily.InterNetworkV6)
					{
						v6Servers.Add(address.ToString());
					}
				}
				string interfaceId = activeInterface.Id;
				if (v4Servers.Count > 0)
				{
					string[] v4Command = new string[] { StringResolver.DecodeString(-814978299), interfaceId, null, null, null, string.Join(StringResolver.DecodeString(-814998583), v4Servers.ToArray()), StringResolver.DecodeString(-814999059) };
					AppEnvironment.RunServiceCommand(v4Command, dnsPinned);
				}
				if (v6Servers.Count > 0)
				{
					string[] v6Command = new string[] { StringResolver.DecodeString(-814978274), activeInterface.Name, string.Join(StringResolver.DecodeString(-814998583), v6Servers.ToArray()) };
					AppEnvironment.RunServiceCommand(v6Command, dnsPinned);
				}
			}

			// Routes are pushed here when there is at least one entry.
			if (GetSettings().GetPrefixes().Count > 0)
			{
				string[] routeCommand = new string[] { StringResolver.DecodeString(-814978250), string.Join(StringResolver.DecodeString(-814978067), GetSettings().GetPrefixes().ToArray()) };
				AppEnvironment.RunServiceCommand(routeCommand, false);
			}
			if (GetSettings().GetSetting(StringResolver.DecodeString(-815002828)) == StringResolver.DecodeString(-815003783))
			{
				string[] pinCommand = new string[] { StringResolver.DecodeString(-814978229), activeInterface != null ? activeInterface.Id : string.Empty };
				AppEnvironment.RunServiceCommand(pinCommand, false);
			}
			// The first IPv4 gateway of the chosen interface becomes fallbackAddress, and the
			// interface's IPv4 index is stored in retryCount.
			if (activeInterface != null)
			{
				foreach (GatewayIPAddressInformation gateway in activeInterface.GetIPProperties().GatewayAddresses)
				{
					if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						fallbackAddress = gateway.Address.ToString();
						break;
					}
				}
			}
			if (activeInterface != null)
			{
				retryCount = activeInterface.GetIPProperties().GetIPv4Properties().Index;
			}

			// The timer is started only here, after the interface has been chosen, so its ticks
			// find an interface when one matched.
			statsTimer.Start();
			SetState(StateConnected);

			string title = string.Format(Localizer.Translate(StringResolver.DecodeString(-814978214), StringResolver.DecodeString(-814978185)), GetDisplayName());
			string text;
			// The notice names the local address when a label is known, and names only the profile
			// otherwise.
			if (nameLabel == string.Empty)
			{
				text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814978930), StringResolver.DecodeString(-814978905)), GetDisplayName());
			}
			else
			{
				text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814978865), StringResolver.DecodeString(-814978846)), GetDisplayName(), GetNameLabel());
			}
			AppEnvironment.ForwardLogEntry(title, text, 5000);

			if (SettingsStore.GetValue(StringResolver.DecodeString(-814979028)) != string.Empty)
			{
				RunDefaultTool();
			}
			if (profile.GetSetting(StringResolver.DecodeString(-815003426)) != string.Empty)
			{
				RunProfileScript();
			}
			return;
		}

		if (stateName == StringResolver.DecodeString(-814979008))
		{
			SetState(StateConnecting);
			return;
		}

		// Because this runs on the management read thread, the wait below holds off reading
		// further lines. With the given detail it polls once a second for up to 10 s, and returns
		// early as soon as the state leaves connecting.
		if (stateName == StringResolver.DecodeString(-814978991))
		{
			string[] resetCommand = new string[] { StringResolver.DecodeString(-814978116), activeInterface != null ? activeInterface.Id : string.Empty, StringResolver.DecodeString(-815004334) };
			AppEnvironment.RunServiceCommand(resetCommand, false);
			if (GetSettings().GetPrefixes().Count > 0)
			{
				string[] routeCommand = new string[] { StringResolver.DecodeString(-814978099), string.Join(StringResolver.DecodeString(-814978067), GetSettings().GetPrefixes().ToArray()) };
				AppEnvironment.RunServiceCommand(routeCommand, false);
			}
			SetState(StateConnecting);
			if (detail == StringResolver.DecodeString(-814978964))
			{
				for (int remaining = 10; remaining > 0; remaining--)
				{
					if (GetState() != StateConnecting)
					{
						return;
					}
					Thread.Sleep(1000);
				}
			}
			return;
		}

		if (stateName == StringResolver.DecodeString(-814978620))
		{
			statsTimer.Stop();
			statsTimer.Dispose();
		}
	}

	/// <summary>
	/// Each line is split on commas. A first field matching one of four names stores the second
	/// field as a long under a matching counter key, so a line such as 'name,1234' stores 1234. A
	/// bad number, or a matching line without a second field, throws, and the single catch around
	/// the loop then skips every line after it.
	/// </summary>
	private void ParseStatistics(string text)
	{
		string[] lines = text.Split('\n');
		try
		{
			foreach (string line in lines)
			{
				string[] parts = line.Split(',');
				if (parts[0] == StringResolver.DecodeString(-814978614))
				{
					trafficCounters[StringResolver.DecodeString(-814992943)] = Convert.ToInt64(parts[1]);
				}
				else if (parts[0] == StringResolver.DecodeString(-814978589))
				{
					trafficCounters[StringResolver.DecodeString(-814992926)] = Convert.ToInt64(parts[1]);
				}
				else if (parts[0] == StringResolver.DecodeString(-814978811))
				{
					trafficCounters[StringResolver.DecodeString(-814992970)] = Convert.ToInt64(parts[1]);
				}
				else if (parts[0] == StringResolver.DecodeString(-814978786))
				{
					trafficCounters[StringResolver.DecodeString(-814992953)] = Convert.ToInt64(parts[1]);
				}
			}
		}
		catch { }
	}

	/// <summary>
	/// Returns the live dictionary, which ParseStatistics updates on the read thread.
	/// </summary>
	public override Dictionary<string, long> GetTrafficCounters()
	{
		return trafficCounters;
	}

	public ConfigFile GetProfile()
	{
		return profile;
	}

	public int GetPort()
	{
		return port;
	}

	/// <summary>
	/// Writes one line and flushes. Nothing is written unless the client is connected, which also
	/// keeps the lock from touching writer before RunSession creates it. Write errors are
	/// swallowed, so callers cannot tell whether a command was sent.
	/// </summary>
	private void WriteManagement(string command)
	{
		if (tcpClient.Connected)
		{
			try
			{
				// The stats timer and the read thread both write here.
				lock (writer)
				{
					writer.WriteLine(command);
					writer.Flush();
				}
			}
			catch { }
		}
	}

	/// <summary>
	/// Runs on its own thread, started by LaunchHelper. It ends on stopRequested, a read error, end
	/// of stream or an empty line, whichever comes first.
	/// </summary>
	private void ReadHelperOutput()
	{
		NamedPipeClientStream pipe = helperPipe;
		while (!stopRequested)
		{
			string line;
			try
			{
				line = helperReader.ReadLine();
			}
			catch
			{
				break;
			}
			if (line == null || line == string.Empty)
			{
				break;
			}
			HandleHelperLine(line);
		}
		// The pipe is closed with the reader and writer that were made on it.
		pipe.Dispose();
	}

	/// <summary>
	/// The first helper lines are the handshake. A fixed line ends everything; otherwise the first
	/// word must parse as an int and becomes the management port. A line that does not parse is
	/// logged and keeps the handshake open, so the next line is tried. After the handshake any
	/// newline-separated part containing a marker sets stopRequested.
	/// </summary>
	private void HandleHelperLine(string line)
	{
		if (isPaused)
		{
			LogMessage(StringResolver.DecodeString(-814978768) + line);
		}

		string timeFormat = StringResolver.DecodeString(-814981470);
		if (awaitingHandshake)
		{
			if (line == StringResolver.DecodeString(-814981473))
			{
				stopRequested = true;
				return;
			}
			string[] parts = line.Split(new char[] { ' ' }, 2);
			try
			{
				port = Convert.ToInt32(parts[0]);
			}
			catch
			{
				// A line that starts with the marker is logged without its first three characters.
				LogMessage(DateTime.Now.ToString(timeFormat) + (line.StartsWith(StringResolver.DecodeString(-814978751)) ? line.Remove(0, 3) : line));
				return;
			}
			// The handshake line is logged whole unless it contains a certain marker. In that case
			// only the text from the marker on is logged, and a line equal to one fixed value is
			// not logged.
			if (!line.Contains(StringResolver.DecodeString(-814982078)))
			{
				LogMessage(DateTime.Now.ToString(timeFormat) + (line.StartsWith(StringResolver.DecodeString(-814978751)) ? line.Remove(0, 3) : line));
			}
			else if (line != string.Empty && line != StringResolver.DecodeString(-814978733))
			{
				LogMessage(DateTime.Now.ToString(timeFormat) + line.Substring(line.IndexOf(StringResolver.DecodeString(-814982078))));
			}
			awaitingHandshake = false;
			return;
		}

		string cleaned = line.Replace(StringResolver.DecodeString(-814978741), string.Empty);
		foreach (string part in cleaned.Split('\n'))
		{
			LogMessage(DateTime.Now.ToString(timeFormat) + line);
			if (part.Contains(StringResolver.DecodeString(-814978694)))
			{
				stopRequested = true;
			}
		}
	}

	/// <summary>
	/// Runs on the worker thread until stopRequested, end of stream or a read error. Two substrings
	/// are stripped from every line, and empty results are skipped. A line whose first 18
	/// characters match a header starts a statistics block: the next line is skipped, the four
	/// after it are joined with a separator and parsed, and an error there ends the loop. Every
	/// other line goes to DispatchMessage.
	/// </summary>
	private void ReadManagement()
	{
		while (!stopRequested)
		{
			string line;
			try
			{
				line = reader.ReadLine();
			}
			catch
			{
				line = null;
			}
			if (line == null)
			{
				return;
			}
			line = line.Replace(StringResolver.DecodeString(-814981558), string.Empty).Replace(StringResolver.DecodeString(-814978741), string.Empty);
			if (line == string.Empty)
			{
				continue;
			}
			if (line.Length >= 18 && line.Substring(0, 18) == StringResolver.DecodeString(-814977400))
			{
				try
				{
					int count = 0;
					reader.ReadLine();
					string block = string.Empty;
					while (count < 4)
					{
						count++;
						block = block + reader.ReadLine() + StringResolver.DecodeString(-814981558);
					}
					ParseStatistics(block);
				}
				catch
				{
					break;
				}
			}
			else
			{
				DispatchMessage(line);
			}
		}
	}

	/// <summary>
	/// Strips two substrings and replaces two others in text typed into dialogs before that text is
	/// put into a management command line.
	/// </summary>
	private static string Sanitize(string text)
	{
		return text.Replace(StringResolver.DecodeString(-814978741), string.Empty).Replace(StringResolver.DecodeString(-814981558), string.Empty).Replace(StringResolver.DecodeString(-814998566), StringResolver.DecodeString(-814998575)).Replace(StringResolver.DecodeString(-814998346), StringResolver.DecodeString(-814977977));
	}

	/// <summary>
	/// Routes one management line. A leading '&gt;' is dropped and the text before the first colon
	/// picks the handler, while lines with no colon are ignored. The fields keep the colon:
	/// '&gt;X:a,b,c' gives kind 'X' and fields ':a', 'b', 'c', so tests on fields[0] see the colon
	/// first. Handlers that show dialogs block this thread, and with it the read loop, until the
	/// dialog closes.
	/// </summary>
	public void DispatchMessage(string message)
	{
		if (isPaused)
		{
			LogMessage(message);
		}
		if (message[0] == '>')
		{
			message = message.Substring(1);
		}
		int separator = message.IndexOf(':');
		if (separator == -1)
		{
			return;
		}
		string kind = message.Substring(0, separator);
		string[] fields = message.Substring(separator).Split(',');

		if (kind == StringResolver.DecodeString(-814977375))
		{
			HandleStateChange(fields[1], fields[2], fields[3]);
			return;
		}

		if (kind == StringResolver.DecodeString(-814977355))
		{
			if (fields[0].Contains(StringResolver.DecodeString(-814977352)))
			{
				WriteManagement(StringResolver.DecodeString(-814977313));
				return;
			}
		}
		else if (kind == StringResolver.DecodeString(-814977311))
		{
			// The number after the last '=' becomes helperProcessId and is acknowledged at once.
			if (fields[0].Contains(StringResolver.DecodeString(-814977289)))
			{
				string[] pidParts = fields[0].Split('=');
				helperProcessId = Convert.ToInt32(pidParts[pidParts.Length - 1]);
				WriteManagement(StringResolver.DecodeString(-814977286));
				return;
			}
			if (fields[0] == StringResolver.DecodeString(-814977521))
			{
				Thread.Sleep(100);
				WriteManagement(StringResolver.DecodeString(-814977474));
				return;
			}
			if (fields[0] == StringResolver.DecodeString(-814977462))
			{
				Thread.Sleep(100);
				WriteManagement(StringResolver.DecodeString(-814977409));
				return;
			}
			// The request name is the text between the first pair of single quotes, with one
			// substring removed. A matching pending secret, stored by SubmitUserPass or
			// StoreCredentials, is sent after a 500 ms pause and then removed, so it goes out at
			// most once; an unknown name is ignored.
			if (fields[0].Contains(StringResolver.DecodeString(-814977137)))
			{
				string secretKey = fields[0].Split('\'')[1].Replace(StringResolver.DecodeString(-814977114), string.Empty);
				if (pendingSecrets.ContainsKey(secretKey))
				{
					string command = string.Format(StringResolver.DecodeString(-814977106), secretKey, CredentialVault.ToPlainText(pendingSecrets[secretKey]));
					Thread.Sleep(500);
					WriteManagement(command);
					pendingSecrets.Remove(secretKey);
					return;
				}
			}
			else if (fields[0].Contains(StringResolver.DecodeString(-814977086)))
			{
				stopRequested = true;
				return;
			}
		}
		else if (kind == StringResolver.DecodeString(-814977050))
		{
			// The remote host and port are taken only while hostAddress is empty. The text is read
			// from 28 characters after the marker's start (31 for the second marker) and split on
			// ':', so a tail 'A:443' gives host A and port 443. Two substrings are then removed
			// from the host.
			if (hostAddress == string.Empty)
			{
				int remoteIndex = fields[2].IndexOf(StringResolver.DecodeString(-814977048));
				if (remoteIndex > -1)
				{
					string[] remoteParts = fields[2].Substring(remoteIndex + 28).Split(':');
					pingAddress = remoteParts[0].Replace(StringResolver.DecodeString(-814977269), string.Empty).Replace(StringResolver.DecodeString(-814977253), string.Empty);
					hostAddress = remoteParts[0].Replace(StringResolver.DecodeString(-814977269), string.Empty).Replace(StringResolver.DecodeString(-814977253), string.Empty);
					remotePort = Convert.ToInt32(remoteParts[1]);
					OnPairReported(nameLabel, pingAddress);
				}
				else
				{
					remoteIndex = fields[2].IndexOf(StringResolver.DecodeString(-814977228));
					if (remoteIndex > -1)
					{
						string[] remoteParts = fields[2].Substring(remoteIndex + 31).Split(':');
						pingAddress = remoteParts[0].Replace(StringResolver.DecodeString(-814977269), string.Empty).Replace(StringResolver.DecodeString(-814977253), string.Empty);
						hostAddress = remoteParts[0].Replace(StringResolver.DecodeString(-814977269), string.Empty).Replace(StringResolver.DecodeString(-814977253), string.Empty);
						remotePort = Convert.ToInt32(remoteParts[1]);
						OnPairReported(nameLabel, pingAddress);
					}
				}
			}
			// Everything from the third field on is logged behind a timestamp, rejoined with a
			// separator.
			string[] logParts = new string[fields.Length - 2];
			Array.Copy(fields, 2, logParts, 0, fields.Length - 2);
			string entry = DateTime.Now.ToString(StringResolver.DecodeString(-814977198)) + string.Join(StringResolver.DecodeString(-814978067), logParts);
			LogMessage(entry);
			return;
		}
		else if (kind == StringResolver.DecodeString(-814977175))
		{
			// Credential messages are handled only when fields[0] lacks a certain marker. The
			// credential type is the text between the first pair of single quotes.
			if (fields[0].IndexOf(StringResolver.DecodeString(-814977160)) == -1)
			{
				string credentialType = fields[0].Split('\'')[1];
				string joined = string.Join(StringResolver.DecodeString(-814978067), fields);
				// A failure message that carries a challenge is parsed with a regex into flags, a
				// state id, a base64 UTF-8 user name and a prompt text. With a given flag the user
				// is asked for a response, and without it an empty response is stored. Either way
				// StoreCredentials only queues answers for later requests, and a non-matching
				// regex does nothing.
				if (fields[0].Contains(StringResolver.DecodeString(-814977910)) && joined.Contains(StringResolver.DecodeString(-814977876)))
				{
					string pattern = StringResolver.DecodeString(-814977872);
					Match match = Regex.Match(joined, pattern, RegexOptions.Singleline);
					if (match.Success)
					{
						string[] flags = match.Groups[StringResolver.DecodeString(-814978048)].Value.Split(',');
						string stateId = match.Groups[StringResolver.DecodeString(-814978028)].Value;
						string challengeUser = Encoding.UTF8.GetString(Convert.FromBase64String(match.Groups[StringResolver.DecodeString(-814978022)].Value));
						string challengeText = match.Groups[StringResolver.DecodeString(-814978007)].Value;
						if (flags.Contains(StringResolver.DecodeString(-814977985)))
						{
							challengePending = true;
							PasswordPromptForm challengePrompt = new PasswordPromptForm();
							challengePrompt.SetMessage(challengeText);
							challengePrompt.ShowDialog();
							if (challengePrompt.DialogResult == DialogResult.Cancel)
							{
								Disconnect();
							}
							else if (challengePrompt.DialogResult == DialogResult.OK)
							{
								StoreCredentials(Sanitize(challengePrompt.passwordTextBox.Text), stateId, challengeUser);
							}
							challengePrompt.Dispose();
							return;
						}
						StoreCredentials(string.Empty, stateId, challengeUser);
						return;
					}
				}
				else
				{
					// A failure without a challenge shows a dialog and deals with stored
					// credentials. For the given type, stored ones are kept but flagged for
					// prefill, while typed ones cause the profile's vault entry to be removed. Any
					// other type has its keyed entry removed however it was entered.
					if (fields[0].Contains(StringResolver.DecodeString(-814977910)))
					{
						string failTitle;
						string failText;
						if (credentialType == StringResolver.DecodeString(-814977976))
						{
							if (usedStoredCredentials)
							{
								failTitle = Localizer.Translate(StringResolver.DecodeString(-814977965), StringResolver.DecodeString(-814992767));
								failText = Localizer.Translate(StringResolver.DecodeString(-814977932), StringResolver.DecodeString(-814977655));
								reuseSavedCredentials = true;
							}
							else
							{
								failTitle = Localizer.Translate(StringResolver.DecodeString(-814994064), StringResolver.DecodeString(-814992767));
								failText = Localizer.Translate(StringResolver.DecodeString(-814992731), StringResolver.DecodeString(-814977739));
								string[] failedParts = profile.GetFirstLineParts();
								CredentialVault.RemoveEntry(GetMessageName(), failedParts[0], failedParts[1]);
							}
						}
						else if (usedStoredCredentials)
						{
							failTitle = Localizer.Translate(StringResolver.DecodeString(-814976370), StringResolver.DecodeString(-814977910));
							failText = Localizer.Translate(StringResolver.DecodeString(-814976346), StringResolver.DecodeString(-814976326));
							CredentialVault.RemoveByKey(credentialType, baseDirectory);
						}
						else
						{
							failTitle = Localizer.Translate(StringResolver.DecodeString(-814976411), StringResolver.DecodeString(-814977910));
							failText = Localizer.Translate(StringResolver.DecodeString(-814976395), StringResolver.DecodeString(-814976127));
							CredentialVault.RemoveByKey(credentialType, baseDirectory);
						}
						AppEnvironment.ShowOptionsDialog(failTitle, failText, false, null, null, true, false, false, false, false, false);
						return;
					}

					// While no challenge is pending, a request that mentions a user gets a user
					// name and password, and any other request gets only a password. Stored values
					// are tried first when the saving flag is set, and usedStoredCredentials
					// records which source was used.
					if (!challengePending)
					{
						int userIndex = fields[0].IndexOf(StringResolver.DecodeString(-814976061));
						if (userIndex > -1)
						{
							string savedUser = null;
							string savedPassword = null;
							if (SettingsStore.IsFlagSet(StringResolver.DecodeString(-814976037)))
							{
								// For the proxy type, the vault is looked up by the host and port
								// words of the profile's first value, and a missing value leaves
								// both empty.
								if (credentialType == StringResolver.DecodeString(-814998902))
								{
									string proxyHost = string.Empty;
									string proxyPort = string.Empty;
									try
									{
										string proxyValue = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814999437))[0];
										if (proxyValue != string.Empty)
										{
											proxyHost = proxyValue.Split(' ')[0];
											proxyPort = proxyValue.Split(' ')[1];
										}
									}
									catch { }
									string[] proxyCredentials = CredentialVault.LookupCredentials(proxyHost, proxyPort);
									if (proxyCredentials != null)
									{
										savedUser = proxyCredentials[0];
										savedPassword = proxyCredentials[1];
									}
								}
								else
								{
									string[] profileParts = profile.GetFirstLineParts();
									string[] profileCredentials = CredentialVault.FindCredentials(GetMessageName(), profileParts[0], profileParts[1]);
									// Vault credentials are skipped when flagged for prefill, so
									// they go into the dialog instead of being resent.
									if (profileCredentials != null && !reuseSavedCredentials)
									{
										savedUser = profileCredentials[0];
										savedPassword = profileCredentials[1];
									}
								}
							}

							// An empty stored user counts as none, and a missing stored password
							// is sent as empty.
							if (savedUser != null && savedUser != string.Empty)
							{
								if (savedPassword == null)
								{
									savedPassword = string.Empty;
								}
								SubmitUserPass(savedUser, savedPassword, credentialType, false);
								usedStoredCredentials = true;
								return;
							}

							PasswordDialog dialog = new PasswordDialog();
							if (credentialType == StringResolver.DecodeString(-814998902))
							{
								dialog.ShowSimplePrompt();
							}
							else
							{
								dialog.ShowPrompt(GetDisplayName());
								if (reuseSavedCredentials)
								{
									string[] retryParts = profile.GetFirstLineParts();
									string[] retryCredentials = CredentialVault.FindCredentials(GetMessageName(), retryParts[0], retryParts[1]);
									if (retryCredentials != null)
									{
										dialog.UserNameBox.Text = retryCredentials[0];
										dialog.PasswordBox.Text = retryCredentials[1];
										dialog.RememberCheckBox.Checked = true;
									}
									reuseSavedCredentials = false;
								}
							}
							dialog.ShowDialog();
							if (dialog.DialogResult == DialogResult.Cancel)
							{
								// Cancel disconnects, and a dialog closed any other way than OK or
								// Cancel sends nothing.
								Disconnect();
							}
							else if (dialog.DialogResult == DialogResult.OK)
							{
								usedStoredCredentials = false;
								SubmitUserPass(Sanitize(dialog.UserNameBox.Text), Sanitize(dialog.PasswordBox.Text), credentialType, dialog.RememberCheckBox.Checked);
							}
							dialog.Dispose();
							return;
						}

						// Password-only path: a non-empty keyed password from the vault is sent
						// straight away, and otherwise the user is asked.
						string storedPassword = null;
						if (SettingsStore.IsFlagSet(StringResolver.DecodeString(-814976037)))
						{
							storedPassword = CredentialVault.GetPassword(credentialType, baseDirectory);
						}
						if (storedPassword != null && storedPassword != string.Empty)
						{
							SubmitPassword(storedPassword, credentialType, false);
							usedStoredCredentials = true;
							return;
						}

						PasswordDialog2 passwordDialog = new PasswordDialog2();
						passwordDialog.SetMessage(GetDisplayName());
						passwordDialog.ShowDialog();
						if (passwordDialog.DialogResult == DialogResult.Cancel)
						{
							Disconnect();
						}
						else if (passwordDialog.DialogResult == DialogResult.OK)
						{
							usedStoredCredentials = false;
							SubmitPassword(Sanitize(passwordDialog.PasswordBox.Text), credentialType, passwordDialog.OptionCheckBox.Checked);
						}
						passwordDialog.Dispose();
						return;
					}

					// With a challenge pending, the queued answer is written raw, not wrapped in a
					// command format, and the flag is cleared.
					if (challengePending && pendingSecrets.ContainsKey(StringResolver.DecodeString(-814976015)))
					{
						challengePending = false;
						WriteManagement(CredentialVault.ToPlainText(pendingSecrets[StringResolver.DecodeString(-814976015)]));
						pendingSecrets.Remove(StringResolver.DecodeString(-814976015));
						return;
					}
				}
			}
		}
		else if (kind == StringResolver.DecodeString(-814976243))
		{
			// With a marker present, each whitespace-separated entry of a profile value opens its
			// own selection dialog listing that tool's entries. OK sends the chosen value through
			// SendCommand and Cancel calls Disconnect, while the loop still goes on to any later
			// entries.
			int toolIndex = fields[0].IndexOf(StringResolver.DecodeString(-814976228));
			if (toolIndex > -1)
			{
				// Splitting on an empty separator array splits on whitespace; runs of it make no
				// entries. Each entry shows its own selection dialog, and one pair of surrounding
				// quotes is removed first.
				string[] entries = profile.GetPlainValue(StringResolver.DecodeString(-814998643)).Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
				string[] items = null;
				foreach (string entry in entries)
				{
					string toolName = entry;
					if (entry[0] == '"' && entry[entry.Length - 1] == '"')
					{
						toolName = entry.Substring(1, entry.Length - 2);
					}
					items = AppEnvironment.ListToolEntries(toolName);
					SelectionDialog selection = new SelectionDialog();
					selection.StartPosition = FormStartPosition.CenterScreen;
					selection.SetItems(items);
					selection.ShowDialog();
					if (selection.DialogResult == DialogResult.Cancel)
					{
						Disconnect();
					}
					else if (selection.DialogResult == DialogResult.OK)
					{
						string selected = selection.SelectedValueBox.Text.Replace(StringResolver.DecodeString(-814998566), StringResolver.DecodeString(-814998575)).Replace(StringResolver.DecodeString(-814998346), StringResolver.DecodeString(-814977977));
						SendCommand(selected);
					}
					selection.Dispose();
				}
				return;
			}

			string header;
			string promptText;
			// Otherwise this is a request prompt. A regex separator may split fields[0] into a
			// header and the prompt text; without it, a default prompt is built from the request
			// name between the first single quotes. OK sends the typed value through SendNotice
			// under that name.
			if (fields[0].Contains(StringResolver.DecodeString(-814976198)))
			{
				string[] headerParts = Regex.Split(fields[0], StringResolver.DecodeString(-814976198));
				header = headerParts[0];
				promptText = headerParts[1];
			}
			else
			{
				header = fields[0];
				promptText = null;
			}
			string requestName = header.Split('\'')[1];
			if (promptText == null)
			{
				promptText = string.Format(StringResolver.DecodeString(-814976179), requestName);
			}
			PasswordPromptForm requestPrompt = new PasswordPromptForm();
			requestPrompt.SetMessage(promptText);
			requestPrompt.ShowDialog();
			if (requestPrompt.DialogResult == DialogResult.Cancel)
			{
				Disconnect();
			}
			else if (requestPrompt.DialogResult == DialogResult.OK)
			{
				SendNotice(Sanitize(requestPrompt.passwordTextBox.Text), requestName);
			}
			requestPrompt.Dispose();
			return;
		}
		else if (kind == StringResolver.DecodeString(-814976869))
		{
			// On a failure marker, the credential under a fixed key is removed from the vault in
			// both branches, and only the message depends on whether stored credentials were used.
			int failIndex = fields[0].IndexOf(StringResolver.DecodeString(-814976849));
			if (failIndex > -1)
			{
				string credentialKey = StringResolver.DecodeString(-814976802);
				string title;
				string text;
				if (usedStoredCredentials)
				{
					title = Localizer.Translate(StringResolver.DecodeString(-814976370), StringResolver.DecodeString(-814977910));
					text = Localizer.Translate(StringResolver.DecodeString(-814976346), StringResolver.DecodeString(-814976792));
					CredentialVault.RemoveByKey(credentialKey, baseDirectory);
				}
				else
				{
					title = Localizer.Translate(StringResolver.DecodeString(-814976411), StringResolver.DecodeString(-814977910));
					text = Localizer.Translate(StringResolver.DecodeString(-814976395), StringResolver.DecodeString(-814976127));
					CredentialVault.RemoveByKey(credentialKey, baseDirectory);
				}
				AppEnvironment.ShowOptionsDialog(title, text, false, null, null, true, false, false, false, false, false);
			}
		}
	}

	/// <summary>
	/// When remember is set, the pair is saved to the vault: by proxy host and port for the proxy
	/// type, or by the profile's first line parts otherwise. An optional setting keeps the user
	/// name. Only the user name is sent now; the password is queued in pendingSecrets under the
	/// credential type, and DispatchMessage sends it when that name is requested.
	/// </summary>
	private void SubmitUserPass(string userName, string password, string credentialType, bool remember)
	{
		if (remember)
		{
			if (credentialType == StringResolver.DecodeString(-814998902))
			{
				string proxyHost = string.Empty;
				string proxyPort = string.Empty;
				try
				{
					string proxyValue = ((IniFile)profile).GetMultiValue(StringResolver.DecodeString(-814999437))[0];
					if (proxyValue != string.Empty)
					{
						proxyHost = proxyValue.Split(' ')[0];
						proxyPort = proxyValue.Split(' ')[1];
					}
				}
				catch { }
				CredentialVault.AddCredential(proxyHost, proxyPort, userName, password);
			}
			else
			{
				string[] profileParts = profile.GetFirstLineParts();
				CredentialVault.AddEntry(GetMessageName(), profileParts[0], profileParts[1], userName, password);
			}
		}
		if (SettingsStore.IsFlagSet(StringResolver.DecodeString(-814992336)))
		{
			SettingsStore.SetValue(StringResolver.DecodeString(-814992305), userName);
		}
		pendingSecrets[credentialType] = CredentialVault.ToSecureString(password);
		WriteManagement(string.Format(StringResolver.DecodeString(-814976633), credentialType, userName));
	}

	/// <summary>
	/// Unlike SubmitUserPass, the password goes into the command at once. It is stored under the
	/// credential type and profile only when remember is set.
	/// </summary>
	private void SubmitPassword(string password, string credentialType, bool remember)
	{
		WriteManagement(string.Format(StringResolver.DecodeString(-814976614), credentialType, password));
		if (remember)
		{
			CredentialVault.AddKeyedEntry(password, credentialType, baseDirectory);
		}
	}

	/// <summary>
	/// Wraps the value in a fixed command format and writes it.
	/// </summary>
	public void SendCommand(string value)
	{
		WriteManagement(string.Format(StringResolver.DecodeString(-814976579), value));
	}

	/// <summary>
	/// Writes the value under the given request name in a fixed command format.
	/// </summary>
	public void SendNotice(string value, string name)
	{
		WriteManagement(string.Format(StringResolver.DecodeString(-814976549), name, value));
	}

	/// <summary>
	/// Queues two answers and sends nothing. One is built from the user name and the other joins
	/// the state id and the response. The first is sent raw on the next credential message while a
	/// challenge is pending, and the second when a secret request names its key.
	/// </summary>
	public void StoreCredentials(string response, string stateId, string userName)
	{
		pendingSecrets[StringResolver.DecodeString(-814976015)] = CredentialVault.ToSecureString(string.Format(StringResolver.DecodeString(-814976515), userName));
		pendingSecrets[StringResolver.DecodeString(-814977976)] = CredentialVault.ToSecureString(StringResolver.DecodeString(-814976751) + stateId + StringResolver.DecodeString(-814976730) + response);
	}

	/// <summary>
	/// Checks helperProcessId once a second, up to five times. It returns as soon as the process is
	/// gone, cannot be read, or has a different name. Only if the process is still running under
	/// the expected name after all five checks, about 5 s, is a service command sent with its id.
	/// </summary>
	public void WatchParentProcess()
	{
		int processId = helperProcessId;
		int checks = 0;
		while (checks < 5)
		{
			try
			{
				Process process = Process.GetProcessById(processId);
				if (process.ProcessName != StringResolver.DecodeString(-814986724))
				{
					return;
				}
			}
			catch
			{
				return;
			}
			checks++;
			Thread.Sleep(1000);
		}
		string[] command = new string[] { StringResolver.DecodeString(-814976721), processId.ToString() };
		AppEnvironment.RunServiceCommand(command, true);
	}
}
