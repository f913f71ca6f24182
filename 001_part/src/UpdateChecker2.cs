/// <summary>
/// Periodically fetches an XML document from a stored URL and compares the number it reports with a
/// stored profile version. When the number is higher, it downloads a gzip archive, unpacks it in a
/// temp folder and passes the resulting folder to ProfileManager.ExportProfiles. Three values are
/// loaded from SettingsStore in the constructor and written back through SaveState after each
/// attempt: the last check time, the last success time (both in Unix seconds) and the profile
/// version. A threading timer and two thread-starting methods all enter RunCheck, which holds a
/// lock so that only one check runs at a time. Failures push the timer one hour out, while a
/// readable reply schedules the next check through GetDueSeconds.
/// </summary>
internal sealed class UpdateChecker2
{
    /// <summary>
    /// Unix seconds of the latest attempt, successful or not; 0 when never stored or unreadable.
    /// </summary>
    private long lastCheckTime;

    /// <summary>
    /// Unix seconds of the latest attempt whose reply held a readable version number.
    /// </summary>
    private long lastSuccessTime;

    /// <summary>
    /// Read once in the constructor; RunCheck does nothing while this is null, empty or lacks the
    /// required prefix.
    /// </summary>
    private string updateUrl = string.Empty;

    /// <summary>
    /// Version last exported; a reply is acted on only when its number is strictly greater.
    /// </summary>
    private int profileVersion;

    private System.Threading.Timer checkTimer;

    private System.Threading.TimerCallback checkCallback;

    /// <summary>
    /// Serializes RunCheck between the timer thread and the threads started by Start3 and CheckNow.
    /// </summary>
    private readonly object checkLock = new object();

    public UpdateChecker2()
    {
        try
        {
            lastCheckTime = System.Convert.ToInt64(SettingsStore.GetValue(StringResolver.DecodeString(-814966182)));
        }
        catch
        {
            // A missing or non-numeric value becomes 0 and is written back, so later reads of this
            // setting parse.
            lastCheckTime = 0L;
            SettingsStore.SetValue(StringResolver.DecodeString(-814966182), lastCheckTime.ToString());
        }
        try
        {
            lastSuccessTime = System.Convert.ToInt64(SettingsStore.GetValue(StringResolver.DecodeString(-814966145)));
        }
        catch
        {
            lastSuccessTime = 0L;
            SettingsStore.SetValue(StringResolver.DecodeString(-814966145), lastSuccessTime.ToString());
        }
        try
        {
            profileVersion = System.Convert.ToInt32(SettingsStore.GetValue(StringResolver.DecodeString(-814965851)));
        }
        catch
        {
            profileVersion = 0;
            // SaveState writes all three values here, including the two timestamps just loaded.
            SaveState();
        }
        updateUrl = SettingsStore.GetValue(StringResolver.DecodeString(-814965818));
        checkCallback = new System.Threading.TimerCallback(OnTimer);
        // The first tick comes after GetDueSeconds seconds, then one every hour (3600000 ms); the
        // timer is armed here, so checks can start without any call to Start3.
        checkTimer = new System.Threading.Timer(checkCallback, null, GetDueSeconds() * 1000L, 3600000L);
    }

    /// <summary>
    /// Seconds until the next check: one hour after the last attempt, or one day after the last
    /// success once that hour has passed, plus one second so the tick lands just past the boundary.
    /// Example: last attempt 5000 s ago and last success 90000 s ago gives 3600-5000 = -1400, then
    /// 86400-90000 = -3600, so the result is 3600.
    /// </summary>
    private long GetDueSeconds()
    {
        long remaining = lastCheckTime + 3600L - AppEnvironment.ToUnixTime(System.DateTime.Now);
        if (remaining <= 0L)
        {
            remaining = lastSuccessTime + 86400L - AppEnvironment.ToUnixTime(System.DateTime.Now);
            if (remaining <= 0L)
            {
                // When both windows have passed, the next tick is still a full hour away rather
                // than immediate.
                return 3600L;
            }
            return remaining + 1L;
        }
        // When the last attempt was also a success, the day-long wait replaces the hour. Example:
        // both stamps 1000 s ago gives 86400-1000+1 = 85401 s.
        if (lastSuccessTime == lastCheckTime)
        {
            return lastSuccessTime + 86400L - AppEnvironment.ToUnixTime(System.DateTime.Now) + 1L;
        }
        return remaining + 1L;
    }

    private void SaveState()
    {
        SettingsStore.SetValue(StringResolver.DecodeString(-814966182), lastCheckTime.ToString());
        SettingsStore.SetValue(StringResolver.DecodeString(-814966145), lastSuccessTime.ToString());
        SettingsStore.SetValue(StringResolver.DecodeString(-814965851), profileVersion.ToString());
    }

    private void OnTimer(object state)
    {
        RunCheck();
    }

    public void Start3()
    {
        // Start3 and CheckNow are identical: each runs RunCheck on a new thread, and the lock
        // makes any overlapping timer tick wait.
        new System.Threading.Thread(new System.Threading.ThreadStart(RunCheck)).Start();
    }

    public void CheckNow()
    {
        new System.Threading.Thread(new System.Threading.ThreadStart(RunCheck)).Start();
    }

    /// <summary>
    /// When networkRestricted is true, a check is due once a day has passed since the last success
    /// and an hour since the last attempt. Otherwise it needs three days (259200 s) since success
    /// plus the hour. A never-run state is back-dated and saved instead of being checked.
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
            // First run, with both stamps at 0: recording an attempt an hour ago and a success 24
            // hours ago means the three-day rule next holds about two days later.
            lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now.AddHours(-1d));
            lastSuccessTime = AppEnvironment.ToUnixTime(System.DateTime.Now.AddHours(-24d));
            SaveState();
            return false;
        }
        return false;
    }

    private void RunCheck()
    {
        lock (checkLock)
        {
            // The same decoded prefix is required here for updateUrl and again in InstallUpdate
            // for the download URL.
            if (string.IsNullOrEmpty(updateUrl) || !updateUrl.StartsWith(StringResolver.DecodeString(-814994041)))
            {
                return;
            }
            // A busy item skips this round without touching any timestamp; a running item only
            // delays the round by five seconds.
            if (ProfileManager.HasBusyItem())
            {
                return;
            }
            if (ProfileManager.HasRunningItem())
            {
                System.Threading.Thread.Sleep(5000);
            }
            bool networkRestricted = false;
            // networkRestricted becomes true when any connected item has its option enabled, or
            // NetworkHelper finds an adapter matching that item's fallbackAddress and retryCount.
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
            string downloadUrl;
            int version;
            if (TryGetUpdate(out downloadUrl, out version))
            {
                // TryGetUpdate has already stamped both times and rescheduled the timer, so this
                // path returns without touching them.
                InstallUpdate(downloadUrl, version);
                return;
            }
            // Reached on a failed request, an unparsable reply or a version that is not newer; in
            // the last case this replaces the due time TryGetUpdate just set with a flat hour.
            lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now);
            SaveState();
            checkTimer.Change(3600000, 3600000);
        }
    }

    /// <summary>
    /// Requests updateUrl and retries once with credentials after a 401. It returns true only on a
    /// 200 whose XML gives a version above profileVersion, with downloadUrl read from a second
    /// node.
    /// </summary>
    private bool TryGetUpdate(out string downloadUrl, out int version)
    {
        downloadUrl = null;
        version = 0;
        System.Net.HttpWebResponse response = null;
        try
        {
            System.Net.HttpWebRequest request = CreateRequest(updateUrl);
            response = (System.Net.HttpWebResponse)request.GetResponse();
        }
        catch (System.Net.WebException exception)
        {
            // Only a 401 that carries a response gets a second try; any other WebException leaves
            // response null and the method returns false below.
            if (exception.Response != null && ((System.Net.HttpWebResponse)exception.Response).StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                exception.Response.Close();
                try
                {
                    System.Net.HttpWebRequest authRequest = CreateRequest(updateUrl);
                    // If the prompt is cancelled, GetCredentials returns null and the retry goes
                    // out without credentials.
                    authRequest.Credentials = GetCredentials();
                    response = (System.Net.HttpWebResponse)authRequest.GetResponse();
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }
        catch (System.Exception)
        {
            return false;
        }
        if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            try
            {
                string content = string.Empty;
                using (System.IO.Stream stream = response.GetResponseStream())
                {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                    {
                        content = reader.ReadToEnd();
                    }
                }
                response.Close();
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                // A null resolver keeps the parser from fetching external DTDs or entities while
                // loading the reply.
                document.XmlResolver = null;
                document.LoadXml(content);
                try
                {
                    // A missing node (null) or non-numeric text lands in the catch, which counts
                    // only as an attempt: lastSuccessTime keeps its old value.
                    version = System.Convert.ToInt32(document.SelectSingleNode(StringResolver.DecodeString(-814965785)).InnerText);
                }
                catch
                {
                    lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now);
                    SaveState();
                    checkTimer.Change(3600000, 3600000);
                    return false;
                }
                lastCheckTime = AppEnvironment.ToUnixTime(System.DateTime.Now);
                // A readable version counts as a success even when it is not newer. With both
                // stamps equal to now, GetDueSeconds yields 86400+1 = 86401 s.
                lastSuccessTime = lastCheckTime;
                SaveState();
                checkTimer.Change(GetDueSeconds() * 1000L, 3600000L);
                if (version > profileVersion)
                {
                    // If this node is missing, the NullReferenceException is caught below and the
                    // method returns false, with the timestamps already saved.
                    downloadUrl = document.SelectSingleNode(StringResolver.DecodeString(-814965774)).InnerText;
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
        }
        return false;
    }

    /// <summary>
    /// Downloads the archive, writes it into a temp folder and gunzips it to a fresh file. It then
    /// passes that file to dq.blc and takes a folder name from the first result. Next it deletes
    /// matching files in that folder, exports it through ProfileManager, removes the temp folder
    /// and records the new version. Each failure step deletes the temp folder and returns without
    /// changing profileVersion.
    /// </summary>
    private void InstallUpdate(string url, int version)
    {
        // The download address from the reply must start with the same prefix that RunCheck
        // required of updateUrl.
        if (!url.StartsWith(StringResolver.DecodeString(-814994041)))
        {
            return;
        }
        byte[] data = null;
        try
        {
            System.Net.WebClient client = new System.Net.WebClient();
            data = client.DownloadData(url);
        }
        catch (System.Net.WebException exception)
        {
            // Same single retry on 401 as in TryGetUpdate; a cancelled credentials prompt sends
            // the retry without credentials.
            if (exception.Response != null && ((System.Net.HttpWebResponse)exception.Response).StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                try
                {
                    System.Net.WebClient authClient = new System.Net.WebClient();
                    authClient.Credentials = GetCredentials();
                    data = authClient.DownloadData(url);
                }
                catch (System.Exception)
                {
                    return;
                }
            }
        }
        catch (System.Exception)
        {
            return;
        }
        // A WebException other than 401 falls through with data still null and ends here.
        if (data == null)
        {
            return;
        }

        string tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), StringTable.GetText01());
        if (!System.IO.Directory.Exists(tempDirectory))
        {
            System.IO.Directory.CreateDirectory(tempDirectory);
        }
        // The archive is named after the last URL segment. An old file of that name is deleted
        // first because OpenOrCreate does not truncate, and old bytes past the new length would
        // otherwise remain.
        string archivePath = System.IO.Path.Combine(tempDirectory, System.IO.Path.GetFileName(url));
        if (System.IO.File.Exists(archivePath))
        {
            System.IO.File.Delete(archivePath);
        }
        try
        {
            using (System.IO.FileStream output = new System.IO.FileStream(archivePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
            {
                output.Write(data, 0, data.Length);
                output.Flush();
            }
        }
        catch (System.Exception)
        {
            DeleteDirectory(tempDirectory);
            return;
        }

        // Picks an unused name from the archive's base name plus the decoded suffix, inserting 0,
        // 1, 2 and so on. Example: if the plain name and the one with 0 both exist, the loop ends
        // on the name with 1.
        string extractedPath = System.IO.Path.Combine(tempDirectory, System.IO.Path.GetFileNameWithoutExtension(archivePath) + StringResolver.DecodeString(-814969213));
        int index = 0;
        while (System.IO.File.Exists(extractedPath))
        {
            extractedPath = System.IO.Path.Combine(tempDirectory, System.IO.Path.GetFileNameWithoutExtension(archivePath) + index.ToString() + StringResolver.DecodeString(-814969213));
            index++;
        }
        System.IO.FileInfo archiveInfo = new System.IO.FileInfo(archivePath);
        using (System.IO.FileStream input = archiveInfo.OpenRead())
        {
            using (System.IO.FileStream output = System.IO.File.Create(extractedPath))
            {
                try
                {
                    // Decompresses in 4096-byte blocks; a corrupt stream closes both files and
                    // deletes the whole temp folder, the archive included.
                    using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[4096];
                        int read;
                        while ((read = gzip.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                    }
                }
                catch
                {
                    output.Close();
                    input.Close();
                    DeleteDirectory(tempDirectory);
                    return;
                }
            }
        }

        string previousDirectory = System.IO.Directory.GetCurrentDirectory();
        // The working directory is switched to the temp folder around the dq.blc call and restored
        // on both paths. It is process-wide, so other threads see the change meanwhile.
        System.IO.Directory.SetCurrentDirectory(tempDirectory);
        string profileDirectory;
        try
        {
            System.Collections.ObjectModel.ReadOnlyCollection<dq.ec> entries = dq.blc(extractedPath);
            // The text before the first '/' in the first result's bnk() names the folder to
            // export; an empty result throws and takes the cleanup path.
            profileDirectory = System.IO.Path.Combine(tempDirectory, entries[0].bnk().Split('/')[0]);
            AppEnvironment.DeleteMatchingFiles(profileDirectory, new string[] { StringResolver.DecodeString(-814965996) });
        }
        catch
        {
            System.IO.Directory.SetCurrentDirectory(previousDirectory);
            DeleteDirectory(tempDirectory);
            return;
        }
        System.IO.Directory.SetCurrentDirectory(previousDirectory);
        ProfileManager.ExportProfiles(profileDirectory);
        DeleteDirectory(tempDirectory);
        // profileVersion is advanced and saved only after the export, so a failure at any earlier
        // step leaves the old version and the update is offered again on a later check.
        profileVersion = version;
        SaveState();
    }

    /// <summary>
    /// Recursive delete whose errors are swallowed, so cleanup never ends an install with an
    /// exception.
    /// </summary>
    private void DeleteDirectory(string path)
    {
        try
        {
            System.IO.Directory.Delete(path, true);
        }
        catch (System.Exception)
        {
        }
    }

    private System.Net.HttpWebRequest CreateRequest(string url)
    {
        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
        // Each request gets 20 s, twice the limit TimeoutWebClient uses.
        request.Timeout = 20000;
        // This assignment is process-wide, so every request created here resets the allowed TLS
        // versions for all later connections.
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
        return request;
    }

    /// <summary>
    /// Uses the stored user name and password when the vault returns at least two strings.
    /// Otherwise it shows a password dialog on the calling worker thread and, on OK, uses the typed
    /// values, storing them when Remember is checked. Cancel returns null. Credentials are
    /// registered against updateUrl with a decoded authentication type.
    /// </summary>
    private System.Net.CredentialCache GetCredentials()
    {
        System.Net.CredentialCache cache = new System.Net.CredentialCache();
        string[] stored = CredentialVault.FindCredentials(StringResolver.DecodeString(-814965980), StringResolver.DecodeString(-814965976), StringResolver.DecodeString(-814965949));
        if (stored != null && stored.Length > 1)
        {
            cache.Add(new System.Uri(updateUrl), StringResolver.DecodeString(-814994098), new System.Net.NetworkCredential(stored[0], stored[1]));
        }
        else
        {
            PasswordDialog dialog = new PasswordDialog();
            dialog.ShowPromptForApp();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                cache.Add(new System.Uri(updateUrl), StringResolver.DecodeString(-814994098), new System.Net.NetworkCredential(dialog.UserNameBox.Text, dialog.PasswordBox.Text));
                if (dialog.RememberCheckBox.Checked)
                {
                    CredentialVault.AddEntry(StringResolver.DecodeString(-814965980), StringResolver.DecodeString(-814965976), StringResolver.DecodeString(-814965949), dialog.UserNameBox.Text, dialog.PasswordBox.Text);
                }
            }
            else
            {
                return null;
            }
        }
        return cache;
    }
}
