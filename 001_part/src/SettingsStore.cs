using System.Collections.Generic;
using System.IO;
using System.Threading;

/// <summary>
/// Global state.
/// </summary>
public static class SettingsStore
{
	public static List<ProfileSnapshot> Entries;
	
	/// <summary>
	/// Global options.
	/// </summary>
	public static Dictionary<string, string> Values;

	/// <summary>
	/// Path to the options file.
	/// </summary>
	static string optionsPath;

	/// <summary>
	/// Path to the file containing Windows-specific options.
	/// </summary>
	static string windowsOptionsPath;

	/// <summary>
	/// We use this to synchronize file I/O between threads.
	/// </summary>
	static Semaphore fileLock;

	/// <summary>
	/// Initialize files and defaults.
	/// </summary>
	public static void Load()
	{
		optionsPath = Path.Combine(AppEnvironment.GetDataRootPath(), "Options");
		windowsOptionsPath = Path.Combine(AppEnvironment.GetEntryAssemblyDirectory(), "WindowsOptions");
		// One permit, so only one Save writes the options file at a time.
		fileLock = new Semaphore(1, 1);

		Values = new Dictionary<string, string>() {
			{ "AlwaysConnect", "1" },
			{ "AutoConnect", "1" },
			{ "WindowsLaunchOnStartup", "0" },
			{ "CustomFlagActive", "0" },
			{ "LaunchOnStartup", "" },
			{ "RestartIPsecOnConnect", "1" },
			{ "PromptToAddMissingVpnProfiles", "1" },
			{ "OpenVpnActive", "1" },
			{ "MinToTray", "0" },
			{ "HighlightTruncateCoefficient", "50" },
			{ "StartMin", "0" },
			{ "ClientDesignTheme", "0" },
			{ "AutomaticProxySettingDetectionInternetExplorerCompatibility", "0" },
			{ "AlwaysRepairWindowsVpn", "" },
			{ "AlwaysChangeToPreferredDnsServer", "" },
			{ "RestartSystemVpnServiceOnConnect", "0" },
			{ "OpenVpnWssActive", "0" },
			{ "SystemVpnActive", "1" },
			{ "WindowsCAGenerationActive", "1" },
		};

		if (!File.Exists(optionsPath))
		{
			// On first run the defaults are written before Entries is set, so the saved file holds
			// the defaults and whatever Entries held before, null unless already assigned.
			XmlConfigFile.SaveSettings(optionsPath, Values, Entries);

			Entries = new List<ProfileSnapshot>();
		}
		else
		{
			XmlConfigFile.LoadSettings(optionsPath, out Dictionary<string, string> options, out Entries);

			// Any options in the file override the default options.
			foreach (var option in options)
				Values[option.Key] = option.Value;
		}
		
		// Values from WindowsOptions override both the defaults and the saved Options file, and
		// the merged result is written back to Options, so these values persist after this file is
		// gone.
		if (File.Exists(windowsOptionsPath))
		{
			XmlConfigFile.LoadSettings(windowsOptionsPath, out Dictionary<string, string> windowsOptions, out List<ProfileSnapshot> _);

			// Any options in the file override the default options.
			foreach (var option in windowsOptions)
				Values[option.Key] = option.Value;

			// This write happens without fileLock; Load creates the semaphore itself, so Save must
			// not be called before Load.
			XmlConfigFile.SaveSettings(optionsPath, Values, Entries);
		}

		// The first call's result decides whether RestartSystemVpnServiceOnConnect is forced on
		// below; its meaning comes from AppEnvironment.
		bool vpnInstalled = AppEnvironment.SetStartupRegistration(true, true);

		// When the flag is set but the first call returned false, a second call with false as the
		// second argument is made and Load returns before the final sync.
		if (IsFlagSet("RestartSystemVpnServiceOnConnect") && !vpnInstalled)
		{
			AppEnvironment.SetStartupRegistration(true, false);

			return;
		}

		// The value we want to set doesn't match the current global option value, so change it.
		if (vpnInstalled && !IsFlagSet("RestartSystemVpnServiceOnConnect")) 
			SetBoolFlag("RestartSystemVpnServiceOnConnect", true);
	}

	/// <summary>
	/// Save global options to the options file.
	/// </summary>
	public static void Save()
	{
		fileLock.WaitOne();
		try
		{
			XmlConfigFile.SaveSettings(optionsPath, Values, Entries);
		}
		finally
		{
			fileLock.Release();
		}
	}

	/// <summary>
	/// Update options to those from the given options file.
	/// </summary>
	/// <param name="path"></param>
	public static void MergeFrom(string path)
	{
		// Entries from the merged file are discarded; only key/value options are taken, and
		// nothing is saved here.
		XmlConfigFile.LoadSettings(path, out Dictionary<string, string> options, out List<ProfileSnapshot> _);

		// Any options in the file override the default options.
		foreach (var option in options)
			Values[option.Key] = option.Value;
	}

	/// <summary>
	/// Remove option if it's present and save global program options to disk.
	/// </summary>
	/// <param name="key"></param>
	public static void RemoveAndSave(string key)
	{
		// Unlike RemoveValue, this saves even when the key was absent.
		if (Values.ContainsKey(key)) Values.Remove(key);

		Save();
	}

	/// <summary>
	/// Returns true if the specified option is present and equal to 1, false otherwise.
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	public static bool IsFlagSet(string key)
	{
		// Only the exact string "1" counts as set; "true", " 1" or a missing key all read as
		// false.
		if (Values.ContainsKey(key) && Values[key] == "1") return true;

		return false;
	}

	/// <summary>
	/// Add or change the specified option and save it to disk.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="val"></param>
	public static void SetBoolFlag(string key, bool val)
	{
		if (val)
			Values[key] = "1";
		else
			Values[key] = "0";

		Save();
	}

	/// <summary>
	/// Returns the selected option. May return null (global options never got initialized), 
	/// an empty string (option not found), or the option value (if found).
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	public static string GetValue(string key)
	{
		// Global options never got loaded.
		if (Values == null) return null;

		// A missing key and a key stored as an empty string both return string.Empty, so callers
		// cannot tell them apart.
		if (!Values.ContainsKey(key)) return string.Empty;

		if (Values.ContainsKey(key)) return Values[key];

		return string.Empty;
	}

	/// <summary>
	/// Change the selected option. If option doesn't exist, add it. Saves options to disk.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="val"></param>
	public static void SetValue(string key, string val)
	{
		Values[key] = val;

		Save();
	}

	/// <summary>
	/// If the specified option is present, remove it and save to disk.
	/// </summary>
	/// <param name="key"></param>
	public static void RemoveValue(string key)
	{
		// Nothing is written to disk when the key is absent.
		if (Values.ContainsKey(key))
		{
			Values.Remove(key);

			Save();
		}
	}

	/// <summary>
	/// Returns the list of saved profiles.
	/// </summary>
	/// <returns></returns>
	public static List<ProfileSnapshot> GetEntries()
	{
		// Returns the live list, so changes made by the caller are not saved until the next Save.
		return Entries;
	}

	/// <summary>
	/// Replace the list of saved profiles. Save global options to disk.
	/// </summary>
	/// <param name="list"></param>
	public static void SetEntries(List<ProfileSnapshot> list)
	{
		Entries = list;
		Save();
	}

	/// <summary>
	/// Add a profile to the list of saved profiles. Save global options to disk.
	/// </summary>
	/// <param name="vpn"></param>
	public static void AddEntry(ProfileSnapshot vpn)
	{
		// Throws if Entries is null, which can happen when a settings file held no profiles.
		Entries.Add(vpn);
		Save();
	}

	/// <summary>
	/// Returns true if the "FirewallEnabled" option is set, false otherwise.
	/// </summary>
	/// <returns></returns>
	public static bool IsStartupFlagSet()
	{
		// Reads FirewallEnabled, which has no default in Load, so it is false unless a settings
		// file supplies it.
		return IsFlagSet("FirewallEnabled");
	}

	/// <summary>
	/// Returns true if the "AlwaysConnect" option is set.
	/// </summary>
	/// <returns></returns>
	public static bool IsEnabled()
	{
		return IsFlagSet("AlwaysConnect");
	}

	/// <summary>
	/// Returns true if the "ShowUsernameAndPassword" option is missing or set.
	/// </summary>
	/// <returns></returns>
	public static bool IsDefaultEnabled()
	{
		// A missing key counts as enabled, so the effective default is on; any value other than
		// "1" turns it off.
		if (!Values.ContainsKey("ShowUsernameAndPassword") || IsFlagSet("ShowUsernameAndPassword"))
			return true;

		return false;
	}

	/// <summary>
	/// Set the "AlwaysConnect" option to true or false.
	/// </summary>
	/// <param name="val"></param>
	public static void SetEnabled(bool val)
	{
		SetBoolFlag("AlwaysConnect", val);
	}

	/// <summary>
	/// Returns true if auto-connect is enabled, false otherwise.
	/// </summary>
	/// <returns></returns>
	public static bool IsSecondOption()
	{
		return IsFlagSet("AutoConnect");
	}

	/// <summary>
	/// Set auto-connect to true or false.
	/// </summary>
	/// <param name="val"></param>
	public static void SetSecondOption(bool val)
	{
		SetBoolFlag("AutoConnect", val);
	}

	/// <summary>
	/// Returns the string "OpenVpn".
	/// </summary>
	/// <returns></returns>
	public static string GetDefaultValue()
	{
		return "OpenVpn";
	}
}
