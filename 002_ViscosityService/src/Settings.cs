/*
 * Provides the service's fixed strings as read-only application settings on one shared instance:
 * tool file names, device-tool and netsh argument templates, registry paths and value names, WMI
 * class, parameter and method names, status words and delimiters. Each getter reads the
 * ApplicationSettingsBase indexer with its own property name, so the key string and the property
 * name must stay identical or the lookup throws SettingsPropertyNotFoundException. A value comes
 * from the config file's applicationSettings section when one is present, and otherwise from the
 * DefaultSettingValue attribute.
 */
using System.Configuration;

namespace ViscosityService.Properties
{
    // The service's settings: application-scoped, each default overridable from Service.exe.config.
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that concurrent reads from several threads go through
        /// a lock; the instance is built once, when the type initializes.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// A bare file name with no folder, so a caller must combine it with a directory to locate
        /// the file.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("helper-plugin.dll")]
        public string HelperPartialFileName
        {
            get
            {
                return (string)this["HelperPartialFileName"];
            }
        }

        /// <summary>
        /// Given to arp.exe, "-d *" deletes every entry in the ARP cache.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("-d *")]
        public string argumentArp
        {
            get
            {
                return (string)this["argumentArp"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("arp.exe")]
        public string commandArp
        {
            get
            {
                return (string)this["commandArp"];
            }
        }

        /// <summary>
        /// netsh.exe; the interface templates below follow its syntax.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("netsh.exe")]
        public string commandNetworkConfiguration
        {
            get
            {
                return (string)this["commandNetworkConfiguration"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("route.exe")]
        public string commandRoute
        {
            get
            {
                return (string)this["commandRoute"];
            }
        }

        /// <summary>
        /// Holds the text "true", not a bool, so a caller must compare or parse it; the same holds
        /// for debugPerConnectionFrameworkString.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("true")]
        public string debugConnectionEndedFrameworkString
        {
            get
            {
                return (string)this["debugConnectionEndedFrameworkString"];
            }
        }

        /// <summary>
        /// Arguments for the device tool named in helperToolExecutableFileName (devcon.exe). Values
        /// that name tap0901 act on every device with that hardware ID. Values ending in "@" need a
        /// device instance ID appended, because devcon reads the text after "@" as one.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("disable tap0901")]
        public string debugCriticalPrefix
        {
            get
            {
                return (string)this["debugCriticalPrefix"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("remove @")]
        public string debugDevconRemoveArgument
        {
            get
            {
                return (string)this["debugDevconRemoveArgument"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("enable @")]
        public string debugHardReinitializePrefix
        {
            get
            {
                return (string)this["debugHardReinitializePrefix"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("remove tap0901")]
        public string debugHardRestartFrameworkString
        {
            get
            {
                return (string)this["debugHardRestartFrameworkString"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("disable @")]
        public string debugHardShutdownPrefix
        {
            get
            {
                return (string)this["debugHardShutdownPrefix"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("parallels")]
        public string debugParallelsPurposeDescriptor
        {
            get
            {
                return (string)this["debugParallelsPurposeDescriptor"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("true")]
        public string debugPerConnectionFrameworkString
        {
            get
            {
                return (string)this["debugPerConnectionFrameworkString"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("vmware")]
        public string debugVMWarePurposeDescriptor
        {
            get
            {
                return (string)this["debugVMWarePurposeDescriptor"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("virtualbox")]
        public string debugVirtualBoxPurposeDescriptor
        {
            get
            {
                return (string)this["debugVirtualBoxPurposeDescriptor"];
            }
        }

        /// <summary>
        /// Installs the driver from OemWin2k.inf and creates a device with hardware ID tap0901; the
        /// .inf path is relative, so it resolves against the device tool's working directory.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("install OemWin2k.inf tap0901")]
        public string devconCreateNetworkDeviceArgumentName
        {
            get
            {
                return (string)this["devconCreateNetworkDeviceArgumentName"];
            }
        }

        /// <summary>
        /// Registry value name for DHCP-assigned DNS servers.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("DhcpNameServer")]
        public string dhcpDNSServerKeyName
        {
            get
            {
                return (string)this["dhcpDNSServerKeyName"];
            }
        }

        /// <summary>
        /// A path with no hive named, so the caller chooses the root key; SearchList below is a
        /// value under this key.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters")]
        public string dnsSearchKey
        {
            get
            {
                return (string)this["dnsSearchKey"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("SearchList")]
        public string dnsSearchValueName
        {
            get
            {
                return (string)this["dnsSearchValueName"];
            }
        }

        /// <summary>
        /// Property of Win32_NetworkAdapterConfiguration that lists the adapter's DNS servers in
        /// order.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("DNSServerSearchOrder")]
        public string dnsServerSearchOrderPropertyName
        {
            get
            {
                return (string)this["dnsServerSearchOrderPropertyName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("devcon.exe")]
        public string helperToolExecutableFileName
        {
            get
            {
                return (string)this["helperToolExecutableFileName"];
            }
        }

        /// <summary>
        /// Ends with a backslash so that an interface GUID can be appended directly:
        /// "...\Interfaces\" + "{GUID}" gives that interface's key.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\")]
        public string interfaceKey
        {
            get
            {
                return (string)this["interfaceKey"];
            }
        }

        /// <summary>
        /// Boolean property of Win32_NetworkAdapterConfiguration that tells whether TCP/IP is bound
        /// and enabled on the adapter.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("IPEnabled")]
        public string ipEnabled
        {
            get
            {
                return (string)this["ipEnabled"];
            }
        }

        /// <summary>
        /// A netsh template filled by string.Format with the interface name as {0}; it sets the
        /// interface's administrative state to enabled.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("interface set interface name=\"{0}\" admin=enabled")]
        public string kViscosityArgumentBlockingSleep
        {
            get
            {
                return (string)this["kViscosityArgumentBlockingSleep"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("interface ip set address name=\"{0}\" source=static addr={1} mask={2}")]
        public string kViscosityArgumentIPv4Address
        {
            get
            {
                return (string)this["kViscosityArgumentIPv4Address"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue(" gateway={0} gwmetric=1")]
        public string kViscosityArgumentIPv4Gateway
        {
            get
            {
                return (string)this["kViscosityArgumentIPv4Gateway"];
            }
        }

        /// <summary>
        /// Sets only the gateway: {0} is the interface name and {1} the gateway.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("interface ip set address name=\"{0}\" gateway={1} gwmetric=1")]
        public string kViscosityArgumentIPv4GatewayOnly
        {
            get
            {
                return (string)this["kViscosityArgumentIPv4GatewayOnly"];
            }
        }

        /// <summary>
        /// {0} is the interface name and {1} the MTU; store=active makes netsh keep the value only
        /// until the next restart.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("interface ipv4 set subinterface \"{0}\" mtu={1} store=active")]
        public string kViscosityArgumentIPv4MTU
        {
            get
            {
                return (string)this["kViscosityArgumentIPv4MTU"];
            }
        }

        /// <summary>
        /// {0} is the interface name and {1} the IPv6 address; the gateway template below adds the
        /// default route ::/0 through that interface to the given next hop.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("interface ipv6 add dnsserver \"{0}\" {1}")]
        public string kViscosityArgumentIPv6DNSServer
        {
            get
            {
                return (string)this["kViscosityArgumentIPv6DNSServer"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("interface ipv6 add route ::/0 \"{0}\" {1}")]
        public string kViscosityArgumentIPv6Gateway
        {
            get
            {
                return (string)this["kViscosityArgumentIPv6Gateway"];
            }
        }

        /// <summary>
        /// Begins with a space so it can be appended as-is to a netsh command; validate=no tells
        /// netsh not to check the DNS server.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(" validate=no")]
        public string kViscosityArgumentIPv6WindowsXPSuffix
        {
            get
            {
                return (string)this["kViscosityArgumentIPv6WindowsXPSuffix"];
            }
        }

        /// <summary>
        /// Updates the driver of every device with hardware ID tap0901 from OemWin2k.inf, relative
        /// to the device tool's working directory.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("update OemWin2k.inf tap0901")]
        public string kViscosityArgumentUpdateNetAdapters
        {
            get
            {
                return (string)this["kViscosityArgumentUpdateNetAdapters"];
            }
        }

        /// <summary>
        /// Status words, down to the last of them; names and values pair loosely, so match a token
        /// by its value. For example, kViscosityServiceErrorCannotStartInvalidOpenVPN holds
        /// ErrorInvalidHelperSignature, and kViscosityServiceErrorNoTapControlEXE holds
        /// ErrorNoAdapterControl.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("ErrorAdapterDriverNotInstalled")]
        public string kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface
        {
            get
            {
                return (string)this["kViscosityErrorTAPDriversNotInstalledCouldNotRenameInterface"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ErrorBlockedScriptEvent")]
        public string kViscosityServiceErrorAlternativeHelperNameNeeded
        {
            get
            {
                return (string)this["kViscosityServiceErrorAlternativeHelperNameNeeded"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ErrorInvalidHelperSignature")]
        public string kViscosityServiceErrorCannotStartInvalidOpenVPN
        {
            get
            {
                return (string)this["kViscosityServiceErrorCannotStartInvalidOpenVPN"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ErrorNoConfig")]
        public string kViscosityServiceErrorNoConfig
        {
            get
            {
                return (string)this["kViscosityServiceErrorNoConfig"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ErrorNoHelper")]
        public string kViscosityServiceErrorNoOpenVPN
        {
            get
            {
                return (string)this["kViscosityServiceErrorNoOpenVPN"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ErrorNoAdapterControl")]
        public string kViscosityServiceErrorNoTapControlEXE
        {
            get
            {
                return (string)this["kViscosityServiceErrorNoTapControlEXE"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Success")]
        public string kViscosityServiceSuccess
        {
            get
            {
                return (string)this["kViscosityServiceSuccess"];
            }
        }

        /// <summary>
        /// The literal holds one real line-feed character, not a backslash followed by an n.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("\n")]
        public string kViscosityTokenEnd
        {
            get
            {
                return (string)this["kViscosityTokenEnd"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue(",")]
        public string kViscosityTokenListItemSeparator
        {
            get
            {
                return (string)this["kViscosityTokenListItemSeparator"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue(" ")]
        public string kViscosityTokenStart
        {
            get
            {
                return (string)this["kViscosityTokenStart"];
            }
        }

        /// <summary>
        /// Same text as tempFolderUniqueSubDirectoryName; the two are read separately, so
        /// overriding one leaves the other at "Temp".
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Temp")]
        public string kViscosityUniqueSubDirectoryName
        {
            get
            {
                return (string)this["kViscosityUniqueSubDirectoryName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("WarningAdapterNameExists")]
        public string kViscosityWarningRenamedNetworkAdapterAlreadyExists
        {
            get
            {
                return (string)this["kViscosityWarningRenamedNetworkAdapterAlreadyExists"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ErrorNoDeviceTool")]
        public string kviscocityServiceErrorNoDevconEXE
        {
            get
            {
                return (string)this["kviscocityServiceErrorNoDevconEXE"];
            }
        }

        /// <summary>
        /// Parameter names of the WMI methods below: EnableStatic takes IPAddress and SubnetMask,
        /// and SetGateways takes DefaultIPGateway and GatewayCostMetric. Each is an array, so a
        /// single address goes in a one-element array.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("DefaultIPGateway")]
        public string managementParameterGatewayAddress
        {
            get
            {
                return (string)this["managementParameterGatewayAddress"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("GatewayCostMetric")]
        public string managementParameterGatewayCostMetric
        {
            get
            {
                return (string)this["managementParameterGatewayCostMetric"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("IPAddress")]
        public string managementParameterIPAddress
        {
            get
            {
                return (string)this["managementParameterIPAddress"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("SubnetMask")]
        public string managementParameterIPSubnetMask
        {
            get
            {
                return (string)this["managementParameterIPSubnetMask"];
            }
        }

        /// <summary>
        /// SettingID holds the adapter's GUID string in Win32_NetworkAdapterConfiguration, the same
        /// text that names the adapter's key under interfaceKey.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("SettingID")]
        public string managementSettingIndex
        {
            get
            {
                return (string)this["managementSettingIndex"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Win32_NetworkAdapterConfiguration")]
        public string mgmtNetCardConfigurationClass
        {
            get
            {
                return (string)this["mgmtNetCardConfigurationClass"];
            }
        }

        /// <summary>
        /// The helper's file name with and without the extension; the short form suits APIs that
        /// take a process name without ".exe", such as Process.GetProcessesByName.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("openvpn.exe")]
        public string openVPNFileName
        {
            get
            {
                return (string)this["openVPNFileName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("openvpn")]
        public string openVPNJustName
        {
            get
            {
                return (string)this["openVPNJustName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1.0.0")]
        public string serviceVersion
        {
            get
            {
                return (string)this["serviceVersion"];
            }
        }

        /// <summary>
        /// Methods of Win32_NetworkAdapterConfiguration, invoked on one adapter's instance; each
        /// returns a uint status where 0 means success.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("SetDNSServerSearchOrder")]
        public string setDNSNameServerPath
        {
            get
            {
                return (string)this["setDNSNameServerPath"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("SetGateways")]
        public string setStaticGateway
        {
            get
            {
                return (string)this["setStaticGateway"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("EnableStatic")]
        public string setStaticIP
        {
            get
            {
                return (string)this["setStaticIP"];
            }
        }

        /// <summary>
        /// A standalone OpenVPN option that prints the available TAP adapters.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("--show-adapters")]
        public string tapControlExecutableListArgumentName
        {
            get
            {
                return (string)this["tapControlExecutableListArgumentName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Temp")]
        public string tempFolderUniqueSubDirectoryName
        {
            get
            {
                return (string)this["tempFolderUniqueSubDirectoryName"];
            }
        }
    }
}
