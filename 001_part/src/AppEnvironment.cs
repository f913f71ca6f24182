using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// The program's surroundings: its folders and files, the system it runs on, the service it asks
/// for privileged work, the tray notices, the message dialog and the import of profile files.
/// </summary>
public static class AppEnvironment
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string InternetSettingsKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

    private static double dpiScale = 0.0;

    private static readonly object dpiLock = new object();

    /*-------------------------------/
     * Folders and files
    /-------------------------------*/

    /// <summary>
    /// The user's data folder of the program (options, vault, licence, the profile stores): a folder
    /// named after the program in the user's application-data folder. It is made when missing.
    /// </summary>
    public static string GetDataRootPath()
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.GetText01());
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// The store of the first kind of profile: one numbered folder per profile. Made when missing.
    /// </summary>
    public static string GetPrimaryStorePath()
    {
        return GetStorePath(StringResolver.DecodeString(-814986724));
    }

    /// <summary>
    /// The store of the profiles whose type word is the second one (RasConnectionManager reads them
    /// as UserProfileStore). Made when missing.
    /// </summary>
    public static string GetSecondaryStorePath()
    {
        return GetStorePath(StringResolver.DecodeString(-814986718));
    }

    /// <summary>
    /// The store of the profiles whose type word is the third one (RasConnectionManager reads them
    /// as ConnectionAuthenticator). Made when missing.
    /// </summary>
    public static string GetTertiaryStorePath()
    {
        return GetStorePath(StringResolver.DecodeString(-814986699));
    }

    /// <summary>
    /// Each store folder is named after the type word of its profiles.
    /// </summary>
    private static string GetStorePath(string typeWord)
    {
        string path = Path.Combine(GetDataRootPath(), typeWord);
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// The phonebook file that holds the entries of the RAS profiles (written by
    /// RasConnectionConfig, dialled through by RasConnectionManager). It lies in the data folder.
    /// </summary>
    public static string GetUserDataFilePath()
    {
        return Path.Combine(GetDataRootPath(), "rasphone.pbk");
    }

    /// <summary>
    /// The folder of the preconfigured bundle that the installer leaves for the first start
    /// (profiles to import, settings, branding). It lies in the service's shared data folder, and
    /// the service's clean-up command deletes it. It is not made here: its absence means there is
    /// nothing to migrate.
    /// </summary>
    public static string GetSupportDirectory()
    {
        return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VpnService"), "Temp");
    }

    /// <summary>
    /// The folder the program's file lies in.
    /// </summary>
    public static string GetEntryDirectory()
    {
        return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// The folder of the assembly the process started with (the folder of this assembly when
    /// the process was started by a host without one).
    /// </summary>
    public static string GetEntryAssemblyDirectory()
    {
        Assembly assembly = Assembly.GetEntryAssembly();
        if (assembly == null || string.IsNullOrEmpty(assembly.Location))
        {
            assembly = typeof(AppEnvironment).Assembly;
        }
        return Path.GetDirectoryName(assembly.Location);
    }

    /// <summary>
    /// The folder of the files shipped beside the program (the update key and the translations).
    /// </summary>
    public static string GetToolsDirectory()
    {
        return Path.Combine(GetEntryDirectory(), "Resources");
    }

    /// <summary>
    /// The folder of the translations: one sub-folder per language, named after the culture.
    /// </summary>
    public static string GetToolsSettingsPath()
    {
        return Path.Combine(GetToolsDirectory(), "Translations");
    }

    /// <summary>
    /// The marker file beside the program: when it exists, profiles may hold the options that are
    /// refused otherwise (the service checks the same file). "Exit START" makes it, "Exit" removes it.
    /// </summary>
    public static string GetResourcePath()
    {
        return Path.Combine(GetEntryDirectory(), "data");
    }

    /// <summary>
    /// The folders of the profiles already stored, in all three stores: those that hold a profile
    /// file.
    /// </summary>
    public static string[] FindInstallDirectories()
    {
        List<string> found = new List<string>();
        foreach (string store in new string[] { GetPrimaryStorePath(), GetSecondaryStorePath(), GetTertiaryStorePath() })
        {
            foreach (string folder in Directory.GetDirectories(store))
            {
                if (File.Exists(Path.Combine(folder, StringResolver.DecodeString(-815004364))))
                {
                    found.Add(folder);
                }
            }
        }
        return found.ToArray();
    }

    /// <summary>
    /// The profile files below a folder, in all its sub-folders: files with one of the extensions
    /// the folder import takes (ProfileManager) or the migration takes (ProfileScanner).
    /// </summary>
    public static List<string> FindDatabaseFiles(string path)
    {
        List<string> extensions = new List<string>();
        extensions.Add(StringResolver.DecodeString(-814975112));
        extensions.Add(StringResolver.DecodeString(-814975860));
        extensions.Add(@".ovpn");
        extensions.Add(@".conf");

        List<string> files = new List<string>();
        if (!Directory.Exists(path))
        {
            return files;
        }
        foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
        {
            if (extensions.Contains(new FileInfo(file).Extension))
            {
                files.Add(file);
            }
        }
        return files;
    }

    /// <summary>
    /// Deletes the files below a folder (all sub-folders included) that match any of the patterns
    /// ("*" and "?" wildcards as in Directory.GetFiles). Returns how many were deleted.
    /// </summary>
    public static int DeleteMatchingFiles(string path, string[] patterns)
    {
        int deleted = 0;
        if (!Directory.Exists(path) || patterns == null)
        {
            return deleted;
        }
        foreach (string pattern in patterns)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                continue;
            }
            foreach (string file in Directory.GetFiles(path, pattern, SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
                deleted++;
            }
        }
        return deleted;
    }

    /// <summary>
    /// Copies a folder with all its files and sub-folders; files already in the target are
    /// overwritten.
    /// </summary>
    public static void CopyDirectoryTree(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (string file in Directory.GetFiles(source))
        {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        }
        foreach (string folder in Directory.GetDirectories(source))
        {
            CopyDirectoryTree(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
    }

    /*-------------------------------/
     * Program and system
    /-------------------------------*/

    /// <summary>
    /// The file version of the program ("major.minor.build.revision"), readable by new Version().
    /// </summary>
    public static string GetFileVersion()
    {
        Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(AppEnvironment).Assembly;
        try
        {
            string fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            Version parsed;
            if (!string.IsNullOrEmpty(fileVersion) && Version.TryParse(fileVersion, out parsed))
            {
                return parsed.ToString();
            }
        }
        catch
        {
        }
        return assembly.GetName().Version.ToString();
    }

    /// <summary>
    /// The program's name and version, the first line of every connection log. The flags add the
    /// full version with its revision, whether the process is 64-bit, and the runtime's version.
    /// </summary>
    public static string GetProductVersionText(bool withRevision, bool withPlatform, bool withRuntime)
    {
        Version version = new Version(GetFileVersion());
        string versionText = withRevision ? version.ToString() : version.ToString(3);
        string text = string.Format(StringResolver.DecodeString(-814973059), StringTable.GetText01(), versionText);
        if (withPlatform)
        {
            text += Environment.Is64BitProcess ? " (64-bit)" : " (32-bit)";
        }
        if (withRuntime)
        {
            text += " " + Environment.OSVersion.VersionString + ", CLR " + Environment.Version;
        }
        return text;
    }

    /// <summary>
    /// The time prefix of a log line, in the same format the log lines use.
    /// </summary>
    public static string GetCurrentTimestamp()
    {
        return DateTime.Now.ToString(StringResolver.DecodeString(-814981470));
    }

    /// <summary>
    /// Whole seconds since 1970-01-01 UTC; a local or unspecified time is taken as local time.
    /// </summary>
    public static long ToUnixTime(DateTime time)
    {
        return TimeConversions.ToUnixSeconds(time.ToUniversalTime());
    }

    /// <summary>
    /// The identifier of this machine for the log: the hardware address NetworkHelper picks.
    /// </summary>
    public static string GetHardwareIdentifier()
    {
        return NetworkHelper.GetMacAddress();
    }

    public static bool IsWindowsVistaOrLater()
    {
        return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
    }

    public static bool IsWindows8OrLater()
    {
        Version version = Environment.OSVersion.Version;
        return Environment.OSVersion.Platform == PlatformID.Win32NT && (version.Major > 6 || (version.Major == 6 && version.Minor >= 2));
    }

    /// <summary>
    /// The screen's logical resolution against the standard 96 dots per inch (1.0 at 96, 1.25 at
    /// 120). Read once; 1.0 when no screen can be asked.
    /// </summary>
    public static double GetDpiScale()
    {
        lock (dpiLock)
        {
            if (dpiScale <= 0.0)
            {
                double scale = 1.0;
                try
                {
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        if (graphics.DpiX > 0)
                        {
                            scale = graphics.DpiX / 96.0;
                        }
                    }
                }
                catch (Exception)
                {
                    scale = 1.0;
                }
                dpiScale = scale;
            }
            return dpiScale;
        }
    }

    /// <summary>
    /// True when the screen is set above the standard 96 dots per inch, so the forms scale up.
    /// </summary>
    public static bool IsHighDpi()
    {
        return GetDpiScale() > 1.0;
    }

    /// <summary>
    /// The size the text takes in the font when it is wrapped at the given width.
    /// </summary>
    public static Size MeasureTextSize(string text, Font font, int width)
    {
        using (Bitmap bitmap = new Bitmap(1, 1))
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            SizeF measured = graphics.MeasureString(text ?? string.Empty, font, Math.Max(width, 1));
            return new Size((int)Math.Ceiling(measured.Width), (int)Math.Ceiling(measured.Height));
        }
    }

    /// <summary>
    /// The address to ping for a host: the host itself when it is already an address, otherwise
    /// its first IPv4 address from DNS (the first address of any family when it has no IPv4 one).
    /// A name that does not resolve is returned unchanged.
    /// </summary>
    public static string ResolveHostAddress(string host)
    {
        if (string.IsNullOrEmpty(host))
        {
            return host;
        }
        IPAddress parsed;
        if (IPAddress.TryParse(host, out parsed))
        {
            return parsed.ToString();
        }
        try
        {
            IPAddress[] addresses = Dns.GetHostAddresses(host);
            foreach (IPAddress address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }
            if (addresses.Length > 0)
            {
                return addresses[0].ToString();
            }
        }
        catch (SocketException)
        {
        }
        catch (ArgumentException)
        {
        }
        return host;
    }

    /// <summary>
    /// The system's proxy for web traffic as { host, port }: the user's Internet settings when a
    /// proxy is switched on there, otherwise the HTTPS_PROXY / HTTP_PROXY variables. Null when there
    /// is none.
    /// </summary>
    public static string[] GetProxySettings()
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(InternetSettingsKeyPath))
            {
                if (key != null)
                {
                    object enabled = key.GetValue("ProxyEnable");
                    object server = key.GetValue("ProxyServer");
                    if (enabled != null && Convert.ToInt32(enabled) != 0 && server != null)
                    {
                        string[] parts = ParseProxyServer(server.ToString());
                        if (parts != null)
                        {
                            return parts;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        foreach (string name in new string[] { "HTTPS_PROXY", "https_proxy", "HTTP_PROXY", "http_proxy" })
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (!string.IsNullOrEmpty(value))
            {
                string[] parts = ParseProxyServer(value);
                if (parts != null)
                {
                    return parts;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Reads "host:port", "http://host:port/" or the per-protocol form "http=host:port;https=...",
    /// in which the https entry is preferred.
    /// </summary>
    private static string[] ParseProxyServer(string value)
    {
        string entry = value.Trim();
        if (entry.Contains("="))
        {
            string chosen = null;
            foreach (string part in entry.Split(';'))
            {
                string[] pair = part.Split(new char[] { '=' }, 2);
                if (pair.Length == 2 && (pair[0].Trim().ToLowerInvariant() == "https" || chosen == null && pair[0].Trim().ToLowerInvariant() == "http"))
                {
                    chosen = pair[1].Trim();
                }
            }
            if (chosen == null)
            {
                return null;
            }
            entry = chosen;
        }
        if (!entry.Contains("://"))
        {
            entry = "http://" + entry;
        }
        Uri uri;
        if (!Uri.TryCreate(entry, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
        {
            return null;
        }
        return new string[] { uri.Host, uri.Port.ToString() };
    }

    /// <summary>
    /// Registers the program to start when the user logs on (the Run key of the current user) or
    /// removes that registration. With apply false only the state is read. Returns whether the
    /// registration is in place (pointing at this program) afterwards.
    /// </summary>
    public static bool SetStartupRegistration(bool apply, bool register)
    {
        string valueName = StringTable.GetText01();
        string command = "\"" + Application.ExecutablePath + "\"";
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                if (key == null)
                {
                    return false;
                }
                if (apply)
                {
                    if (register)
                    {
                        key.SetValue(valueName, command, RegistryValueKind.String);
                    }
                    else if (key.GetValue(valueName) != null)
                    {
                        key.DeleteValue(valueName, false);
                    }
                }
                object current = key.GetValue(valueName);
                return current != null && current.ToString() == command;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The block that keeps traffic from leaving outside the tunnel when a connection fails, used
    /// only while the "FirewallEnabled" option is set: a failed connection (true) adds a rule of
    /// the system firewall that blocks outgoing traffic; a connection that starts (false) removes
    /// it again. Returns whether the firewall tool did the change.
    /// </summary>
    public static bool ApplyDefenderSettings(bool connectionFailed)
    {
        if (!SettingsStore.IsStartupFlagSet())
        {
            return false;
        }
        string ruleName = StringTable.GetText01();
        string arguments = connectionFailed
            ? "advfirewall firewall add rule name=\"" + ruleName + "\" dir=out action=block"
            : "advfirewall firewall delete rule name=\"" + ruleName + "\"";
        int exitCode;
        RunProcess("netsh", arguments, 10000, out exitCode);
        return exitCode == 0;
    }

    /// <summary>
    /// Starts a copy of the program with administrator rights and the "ReStart" argument, which
    /// restarts the service, and waits for it. Returns whether the restart went through.
    /// </summary>
    public static bool RelaunchAsAdmin()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(Application.ExecutablePath, "ReStart");
                info.UseShellExecute = true;
                info.Verb = "runas";
                info.WindowStyle = ProcessWindowStyle.Hidden;
                using (Process process = Process.Start(info))
                {
                    if (process == null)
                    {
                        return false;
                    }
                    if (!process.WaitForExit(60000))
                    {
                        return false;
                    }
                    return process.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                // The user refused the elevation, or the program could not be started.
                return false;
            }
        }

        // Elsewhere there is no elevation to ask for.
        return false;
    }

    /*-------------------------------/
     * Service and helper
    /-------------------------------*/

    /// <summary>
    /// Sends a command (its name, then its arguments) to the service over its pipe. With wait set
    /// the service's one-line answer is returned (PipeClient's failure text when the service cannot
    /// be reached); otherwise the command is sent from a background thread and null is returned.
    /// </summary>
    public static string RunServiceCommand(string[] command, bool wait)
    {
        if (wait)
        {
            return SendToService(command);
        }
        System.Threading.Thread sender = new System.Threading.Thread(() => SendToService(command));
        sender.IsBackground = true;
        sender.Start();
        return null;
    }

    /// <summary>
    /// PipeClient.SendRequest, with a pipe that cannot even be made (the stream's constructor
    /// throws before PipeClient's own catch) answered like an unreachable service.
    /// </summary>
    private static string SendToService(string[] command)
    {
        try
        {
            return PipeClient.SendRequest(command);
        }
        catch (Exception)
        {
            return StringResolver.DecodeString(-814981415);
        }
    }

    /// <summary>
    /// Has the service switch on (enable true) or off the network adapter a profile names (its id),
    /// before a session and after it. Returns the service's answer when wait is set (its success
    /// word, an error word, or PipeClient's failure text), otherwise null.
    /// </summary>
    public static string RunScriptCommand(string adapterId, bool enable, bool wait)
    {
        string[] command = new string[] { enable ? "enableNetworkAdapter" : "disableNetworkAdapter", adapterId };
        return RunServiceCommand(command, wait);
    }

    /// <summary>
    /// Whether the network adapter a profile names (by id or name) is present: it is looked for in
    /// the system's list of adapters and in the list the helper prints. A profile that names no
    /// adapter needs none prepared, so it counts as present.
    /// </summary>
    public static bool CheckToolOutputContains(string adapter)
    {
        if (string.IsNullOrEmpty(adapter))
        {
            return true;
        }
        string wanted = adapter.Trim().Trim('"');
        try
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (string.Equals(nic.Id.Trim('{', '}'), wanted.Trim('{', '}'), StringComparison.OrdinalIgnoreCase) || string.Equals(nic.Name, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }
        catch (NetworkInformationException)
        {
        }

        string helper = FindHelperExecutable();
        if (helper == null)
        {
            return false;
        }
        int exitCode;
        string output = RunProcess(helper, "--show-adapters", 15000, out exitCode);
        return output != null && output.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// The certificate ids a PKCS#11 provider (a library file) offers, as the helper lists them; the
    /// user picks one of them. Empty when the helper is missing or lists none.
    /// </summary>
    public static string[] ListToolEntries(string provider)
    {
        List<string> entries = new List<string>();
        string helper = FindHelperExecutable();
        if (helper == null || string.IsNullOrEmpty(provider))
        {
            return entries.ToArray();
        }
        int exitCode;
        string output = RunProcess(helper, "--show-pkcs11-ids \"" + provider + "\"", 30000, out exitCode);
        if (output == null)
        {
            return entries.ToArray();
        }
        const string marker = "Serialized id:";
        foreach (string rawLine in output.Split('\n'))
        {
            string line = rawLine.Trim();
            int index = line.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                string id = line.Substring(index + marker.Length).Trim();
                if (id.Length > 0)
                {
                    entries.Add(id);
                }
            }
        }
        return entries.ToArray();
    }

    /// <summary>
    /// The helper program: beside the program, in one of its version folders, or on the PATH.
    /// </summary>
    private static string FindHelperExecutable()
    {
        string name = Environment.OSVersion.Platform == PlatformID.Win32NT ? "openvpn.exe" : "openvpn";
        List<string> folders = new List<string>();
        folders.Add(GetEntryDirectory());
        try
        {
            folders.AddRange(Directory.GetDirectories(GetEntryDirectory()).OrderByDescending(f => f, StringComparer.Ordinal));
        }
        catch (Exception)
        {
        }
        string pathVariable = Environment.GetEnvironmentVariable("PATH");
        if (!string.IsNullOrEmpty(pathVariable))
        {
            folders.AddRange(pathVariable.Split(Path.PathSeparator));
        }
        foreach (string folder in folders)
        {
            if (string.IsNullOrEmpty(folder))
            {
                continue;
            }
            try
            {
                string candidate = Path.Combine(folder.Trim('"'), name);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            catch (ArgumentException)
            {
            }
        }
        return null;
    }

    /// <summary>
    /// Runs a program without a window and returns what it wrote (output and errors), or null when
    /// it could not be started. A program still running at the timeout (-1: none) is ended.
    /// </summary>
    internal static string RunProcess(string fileName, string arguments, int timeout, out int exitCode)
    {
        exitCode = -1;
        try
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = new Process())
            {
                StringBuilder output = new StringBuilder();
                process.StartInfo = info;
                process.OutputDataReceived += (sender, e) => { if (e.Data != null) { lock (output) { output.AppendLine(e.Data); } } };
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) { lock (output) { output.AppendLine(e.Data); } } };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(timeout))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {
                    }
                    return null;
                }
                process.WaitForExit();
                exitCode = process.ExitCode;
                lock (output)
                {
                    return output.ToString();
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /*-------------------------------/
     * Notices and dialogs
    /-------------------------------*/

    /// <summary>
    /// Shows a notice as a balloon on the main window's tray icon for the given milliseconds. When
    /// there is no tray icon (no main window yet), the notice goes to the error output instead.
    /// </summary>
    public static void ForwardLogEntry(string title, string text, int timeout)
    {
        AppWindow window = AppWindow.Instance;
        NotifyIcon icon = window != null ? window.trayIcon : null;
        if (icon == null || !window.IsHandleCreated || window.IsDisposed)
        {
            Console.Error.WriteLine(title + ": " + text);
            return;
        }
        Action show = () =>
        {
            if (icon.Visible)
            {
                icon.ShowBalloonTip(timeout, string.IsNullOrEmpty(title) ? " " : title, string.IsNullOrEmpty(text) ? " " : text, ToolTipIcon.Info);
            }
        };
        if (window.InvokeRequired)
        {
            window.BeginInvoke(show);
        }
        else
        {
            show();
        }
    }

    /// <summary>
    /// Shows the program's message dialog: the title in its banner, the text below it.
    /// location and size (a Point and a Size, or null) are those of the calling window, over
    /// whose middle the dialog is placed; without them it is centred on the screen.
    /// The button layout: question gives confirm and cancel (MessageDialog.ShowConfirmCancel),
    /// threeChoice the dialog's three-choice layout; otherwise the single dismiss button stays (the
    /// callers pass modal, and the other layout flags, always the same). The call waits for the answer.
    /// The result: [0] the answer: true for the main button (DialogResult.OK), for the second
    /// button (DialogResult.Cancel) false in a question and "Cancelled" otherwise, false for the
    /// third button (DialogResult.No); [1] whether the check box is ticked; [2] the DialogResult.
    /// It runs on the main window's thread when there is one.
    /// </summary>
    public static object[] ShowOptionsDialog(string title, string text, bool question, object location, object size, bool modal, bool threeChoice, bool twoChoice, bool pairedChoice, bool simpleChoice, bool optionChoice)
    {
        Func<object[]> show = () => ShowMessageDialog(title, text, question, location, size, modal, threeChoice, twoChoice, pairedChoice, simpleChoice, optionChoice);
        AppWindow window = AppWindow.Instance;
        if (window != null && window.IsHandleCreated && !window.IsDisposed && window.InvokeRequired)
        {
            return (object[])window.Invoke(show);
        }
        return show();
    }

    private static object[] ShowMessageDialog(string title, string text, bool question, object location, object size, bool modal, bool threeChoice, bool twoChoice, bool pairedChoice, bool simpleChoice, bool optionChoice)
    {
        MessageDialog dialog = new MessageDialog();
        dialog.SetMessageText(title ?? string.Empty);
        dialog.MessageLabel.Text = text ?? string.Empty;

        if (question)
        {
            dialog.ShowConfirmCancel();
        }
        else if (threeChoice)
        {
            dialog.ShowThreeChoice();
        }

        if (location is Point && size is Size)
        {
            Point origin = (Point)location;
            Size area = (Size)size;
            dialog.StartPosition = FormStartPosition.Manual;
            dialog.Location = new Point(origin.X + (area.Width - dialog.Width) / 2, origin.Y + (area.Height - dialog.Height) / 2);
        }

        DialogResult result = dialog.ShowDialog();
        bool optionChecked = dialog.OptionCheckBox.Checked;
        dialog.Dispose();

        object answer;
        if (result == DialogResult.OK)
        {
            answer = true;
        }
        else if (result == DialogResult.Cancel && !question)
        {
            answer = @"Cancelled";
        }
        else
        {
            answer = false;
        }
        return new object[] { answer, optionChecked, result };
    }

    /*-------------------------------/
     * Import of profile files
    /-------------------------------*/

    /// <summary>
    /// Imports one profile file as a new profile: the kind is read from the file (its type word,
    /// IniFile.GetName()); a new number from ProfileManager.NextFreeId (free in all three stores)
    /// names the new folder in the store of that kind; the file goes into it under the profile
    /// file's name.
    /// copyFiles: files the profile refers to (a word of a line naming an existing file, next to the
    /// profile file or by full path) are copied into the new folder and referred to by name.
    /// store: without it nothing is written; the file is only checked and its kind and name told.
    /// removeSource: the imported file is deleted afterwards.
    /// uniqueName: a name already in use gets a number appended (" 2", " 3", ...), and the file
    /// is given that name.
    /// takenNames: the names in use; null means the names of the stored profiles.
    /// managed: the profile is marked as one a provider's bundle replaces (IniFile.GetBooleanOption).
    /// keptFolders: from a profile's name to a copy of the folder of the profile it replaces; files
    /// of that copy that the new folder lacks are taken over.
    /// id and name give the new profile's number and name (0 and the file's name without a store).
    /// The result: { true, type word } on success; { false, reason } otherwise.
    /// </summary>
    public static object[] ExpandAndStoreItems(string path, out int id, out string name, bool copyFiles, bool store, bool removeSource, bool uniqueName, List<string> takenNames, bool managed, Dictionary<string, string> keptFolders)
    {
        id = 0;
        name = null;
        string folder = null;
        try
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new object[] { false, "The file does not exist: " + path };
            }

            IniFile source = new IniFile(path);
            string kind = source.GetName();
            string storePath = GetStoreOfKind(kind);
            if (storePath == null)
            {
                return new object[] { false, "The profile's type is not known: " + kind };
            }

            string nameKey = StringResolver.DecodeString(-815003635);
            string originalName;
            if (!source.Settings.TryGetValue(nameKey, out originalName) || string.IsNullOrEmpty(originalName))
            {
                originalName = Path.GetFileNameWithoutExtension(path);
            }
            name = originalName;
            if (uniqueName)
            {
                List<string> names = takenNames ?? GetStoredProfileNames();
                int counter = 2;
                while (names.Contains(name))
                {
                    name = originalName + " " + counter;
                    counter++;
                }
            }

            if (!store)
            {
                return new object[] { true, kind };
            }

            id = NextFreeProfileId();
            folder = Path.Combine(storePath, id.ToString());
            Directory.CreateDirectory(folder);

            string sourceFolder = Path.GetDirectoryName(Path.GetFullPath(path));
            List<string> lines = new List<string>(File.ReadAllText(path).Replace("\r\n", "\n").Split('\n'));
            if (copyFiles)
            {
                lines = CopyReferencedFiles(lines, sourceFolder, folder, source);
            }
            lines = SetCommandValue(lines, nameKey, name != originalName || !source.Settings.ContainsKey(nameKey) ? name : null);
            lines = SetCommandValue(lines, StringResolver.DecodeString(-814968827), StringResolver.DecodeString(managed ? -815004334 : -815004315));

            if (keptFolders != null && keptFolders.ContainsKey(originalName) && Directory.Exists(keptFolders[originalName]))
            {
                TakeOverMissingFiles(keptFolders[originalName], folder);
            }

            File.WriteAllText(Path.Combine(folder, StringResolver.DecodeString(-815004364)), string.Join(Environment.NewLine, lines.ToArray()));

            if (removeSource)
            {
                File.Delete(path);
            }
            return new object[] { true, kind };
        }
        catch (Exception ex)
        {
            if (folder != null && Directory.Exists(folder))
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception)
                {
                }
            }
            id = 0;
            return new object[] { false, ex.Message };
        }
    }

    /// <summary>
    /// The store of a type word: the three words of ProfileManager, and the word UserProfileStore
    /// gives its own new profiles.
    /// </summary>
    private static string GetStoreOfKind(string kind)
    {
        if (kind == StringResolver.DecodeString(-814986724))
        {
            return GetPrimaryStorePath();
        }
        if (kind == StringResolver.DecodeString(-814986718) || kind == StringResolver.DecodeString(-814973374))
        {
            return GetSecondaryStorePath();
        }
        if (kind == StringResolver.DecodeString(-814986699))
        {
            return GetTertiaryStorePath();
        }
        return null;
    }

    /// <summary>
    /// ProfileManager's next free number, moved on past numbers whose folder already exists in a
    /// store (a profile imported in this run and not yet added to ProfileManager.Items).
    /// </summary>
    private static int NextFreeProfileId()
    {
        int next = ProfileManager.NextFreeId();
        while (Directory.Exists(Path.Combine(GetPrimaryStorePath(), next.ToString())) || Directory.Exists(Path.Combine(GetSecondaryStorePath(), next.ToString())) || Directory.Exists(Path.Combine(GetTertiaryStorePath(), next.ToString())) || (ProfileManager.Items != null && ProfileManager.Items.ContainsKey(next.ToString())))
        {
            next++;
        }
        return next;
    }

    /// <summary>
    /// The names of the stored profiles: each profile file's name setting, or its folder's name.
    /// </summary>
    private static List<string> GetStoredProfileNames()
    {
        List<string> names = new List<string>();
        string nameKey = StringResolver.DecodeString(-815003635);
        foreach (string folder in FindInstallDirectories())
        {
            IniFile profile = new IniFile(Path.Combine(folder, StringResolver.DecodeString(-815004364)));
            string value;
            names.Add(profile.Settings.TryGetValue(nameKey, out value) && !string.IsNullOrEmpty(value) ? value : Path.GetFileName(folder));
        }
        return names;
    }

    /// <summary>
    /// Copies each file a line refers to into the new folder and puts the bare file name in the
    /// line's place. Lines of the program's own settings and comments stay as they are.
    /// </summary>
    private static List<string> CopyReferencedFiles(List<string> lines, string sourceFolder, string targetFolder, IniFile parser)
    {
        string marker = StringResolver.DecodeString(-814981876);
        List<string> result = new List<string>();
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed[0] == '#' || trimmed[0] == ';' || trimmed[0] == '<' || trimmed.StartsWith(marker))
            {
                result.Add(line);
                continue;
            }
            List<string> words = parser.SplitArguments(trimmed, false);
            if (words.Count < 2)
            {
                result.Add(line);
                continue;
            }
            bool changed = false;
            for (int i = 1; i < words.Count; i++)
            {
                string copied = CopyReferencedFile(words[i], sourceFolder, targetFolder);
                if (copied != null)
                {
                    words[i] = copied;
                    changed = true;
                }
            }
            if (!changed)
            {
                result.Add(line);
                continue;
            }
            for (int i = 0; i < words.Count; i++)
            {
                if (words[i].IndexOf(' ') >= 0)
                {
                    words[i] = "\"" + words[i] + "\"";
                }
            }
            result.Add(string.Join(" ", words.ToArray()).TrimEnd());
        }
        return result;
    }

    /// <summary>
    /// Copies the file a word names (relative to the profile's folder, or a full path) into the new
    /// folder and returns its bare name; null when the word names no file.
    /// </summary>
    private static string CopyReferencedFile(string word, string sourceFolder, string targetFolder)
    {
        if (string.IsNullOrEmpty(word) || word.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            return null;
        }
        try
        {
            string candidate = Path.IsPathRooted(word) ? word : Path.Combine(sourceFolder, word);
            if (!File.Exists(candidate))
            {
                return null;
            }
            string fileName = Path.GetFileName(candidate);
            File.Copy(candidate, Path.Combine(targetFolder, fileName), true);
            return fileName;
        }
        catch (ArgumentException)
        {
            return null;
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// Puts one of the program's own settings into the lines (the line IniFile.Load reads into
    /// Settings: the marker, the key, the value), replacing a line of that key. A null value leaves
    /// the lines unchanged.
    /// </summary>
    private static List<string> SetCommandValue(List<string> lines, string key, string value)
    {
        if (value == null)
        {
            return lines;
        }
        string marker = StringResolver.DecodeString(-814981876);
        List<string> result = new List<string>();
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            if (trimmed.Length > marker.Length && trimmed.StartsWith(marker))
            {
                string[] words = trimmed.Split(' ');
                if (words.Length > 1 && words[1] == key)
                {
                    continue;
                }
            }
            result.Add(line);
        }
        int insertAt = 0;
        while (insertAt < result.Count && result[insertAt].Trim().StartsWith(marker))
        {
            insertAt++;
        }
        result.Insert(insertAt, marker + " " + key + " " + value);
        return result;
    }

    /// <summary>
    /// Copies the files (and folders) of the replaced profile's folder that the new folder lacks,
    /// so what the user added there stays.
    /// </summary>
    private static void TakeOverMissingFiles(string oldFolder, string newFolder)
    {
        foreach (string file in Directory.GetFiles(oldFolder))
        {
            string target = Path.Combine(newFolder, Path.GetFileName(file));
            if (!File.Exists(target) && Path.GetFileName(file) != StringResolver.DecodeString(-815004364))
            {
                File.Copy(file, target);
            }
        }
        foreach (string folder in Directory.GetDirectories(oldFolder))
        {
            string target = Path.Combine(newFolder, Path.GetFileName(folder));
            if (!Directory.Exists(target))
            {
                CopyDirectoryTree(folder, target);
            }
        }
    }
}
