internal static partial class NetworkHelper
{
    /// <summary>
    /// Multicast list of subscribers. A non-null value means the static NetworkChange events are
    /// currently hooked.
    /// </summary>
    static NetworkHelper.ChangeHandler changeHandlers;

    /// <summary>
    /// Last snapshot of interfaces that are up and are neither tunnel nor loopback. The getters
    /// below read it, and HasNetworkChanged uses it as its baseline. It must be filled by
    /// RefreshNetworkState or HasNetworkChanged before any getter runs, because the getters iterate
    /// it directly.
    /// </summary>
    static System.Net.NetworkInformation.NetworkInterface[] activeInterfaces;

    /// <summary>
    /// Set only by RefreshNetworkState. GetWmiAddress returns it as its fallback.
    /// </summary>
    static System.Net.IPAddress defaultGateway;

    /// <summary>
    /// Delegate caches, each created on first use and then reused on later calls.
    /// </summary>
    static System.Func<System.Net.NetworkInformation.NetworkInterface, bool> refreshFilter;

    static System.Func<System.Net.NetworkInformation.NetworkInterface, bool> compareFilter;

    static System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.IPAddress> outerAddressSelector;

    static System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.IPAddress> innerAddressSelector;

    /// <summary>
    /// Join result selector for the address comparison in HasNetworkChanged.
    /// </summary>
    static System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.NetworkInformation.UnicastIPAddressInformation> joinResultSelector;

    /// <summary>
    /// Signature that AddChangeHandler callers must match. It is invoked with the original
    /// NetworkChange sender and an empty EventArgs.
    /// </summary>
    public delegate void ChangeHandler(object p0, System.EventArgs p1);

    /// <summary>
    /// Rebuilds the interface snapshot and recomputes the default gateway from it.
    /// </summary>
    public static void RefreshNetworkState()
    {
        System.Net.NetworkInformation.NetworkInterface[] array = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
        if (refreshFilter == null)
        {
            refreshFilter = new System.Func<System.Net.NetworkInformation.NetworkInterface, bool>(NetworkHelper.IsActiveInterface);
        }
        // The snapshot has to be replaced before GetGatewayAddress runs, because that method scans
        // activeInterfaces.
        NetworkHelper.activeInterfaces = System.Linq.Enumerable.ToArray<System.Net.NetworkInformation.NetworkInterface>(System.Linq.Enumerable.Where<System.Net.NetworkInformation.NetworkInterface>(array, NetworkHelper.refreshFilter));
        NetworkHelper.defaultGateway = NetworkHelper.GetGatewayAddress();
        // Round-trips the gateway through its string form. If TryParse fails, it writes null to
        // the field, and the next line then supplies the fallback.
        if (NetworkHelper.defaultGateway == null || !System.Net.IPAddress.TryParse(NetworkHelper.defaultGateway.ToString(), out NetworkHelper.defaultGateway))
        {
            // Used when no qualifying interface has a gateway or the round trip fails.
            // IPAddress.Parse throws if the resolved text is not an address.
            NetworkHelper.defaultGateway = System.Net.IPAddress.Parse(StringResolver.DecodeString(-814981346));
        }
    }

    /// <summary>
    /// Synchronized on a static method locks on the type, so concurrent add and remove calls cannot
    /// race over hooking the events.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static void AddChangeHandler(NetworkHelper.ChangeHandler event_handler)
    {
        // The NetworkChange events are hooked only when the first handler arrives, so the two OS
        // events are subscribed at most once.
        if (NetworkHelper.changeHandlers == null)
        {
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(NetworkHelper.OnNetworkAvailabilityChanged);
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(NetworkHelper.OnNetworkAddressChanged);
        }
        // Delegate.Combine with a null current list simply returns the new handler.
        NetworkHelper.changeHandlers = (NetworkHelper.ChangeHandler)System.Delegate.Combine(NetworkHelper.changeHandlers, event_handler);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static void RemoveChangeHandler(NetworkHelper.ChangeHandler event_handler)
    {
        // Removing a handler that was never added leaves the list unchanged.
        NetworkHelper.changeHandlers = (NetworkHelper.ChangeHandler)System.Delegate.Remove(NetworkHelper.changeHandlers, event_handler);
        // After the last handler is removed, both OS events are unhooked, and a later
        // AddChangeHandler hooks them again.
        if (NetworkHelper.changeHandlers == null)
        {
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(NetworkHelper.OnNetworkAvailabilityChanged);
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(NetworkHelper.OnNetworkAddressChanged);
        }
    }

    static void OnNetworkAddressChanged(object sender, System.EventArgs e)
    {
        NetworkHelper.RaiseChange(sender);
    }

    static void OnNetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
    {
        NetworkHelper.RaiseChange(sender);
    }

    /// <summary>
    /// Shared path for both OS events. Subscribers are notified only when HasNetworkChanged detects
    /// a difference from the previous snapshot.
    /// </summary>
    static void RaiseChange(object sender)
    {
        // Copies the list to a local before the call, so a handler removed concurrently cannot
        // turn the field null between the check and the invocation.
        NetworkHelper.ChangeHandler handlers = NetworkHelper.changeHandlers;
        // HasNetworkChanged replaces activeInterfaces as a side effect. Each OS event therefore
        // advances the baseline, even when there are no handlers.
        if (NetworkHelper.HasNetworkChanged() && handlers != null)
        {
            handlers(sender, new System.EventArgs());
        }
    }

    /// <summary>
    /// Compares the current set of active interfaces and their unicast addresses with the previous
    /// snapshot, and stores the current set as the new snapshot. It returns false when no network
    /// is available, and in that case the snapshot is left untouched.
    /// </summary>
    public static bool HasNetworkChanged()
    {
        if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
        {
            // On the very first call, the baseline is built from the same moment as the fresh
            // list, so a change is reported only if something moves between the two reads.
            if (NetworkHelper.activeInterfaces == null)
            {
                NetworkHelper.RefreshNetworkState();
            }
            // Keeps the old snapshot as the baseline before the field is overwritten below.
            System.Net.NetworkInformation.NetworkInterface[] array = NetworkHelper.activeInterfaces;
            System.Net.NetworkInformation.NetworkInterface[] array2 = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            if (NetworkHelper.compareFilter == null)
            {
                NetworkHelper.compareFilter = new System.Func<System.Net.NetworkInformation.NetworkInterface, bool>(NetworkHelper.IsActiveInterfaceForCompare);
            }
            // The snapshot is replaced before any comparison result is returned, so a detected
            // change is not reported a second time.
            NetworkHelper.activeInterfaces = System.Linq.Enumerable.ToArray<System.Net.NetworkInformation.NetworkInterface>(System.Linq.Enumerable.Where<System.Net.NetworkInformation.NetworkInterface>(array2, NetworkHelper.compareFilter));
            // A change in the number of active interfaces, for example 2 before and 3 now, counts
            // as a change without comparing addresses.
            if (NetworkHelper.activeInterfaces.Length != array.Length)
            {
                return true;
            }
            System.Net.NetworkInformation.NetworkInterface[] array3 = NetworkHelper.activeInterfaces;
            for (int i = 0; i < array3.Length; i++)
            {
                // The holder captures the current adapter, so that MatchesAdapter can be bound as
                // a predicate over the old array.
                NetworkHelper.AdapterHolder holder;
                holder = new NetworkHelper.AdapterHolder
                {
                    Adapter = array3[i]
                };
                System.Net.NetworkInformation.IPInterfaceProperties iPProperties;
                iPProperties = holder.Adapter.GetIPProperties();
                System.Net.NetworkInformation.IPInterfaceProperties iPProperties2;
                iPProperties2 = null;
                // If no old adapter matches, indexing [0] of the empty result throws. The catch
                // below treats that as a change.
                try
                {
                    System.Net.NetworkInformation.NetworkInterface[] array4;
                    array4 = array;
                    System.Func<System.Net.NetworkInformation.NetworkInterface, bool> sameAdapter;
                    sameAdapter = new System.Func<System.Net.NetworkInformation.NetworkInterface, bool>(holder.MatchesAdapter);
                    iPProperties2 = System.Linq.Enumerable.ToArray<System.Net.NetworkInformation.NetworkInterface>(System.Linq.Enumerable.Where<System.Net.NetworkInformation.NetworkInterface>(array4, sameAdapter))[0].GetIPProperties();
                }
                catch
                {
                    return true;
                }
                // Handles a matched adapter that returned no IP properties.
                if (iPProperties2 == null)
                {
                    return true;
                }
                System.Net.NetworkInformation.UnicastIPAddressInformationCollection unicastAddresses;
                unicastAddresses = iPProperties.UnicastAddresses;
                System.Net.NetworkInformation.UnicastIPAddressInformationCollection unicastAddresses2;
                unicastAddresses2 = iPProperties2.UnicastAddresses;
                if (NetworkHelper.outerAddressSelector == null)
                {
                    NetworkHelper.outerAddressSelector = new System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.IPAddress>(NetworkHelper.SelectOuterAddress);
                }
                System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.IPAddress> outerSelector;
                outerSelector = NetworkHelper.outerAddressSelector;
                if (NetworkHelper.innerAddressSelector == null)
                {
                    NetworkHelper.innerAddressSelector = new System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.IPAddress>(NetworkHelper.SelectInnerAddress);
                }
                System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.IPAddress> innerSelector;
                innerSelector = NetworkHelper.innerAddressSelector;
                if (NetworkHelper.joinResultSelector == null)
                {
                    NetworkHelper.joinResultSelector = new System.Func<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.NetworkInformation.UnicastIPAddressInformation>(NetworkHelper.SelectJoinResult);
                }
                System.Net.NetworkInformation.UnicastIPAddressInformation[] array5 = System.Linq.Enumerable.ToArray<System.Net.NetworkInformation.UnicastIPAddressInformation>(System.Linq.Enumerable.Join<System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.NetworkInformation.UnicastIPAddressInformation, System.Net.IPAddress, System.Net.NetworkInformation.UnicastIPAddressInformation>(unicastAddresses, unicastAddresses2, outerSelector, innerSelector, NetworkHelper.joinResultSelector));
                // The join count must equal both collection counts. An address added, dropped or
                // replaced on this adapter therefore fails at least one of the two comparisons.
                if (array5.Length != iPProperties.UnicastAddresses.Count || array5.Length != iPProperties2.UnicastAddresses.Count)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the hardware address of the first snapshot interface whose lowercased description
    /// contains none of three resolved substrings. PhysicalAddress.ToString gives uppercase hex
    /// digits with no separators. It returns null if every interface is excluded or the snapshot is
    /// empty.
    /// </summary>
    public static string GetMacAddress()
    {
        System.Net.NetworkInformation.NetworkInterface[] array = NetworkHelper.activeInterfaces;
        for (int i = 0; i < array.Length; i++)
        {
            System.Net.NetworkInformation.NetworkInterface networkInterface = array[i];
            if (!networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981332)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-815000215)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981327)))
            {
                return networkInterface.GetPhysicalAddress().ToString();
            }
        }
        return null;
    }

    /// <summary>
    /// Applies the same three-substring filter as GetMacAddress and returns the DNS server list of
    /// the first interface that passes, or null if none does.
    /// </summary>
    public static System.Net.NetworkInformation.IPAddressCollection GetDnsAddresses()
    {
        System.Net.NetworkInformation.NetworkInterface[] array = NetworkHelper.activeInterfaces;
        for (int i = 0; i < array.Length; i++)
        {
            System.Net.NetworkInformation.NetworkInterface networkInterface = array[i];
            if (!networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981332)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-815000215)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981327)))
            {
                return networkInterface.GetIPProperties().DnsAddresses;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks only the first two of the three description exclusions, so an interface matching the
    /// third substring can still supply the gateway.
    /// </summary>
    public static System.Net.IPAddress GetGatewayAddress()
    {
        System.Net.NetworkInformation.NetworkInterface[] array = NetworkHelper.activeInterfaces;
        for (int i = 0; i < array.Length; i++)
        {
            System.Net.NetworkInformation.NetworkInterface networkInterface = array[i];
            if (!networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981332)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-815000215)))
            {
                System.Net.NetworkInformation.IPInterfaceProperties iPProperties;
                iPProperties = networkInterface.GetIPProperties();
                // Interfaces without a gateway are skipped rather than ending the search. The
                // result is the first gateway of the first interface that has one.
                if (iPProperties.GatewayAddresses.Count <= 0)
                {
                    continue;
                }
                System.Net.IPAddress address;
                address = iPProperties.GatewayAddresses[0].Address;
                return address;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first IPv6 gateway found across the qualifying interfaces, in snapshot order. If
    /// there is none, it returns IPv6Any (::) instead of null.
    /// </summary>
    public static System.Net.IPAddress GetIpv6Gateway()
    {
        System.Net.NetworkInformation.NetworkInterface[] array = NetworkHelper.activeInterfaces;
        for (int i = 0; i < array.Length; i++)
        {
            System.Net.NetworkInformation.NetworkInterface networkInterface = array[i];
            if (!networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981332)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-815000215)))
            {
                System.Net.NetworkInformation.IPInterfaceProperties iPProperties;
                iPProperties = networkInterface.GetIPProperties();
                System.Net.NetworkInformation.GatewayIPAddressInformationCollection gatewayAddresses;
                gatewayAddresses = iPProperties.GatewayAddresses;
                for (int j = 0; j < gatewayAddresses.Count; j++)
                {
                    System.Net.NetworkInformation.GatewayIPAddressInformation gatewayIPAddressInformation;
                    gatewayIPAddressInformation = gatewayAddresses[j];
                    // IPv4 gateways are passed over, and the search continues through the
                    // remaining gateways and interfaces.
                    if (gatewayIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        System.Net.IPAddress address;
                        address = gatewayIPAddressInformation.Address;
                        return address;
                    }
                }
            }
        }
        return System.Net.IPAddress.IPv6Any;
    }

    /// <summary>
    /// Like GetIpv6Gateway, but it uses all three description exclusions, returns text, and skips
    /// any gateway whose string form is in exclude_list. The comparison is exact and ordinal on
    /// IPAddress.ToString output.
    /// </summary>
    public static string GetIpv6GatewayExcluding(System.Collections.Generic.List<string> exclude_list)
    {
        System.Net.NetworkInformation.NetworkInterface[] array = NetworkHelper.activeInterfaces;
        for (int i = 0; i < array.Length; i++)
        {
            System.Net.NetworkInformation.NetworkInterface networkInterface = array[i];
            if (!networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981332)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-815000215)) && !networkInterface.Description.ToLower().Contains(StringResolver.DecodeString(-814981327)))
            {
                System.Net.NetworkInformation.IPInterfaceProperties iPProperties;
                iPProperties = networkInterface.GetIPProperties();
                System.Net.NetworkInformation.GatewayIPAddressInformationCollection gatewayAddresses;
                gatewayAddresses = iPProperties.GatewayAddresses;
                for (int j = 0; j < gatewayAddresses.Count; j++)
                {
                    System.Net.NetworkInformation.GatewayIPAddressInformation gatewayIPAddressInformation;
                    gatewayIPAddressInformation = gatewayAddresses[j];
                    if (gatewayIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && !exclude_list.Contains(gatewayIPAddressInformation.Address.ToString()))
                    {
                        string fullname;
                        fullname = gatewayIPAddressInformation.Address.ToString();
                        return fullname;
                    }
                }
            }
        }
        // Used when every IPv6 gateway is excluded or none exists. The result is the string form
        // of IPv6Any, which is "::".
        return System.Net.IPAddress.IPv6Any.ToString();
    }

    /// <summary>
    /// Queries WMI with a resolved scope and query. It returns one property of the first object
    /// whose two test properties equal the resolved constant and whose value is not in
    /// exclude_list. If nothing qualifies, it falls back to defaultGateway, so RefreshNetworkState
    /// must have run first.
    /// </summary>
    public static string GetWmiAddress(System.Collections.Generic.List<string> exclude_list)
    {
        // Starts at the same constant that the fallback test below compares against. An unchanged
        // value therefore means that no WMI object qualified.
        string fullname = StringResolver.DecodeString(-814981346);
        try
        {
            using (System.Management.ManagementObjectSearcher managementObjectSearcher = new System.Management.ManagementObjectSearcher(StringResolver.DecodeString(-814981295), StringResolver.DecodeString(-814981278)))
            using (System.Management.ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
            {
                foreach (System.Management.ManagementObject managementObject in managementObjectCollection)
                {
                    using (managementObject)
                    {
                        // Objects are compared through their ToString values. A qualifying value
                        // equal to that constant would also trigger the fallback below.
                        if (managementObject[StringResolver.DecodeString(-814982006)].ToString() == StringResolver.DecodeString(-814981346) && managementObject[StringResolver.DecodeString(-815002125)].ToString() == StringResolver.DecodeString(-814981346) && !exclude_list.Contains(managementObject[StringResolver.DecodeString(-814981992)].ToString()))
                        {
                            fullname = managementObject[StringResolver.DecodeString(-814981992)].ToString();
                            // Stops at the first match. The using blocks still dispose the current
                            // object, the collection and the searcher.
                            break;
                        }
                    }
                }
            }
        }
        catch (System.Management.ManagementException)
        {
        }
        // A ManagementException from the query leaves the value unchanged and also reaches this
        // fallback. Other exception types propagate to the caller.
        if (fullname == StringResolver.DecodeString(-814981346))
        {
            return NetworkHelper.defaultGateway.ToString();
        }
        return fullname;
    }

    /// <summary>
    /// Scans the same WMI results and returns true as soon as a qualifying object's address
    /// property equals ip or its port property equals the decimal text of port (for example 1194
    /// gives "1194"). It returns false for a null ip, when nothing matches, or after a
    /// ManagementException.
    /// </summary>
    public static bool HasAdapterMatching(string ip, int port)
    {
        if (ip == null)
        {
            return false;
        }
        bool result;
        try
        {
            using (System.Management.ManagementObjectSearcher managementObjectSearcher = new System.Management.ManagementObjectSearcher(StringResolver.DecodeString(-814981295), StringResolver.DecodeString(-814981278)))
            using (System.Management.ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
            {
                foreach (System.Management.ManagementObject managementObject in managementObjectCollection)
                {
                    using (managementObject)
                    {
                        // An object qualifies only when its first property equals the resolved
                        // constant and its second property equals either of two resolved
                        // constants. All other objects are skipped.
                        if (managementObject[StringResolver.DecodeString(-814982006)].ToString() != StringResolver.DecodeString(-814981346) || (managementObject[StringResolver.DecodeString(-815002125)].ToString() != StringResolver.DecodeString(-814981346) && managementObject[StringResolver.DecodeString(-815002125)].ToString() != StringResolver.DecodeString(-814981970)))
                        {
                            continue;
                        }
                        // The ip and port tests are independent, so a match on either one is
                        // enough.
                        if (managementObject[StringResolver.DecodeString(-814981992)].ToString() == ip)
                        {
                            result = true;
                            return result;
                        }
                        if (managementObject[StringResolver.DecodeString(-814981954)].ToString() == port.ToString())
                        {
                            result = true;
                            return result;
                        }
                    }
                }
            }
        }
        catch (System.Management.ManagementException)
        {
        }
        return false;
    }

    /// <summary>
    /// Filter for RefreshNetworkState. An interface must be operationally Up and must not be a
    /// tunnel or loopback.
    /// </summary>
    static bool IsActiveInterface(System.Net.NetworkInformation.NetworkInterface ni)
    {
        return ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel && ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback;
    }

    /// <summary>
    /// Filter for HasNetworkChanged. It uses the same criteria as IsActiveInterface, so both
    /// snapshots select the same kind of interface.
    /// </summary>
    static bool IsActiveInterfaceForCompare(System.Net.NetworkInformation.NetworkInterface ni)
    {
        return ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel && ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback;
    }

    /// <summary>
    /// Join key for both sides. IPAddress compares by value, so equal addresses from different
    /// enumerations match.
    /// </summary>
    static System.Net.IPAddress SelectOuterAddress(System.Net.NetworkInformation.UnicastIPAddressInformation uipi)
    {
        return uipi.Address;
    }

    static System.Net.IPAddress SelectInnerAddress(System.Net.NetworkInformation.UnicastIPAddressInformation uipi)
    {
        return uipi.Address;
    }

    /// <summary>
    /// Keeps the entry from the current adapter. Only the number of joined rows is used.
    /// </summary>
    static System.Net.NetworkInformation.UnicastIPAddressInformation SelectJoinResult(System.Net.NetworkInformation.UnicastIPAddressInformation uipi1, System.Net.NetworkInformation.UnicastIPAddressInformation uipi2)
    {
        return uipi1;
    }

    sealed partial class AdapterHolder
    {
        /// <summary>
        /// The adapter that the bound MatchesAdapter predicate compares old interfaces against.
        /// </summary>
        public System.Net.NetworkInformation.NetworkInterface Adapter;
    }
}
