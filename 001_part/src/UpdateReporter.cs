/// <summary>
/// Reports hashes of a local license file and of the MAC address to a server, then acts on the
/// numeric status in the XML reply. Scheduling follows the same rules as the update checker: two
/// Unix-second stamps are loaded in the constructor and saved by SaveTimestamps, Start2 arms a
/// threading timer, and RunCheck is entered from the timer or from new threads. On status 1 the
/// license text is added to an encrypted list in the registry and to a second encrypted list in
/// SettingsStore, and then the application exits. IsRegistered later looks the text up in either
/// list.
/// </summary>
internal sealed class UpdateReporter
{
    /// <summary>
    /// Unix seconds of the latest report attempt; 0 when the stored value was missing or
    /// unreadable.
    /// </summary>
    private long lastCheckTime;

    /// <summary>
    /// Unix seconds of the latest attempt whose reply carried status 0 or 1.
    /// </summary>
    private long lastSuccessTime;

    private System.Threading.Timer checkTimer;

    private System.Threading.TimerCallback checkCallback;

    /// <summary>
    /// Host used in the report URL unless it fails to resolve, resolves to nothing or resolves to
    /// one decoded address; the next field is used in those cases.
    /// </summary>
    private string primaryHost = StringResolver.DecodeString(-814965931);

    private string fallbackHost = StringResolver.DecodeString(-814965912);

    public UpdateReporter()
    {
        try
        {
            lastCheckTime = System.Convert.ToInt64(SettingsStore.GetValue(StringResolver.DecodeString(-814966652)));
        }
        catch
        {
            lastCheckTime = 0L;
            SaveTimestamps();
        }
        try
        {
            lastSuccessTime = System.Convert.ToInt64(SettingsStore.GetValue(StringResolver.DecodeString(-814966633)));
        }
        catch
        {
            lastSuccessTime = 0L;
            SaveTimestamps();
        }
    }

    /// <summary>
    /// The timer is created only here, so StartCheckThread must not run before Start2: RunCheck's
    /// failure paths call checkTimer.Change. Start2 also runs one check right away on a new thread.
    /// </summary>
    public void Start2()
    {
        checkCallback = new System.Threading.TimerCallback(OnTimer);
        checkTimer = new System.Threading.Timer(checkCallback, null, GetDueSeconds() * 1000L, 3600000L);
        new System.Threading.Thread(new System.Threading.ThreadStart(RunCheck)).Start();
    }

    private void OnTimer(object state)
    {
        RunCheck();
    }

    /// <summary>
    /// Same rule as in the update checker. Example: a last attempt 600 s ago that differs from the
    /// last success gives 3600-600+1 = 3001 s.
    /// </summary>
    private long GetDueSeconds()
    {
        long remaining = lastCheckTime + 3600L - AppEnvironment.ToUnixTime(System.DateTime.Now);
        if (remaining <= 0L)
        {
            remaining = lastSuccessTime + 86400L - AppEnvironment.ToUnixTime(System.DateTime.Now);
            if (remaining <= 0L)
            {
                return 3600L;
            }
            return remaining + 1L;
        }
        if (lastSuccessTime == lastCheckTime)
        {
            return lastSuccessTime + 86400L - AppEnvironment.ToUnixTime(System.DateTime.Now) + 1L;
        }
        return remaining + 1L;
    }

    /// <summary>
    /// When networkRestricted is true, a report is due after a day since success and an hour since
    /// the last attempt. Otherwise it needs three days (259200 s) plus the hour, and a first-run
    /// state is back-dated and saved instead.
    /// </summary>
    private bool IsCheckDue(bool networkRestricted)
    {
        if (networkRestricted)
        {
            return AppEnvironment.ToUnixTime(System.DateTime.Now) - lastSuccessTime >= 86400L && !(AppEnvironment.ToUnixTime(System.DateTime.Now) - lastCheckTime < 3600L);
        }
        if (AppEnvironment.ToUnixTime(System.DateTime.Now) - lastSuccessTime >= 259200L && AppEnvironment.ToUnixTime(System.DateTime.Now) - lastCheckTime >= 3600L)
        {
            if (lastCheckTime != 0L)
            {
                return true;
            }
            // Back-dating to one hour and 24 hours ago puts the next unrestricted report about two
            // days out.
            lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now.AddHours(-1d));
            lastSuccessTime = AppEnvironment.ToUnixTime(System.DateTime.Now.AddHours(-24d));
            SaveTimestamps();
            return false;
        }
        return false;
    }

    public void SaveTimestamps()
    {
        SettingsStore.SetValue(StringResolver.DecodeString(-814966652), lastCheckTime.ToString());
        SettingsStore.SetValue(StringResolver.DecodeString(-814966633), lastSuccessTime.ToString());
    }

    internal void StartCheckThread()
    {
        new System.Threading.Thread(new System.Threading.ThreadStart(RunCheck)).Start();
    }

    private void RunCheck()
    {
        // Every run, including timer ticks, waits five seconds before resolving the host.
        System.Threading.Thread.Sleep(5000);
        bool useFallbackHost = false;
        bool networkRestricted = false;
        System.Net.IPAddress[] addresses = null;
        try
        {
            // DNS errors are swallowed; a null or empty result, or one containing the decoded
            // address, switches to fallbackHost.
            addresses = System.Net.Dns.GetHostAddresses(primaryHost);
        }
        catch (System.Exception)
        {
        }
        if (addresses == null || addresses.Length <= 0 || System.Linq.Enumerable.Contains(addresses, System.Net.IPAddress.Parse(StringResolver.DecodeString(-814980983))))
        {
            useFallbackHost = true;
        }
        // networkRestricted becomes true when any connected item has its option enabled, or
        // NetworkHelper matches its fallbackAddress and retryCount.
        foreach (NetworkMonitor monitor in ProfileManager.Items.Values)
        {
            if (monitor.GetState() == NetworkMonitor.StateConnected)
            {
                if (monitor.GetSettings().GetOptionEnabled() || NetworkHelper.HasAdapterMatching(monitor.fallbackAddress, monitor.retryCount))
                {
                    networkRestricted = true;
                }
            }
        }
        if (!IsCheckDue(networkRestricted))
        {
            return;
        }

        // A missing license file ends the run quietly without updating the stamps, while a read
        // error calls ExitWithNotice.
        string licensePath = System.IO.Path.Combine(AppEnvironment.GetDataRootPath(), StringResolver.DecodeString(-814987152));
        string licenseText;
        try
        {
            if (!System.IO.File.Exists(licensePath))
            {
                return;
            }
            using (System.IO.StreamReader reader = new System.IO.StreamReader(licensePath, System.Text.Encoding.UTF8))
            {
                licenseText = reader.ReadToEnd().Trim();
            }
        }
        catch (System.Exception)
        {
            AppWindow.Instance.ExitWithNotice();
            return;
        }

        System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create();
        // The license text is trimmed before hashing, so surrounding whitespace does not change
        // the hash. macHash stays empty when no MAC address is returned.
        string licenseHash = ToHex(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(licenseText))).ToLower();
        string macAddress = NetworkHelper.GetMacAddress();
        string macHash = string.Empty;
        if (macAddress != null)
        {
            macHash = ToHex(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(macAddress))).ToLower();
        }
        // The format receives the chosen host, the license hash and the MAC hash, in that order.
        string url = string.Format(StringResolver.DecodeString(-814966604), useFallbackHost ? fallbackHost : primaryHost, licenseHash, macHash);
        int status = 1;
        try
        {
            string response = string.Empty;
            // TimeoutWebClient caps the request at 10 seconds.
            using (TimeoutWebClient client = new TimeoutWebClient())
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                response = client.DownloadString(url);
            }
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(response);
            // The first child node of the reply holds the status. Any download, parse or
            // conversion error counts only as an attempt and moves the timer one hour out.
            status = System.Convert.ToInt32(document.ChildNodes[0].InnerText);
        }
        catch
        {
            lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now);
            SaveTimestamps();
            checkTimer.Change(3600000, 3600000);
            return;
        }
        // Only 0 and 1 are accepted; any other number is handled like a failed request.
        if (status != 1 && status != 0)
        {
            lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now);
            SaveTimestamps();
            checkTimer.Change(3600000, 3600000);
            return;
        }
        // The timer keeps its hourly period, and with both stamps at now, IsCheckDue rejects ticks
        // until a day or three days have passed.
        lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now);
        lastSuccessTime = AppEnvironment.ToUnixTime(System.DateTime.Now);
        SaveTimestamps();

        if (status == 1)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringResolver.DecodeString(-814970650), true);
            string valueName = StringResolver.DecodeString(-814966568);
            // Registry list: created with this single entry when absent, extended only when the
            // text is not already present, and replaced by a fresh one-entry list if decrypting or
            // deserializing fails.
            if (key.GetValue(valueName) == null)
            {
                System.Collections.Generic.List<string> entries = new System.Collections.Generic.List<string>();
                entries.Add(licenseText);
                key.SetValue(valueName, CredentialVault.Encrypt(CredentialVault.ToSecureString(SerializeToBase64(entries))));
            }
            else
            {
                try
                {
                    string stored = (string)key.GetValue(valueName);
                    System.Collections.Generic.List<string> entries = (System.Collections.Generic.List<string>)DeserializeFromBase64(CredentialVault.Decrypt(stored));
                    if (!entries.Contains(licenseText))
                    {
                        entries.Add(licenseText);
                        key.SetValue(valueName, CredentialVault.Encrypt(CredentialVault.ToSecureString(SerializeToBase64(entries))));
                    }
                }
                catch
                {
                    System.Collections.Generic.List<string> entries = new System.Collections.Generic.List<string>();
                    entries.Add(licenseText);
                    key.SetValue(valueName, CredentialVault.Encrypt(CredentialVault.ToSecureString(SerializeToBase64(entries))));
                }
            }

            // The second list is one encrypted string of texts joined by the decoded separator.
            // New text is added only when it is not a substring of that string. Example: with "ab"
            // stored, "b" is not added.
            string settingName = StringResolver.DecodeString(-814966537);
            string storedList = SettingsStore.GetValue(settingName);
            string combined = string.Empty;
            if (!string.IsNullOrEmpty(storedList))
            {
                try
                {
                    combined = CredentialVault.Decrypt(storedList);
                    if (!combined.Contains(licenseText))
                    {
                        combined = string.Concat(combined, StringResolver.DecodeString(-814966779), licenseText);
                        SettingsStore.SetValue(settingName, CredentialVault.Encrypt(CredentialVault.ToSecureString(combined)));
                    }
                }
                catch
                {
                    combined = licenseText;
                    SettingsStore.SetValue(settingName, CredentialVault.Encrypt(CredentialVault.ToSecureString(combined)));
                }
            }
            else
            {
                combined = licenseText;
                SettingsStore.SetValue(settingName, CredentialVault.Encrypt(CredentialVault.ToSecureString(combined)));
            }
            // Status 1 always ends the application once both lists are updated; status 0 falls
            // through to the console message.
            AppWindow.Instance.ExitWithNotice();
            return;
        }
        System.Console.WriteLine(StringResolver.DecodeString(-814966769));
    }

    /// <summary>
    /// Formats each byte with a decoded format string and concatenates the pieces; both callers
    /// lowercase the result.
    /// </summary>
    private string ToHex(byte[] bytes)
    {
        string result = string.Empty;
        for (int i = 0; i < bytes.Length; i++)
        {
            result += string.Format(StringResolver.DecodeString(-814966757), bytes[i]);
        }
        return result;
    }

    /// <summary>
    /// Serializes with BinaryFormatter into a memory stream and returns the whole payload as
    /// Base64; the read side accepts only string types.
    /// </summary>
    public static string SerializeToBase64(object value)
    {
        System.IO.MemoryStream stream = new System.IO.MemoryStream();
        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, value);
        return System.Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// Deserialization goes through StringListBinder, so a stream naming any type other than
    /// List&lt;string&gt;, string or string[] throws SerializationException, which the callers here
    /// catch.
    /// </summary>
    public static object DeserializeFromBase64(string value)
    {
        byte[] data = System.Convert.FromBase64String(value);
        System.IO.MemoryStream stream = new System.IO.MemoryStream(data);
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        formatter.Binder = new StringListBinder();
        return formatter.Deserialize(stream);
    }

    /// <summary>
    /// Hashes first followed by second with SHA-1, formats each byte with a decoded format and
    /// tests the result against knownHashes.
    /// </summary>
    public static bool IsKnownHash(string first, string second)
    {
        string[] knownHashes = new string[0];
        System.Security.Cryptography.SHA1Managed sha = new System.Security.Cryptography.SHA1Managed();
        byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(first + second));
        string hex = string.Empty;
        foreach (byte b in hash)
        {
            hex += b.ToString(StringResolver.DecodeString(-814966744));
        }
        return System.Linq.Enumerable.Contains(knownHashes, hex);
    }

    /// <summary>
    /// Returns true when value is in the decrypted registry list, or is a whole entry after the
    /// SettingsStore list is split on the separator. Decrypt or format errors in either source are
    /// ignored and count as no match.
    /// </summary>
    public static bool IsRegistered(string value)
    {
        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringResolver.DecodeString(-814970650), true);
        if (key.GetValue(StringResolver.DecodeString(-814966568)) != null)
        {
            try
            {
                string stored = (string)key.GetValue(StringResolver.DecodeString(-814966568));
                System.Collections.Generic.List<string> entries = (System.Collections.Generic.List<string>)DeserializeFromBase64(CredentialVault.Decrypt(stored));
                if (entries.Contains(value))
                {
                    return true;
                }
            }
            catch
            {
            }
        }
        string storedList = SettingsStore.GetValue(StringResolver.DecodeString(-814966537));
        if (!string.IsNullOrEmpty(storedList))
        {
            try
            {
                string decrypted = CredentialVault.Decrypt(storedList);
                string[] parts = decrypted.Split(new string[] { StringResolver.DecodeString(-814966779) }, System.StringSplitOptions.RemoveEmptyEntries);
                if (System.Linq.Enumerable.Contains(parts, value))
                {
                    return true;
                }
            }
            catch
            {
            }
        }
        return false;
    }

    private sealed class StringListBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Matches on the full type name alone; assemblyName is never compared.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(System.Collections.Generic.List<string>).FullName)
            {
                return typeof(System.Collections.Generic.List<string>);
            }
            if (typeName == typeof(string).FullName)
            {
                return typeof(string);
            }
            if (typeName == typeof(string[]).FullName)
            {
                return typeof(string[]);
            }
            throw new System.Runtime.Serialization.SerializationException();
        }
    }
}
