using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.NetworkInformation;

/// <summary>
/// The base of every connection: its state and kind, the listeners that follow it, its message
/// log, its traffic and the tools its settings name.
/// </summary>
public abstract class NetworkMonitor
{
	public const int StateDisconnected = 0;
	public const int StateConnecting = 1;
	public const int StateConnected = 2;
	public const int StateFailed = 3;
	public const int StateBlocked = 4;
	public const int StateUnknown = 5;
	public const int StateReconnecting = 6;

	// The kinds of profile, one for each store.
	public const int Primary = 0;
	public const int Secondary = 1;
	public const int Tertiary = 2;

	public delegate void TrafficHandler(object item, long sent, long received);
	public delegate void StatusHandler(object item, int state);
	public delegate void TextHandler(object item, string text);
	public delegate void PairHandler(object item, string nameLabel, string pingAddress);
	public delegate void LinesHandler(object item, List<string> lines);

	protected int state = StateDisconnected;
	protected string baseDirectory;
	protected IniFile settings;
	public int messageIndex = Primary;
	protected NetworkInterface activeInterface;
	protected string nameLabel = string.Empty;
	protected string pingAddress = string.Empty;
	protected string hostAddress = string.Empty;
	// The tunnel's gateway and interface index, read by the update checks.
	public string fallbackAddress;
	public int retryCount;
	protected DateTime startTime;
	protected bool isPaused;
	protected bool isReady;
	protected bool isEnabled;

	private TrafficHandler trafficListeners;
	private StatusHandler statusListeners;
	private TextHandler messageListeners;
	private PairHandler pairListeners;
	private LinesHandler linesListeners;
	private readonly List<string> messageLog = new List<string>();
	private readonly Dictionary<string, long> trafficTotals = new Dictionary<string, long>();

	public abstract void BeginSession();

	public abstract void Disconnect();

	public abstract bool TryResolveAddress();

	public void AddTrafficListener(TrafficHandler handler) { trafficListeners += handler; }
	public void RemoveTrafficListener(TrafficHandler handler) { trafficListeners -= handler; }
	public void AddStatusListener(StatusHandler handler) { statusListeners += handler; }
	public void RemoveStatusListener(StatusHandler handler) { statusListeners -= handler; }
	public void AddMessageListener(TextHandler handler) { messageListeners += handler; }
	public void RemoveMessageListener(TextHandler handler) { messageListeners -= handler; }
	public void AddPairListener(PairHandler handler) { pairListeners += handler; }
	public void RemovePairListener(PairHandler handler) { pairListeners -= handler; }
	public void AddLinesListener(LinesHandler handler) { linesListeners += handler; }
	public void RemoveLinesListener(LinesHandler handler) { linesListeners -= handler; }

	/// <summary>
	/// Sets the state and tells the status listeners; -1 keeps the state and tells them again, as
	/// a renamed profile does to refresh its menu texts.
	/// </summary>
	public void SetState(int newState)
	{
		if (newState != -1)
		{
			state = newState;
		}
		StatusHandler listeners = statusListeners;
		if (listeners != null)
		{
			listeners(this, state);
		}
	}

	public int GetState()
	{
		return state;
	}

	public void LogMessage(string line)
	{
		lock (messageLog)
		{
			messageLog.Add(line);
		}
		LinesHandler listeners = linesListeners;
		if (listeners != null)
		{
			listeners(this, new List<string> { line });
		}
	}

	/// <summary>
	/// The whole log, each line ended by the separator the details window appends lines with.
	/// </summary>
	public string JoinMessageLog()
	{
		string text = string.Empty;
		lock (messageLog)
		{
			foreach (string line in messageLog)
			{
				text = text + line + StringResolver.DecodeString(-814993133);
			}
		}
		return text;
	}

	public void ClearMessageLog()
	{
		lock (messageLog)
		{
			messageLog.Clear();
		}
	}

	public void OnMessageReceived(string text)
	{
		TextHandler listeners = messageListeners;
		if (listeners != null)
		{
			listeners(this, text);
		}
	}

	public void OnPairReported(string name, string address)
	{
		PairHandler listeners = pairListeners;
		if (listeners != null)
		{
			listeners(this, name, address);
		}
	}

	/// <summary>
	/// Keeps the interface's byte totals for the details window and tells the traffic listeners.
	/// </summary>
	public void UpdateTraffic(long sent, long received)
	{
		trafficTotals[StringResolver.DecodeString(-814992970)] = sent;
		trafficTotals[StringResolver.DecodeString(-814992953)] = received;
		TrafficHandler listeners = trafficListeners;
		if (listeners != null)
		{
			listeners(this, sent, received);
		}
	}

	public virtual Dictionary<string, long> GetTrafficCounters()
	{
		return trafficTotals;
	}

	/// <summary>
	/// The time connected, as hours:minutes:seconds; empty while not connected.
	/// </summary>
	public string FormatElapsed()
	{
		if (state != StateConnected)
		{
			return string.Empty;
		}
		TimeSpan elapsed = DateTime.Now - startTime;
		return string.Format("{0:00}:{1:00}:{2:00}", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
	}

	/// <summary>
	/// Looks up the first word of each entry (a host, or a host with its port and protocol); the
	/// first one that resolves becomes the ping address.
	/// </summary>
	public bool ProbeHosts(IEnumerable<string> hosts)
	{
		if (hosts == null)
		{
			return false;
		}
		foreach (string entry in hosts)
		{
			if (string.IsNullOrEmpty(entry))
			{
				continue;
			}
			// A name that does not resolve comes back as it is, which is no address.
			string address = AppEnvironment.ResolveHostAddress(entry.Trim().Split(' ')[0]);
			IPAddress parsed;
			if (IPAddress.TryParse(address, out parsed))
			{
				pingAddress = address;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The profile's name (its main value), or its folder's name when it has none.
	/// </summary>
	public string GetDisplayName()
	{
		try
		{
			return settings.GetMainValue();
		}
		catch (KeyNotFoundException)
		{
			return baseDirectory;
		}
	}

	public string GetMessageName()
	{
		return baseDirectory;
	}

	public string GetNameLabel()
	{
		return nameLabel;
	}

	public string GetPingAddress()
	{
		return pingAddress;
	}

	public int GetMessageIndex()
	{
		return messageIndex;
	}

	public IniFile GetSettings()
	{
		return settings;
	}

	public string GetStateName()
	{
		switch (state)
		{
			case StateConnected: return "Connected";
			case StateConnecting: return "Connecting";
			case StateFailed: return "Disconnecting";
			case StateBlocked: return "Blocked";
			case StateUnknown: return "Unknown";
			case StateReconnecting: return "Reconnecting";
			default: return "Disconnected";
		}
	}

	/// <summary>
	/// The same images the tray menu shows for each state.
	/// </summary>
	public Image GetStatusImage()
	{
		if (state == StateConnected)
		{
			return LocalizedResources.GetBitmap29();
		}
		if (state == StateConnecting || state == StateFailed || state == StateReconnecting)
		{
			return LocalizedResources.GetBitmap30();
		}
		return LocalizedResources.GetBitmap31();
	}

	public bool IsOperational()
	{
		return state == StateConnected || state == StateConnecting || state == StateReconnecting;
	}

	public bool IsReady()
	{
		return isReady;
	}

	public void SetReady(bool ready)
	{
		isReady = ready;
	}

	public override string ToString()
	{
		return GetDisplayName();
	}

	/// <summary>
	/// Whether the profile asks to be connected when the program starts.
	/// </summary>
	public bool ValidateSettings()
	{
		return settings.GetFlagState();
	}

	/// <summary>
	/// Runs the profile's command for after a disconnect.
	/// </summary>
	public bool RunLaunchTool()
	{
		return RunCommand(settings.GetSetting(StringResolver.DecodeString(-815003404)));
	}

	/// <summary>
	/// Runs the profile's script for the current step: the one after the connect once connected,
	/// otherwise the one before it. Returns whether it ran and ended without error.
	/// </summary>
	public bool RunProfileScript()
	{
		if (state == StateConnected)
		{
			return RunCommand(settings.GetSetting(StringResolver.DecodeString(-815003426)));
		}
		return RunCommand(settings.GetSetting(StringResolver.DecodeString(-815003462)));
	}

	/// <summary>
	/// Runs the command the options name for every connect.
	/// </summary>
	public bool RunDefaultTool()
	{
		return RunCommand(SettingsStore.GetValue(StringResolver.DecodeString(-814979028)));
	}

	/// <summary>
	/// After a failed start, takes a new snapshot of the networks, so the next try sees the
	/// adapters as they are now.
	/// </summary>
	public void RunActivation()
	{
		NetworkHelper.RefreshNetworkState();
	}

	/// <summary>
	/// Runs a command line (program, then its arguments) and waits for it; false when it cannot
	/// start or ends with an error code.
	/// </summary>
	private bool RunCommand(string commandLine)
	{
		if (string.IsNullOrEmpty(commandLine))
		{
			return false;
		}
		// Quotes are kept on the arguments, so an argument with spaces stays one argument.
		List<string> parts = settings.SplitArguments(commandLine.Trim(), true);
		int exitCode;
		AppEnvironment.RunProcess(parts[0].Trim('"'), string.Join(" ", parts.GetRange(1, parts.Count - 1).ToArray()), -1, out exitCode);
		return exitCode == 0;
	}
}
