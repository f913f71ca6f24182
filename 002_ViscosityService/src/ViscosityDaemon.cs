/*
 * Runs privileged networking work for a VPN client: it starts OpenVPN with a checked config file
 * and relays its output through a StreamWriter, creates, renames, enables, disables and removes
 * virtual adapters through helper executables, and changes DNS, IPv4/IPv6, MTU and DNS suffix
 * settings through WMI, the registry and command-line tools. Methods that run the OpenVPN or
 * helper executables take one shared single-slot semaphore, check that the file exists, keep it
 * open read-shared while its signature is verified and it runs, and then release the semaphore.
 * startDaemon must run before any of those methods, because it creates that semaphore. DNS changes
 * happen in two phases: setupDNS records each adapter's original IPv4 DNS servers in static caches
 * and points the adapters at the VPN interface's servers, and restoreDNS writes the recorded
 * values back and drops the caches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Management;

namespace ViscosityService
{
    /// <summary>
    /// Apart from the constructor, startDaemon and stopDaemon are the only instance members; all
    /// other work is static and shares the static fields below, so several instances still share
    /// one semaphore and one pair of DNS caches.
    /// </summary>
    public class ViscosityDaemon
    {
        /// <summary>
        /// Binary lock that serialises helper and OpenVPN launches. A holder must release it
        /// exactly once on every path, and a method that holds it must not call another method that
        /// waits on it, because a semaphore is not reentrant.
        /// </summary>
        private static Semaphore serviceAccessMutex;

        /// <summary>
        /// Clears the Windows DNS resolver cache through dnsapi; both DNS methods ignore the
        /// returned status.
        /// </summary>
        [DllImport("dnsapi.dll", EntryPoint = "DnsFlushResolverCache")]
        private static extern uint flushDNSCache();

        /// <summary>
        /// Directive names that configBlocksScriptEvents compares against the lowercased first
        /// token of each config line. The list is built once from StringDecoder.dm results when the
        /// type initialises.
        /// </summary>
        private static List<string> blockedScriptEvents = new List<string>()
        {
            StringDecoder.dm(358498680), StringDecoder.dm(358498657), StringDecoder.dm(358498646), StringDecoder.dm(358498625),
            StringDecoder.dm(358498618), StringDecoder.dm(358498597), StringDecoder.dm(358498590), StringDecoder.dm(358498550),
            StringDecoder.dm(358498557), StringDecoder.dm(358498513), StringDecoder.dm(358498509), StringDecoder.dm(358498494),
            StringDecoder.dm(358498448), StringDecoder.dm(358498557), StringDecoder.dm(358498437), StringDecoder.dm(358498423),
            StringDecoder.dm(358498415), StringDecoder.dm(358498379), StringDecoder.dm(358498356), StringDecoder.dm(358498341),
            StringDecoder.dm(358498326), StringDecoder.dm(358498311), StringDecoder.dm(358498317), StringDecoder.dm(358502398),
            StringDecoder.dm(358502379)
        };

        public ViscosityDaemon()
        {

        }

        /// <summary>
        /// Creating the semaphore with count 0 and max 1 and then releasing once leaves one free
        /// slot. A later Release without a matching WaitOne would throw SemaphoreFullException.
        /// Calling startDaemon again replaces the semaphore, so a thread still holding the old one
        /// would release the old object.
        /// </summary>
        public void startDaemon()
        {
            serviceAccessMutex = new Semaphore(0, 1);
            serviceAccessMutex.Release(1);
        }

        public void stopDaemon()
        {

        }

        /// <summary>
        /// Starts OpenVPN on configFolder's config.openvpn and reports to the caller through sw:
        /// first a start line, then the collected output if the process exits with code 1. A
        /// non-empty return value is an error string from settings. After the process has started,
        /// the method returns String.Empty and blocks until OpenVPN exits.
        /// </summary>
        public static string startOpenVPN(string configFolder, string openVPNVer, StreamReader sr, StreamWriter sw)
        {
            // Blocks until no other launch or adapter operation holds the slot, and from here
            // every early return releases the slot first.
            serviceAccessMutex.WaitOne();

            Process viscosity = new Process();
            // The free port number only names the log file and prefixes the first reply line; for
            // example, 50123 gives "50123.log" and a start line that begins with "50123".
            int index = EnvironmentHelper.GetFreeTcpPort();

            // OpenVPN receives this name as a relative path, which resolves against the working
            // directory set to configFolder below.
            string configFileName = "config.openvpn";

            string openVPNExecutable = EnvironmentHelper.GetInstallRoot();

            // With an empty version the executable is read from the install root; otherwise it
            // comes from a subfolder named by openVPNVer, so "x" gives root\x\<openVPNFileName>.
            if (string.IsNullOrEmpty(openVPNVer))
            {
                openVPNExecutable = Path.Combine(openVPNExecutable, ViscosityService.Properties.Settings.Default.openVPNFileName);
            }
            else
            {
                openVPNExecutable = Path.Combine(openVPNExecutable, Path.Combine(openVPNVer, ViscosityService.Properties.Settings.Default.openVPNFileName));
            }

            if (!File.Exists(openVPNExecutable))
            {
                serviceAccessMutex.Release();
                return ViscosityService.Properties.Settings.Default.kViscosityServiceErrorNoOpenVPN;
            }

            if (!File.Exists(Path.Combine(configFolder, configFileName)))
            {
                serviceAccessMutex.Release();
                return ViscosityService.Properties.Settings.Default.kViscosityServiceErrorNoConfig;
            }

            string realConfigFilePath;

            List<String> configFileContents = new List<string>();
            bool deletableConfigFile = false;

            string tempFolderPath;

            try
            {
                // The working folder sits under Common Program Files and is named by joining the
                // ServiceText.al() result with the configured subdirectory name.
                tempFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), ServiceText.al() + ViscosityService.Properties.Settings.Default.kViscosityUniqueSubDirectoryName);

                // Deleting recursively before recreating the folder means no files from an earlier
                // run remain in it.
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }

                Directory.CreateDirectory(tempFolderPath);

                realConfigFilePath = Path.Combine(tempFolderPath, configFileName);

                // The flag is set only once the folder has been recreated. If any step above
                // throws, the catch falls back to the original config path and no copy is written.
                deletableConfigFile = true;
            }
            catch
            {
                realConfigFilePath = Path.Combine(configFolder, configFileName);
            }

            string startedLine;
            try
            {
                // The whole config is read into memory first, so the directive check and the copy
                // both work from the same snapshot of the lines.
                FileStream fs = new FileStream(Path.Combine(configFolder, configFileName), FileMode.Open, FileAccess.Read, FileShare.Read);
                StreamReader configFileStream = new StreamReader(fs);

                string lineContent;

                while ((lineContent = configFileStream.ReadLine()) != null)
                {
                    configFileContents.Add(lineContent);
                }

                // The blocked-directive check runs only when File.Exists on the GetDataDirectory()
                // path is false. The same test at the argument step then adds the plugin argument,
                // so the check and the plugin go together.
                if (!File.Exists(EnvironmentHelper.GetDataDirectory()) && configBlocksScriptEvents(configFileContents, blockedScriptEvents.ToArray()))
                {
                    configFileStream.Close();
                    serviceAccessMutex.Release();
                    return ViscosityService.Properties.Settings.Default.kViscosityServiceErrorAlternativeHelperNameNeeded;
                }

                // Writing the copy inside using closes and flushes it even if a write throws.
                if (deletableConfigFile)
                {
                    using (StreamWriter modifiedConfigFile = new StreamWriter(realConfigFilePath))
                    {
                        foreach (string configLineContent in configFileContents)
                        {
                            modifiedConfigFile.WriteLine(configLineContent);
                        }
                    }
                }

                viscosity.StartInfo.CreateNoWindow = true;
                viscosity.StartInfo.UseShellExecute = false;
                // Relative names in the arguments, the log file and the config, resolve against
                // configFolder, so the log file is created there.
                viscosity.StartInfo.WorkingDirectory = configFolder;
                viscosity.StartInfo.RedirectStandardOutput = true;
                viscosity.StartInfo.RedirectStandardError = true;
                viscosity.StartInfo.FileName = openVPNExecutable;

                if (File.Exists(EnvironmentHelper.GetDataDirectory()))
                {
                    // With index 50123 this yields "--suppress-timestamps --log 50123.log --config
                    // config.openvpn".
                    viscosity.StartInfo.Arguments = "--suppress-timestamps --log " + index.ToString() + ".log --config " + configFileName;
                }
                else
                {
                    // The event list is wrapped in double quotes so OpenVPN receives it as a
                    // single argument after the plugin file name.
                    viscosity.StartInfo.Arguments = "--suppress-timestamps --log " + index.ToString() + ".log" + " --plugin " + ViscosityService.Properties.Settings.Default.HelperPartialFileName + " \"up down route-up route-pre-down\"" + " --config " + configFileName;
                }

                // The handle allows only other readers and stays open until after Start, so no
                // other process can open the executable for writing between the signature check
                // and the launch.
                FileStream openVPNStream = new FileStream(openVPNExecutable, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (!EnvironmentHelper.VerifyFileSignature(openVPNExecutable))
                {
                    configFileStream.Close();
                    openVPNStream.Close();

                    serviceAccessMutex.Release();

                    return ViscosityService.Properties.Settings.Default.kViscosityServiceErrorCannotStartInvalidOpenVPN;
                }

                viscosity.Start();
                // The read blocks until OpenVPN writes its first line or closes stdout; in the
                // second case ReadLine returns null and the concatenation treats it as empty.
                startedLine = String.Concat(index, ViscosityService.Properties.Settings.Default.kViscosityTokenStart, viscosity.StandardOutput.ReadLine());
                try
                {
                    // A failure while closing the config reader is ignored so it cannot undo a
                    // launch that has already succeeded.
                    configFileStream.Close();
                }
                catch
                {
                }

                openVPNStream.Close();
            }
            catch
            {
                // Whatever fails while the service is held lets the next caller in.
                serviceAccessMutex.Release();
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }

            // The slot is held only during startup, so other operations can proceed while this
            // thread streams output for the lifetime of the process.
            serviceAccessMutex.Release();

            sw.WriteLine(startedLine);

            string errorMessage = String.Empty;

            try
            {
                int indexOfTimeStamp;

                string readLineContent;

                // The loop ends when OpenVPN closes stdout, which normally happens when it exits.
                while ((readLineContent = viscosity.StandardOutput.ReadLine()) != null)
                {
                    try
                    {
                        // Looks for the current year with kViscosityTokenStart on both sides. On a
                        // match, the text from six characters past the start of the match is kept;
                        // every kept piece is followed by kViscosityTokenEnd.
                        indexOfTimeStamp = readLineContent.IndexOf(ViscosityService.Properties.Settings.Default.kViscosityTokenStart + DateTime.Today.Year.ToString() + ViscosityService.Properties.Settings.Default.kViscosityTokenStart);
                        if (indexOfTimeStamp >= 0)
                        {
                            errorMessage += readLineContent.Substring(indexOfTimeStamp + 6) + ViscosityService.Properties.Settings.Default.kViscosityTokenEnd;
                        }
                        else
                        {
                            errorMessage += readLineContent + ViscosityService.Properties.Settings.Default.kViscosityTokenEnd;
                        }
                    }
                    catch
                    {
                        // If the line is shorter than the match position plus six, Substring
                        // throws and the whole line is kept instead.
                        errorMessage += readLineContent + ViscosityService.Properties.Settings.Default.kViscosityTokenEnd;
                    }
                }
            }
            catch
            {

            }

            // ExitCode may be read only after the process has exited; reading it earlier throws
            // InvalidOperationException.
            viscosity.WaitForExit();

            // Only exit code 1 forwards the collected output; any other code discards it.
            if (viscosity.ExitCode == 1)
            {
                sw.WriteLine(errorMessage);
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns true at the first line that is neither blank nor a comment and whose lowercased
        /// first token appears in blockedEvents. An empty list of lines returns false. The
        /// comparison is case-sensitive against the entries as stored.
        /// </summary>
        private static bool configBlocksScriptEvents(List<string> configLines, string[] blockedEvents)
        {
            bool blocksScriptEvents = false;

            foreach (string configLine in configLines)
            {
                // If we're a '#' or ';' we're a comment and don't mean anything so skip over the line
                if (configLine.Length == 0 || configLine[0] == '#' || configLine[0] == ';')
                {
                    continue;
                }
                // Make sure we're lowercase for our comparision below
                string lowerCaseKey = lineArgsToList(configLine, false)[0].ToLower();
                // Example: "Up 'C:\my script.bat'" gives the tokens ["Up", "C:\my script.bat"] and
                // the key "up". Leading spaces are skipped, so "  up" also gives "up". A line made
                // only of whitespace gives the key "", and a "#" after leading spaces is not
                // treated as a comment.
                if (blockedEvents.Contains(lowerCaseKey))
                {
                    blocksScriptEvents = true;
                    break;
                }
            }

            return blocksScriptEvents;
        }

        /// <summary>
        /// Runs the configured ARP command and waits for it without taking the semaphore; if the
        /// command cannot start, the exception reaches the caller.
        /// </summary>
        public static void clearArpCache()
        {
            ProcessStartInfo IPStartInfo = new ProcessStartInfo();
            IPStartInfo.CreateNoWindow = true;
            IPStartInfo.UseShellExecute = false;
            IPStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandArp;
            IPStartInfo.Arguments = ViscosityService.Properties.Settings.Default.argumentArp;
            Process.Start(IPStartInfo).WaitForExit();
        }

        /// <summary>
        /// Maps an interface Id to the IPv4 DNS list captured the first time setupDNS saw that
        /// interface. Having a key here marks an adapter whose DNS setupDNS changes and restoreDNS
        /// writes back.
        /// </summary>
        private static Dictionary<string, List<string>> netShIPv4DNSDefaultCache = null;
        /// <summary>
        /// Ordered map from VPN interface Id to that interface's DNS list, with the most recent
        /// setupDNS call at index 0.
        /// </summary>
        private static OrderedDictionary networkShIPv4DNSCache = null;

        /// <summary>
        /// Captures original DNS settings and points every cached adapter at the DNS servers of the
        /// interface whose Id equals GUID. The capture happens once per adapter, so repeated calls
        /// keep the first values seen and later calls only reapply the change.
        /// </summary>
        public static void setupDNS(string GUID)
        {
            // The caches are created lazily, so the first call after restoreDNS has cleared them
            // starts a fresh capture.
            if (netShIPv4DNSDefaultCache == null)
            {
                netShIPv4DNSDefaultCache = new Dictionary<string, List<string>>();
            }

            if (networkShIPv4DNSCache == null)
            {
                networkShIPv4DNSCache = new OrderedDictionary();
            }

            var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Only interfaces that are up and are neither tunnel nor loopback are considered for
            // capture.
            var activeNetworkInterfaces = allNetworkInterfaces.Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel && x.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();

            // This list holds the GUID interface's IPv4 DNS addresses. It stays empty if that
            // interface is not among the active ones, and then an empty array is what gets written
            // below.
            List<string> modifiedDNSAddressForConnection = new List<string>();

            foreach (NetworkInterface ni in activeNetworkInterfaces)
            {
                // All interfaces are listed in the GUID list once and this will only run once per interface
                if (netShIPv4DNSDefaultCache.ContainsKey(ni.Id) == false)
                {
                    // If the network interface ID is the same as the real network
                    if (ni.Id == GUID)
                    {
                        var interfaceProperties = ni.GetIPProperties();
                        var dnsAddresses = interfaceProperties.DnsAddresses;
                        modifiedDNSAddressForConnection.Clear();

                        foreach (IPAddress address in dnsAddresses)
                        {
                            // IPv6 DNS entries are dropped, because only the IPv4 search order is
                            // changed.
                            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                modifiedDNSAddressForConnection.Add(address.ToString());
                            }
                        }
                        
                        // OrderedDictionary.Insert throws ArgumentException for a key that already
                        // exists, so the old entry is removed first. Reinserting at 0 moves the
                        // interface to the front, so [B, A] becomes [A, B] after setupDNS for A.
                        if (networkShIPv4DNSCache.Contains(ni.Id))
                        {
                            networkShIPv4DNSCache.Remove(ni.Id);
                        }

                        // Storing a copy keeps the cached list safe from the Clear performed on a
                        // later pass.
                        networkShIPv4DNSCache.Insert(0, ni.Id, new List<string>(modifiedDNSAddressForConnection));
                    }
                    else if (!(ni.Description.ToLower().Contains(ViscosityService.Properties.Settings.Default.debugVMWarePurposeDescriptor) || ni.Description.ToLower().Contains(ViscosityService.Properties.Settings.Default.debugParallelsPurposeDescriptor) || ni.Description.ToLower().Contains(ViscosityService.Properties.Settings.Default.debugVirtualBoxPurposeDescriptor))) // No point in grabbing the VMWare network interface's DNS addresses
                    {
                        // An interface reaches this point only if its lowercased description
                        // contains none of the three VM descriptors; interfaces that match are
                        // never cached and so are never changed.
                        List<string> defaultDNSAddresses = new List<string>();

                        IPInterfaceProperties interfaceProperties = ni.GetIPProperties();
                        IPAddressCollection dnsAddresses = interfaceProperties.DnsAddresses;

                        // If the key is missing, k is null and the ?. chain yields null, which
                        // counts as empty below.
                        RegistryKey k = Registry.LocalMachine.OpenSubKey(ViscosityService.Properties.Settings.Default.interfaceKey + ni.Id, false);

                        // Live IPv4 DNS addresses are recorded only when the registry's DHCP DNS
                        // value is non-empty. Otherwise an empty list is cached, which restoreDNS
                        // later writes back as an empty array.
                        if (!string.IsNullOrEmpty(k?.GetValue(ViscosityService.Properties.Settings.Default.dhcpDNSServerKeyName)?.ToString()))
                        {
                            foreach (IPAddress address in dnsAddresses)
                            {
                                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    defaultDNSAddresses.Add(address.ToString());
                                }
                            }
                        }

                        // Once an interface has an entry, later setupDNS calls skip it, so the
                        // first captured list is the one that gets restored.
                        netShIPv4DNSDefaultCache[ni.Id] = new List<string>(defaultDNSAddresses);
                    }
                }
            }

            ManagementClass objMC = new ManagementClass(ViscosityService.Properties.Settings.Default.mgmtNetCardConfigurationClass);
            ManagementObjectCollection objMOC = objMC.GetInstances();

            foreach (ManagementObject objMO in objMOC)
            {
                // Only adapter configurations that have IP enabled are changed.
                if ((bool)objMO[ViscosityService.Properties.Settings.Default.ipEnabled])
                {
                    // The WMI setting value, converted to a string, must equal the
                    // NetworkInterface Id used as the cache key. This call does not add the GUID
                    // interface to the default cache, so its own configuration is not changed
                    // here.
                    if (netShIPv4DNSDefaultCache.ContainsKey(objMO[ViscosityService.Properties.Settings.Default.managementSettingIndex].ToString()))
                    {
                        ManagementBaseObject methodParams = objMO.GetMethodParameters(ViscosityService.Properties.Settings.Default.setDNSNameServerPath);
                        // Every matching adapter receives the same list: the DNS servers of the
                        // GUID interface.
                        methodParams[ViscosityService.Properties.Settings.Default.dnsServerSearchOrderPropertyName] = modifiedDNSAddressForConnection.ToArray();
                        objMO.InvokeMethod(ViscosityService.Properties.Settings.Default.setDNSNameServerPath, methodParams, null);
                    }
                }
            }

            // Flushing makes the resolver drop answers it cached from the previous servers.
            flushDNSCache();
        }

        /// <summary>
        /// Undoes setupDNS for GUID. Defaults are written back only when restoreDefaults equals the
        /// configured ended string; otherwise the caches are kept and only the resolver is flushed.
        /// </summary>
        public static void restoreDNS(string GUID, string restoreDefaults)
        {
            if (netShIPv4DNSDefaultCache == null)
            {
                return;
            }

            // An empty cache is reset to null, and the method returns without flushing.
            if (netShIPv4DNSDefaultCache.Count <= 0)
            {
                netShIPv4DNSDefaultCache = null;
                return;
            }

            // OrderedDictionary.Remove ignores a missing key, so restoring an unknown GUID does
            // nothing here. The ordered cache cannot be null at this point, because it is created
            // whenever the default cache is and is cleared only together with it.
            networkShIPv4DNSCache.Remove(GUID);

            if (restoreDefaults == ViscosityService.Properties.Settings.Default.debugConnectionEndedFrameworkString)
            {
                ManagementClass objMC = new ManagementClass(ViscosityService.Properties.Settings.Default.mgmtNetCardConfigurationClass);
                ManagementObjectCollection objMOC = objMC.GetInstances();

                foreach (ManagementObject objMO in objMOC)
                {
                    if ((bool)objMO[ViscosityService.Properties.Settings.Default.ipEnabled])
                    {
                        if (netShIPv4DNSDefaultCache.ContainsKey(objMO[ViscosityService.Properties.Settings.Default.managementSettingIndex].ToString()))
                        {
                            ManagementBaseObject methodParams = objMO.GetMethodParameters(ViscosityService.Properties.Settings.Default.setDNSNameServerPath);
                            // Each adapter gets back exactly the list captured on its first
                            // setupDNS pass; an empty list writes an empty array.
                            List<string> ar = netShIPv4DNSDefaultCache[objMO[ViscosityService.Properties.Settings.Default.managementSettingIndex].ToString()];
                            string[] defaultDNSAddresses = ar.ToArray();
                            methodParams[ViscosityService.Properties.Settings.Default.dnsServerSearchOrderPropertyName] = defaultDNSAddresses;
                            objMO.InvokeMethod(ViscosityService.Properties.Settings.Default.setDNSNameServerPath, methodParams, null);
                        }
                    }
                }

                // Dropping both caches makes the next setupDNS capture the current settings again
                // instead of the old ones.
                netShIPv4DNSDefaultCache = null;
                networkShIPv4DNSCache = null;
            }

            flushDNSCache();
        }

        /// <summary>
        /// Passes the arguments unchanged to the configured route command, waits for it, and does
        /// not take the semaphore.
        /// </summary>
        public static void routeCommand(string arguments)
        {
            ProcessStartInfo ipStartInfo = new ProcessStartInfo();
            ipStartInfo.CreateNoWindow = true;
            ipStartInfo.UseShellExecute = false;
            ipStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandRoute;
            ipStartInfo.Arguments = arguments;
            Process.Start(ipStartInfo).WaitForExit();
        }

        /// <summary>
        /// Splits a config line into whitespace-separated tokens, treating text inside quotes as
        /// one token. Either quote character toggles the quoted state, so 'a" opens and closes. The
        /// quotes are dropped, or with keepQuotes they are turned into double quotes. Example: a "b
        /// c" d gives [a, b c, d].
        /// </summary>
        private static List<string> lineArgsToList(string line, bool keepQuotes)
        {
            bool inQuotes = false;
            List<string> components = new List<string>();
            // Seeding one empty token means the result always has at least one element, even for
            // an empty line.
            components.Add(String.Empty);

            foreach (var c in line)
            {
                char currentChar = c;
                if (currentChar == '\'' || currentChar == '"')
                {
                    inQuotes = !inQuotes;
                    if (keepQuotes == false) { continue; }
                    else { currentChar = '"'; }
                }

                if (char.IsWhiteSpace(currentChar) && !inQuotes)
                {
                    // A new token starts only after a non-empty one, so runs of whitespace
                    // collapse. Trailing whitespace leaves a final empty token, so "up " gives
                    // ["up", ""].
                    if (components[components.Count - 1] != String.Empty)
                    {
                        components.Add(String.Empty);
                    }
                    continue;
                }

                components[components.Count - 1] = String.Concat(components[components.Count - 1], currentChar);
            }
            return components;
        }

        /// <summary>
        /// Creates a virtual adapter by listing adapters, running the helper's create command and
        /// listing again. It renames the new adapter to name, disables all adapters through the
        /// helper, and returns the GUID or an error string from settings.
        /// </summary>
        public static string createNetworkAdapter(string name)
        {
            // Systems older than Vista return the error before the semaphore is taken, so that
            // path releases nothing.
            if(EnvironmentHelper.IsWindowsVistaOrLater() == false)
            {
                return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
            }
            serviceAccessMutex.WaitOne();

            string tapControlExecutableFolder = EnvironmentHelper.GetInstallRoot();
            string devconExecutableFolder = EnvironmentHelper.GetDriverStoreDirectory();

            string oldAdapterList = String.Empty;
            string newAdapterList = String.Empty;

            // The listing is done by the OpenVPN binary in the install root, run with the
            // configured list argument.
            string tapControlExecutablePath = Path.Combine(tapControlExecutableFolder, ViscosityService.Properties.Settings.Default.openVPNFileName);
            string devconExecutablePath = Path.Combine(devconExecutableFolder, ViscosityService.Properties.Settings.Default.helperToolExecutableFileName);

            // Check to see if the tap driver exists and if the devcon drver exists
            if (!File.Exists(tapControlExecutablePath))
            {
                serviceAccessMutex.Release();
                return ViscosityService.Properties.Settings.Default.kViscosityServiceErrorNoTapControlEXE;
            }

            if (!File.Exists(devconExecutablePath))
            {
                serviceAccessMutex.Release();
                return ViscosityService.Properties.Settings.Default.kviscocityServiceErrorNoDevconEXE;
            }

            Process TAPControl = new Process();
            TAPControl.StartInfo.CreateNoWindow = true;
            TAPControl.StartInfo.UseShellExecute = false;
            TAPControl.StartInfo.WorkingDirectory = tapControlExecutableFolder;
            TAPControl.StartInfo.RedirectStandardOutput = true;
            TAPControl.StartInfo.FileName = tapControlExecutablePath;
            TAPControl.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.tapControlExecutableListArgumentName;

            Process Devcon = new Process();
            Devcon.StartInfo.CreateNoWindow = true;
            Devcon.StartInfo.UseShellExecute = false;
            Devcon.StartInfo.WorkingDirectory = devconExecutableFolder;
            Devcon.StartInfo.RedirectStandardOutput = true;
            Devcon.StartInfo.FileName = devconExecutablePath;
            Devcon.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.devconCreateNetworkDeviceArgumentName;

            string networkAdapterGUID;
            try
            {
                // Both files stay open read-shared until both listings have run, so neither can be
                // opened for writing between the checks and the runs.
                FileStream tapFileStream = new FileStream(tapControlExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                FileStream devconFileStream = new FileStream(devconExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!EnvironmentHelper.VerifyFileSignature(tapControlExecutablePath))
                {
                    tapFileStream.Close();
                    devconFileStream.Close();

                    serviceAccessMutex.Release();
                    return ViscosityService.Properties.Settings.Default.kViscosityServiceErrorNoTapControlEXE;
                }

                if (!EnvironmentHelper.VerifyFileSignature(devconExecutablePath))
                {
                    tapFileStream.Close();
                    devconFileStream.Close();

                    serviceAccessMutex.Release();
                    return ViscosityService.Properties.Settings.Default.kviscocityServiceErrorNoDevconEXE;
                }

                TAPControl.Start();
                // Reading stdout to the end before WaitForExit prevents a deadlock in which the
                // child blocks on a full pipe while the parent waits for it to exit.
                oldAdapterList = TAPControl.StandardOutput.ReadToEnd();
                TAPControl.WaitForExit();

                Devcon.Start();
                Devcon.StandardOutput.ReadToEnd();
                Devcon.WaitForExit();

                // The same Process object is started again with the same StartInfo to produce the
                // listing taken after the adapter was created.
                TAPControl.Start();
                newAdapterList = TAPControl.StandardOutput.ReadToEnd();
                TAPControl.WaitForExit();

                tapFileStream.Close();
                devconFileStream.Close();

                // Despite the variable names, newDriversArray holds the listing from before
                // creation and oldDriversArray the listing from after. Each listing is split with
                // Regex.Split, so the token is treated as a regex pattern.
                string[] newDriversArray = Regex.Split(oldAdapterList, ViscosityService.Properties.Settings.Default.kViscosityTokenEnd);
                string[] oldDriversArray = Regex.Split(newAdapterList, ViscosityService.Properties.Settings.Default.kViscosityTokenEnd);

                string createdDriverTextLine = String.Empty;

                // Yields the distinct lines of the later listing that are absent from the earlier
                // one. Example: earlier [A, B] and later [A, B, "tap x G1"] give ["tap x G1"].
                var difference = oldDriversArray.Except(newDriversArray);

                // Only the first new line is used, so if several adapters appeared, the others are
                // ignored.
                foreach (string lineString in difference)
                {
                    createdDriverTextLine = lineString;
                    break;
                }

                if (createdDriverTextLine == String.Empty)
                {
                    serviceAccessMutex.Release();
                    return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
                }

                string[] parsedString = createdDriverTextLine.Split(' ');
                // The GUID is the last space-separated token, so "tap x G1" gives "G1". A line
                // that ends in a space gives "", which ends in the error return below.
                networkAdapterGUID = parsedString[parsedString.Count() - 1];

                // renameNetworkAdapter does not wait on the semaphore, so it can run while the
                // slot is held; its result string is ignored.
                renameNetworkAdapter(networkAdapterGUID, name);
            }
            catch
            {
                serviceAccessMutex.Release();
                throw;
            }

            // The slot must be released before disableAllNetworkAdapters, because that method
            // waits on the same semaphore and would block forever on a slot this thread still
            // held.
            serviceAccessMutex.Release();

            disableAllNetworkAdapters();

            Devcon.Dispose();
            TAPControl.Dispose();

            Devcon = null;
            TAPControl = null;

            if (networkAdapterGUID != String.Empty)
            {
                return networkAdapterGUID;
            }

            return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
        }

        /// <summary>
        /// Sets the adapter's connection name: through WMI on Vista or later, otherwise through the
        /// registry. The warning string means WMI rejected the write.
        /// </summary>
        public static string renameNetworkAdapter(string guid, string name)
        {
            // Windows Vista and up renaming code
            if (EnvironmentHelper.IsWindowsVistaOrLater() == true)
            {
                ManagementClass objMC = new ManagementClass("Win32_NetworkAdapter");
                ManagementObjectCollection objMOC = objMC.GetInstances();

                foreach (ManagementObject objMO in objMOC)
                {
                    // Adapters without a GUID property are skipped, because calling ToString on
                    // null would throw.
                    if (objMO["GUID"] != null)
                    {
                        if (objMO["GUID"].ToString() == guid)
                        {
                            try
                            {
                                // Put commits the new NetConnectionID. An exception, for example
                                // one caused by a name that is already in use, ends the search
                                // with the warning.
                                objMO["NetConnectionID"] = name;
                                objMO.Put();
                                break;
                            }
                            catch
                            {
                                return ViscosityService.Properties.Settings.Default.kViscosityWarningRenamedNetworkAdapterAlreadyExists;
                            }
                        }
                    }

                }
                objMC.Dispose();
                objMOC.Dispose();

                objMC = null;
                objMOC = null;

                GC.Collect();

                // Success is returned even when no adapter matched guid.
                return ViscosityService.Properties.Settings.Default.kViscosityServiceSuccess;
            }
            else // Windows XP renaming code
            {
                try
                {
                    // The key is opened writable. If it does not exist, k is null and SetValue
                    // throws, which the catch turns into the error string.
                    RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + guid + @"\Connection", true);
                    k.SetValue("Name", name);
                    return ViscosityService.Properties.Settings.Default.kViscosityServiceSuccess;
                }
                catch
                {
                    return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
                }
            }
        }

        /// <summary>
        /// Runs the helper once with the configured argument. Every failure is swallowed and the
        /// method returns nothing, so callers cannot tell whether it worked.
        /// </summary>
        public static void disableAllNetworkAdapters()
        {
            serviceAccessMutex.WaitOne();

            string helperToolExecutableFolder = EnvironmentHelper.GetDriverStoreDirectory();
            string nettoolsExecutablePath = Path.Combine(helperToolExecutableFolder, ViscosityService.Properties.Settings.Default.helperToolExecutableFileName);

            if (!File.Exists(nettoolsExecutablePath))
            {
                serviceAccessMutex.Release();
                return;
            }

            try
            {
                Process disableAllProcess = new Process();
                disableAllProcess.StartInfo.CreateNoWindow = true;
                disableAllProcess.StartInfo.UseShellExecute = false;
                disableAllProcess.StartInfo.WorkingDirectory = helperToolExecutableFolder;
                disableAllProcess.StartInfo.FileName = nettoolsExecutablePath;
                disableAllProcess.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.debugCriticalPrefix;

                FileStream fs = new FileStream(nettoolsExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!EnvironmentHelper.VerifyFileSignature(nettoolsExecutablePath))
                {
                    fs.Close();
                    serviceAccessMutex.Release();
                    disableAllProcess = null;
                    return;
                }

                disableAllProcess.Start();
                disableAllProcess.WaitForExit();
                disableAllProcess.Dispose();
                disableAllProcess = null;
                fs.Close();
            }
            catch
            {
            }
            // Reached after a successful run or a swallowed exception; the paths that return early
            // release the slot themselves, so the release happens exactly once.
            serviceAccessMutex.Release();
        }

        /// <summary>
        /// Maps guid to the adapter's PnpInstanceId in the network class registry key and passes it
        /// to the helper after the remove prefix. A missing key or value throws into the empty
        /// catch, so nothing is removed and no error is reported.
        /// </summary>
        public static void removeNetworkAdapter(string guid)
        {
            serviceAccessMutex.WaitOne();

            string networkAdapterIndexString = String.Empty;
            string networkDeviceExecutableFolder = EnvironmentHelper.GetDriverStoreDirectory();
            string devconExecutablePath = Path.Combine(networkDeviceExecutableFolder, ViscosityService.Properties.Settings.Default.helperToolExecutableFileName);

            if (!File.Exists(devconExecutablePath))
            {
                serviceAccessMutex.Release();

                return;
            }

            Process RemoveNetworkAdapterProcess = new Process();
            RemoveNetworkAdapterProcess.StartInfo.CreateNoWindow = true;
            RemoveNetworkAdapterProcess.StartInfo.UseShellExecute = false;
            RemoveNetworkAdapterProcess.StartInfo.WorkingDirectory = networkDeviceExecutableFolder;
            RemoveNetworkAdapterProcess.StartInfo.FileName = devconExecutablePath;

            try
            {
                // Open the registry key for the network adapter
                RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + guid + @"\Connection", true);

                // Grab the network adapter registry key
                networkAdapterIndexString = k.GetValue("PnpInstanceId").ToString();

                // Use the network adapter device descriptor for removal
                RemoveNetworkAdapterProcess.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.debugDevconRemoveArgument + networkAdapterIndexString;

                FileStream fs = new FileStream(devconExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!EnvironmentHelper.VerifyFileSignature(devconExecutablePath))
                {
                    fs.Close();
                    serviceAccessMutex.Release();
                    RemoveNetworkAdapterProcess = null;
                    return;
                }

                RemoveNetworkAdapterProcess.Start();
                RemoveNetworkAdapterProcess.WaitForExit();

                fs.Close();
            }
            catch
            {
            }
            serviceAccessMutex.Release();
            RemoveNetworkAdapterProcess.Dispose();
            RemoveNetworkAdapterProcess = null;
        }

        /// <summary>
        /// Runs the helper with one fixed argument for all adapters; failures are swallowed, and
        /// the slot is released after the catch.
        /// </summary>
        public static void removeAllNetworkAdapters()
        {
            serviceAccessMutex.WaitOne();

            string helperToolExecutableFolder = EnvironmentHelper.GetDriverStoreDirectory();
            string nettoolsExecutablePath = Path.Combine(helperToolExecutableFolder, ViscosityService.Properties.Settings.Default.helperToolExecutableFileName);

            if (!File.Exists(nettoolsExecutablePath))
            {
                serviceAccessMutex.Release();
                return;
            }

            Process removeAllNetworkAdapterProcess = new Process();
            removeAllNetworkAdapterProcess.StartInfo.CreateNoWindow = true;
            removeAllNetworkAdapterProcess.StartInfo.UseShellExecute = false;
            removeAllNetworkAdapterProcess.StartInfo.WorkingDirectory = helperToolExecutableFolder;
            removeAllNetworkAdapterProcess.StartInfo.FileName = nettoolsExecutablePath;

            removeAllNetworkAdapterProcess.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.debugHardRestartFrameworkString;

            try
            {
                FileStream fs = new FileStream(nettoolsExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!EnvironmentHelper.VerifyFileSignature(nettoolsExecutablePath))
                {
                    fs.Close();
                    serviceAccessMutex.Release();
                    removeAllNetworkAdapterProcess = null;
                    return;
                }

                removeAllNetworkAdapterProcess.Start();
                removeAllNetworkAdapterProcess.WaitForExit();

                fs.Close();
            }
            catch
            {
            }

            serviceAccessMutex.Release();
            removeAllNetworkAdapterProcess.Dispose();
            removeAllNetworkAdapterProcess = null;
        }

        /// <summary>
        /// Looks up PnpInstanceId and Name for guid, runs the helper's reinitialise command, and
        /// then runs the network configuration command with the adapter name. It returns success,
        /// or the error string from settings when any step fails before the final command.
        /// </summary>
        public static string enableNetworkAdapter(string guid)
        {
            serviceAccessMutex.WaitOne();

            string networkAdapterIndexString = String.Empty;
            string helperToolExecutableFolder = EnvironmentHelper.GetDriverStoreDirectory();
            string nettoolsExecutablePath = Path.Combine(helperToolExecutableFolder, ViscosityService.Properties.Settings.Default.helperToolExecutableFileName);

            if (!File.Exists(nettoolsExecutablePath))
            {
                serviceAccessMutex.Release();

                return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
            }

            Process enableNetworkAdapterProcess = new Process();
            enableNetworkAdapterProcess.StartInfo.CreateNoWindow = true;
            enableNetworkAdapterProcess.StartInfo.UseShellExecute = false;
            enableNetworkAdapterProcess.StartInfo.WorkingDirectory = helperToolExecutableFolder;
            enableNetworkAdapterProcess.StartInfo.FileName = nettoolsExecutablePath;

            string name = null;

            try
            {
                RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + guid + @"\Connection", true);
                networkAdapterIndexString = k.GetValue("PnpInstanceId").ToString();

                // If the Name value is missing, ToString on null throws, and the catch releases
                // the slot and returns the error.
                name = k.GetValue("Name").ToString();

                enableNetworkAdapterProcess.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.debugHardReinitializePrefix + networkAdapterIndexString;

                FileStream fs = new FileStream(nettoolsExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!EnvironmentHelper.VerifyFileSignature(nettoolsExecutablePath))
                {
                    fs.Close();
                    serviceAccessMutex.Release();
                    enableNetworkAdapterProcess = null;

                    return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
                }

                enableNetworkAdapterProcess.Start();
                enableNetworkAdapterProcess.WaitForExit();

                fs.Close();
            }
            catch
            {
                serviceAccessMutex.Release();

                return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
            }

            if(name != null)
            {
                ProcessStartInfo IPStartInfo = new ProcessStartInfo();
                IPStartInfo.CreateNoWindow = true;
                IPStartInfo.UseShellExecute = false;
                IPStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandNetworkConfiguration;
                // The adapter's registry name is the only format argument for the configured
                // command text.
                IPStartInfo.Arguments = string.Format(ViscosityService.Properties.Settings.Default.kViscosityArgumentBlockingSleep, name);
                try
                {
                    Process.Start(IPStartInfo).WaitForExit();
                }
                catch
                {
                    // The slot is released before rethrowing, so a failed command does not leave
                    // it held.
                    serviceAccessMutex.Release();
                    throw;
                }
            }
            
            serviceAccessMutex.Release();

            enableNetworkAdapterProcess.Dispose();
            enableNetworkAdapterProcess = null;

            return ViscosityService.Properties.Settings.Default.kViscosityServiceSuccess;
        }

        /// <summary>
        /// The same lookup and helper run as enableNetworkAdapter, with the shutdown prefix and no
        /// follow-up command.
        /// </summary>
        public static string disableNetworkAdapter(string guid)
        {
            serviceAccessMutex.WaitOne();

            string networkAdapterIndexString = String.Empty;
            string helperToolExecutableFolder = EnvironmentHelper.GetDriverStoreDirectory();
            string nettoolsExecutablePath = Path.Combine(helperToolExecutableFolder, ViscosityService.Properties.Settings.Default.helperToolExecutableFileName);

            if (!File.Exists(nettoolsExecutablePath))
            {
                serviceAccessMutex.Release();

                return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
            }

            Process disableNetworkAdapterProcess = new Process();
            disableNetworkAdapterProcess.StartInfo.CreateNoWindow = true;
            disableNetworkAdapterProcess.StartInfo.UseShellExecute = false;
            disableNetworkAdapterProcess.StartInfo.WorkingDirectory = helperToolExecutableFolder;
            disableNetworkAdapterProcess.StartInfo.FileName = nettoolsExecutablePath;

            try
            {
                RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + guid + @"\Connection", true);
                networkAdapterIndexString = k.GetValue("PnpInstanceId").ToString();

                disableNetworkAdapterProcess.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.debugHardShutdownPrefix + networkAdapterIndexString;

                FileStream fs = new FileStream(nettoolsExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!EnvironmentHelper.VerifyFileSignature(nettoolsExecutablePath))
                {
                    fs.Close();
                    serviceAccessMutex.Release();
                    disableNetworkAdapterProcess = null;

                    return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
                }

                disableNetworkAdapterProcess.Start();
                disableNetworkAdapterProcess.WaitForExit();

                fs.Close();
            }
            catch
            {
                serviceAccessMutex.Release();

                return ViscosityService.Properties.Settings.Default.kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface;
            }

            serviceAccessMutex.Release();

            disableNetworkAdapterProcess.Dispose();
            disableNetworkAdapterProcess = null;

            return ViscosityService.Properties.Settings.Default.kViscosityServiceSuccess;
        }

        /// <summary>
        /// Writes the MTU into the TCP/IP interface key as a DWORD, and the string is converted to
        /// an integer, so "1400" is stored as 1400. A value that does not convert, or a missing
        /// key, raises an exception that is swallowed.
        /// </summary>
        public static void setMTUValue(string GUID, string MTU)
        {
            try
            {
                RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + GUID, true);
                k.SetValue("MTU", MTU, RegistryValueKind.DWord);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The name and the MTU are the two format arguments of the configured command. The command
        /// runs without the semaphore, and a launch failure reaches the caller.
        /// </summary>
        public static void setMTUOnLiveDevice(string name, string MTU)
        {
            ProcessStartInfo IPStartInfo = new ProcessStartInfo();
            IPStartInfo.CreateNoWindow = true;
            IPStartInfo.UseShellExecute = false;
            IPStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandNetworkConfiguration;
            IPStartInfo.Arguments = string.Format(ViscosityService.Properties.Settings.Default.kViscosityArgumentIPv4MTU, name, MTU);
            Process.Start(IPStartInfo).WaitForExit();
        }

        /// <summary>
        /// Passing false makes a missing MTU value a no-op; a missing interface key throws into the
        /// empty catch.
        /// </summary>
        public static void removeMTUValue(string GUID)
        {
            try
            {
                RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + GUID, true);
                k.DeleteValue("MTU", false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The filter is created once and reused by later calls.
        /// </summary>
        static private Func<NetworkInterface, bool> systemActiveNetworkInterfaceLambdaFunction;

        /// <summary>
        /// Applies IPv4 settings to the active interface whose Id equals interfaceName by running
        /// the network configuration command. DNS servers are written to the interface's registry
        /// value instead of being sent to that command.
        /// </summary>
        private static void setIPv4AddressInformationAlternateMethod(string interfaceName, string newIP, string newSubnetMask, string newGateway, string newdnsServers)
        {
            var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            if (systemActiveNetworkInterfaceLambdaFunction == null)
            {
                systemActiveNetworkInterfaceLambdaFunction = (x) => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel && x.NetworkInterfaceType != NetworkInterfaceType.Loopback;
            }

            var activeNetworkInterfaces = allNetworkInterfaces.Where(systemActiveNetworkInterfaceLambdaFunction).ToArray();

            foreach (NetworkInterface ni in activeNetworkInterfaces)
            {
                if (ni.Id == interfaceName)
                {
                    // An address change needs both newIP and newSubnetMask; with only a gateway,
                    // the separate gateway-only command runs instead.
                    if ((newIP != null && newSubnetMask != null))
                    {
                        ProcessStartInfo IPStartInfo = new ProcessStartInfo();
                        IPStartInfo.CreateNoWindow = true;
                        IPStartInfo.UseShellExecute = false;
                        IPStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandNetworkConfiguration;
                        IPStartInfo.Arguments = string.Format(ViscosityService.Properties.Settings.Default.kViscosityArgumentIPv4Address, ni.Name, newIP, newSubnetMask);
                        if (newGateway != null)
                        {
                            // The gateway arguments are appended to the same command, so the
                            // address, mask and gateway are applied in one run.
                            IPStartInfo.Arguments = string.Concat(IPStartInfo.Arguments, string.Format(ViscosityService.Properties.Settings.Default.kViscosityArgumentIPv4Gateway, newGateway));
                        }
                        Process.Start(IPStartInfo).WaitForExit();
                    }
                    else if (newGateway != null)
                    {
                        ProcessStartInfo IPStartInfo = new ProcessStartInfo();
                        IPStartInfo.CreateNoWindow = true;
                        IPStartInfo.UseShellExecute = false;
                        IPStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandNetworkConfiguration;
                        IPStartInfo.Arguments = string.Format(ViscosityService.Properties.Settings.Default.kViscosityArgumentIPv4GatewayOnly, ni.Name, newGateway);
                        Process.Start(IPStartInfo).WaitForExit();
                    }

                    // The DNS string is stored as given, with no splitting or validation.
                    if (newdnsServers != null)
                    {
                        try
                        {
                            // A missing interface key makes k null, and the exception is
                            // swallowed.
                            RegistryKey k = Registry.LocalMachine.OpenSubKey(ViscosityService.Properties.Settings.Default.interfaceKey + ni.Id, true);
                            k.SetValue(ViscosityService.Properties.Settings.Default.dhcpDNSServerKeyName, newdnsServers, RegistryValueKind.String);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets a static IPv4 address, gateway and DNS on the adapter configuration whose SettingID
        /// equals guid, using WMI. If useAlternateMethod equals the configured string, it delegates
        /// to the command-based method instead. Parameters that are null are left unchanged.
        /// </summary>
        public static void setIPv4AddressInfo(string guid, string newIP, string newSubnetMask, string newGateway, string newdnsServers, string useAlternateMethod)
        {
            if (useAlternateMethod == ViscosityService.Properties.Settings.Default.debugPerConnectionFrameworkString)
            {
                setIPv4AddressInformationAlternateMethod(guid, newIP, newSubnetMask, newGateway, newdnsServers);
                return;
            }

            ManagementClass objMC = new ManagementClass(ViscosityService.Properties.Settings.Default.mgmtNetCardConfigurationClass);
            ManagementObjectCollection objMOC = objMC.GetInstances();

            foreach (ManagementObject objMO in objMOC)
            {
                // Writes each adapter's SettingID and Description to the console before the
                // comparison.
                Console.WriteLine(objMO["SettingID"].ToString() + " || " + objMO["Description"].ToString());
                // Equals on the boxed string is an exact, case-sensitive comparison, so guid must
                // match SettingID character for character.
                if(objMO["SettingID"].Equals(guid))
                {
                    // Either value alone triggers the call; a parameter that is not set keeps the
                    // default it had from GetMethodParameters.
                    if ((newIP != null || newSubnetMask != null))
                    {
                        ManagementBaseObject methodParams = objMO.GetMethodParameters(ViscosityService.Properties.Settings.Default.setStaticIP);
                        
                        if (newIP != null)
                        {
                            methodParams[ViscosityService.Properties.Settings.Default.managementParameterIPAddress] = new string[] { newIP };
                        }

                        if (newSubnetMask != null)
                        {
                            methodParams[ViscosityService.Properties.Settings.Default.managementParameterIPSubnetMask] = new string[] { newSubnetMask };
                        }
                        
                        objMO.InvokeMethod(ViscosityService.Properties.Settings.Default.setStaticIP, methodParams, null);
                    }

                    if (newGateway != null)
                    {
                        ManagementBaseObject methodParams = objMO.GetMethodParameters(ViscosityService.Properties.Settings.Default.setStaticGateway);
                        methodParams[ViscosityService.Properties.Settings.Default.managementParameterGatewayAddress] = new string[] { newGateway };
                        // The gateway always gets a cost metric of 1.
                        methodParams[ViscosityService.Properties.Settings.Default.managementParameterGatewayCostMetric] = new int[] { 1 };
                        objMO.InvokeMethod(ViscosityService.Properties.Settings.Default.setStaticGateway, methodParams, null);
                    }

                    if (newdnsServers != null)
                    {
                        string[] dnsAddresses = newdnsServers.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        ManagementBaseObject setDNSProps = objMO.GetMethodParameters(ViscosityService.Properties.Settings.Default.setDNSNameServerPath);
                        setDNSProps[ViscosityService.Properties.Settings.Default.dnsServerSearchOrderPropertyName] = dnsAddresses;
                        objMO.InvokeMethod(ViscosityService.Properties.Settings.Default.setDNSNameServerPath, setDNSProps, null);
                    }

                    // Only the first matching adapter is changed.
                    break;
                }
            }
        }

        /// <summary>
        /// The name and the address are the format arguments; the command runs without the
        /// semaphore.
        /// </summary>
        public static void setIPv6Gateway(string name, string address)
        {
            ProcessStartInfo ipStartInfo = new ProcessStartInfo();
            ipStartInfo.CreateNoWindow = true;
            ipStartInfo.UseShellExecute = false;
            ipStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandNetworkConfiguration;
            ipStartInfo.Arguments = string.Format(ViscosityService.Properties.Settings.Default.kViscosityArgumentIPv6Gateway, name, address);
            Process.Start(ipStartInfo).WaitForExit();
        }

        public static void setIPv6DNSServers(string name, string dnsAddresses)
        {
            // Splitting on single spaces keeps empty entries, so "a  b" runs three commands, one
            // of them with an empty address. Each address gets its own command, run in order and
            // waited for.
            string[] dnsAddressList = dnsAddresses.Split(' ');
            foreach (string dnsAddress in dnsAddressList)
            {
                ProcessStartInfo ipStartInfo = new ProcessStartInfo();
                ipStartInfo.CreateNoWindow = true;
                ipStartInfo.UseShellExecute = false;
                ipStartInfo.FileName = ViscosityService.Properties.Settings.Default.commandNetworkConfiguration;
                ipStartInfo.Arguments = string.Format(ViscosityService.Properties.Settings.Default.kViscosityArgumentIPv6DNSServer, name, dnsAddress);
                if (EnvironmentHelper.IsWindows7OrLater())
                {
                    // The suffix is appended whenever IsWindows7OrLater returns true.
                    ipStartInfo.Arguments += ViscosityService.Properties.Settings.Default.kViscosityArgumentIPv6WindowsXPSuffix;
                }
                Process.Start(ipStartInfo).WaitForExit();
            }
        }

        /// <summary>
        /// Deletes each TCP/IP interface subkey whose Description equals name, and swallows
        /// failures both for each subkey and for the whole method.
        /// </summary>
        public static void clearNetworkConfigs(string name)
        {
            try
            {
                string key = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces";
                RegistryKey k = Registry.LocalMachine.OpenSubKey(key, true);
                string[] subKeys = k.GetSubKeyNames();
                foreach(string subKey in subKeys)
                {
                    try
                    {
                        // Each subkey is opened read-only, and the deletion goes through the
                        // writable parent key k.
                        using (RegistryKey sub = Registry.LocalMachine.OpenSubKey(key + @"\" + subKey))
                        {
                            // A subkey without Description throws here, and the inner catch moves
                            // on to the next subkey.
                            string alias = sub.GetValue("Description").ToString();
                            if(alias == name)
                            {
                                // DeleteSubKey throws when the subkey has its own subkeys; the
                                // inner catch skips that subkey.
                                k.DeleteSubKey(subKey);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Adds comma-separated suffixes to the search list value, keeping the existing order and
        /// appending only new items. Example: the existing value "a.com,b.com" with the input
        /// "b.com,c.com" gives a.com, b.com, c.com. Comparison is case-sensitive, and repeated
        /// input items are added once.
        /// </summary>
        public static void addDNSSuffixSearchList(string list)
        {
            // The key is opened outside the try, but a null key first fails inside it at GetValue,
            // so that failure is swallowed too.
            RegistryKey k = Registry.LocalMachine.OpenSubKey(ViscosityService.Properties.Settings.Default.dnsSearchKey, true);
            try
            {
                string[] listArr = list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                
                // A missing value defaults to the empty string, which gives an empty list.
                List<string> kvArr = k.GetValue(ViscosityService.Properties.Settings.Default.dnsSearchValueName, string.Empty).ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                
                foreach(string listitem in listArr)
                {
                    if(!kvArr.Contains(listitem))
                    {
                        kvArr.Add(listitem);
                    }
                }
                
                // The items are joined with kViscosityTokenListItemSeparator, not with the comma
                // used when splitting.
                string kv = string.Join(ViscosityService.Properties.Settings.Default.kViscosityTokenListItemSeparator, kvArr.ToArray() );
                
                k.SetValue(ViscosityService.Properties.Settings.Default.dnsSearchValueName, kv, RegistryValueKind.String);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the given comma-separated suffixes from the stored list and writes back the rest
        /// in its original order.
        /// </summary>
        public static void removeDNSSuffixSearchList(string list)
        {
            RegistryKey k = Registry.LocalMachine.OpenSubKey(ViscosityService.Properties.Settings.Default.dnsSearchKey, true);
            try
            {
                string[] listArr = list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                List<string> kvArr = k.GetValue(ViscosityService.Properties.Settings.Default.dnsSearchValueName, string.Empty).ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                foreach (string listitem in listArr)
                {
                    if (kvArr.Contains(listitem))
                    {
                        // List.Remove drops only the first occurrence, so a stored "a,a" keeps one
                        // "a" after removing "a".
                        kvArr.Remove(listitem);
                    }
                }

                string kv = string.Join(ViscosityService.Properties.Settings.Default.kViscosityTokenListItemSeparator, kvArr.ToArray());

                k.SetValue(ViscosityService.Properties.Settings.Default.dnsSearchValueName, kv, RegistryValueKind.String);

            }
            catch (Exception)
            {
            }
        }

        public static void killOpenVPNProcess(string strpid)
        {
            // A null string converts to 0 and is ignored; non-numeric text throws FormatException
            // to the caller, because the conversion is outside any try.
            int pid = Convert.ToInt32(strpid);
            if (pid > 0)
            {
                Process p;
                try
                {
                    p = Process.GetProcessById(pid);
                }
                catch
                {
                    return;
                }
                
                // ProcessName excludes the extension, so only processes whose name equals
                // openVPNJustName are killed.
                if (p.ProcessName != ViscosityService.Properties.Settings.Default.openVPNJustName)
                {
                    return;
                }
                
                try
                {
                    p.Kill();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Kills every process named openVPNJustName, swallowing a failure on each one and on the
        /// lookup.
        /// </summary>
        public static void killAllOpenVPNAndVPNCProcesses()
        {
            try
            {
                Process[] runningProcesses = Process.GetProcessesByName(ViscosityService.Properties.Settings.Default.openVPNJustName);
                foreach (Process p in runningProcesses)
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the helper with the driver-update argument, under the semaphore and with the same
        /// exists and signature checks. Failures are swallowed, and the slot is released after the
        /// catch.
        /// </summary>
        public static void updateAllNetworkAdapterDrivers()
        {
            serviceAccessMutex.WaitOne();

            string helperToolExecutableFolder = EnvironmentHelper.GetDriverStoreDirectory();
            string nettoolsExecutablePath = Path.Combine(helperToolExecutableFolder, ViscosityService.Properties.Settings.Default.helperToolExecutableFileName);

            if (!File.Exists(nettoolsExecutablePath))
            {
                serviceAccessMutex.Release();
                return;
            }

            try
            {
                Process updateProcess = new Process();
                updateProcess.StartInfo.CreateNoWindow = true;
                updateProcess.StartInfo.UseShellExecute = false;
                updateProcess.StartInfo.WorkingDirectory = helperToolExecutableFolder;
                updateProcess.StartInfo.FileName = nettoolsExecutablePath;
                updateProcess.StartInfo.Arguments = ViscosityService.Properties.Settings.Default.kViscosityArgumentUpdateNetAdapters;

                FileStream fs = new FileStream(nettoolsExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!EnvironmentHelper.VerifyFileSignature(nettoolsExecutablePath))
                {
                    fs.Close();
                    serviceAccessMutex.Release();
                    updateProcess = null;
                    return;
                }

                updateProcess.Start();
                updateProcess.WaitForExit();
                updateProcess.Dispose();
                updateProcess = null;
                fs.Close();
            }
            catch
            {
            }
            serviceAccessMutex.Release();
        }

        /// <summary>
        /// Recursively deletes the temporary subfolder in the app directory; a missing folder or
        /// any other failure is ignored.
        /// </summary>
        public static void cleanUpPreconfigureBundle()
        {
            try
            {
                string tempFolder = Path.Combine(EnvironmentHelper.GetAppDirectory(), ViscosityService.Properties.Settings.Default.tempFolderUniqueSubDirectoryName);
                Directory.Delete(tempFolder, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the configured version string without taking the semaphore or reading any system
        /// state.
        /// </summary>
        public static string serviceReady()
        {
            return ViscosityService.Properties.Settings.Default.serviceVersion;
        }
    }
}
