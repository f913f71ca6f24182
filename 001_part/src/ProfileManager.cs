using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Microsoft.Win32;
using System.Xml;

using System.Runtime.InteropServices;
using System.Security.Cryptography;

public static class ProfileManager
{
    // connection items by key:
    public static Dictionary<string, NetworkMonitor> Items;
    // root node of the profile menu tree
    public static VpnProfileNode ActiveMenu;
    // local reference to the main window
    private static AppWindow appWindow;
    private static UpdateReporter reporter;
    private static UpdateChecker2 updateChecker;
    // number of items currently operational:
    private static int activeCount;
    private static Dictionary<string, string> importPathMap;
    private static bool initialized = false;

    public static void Initialize(AppWindow window)
    {
        appWindow = window;
        Items = new Dictionary<string, NetworkMonitor>();
        reporter = new UpdateReporter();
        ActiveMenu = null;
        importPathMap = null;
        activeCount = 0;

        LoadProfiles();
        reporter.Start2();
        updateChecker = new UpdateChecker2();
        updateChecker.CheckNow();
        initialized = true;
        SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(OnPowerModeChanged);
    }

    public static bool IsInitialized()
    {
        return initialized;
    }

    // map out configurations:
    private static void LoadLocalProfiles()
    {
        string path, key;
        // Each subfolder that holds the expected file is one profile, and the folder name becomes
        // its key in Items.
        foreach (string subd in Directory.GetDirectories(AppEnvironment.GetPrimaryStorePath()))
        {
            path = Path.Combine(subd, StringResolver.DecodeString(-815004364));
            if (File.Exists(path))
            {
                try
                {
                    key = Path.GetFileName(subd);
                    // create connection and save in memory:
                    Items[key] = new ConnectionClient(key, Convert.ToInt32(key), false, false);
                    // The entry is added only if no entry with this key and type exists anywhere
                    // in the tree, so a profile already placed inside a group keeps its place.
                    if (!ContainsEntry(key, StringResolver.DecodeString(-814986724), SettingsStore.GetEntries()))
                    {
                        SettingsStore.AddEntry(new ProfileSnapshot(StringResolver.DecodeString(-814986724), key, null));
                    }
                    Items[key].AddStatusListener(new NetworkMonitor.StatusHandler(OnProfileStatusChanged));
                }
                catch { }
            }
        }
    }

    private static void LoadRemoteProfiles()
    {
        string path, key;
        foreach (string subd in Directory.GetDirectories(AppEnvironment.GetSecondaryStorePath()))
        {
            path = Path.Combine(subd, StringResolver.DecodeString(-815004364));
            if (File.Exists(path))
            {
                try
                {
                    key = Path.GetFileName(subd);
                    // create connection and save in memory:
                    Items[key] = new RasConnectionManager(key, NetworkMonitor.Tertiary);
                    if (!ContainsEntry(key, StringResolver.DecodeString(-814986718), SettingsStore.GetEntries()))
                    {
                        SettingsStore.AddEntry(new ProfileSnapshot(StringResolver.DecodeString(-814986718), key, null));
                    }
                    Items[key].AddStatusListener(new NetworkMonitor.StatusHandler(OnProfileStatusChanged));
                }
                catch { }
            }
        }
    }

    private static void LoadNetworkProfiles()
    {
        string path, key;
        foreach (string subd in Directory.GetDirectories(AppEnvironment.GetTertiaryStorePath()))
        {
            path = Path.Combine(subd, StringResolver.DecodeString(-815004364));
            if (File.Exists(path))
            {
                try
                {
                    key = Path.GetFileName(subd);
                    // create connection and save in memory:
                    Items[key] = new RasConnectionManager(key, NetworkMonitor.Secondary);
                    if (!ContainsEntry(key, StringResolver.DecodeString(-814986699), SettingsStore.GetEntries()))
                    {
                        SettingsStore.AddEntry(new ProfileSnapshot(StringResolver.DecodeString(-814986699), key, null));
                    }
                    Items[key].AddStatusListener(new NetworkMonitor.StatusHandler(OnProfileStatusChanged));
                }
                catch { }
            }
        }
    }

    private static void LoadProfiles()
    {
        LoadLocalProfiles();
        LoadRemoteProfiles();
        LoadNetworkProfiles();
        // Pruning runs after all three loaders so that an entry is dropped only when no store
        // produced a profile with that key.
        PruneEntries(SettingsStore.GetEntries());
    }

    // drop stored entries whose profile no longer exists:
    private static void PruneEntries(List<ProfileSnapshot> entries)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            ProfileSnapshot entry = entries[i];
            if (entry.profileType == StringResolver.DecodeString(-814986724) || entry.profileType == StringResolver.DecodeString(-814986699) || entry.profileType == StringResolver.DecodeString(-814986718))
            {
                if (!Items.ContainsKey(entry.profileName))
                {
                    // Removing the current element and stepping i back keeps the loop from
                    // skipping the entry that shifts into this slot.
                    entries.Remove(entry);
                    i--;
                }
            }
            else if (entry.profileType == StringResolver.DecodeString(-814989240))
            {
                // Group entries are not profiles themselves, so only their children are pruned,
                // recursively, and each nested list is written back through SetEntries too.
                PruneEntries(entry.children);
            }
        }
        // Runs once per list, including every nested group list, so the store ends up written
        // several times when groups exist.
        SettingsStore.SetEntries(entries);
    }

    /// <summary>
    /// Searches the whole entry tree depth-first, so a match inside any group counts.
    /// </summary>
    private static bool ContainsEntry(string key, string type, List<ProfileSnapshot> entries)
    {
        foreach (ProfileSnapshot entry in entries)
        {
            if (entry.profileType == type && entry.profileName == key)
            {
                return true;
            }
            if (ContainsEntry(key, type, entry.children))
            {
                return true;
            }
        }
        return false;
    }

    public static void BuildMenu(ContextMenuStrip topCmenu, ContextMenuStrip optionCmenu)
    {
        ActiveMenu = new VpnProfileNode(StringTable.GetText01(), StringResolver.DecodeString(-814989240));
        ActiveMenu.SetDisconnectContextMenu(topCmenu);
        ActiveMenu.SetConnectContextMenu(optionCmenu);
        ActiveMenu.RestoreFromSnapshot(SettingsStore.Entries);
        ActiveMenu.SaveSnapshot();
    }

    public static int AddProfileOfType(string mod_key, string mod_type, VpnProfileNode parent, int mod_pos)
    {
        if (mod_type == StringResolver.DecodeString(-814986724))
        {
            return AddLocalProfile(mod_key, parent, mod_pos);
        }
        if (mod_type == StringResolver.DecodeString(-814986699))
        {
            return AddNetworkProfile(mod_key, parent, mod_pos);
        }
        if (mod_type == StringResolver.DecodeString(-814986718))
        {
            return AddRemoteProfile(mod_key, parent, mod_pos);
        }
        return 0;
    }

    public static int AddLocalProfile(string mod_key, VpnProfileNode parent, int mod_pos)
    {
        Items[mod_key] = new ConnectionClient(mod_key, Convert.ToInt32(mod_key), false, false);
        Items[mod_key].AddStatusListener(new NetworkMonitor.StatusHandler(OnProfileStatusChanged));

        VpnProfileNode current = new VpnProfileNode(mod_key, StringResolver.DecodeString(-814986724));
        if (parent != null)
        {
            parent.InsertChild(current, mod_pos);
        }
        else
        {
            ActiveMenu.InsertChild(current, mod_pos);
        }
        // The snapshot is saved after insertion so the stored tree matches the menu before the
        // display is refreshed.
        ActiveMenu.SaveSnapshot();
        RefreshStatus(true, true, true);
        // The value returned is the new node's id, the one its catalog row holds.
        return current.GetHashCode();
    }

    public static int AddRemoteProfile(string mod_key, VpnProfileNode parent, int mod_pos)
    {
        Items[mod_key] = new RasConnectionManager(mod_key, NetworkMonitor.Tertiary);
        Items[mod_key].AddStatusListener(new NetworkMonitor.StatusHandler(OnProfileStatusChanged));

        VpnProfileNode current = new VpnProfileNode(mod_key, StringResolver.DecodeString(-814986718));
        if (parent != null)
        {
            parent.InsertChild(current, mod_pos);
        }
        else
        {
            ActiveMenu.InsertChild(current, mod_pos);
        }
        ActiveMenu.SaveSnapshot();
        RefreshStatus(true, true, true);
        return current.GetHashCode();
    }

    public static int AddNetworkProfile(string mod_key, VpnProfileNode parent, int mod_pos)
    {
        Items[mod_key] = new RasConnectionManager(mod_key, NetworkMonitor.Secondary);
        Items[mod_key].AddStatusListener(new NetworkMonitor.StatusHandler(OnProfileStatusChanged));

        VpnProfileNode current = new VpnProfileNode(mod_key, StringResolver.DecodeString(-814986699));
        if (parent != null)
        {
            parent.InsertChild(current, mod_pos);
        }
        else
        {
            ActiveMenu.InsertChild(current, mod_pos);
        }
        ActiveMenu.SaveSnapshot();
        RefreshStatus(true, true, true);
        return current.GetHashCode();
    }

    public static void AddGroup()
    {
        // An index of -1 is passed for the position here, while imports insert at 0.
        ActiveMenu.InsertChild(new VpnProfileNode(StringResolver.DecodeString(-814969371), StringResolver.DecodeString(-814989240)), -1);
        ActiveMenu.SaveSnapshot();
        RefreshStatus(true, true, false);
    }

    /// <summary>
    /// Once initialized, ids are taken from keys in memory; before that, from folder names on disk
    /// in all three stores. Keys 1, 2 and 4 give 3.
    /// </summary>
    public static int NextFreeId()
    {
        if (IsInitialized())
        {
            int id = 1;
            while (Items.ContainsKey(id.ToString()))
            {
                id++;
            }
            return id;
        }

        int next = 1;
        List<string> names = GetAllProfileNames();
        while (names.Contains(next.ToString()))
        {
            next++;
        }
        return next;
    }

    public static List<string> GetAllProfileNames()
    {
        List<string> directories = Directory.GetDirectories(AppEnvironment.GetPrimaryStorePath()).ToList();
        directories.AddRange(Directory.GetDirectories(AppEnvironment.GetSecondaryStorePath()));
        directories.AddRange(Directory.GetDirectories(AppEnvironment.GetTertiaryStorePath()));
        List<string> names = new List<string>();
        foreach (string directory in directories)
        {
            names.Add(Path.GetFileName(directory));
        }
        return names;
    }

    public static void RefreshStatus(bool updateTray, bool refreshCatalog, bool disableTray)
    {
        if (updateTray)
        {
            int connected = 0;
            int connecting = 0;
            int failed = 0;
            foreach (NetworkMonitor conn in Items.Values)
            {
                if (conn.GetState() == NetworkMonitor.StateConnected)
                {
                    connected++;
                }
                else if (conn.GetState() == NetworkMonitor.StateConnecting || conn.GetState() == NetworkMonitor.StateUnknown)
                {
                    connecting++;
                }
                else if (conn.GetState() == NetworkMonitor.StateFailed)
                {
                    failed++;
                }
            }
            appWindow.UpdateTrayIcon(connected, connecting, failed);
        }
        if (refreshCatalog)
        {
            appWindow.RefreshCatalog();
        }
        if (disableTray)
        {
            appWindow.SetTrayEnabled(false);
        }
    }

    public static NetworkMonitor GetItem(string key)
    {
        return Items[key];
    }

    public static int GetActiveCount()
    {
        return activeCount;
    }

    public static bool HasRunningItem()
    {
        foreach (NetworkMonitor conn in Items.Values)
        {
            if (conn.GetState() == NetworkMonitor.StateConnected)
            {
                return true;
            }
        }
        return false;
    }

    public static bool HasBusyItem()
    {
        foreach (NetworkMonitor conn in Items.Values)
        {
            // Reconnecting counts as busy here, but RefreshStatus does not count it in any tray
            // number.
            if (conn.GetState() == NetworkMonitor.StateConnecting || conn.GetState() == NetworkMonitor.StateReconnecting || conn.GetState() == NetworkMonitor.StateUnknown)
            {
                return true;
            }
        }
        return false;
    }

    public static bool AllIdle()
    {
        foreach (NetworkMonitor conn in Items.Values)
        {
            // Any state other than disconnected, failed included, counts as not idle.
            if (conn.GetState() != NetworkMonitor.StateDisconnected)
            {
                return false;
            }
        }
        return true;
    }

    public static List<string> GetItemLabels()
    {
        List<string> labels = new List<string>();
        foreach (NetworkMonitor conn in Items.Values)
        {
            labels.Add(conn.GetDisplayName());
        }
        return labels;
    }

    public static int GetItemCount()
    {
        return Items.Count;
    }

    // wait up to 10 seconds for all items to be disconnected
    public static void WaitForIdle()
    {
        int tries = 0;
        while (tries < 10)
        {
            if (AllIdle())
            {
                return;
            }
            tries++;
            Thread.Sleep(1000);
        }
    }

    public static void StopAll(bool wait)
    {
        foreach (NetworkMonitor conn in Items.Values)
        {
            if (conn.GetState() != NetworkMonitor.StateDisconnected)
            {
                conn.Disconnect();
            }
        }
        if (wait)
        {
            WaitForIdle();
        }
    }

    public static void RunAllWithDelay()
    {
        int delay;
        foreach (NetworkMonitor conn in Items.Values)
        {
            if (conn.ValidateSettings())
            {
                // The delay setting is in seconds and is applied before each valid profile starts,
                // so three profiles with a value of 5 wait 15 seconds in total.
                if (!string.IsNullOrEmpty(SettingsStore.GetValue(StringResolver.DecodeString(-814969355))))
                {
                    try
                    {
                        delay = Convert.ToInt32(SettingsStore.GetValue(StringResolver.DecodeString(-814969355)));
                        Thread.Sleep(delay * 1000);
                    }
                    catch (Exception)
                    {
                    }
                }
                ProcessItem(conn, null);
            }
        }
    }

    public static void ProcessItem(NetworkMonitor conn, string action)
    {
        // The start branch also runs for an item that is not disconnected when the matching action
        // string is passed.
        if (conn.GetState() == NetworkMonitor.StateDisconnected || (action != null && action == StringResolver.DecodeString(-814986239)))
        {
            // Only one operational item is allowed at a time, so any start is refused with a
            // dialog while the count is above zero.
            if (GetActiveCount() > 0)
            {
                AppEnvironment.ShowOptionsDialog(StringResolver.DecodeString(-814969586), StringResolver.DecodeString(-814969562), false, null, null, true, false, false, false, false, false);
                return;
            }
            // This call is passed false here on every start path; OnProfileStatusChanged passes
            // true when a connection fails.
            AppEnvironment.ApplyDefenderSettings(false);
            if (conn.messageIndex == NetworkMonitor.Primary)
            {
                ConnectionClient client = (ConnectionClient)conn;
                // GetMultiValue can return null, and then the tool entry stays null.
                string toolEntry = ((IniFile)client.GetProfile()).GetMultiValue(StringResolver.DecodeString(-814998976)) != null ? ((IniFile)client.GetProfile()).GetMultiValue(StringResolver.DecodeString(-814998976))[0] : null;
                bool otherActive = false;
                ConfigFile profile = client.GetProfile();
                if (profile.GetSetting(StringResolver.DecodeString(-814999087)) == StringResolver.DecodeString(-814999448) || profile.GetSetting(StringResolver.DecodeString(-814999087)) == string.Empty)
                {
                    if (!AppEnvironment.CheckToolOutputContains(toolEntry))
                    {
                        foreach (NetworkMonitor other in Items.Values)
                        {
                            if (other.IsOperational())
                            {
                                otherActive = true;
                                break;
                            }
                        }

                        bool proceed = true;
                        if (otherActive)
                        {
                            proceed = (bool)AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814968123), StringResolver.DecodeString(-814968109)), string.Format(Localizer.Translate(StringResolver.DecodeString(-814968086), StringResolver.DecodeString(-814968308)), StringTable.GetText01()), true, null, null, true, false, false, false, false, false)[0];
                            if (proceed)
                            {
                                foreach (NetworkMonitor other in Items.Values)
                                {
                                    if (other.IsOperational())
                                    {
                                        ((NetworkMonitor)other).Disconnect();
                                        // Items stopped here are marked ready, which is the same
                                        // flag OnResume checks before starting an item again.
                                        other.SetReady(true);
                                    }
                                }
                            }
                        }
                        if (proceed)
                        {
                            try
                            {
                                client.RequestReconnect();
                                ((NetworkMonitor)client).BeginSession();
                            }
                            catch (Exception e)
                            {
                                client.LogMessage(e.Message);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        conn.BeginSession();
                        return;
                    }
                }
                else
                {
                    conn.BeginSession();
                    return;
                }
            }
            else
            {
                conn.BeginSession();
                return;
            }
        }
        else if (conn.GetState() == NetworkMonitor.StateConnected || conn.GetState() == NetworkMonitor.StateConnecting || (action != null && action == StringResolver.DecodeString(-814986217)))
        {
            conn.Disconnect();
        }
    }

    // handle suspend/resume:
    private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Suspend)
        {
            OnSuspend();
            return;
        }
        if (e.Mode == PowerModes.Resume)
        {
            OnResume();
        }
    }

    private static void OnSuspend()
    {
        try
        {
            StopAll(true);
        }
        catch
        {
        }
    }

    private static void OnResume()
    {
        // Waits five seconds after resume before the ready items are restarted.
        Thread.Sleep(5000);
        try
        {
            int delay;
            foreach (NetworkMonitor conn in Items.Values)
            {
                // Only items marked ready are considered, and the mark is cleared before the start
                // so each is handled once per resume.
                if (conn.IsReady())
                {
                    conn.SetReady(false);
                    // The restart also depends on a flag in the settings store; without it the
                    // ready mark is still cleared and nothing starts.
                    if (SettingsStore.IsFlagSet(StringResolver.DecodeString(-814991207)))
                    {
                        if (!string.IsNullOrEmpty(SettingsStore.GetValue(StringResolver.DecodeString(-814969355))))
                        {
                            try
                            {
                                delay = Convert.ToInt32(SettingsStore.GetValue(StringResolver.DecodeString(-814969355)));
                                Thread.Sleep(delay * 1000);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        conn.BeginSession();
                    }
                }
            }
        }
        catch
        {
            // An exception anywhere in the loop ends the whole resume pass and shows a dialog, so
            // the items after it are not started.
            AppEnvironment.ShowOptionsDialog(StringResolver.DecodeString(-814968014), StringResolver.DecodeString(-814967980), false, null, null, true, false, false, false, false, false);
        }
    }

    private static void OnProfileStatusChanged(object sender, int status)
    {
        int count = 0;
        foreach (NetworkMonitor conn in Items.Values)
        {
            if (conn.IsOperational())
            {
                count++;
            }
        }
        // The count is rebuilt from scratch on each status change, so missed events do not leave
        // it out of step.
        activeCount = count;
        RefreshStatus(true, true, true);
        if (status == NetworkMonitor.StateFailed)
        {
            AppEnvironment.ApplyDefenderSettings(true);
            return;
        }
        if (status == NetworkMonitor.StateConnected)
        {
            // A successful connection triggers the reporter check thread and the second checker's
            // Start3.
            reporter.StartCheckThread();
            updateChecker.Start3();
        }
    }

    public static void ExportProfiles(string importPath)
    {
        foreach (NetworkMonitor conn in Items.Values)
        {
            if (conn.GetState() != NetworkMonitor.StateDisconnected && conn.GetSettings().GetBooleanOption())
            {
                conn.Disconnect();
            }
        }
        WaitForIdle();

        // The temp folder is emptied and made again so nothing from an earlier export gets mixed
        // into this one.
        string tempDir = Path.Combine(AppEnvironment.GetDataRootPath(), StringResolver.DecodeString(-814968661));
        if (Directory.Exists(tempDir))
        {
            Directory.Delete(tempDir, true);
        }
        Directory.CreateDirectory(tempDir);
        importPathMap = new Dictionary<string, string>();

        // A copy of Items is iterated so that changes to the dictionary during the loop do not
        // break enumeration.
        foreach (KeyValuePair<string, NetworkMonitor> entry in new Dictionary<string, NetworkMonitor>(Items))
        {
            if (entry.Value.GetSettings().GetBooleanOption())
            {
                string directory = entry.Value.GetSettings().GetDirectory();
                string fileName = entry.Value.GetSettings().GetFileNameOnly();
                if (entry.Value.GetMessageIndex() == NetworkMonitor.Primary)
                {
                    // Primary-type profiles have their folders copied out before removal; the map
                    // from each profile's label to its copy is handed to the import.
                    importPathMap[entry.Value.GetDisplayName()] = Path.Combine(tempDir, fileName);
                    AppEnvironment.CopyDirectoryTree(directory, Path.Combine(tempDir, fileName));
                }
                VpnProfileNode node = ActiveMenu.FindByKey(entry.Key);
                // Tree nodes are removed on the UI thread through Invoke.
                AppWindow.Instance.Invoke(new Action(() => RemoveNodeAndEmptyParents(node)));
            }
        }
        ActiveMenu.SaveSnapshot();
        // The import runs after the snapshot so the new profiles are inserted into a tree that no
        // longer holds the removed ones.
        ImportDirectory(importPath, ref ActiveMenu);
        Directory.Delete(tempDir, true);
    }

    // remove a node together with parent groups that would be left empty
    private static void RemoveNodeAndEmptyParents(VpnProfileNode node)
    {
        VpnProfileNode parent = node.GetParent();
        // If the node is the only child of a group, the group goes instead, and empty ancestors
        // are climbed until one has other children or is directly under the root.
        if (parent != ActiveMenu && parent.GetChildren().Count == 1)
        {
            if (parent.GetParent() == ActiveMenu || parent.GetParent().GetChildren().Count > 1)
            {
                parent.RemoveFromParent();
                return;
            }
            RemoveNodeAndEmptyParents(parent);
            return;
        }
        node.RemoveFromParent();
    }

    private static void ImportDirectory(string path, ref VpnProfileNode parent)
    {
        List<string> extensions = new List<string>();
        extensions.Add(StringResolver.DecodeString(-814975112));
        extensions.Add(StringResolver.DecodeString(-814975860));
        string[] files = Directory.GetFiles(path);
        int id;
        string name;
        object[] result;
        VpnProfileNode group;
        // A folder that has files is treated as a folder of profiles and its subfolders are
        // ignored; only folders without files are searched for subfolders.
        if (files.Length > 0)
        {
            // Files are taken in reverse and each is inserted at position 0, so the menu ends up
            // in the original file order.
            foreach (string file in files.Reverse())
            {
                if (extensions.Contains(new FileInfo(file).Extension))
                {
                    new IniFile(file);
                    result = AppEnvironment.ExpandAndStoreItems(file, out id, out name, true, true, false, true, null, true, importPathMap);
                    // The result must hold at least two items, with true first and the profile
                    // type second, before a profile is added.
                    if (result.Length > 1 && (bool)result[0])
                    {
                        AddProfileOfType(id.ToString(), result[1].ToString(), parent, 0);
                    }
                }
            }
        }
        else
        {
            foreach (string subd in Directory.GetDirectories(path))
            {
                // A subfolder with files adds its profiles to the current parent without a group;
                // an empty one becomes a new group that its contents go into.
                if (Directory.GetFiles(subd).Length > 0)
                {
                    ImportDirectory(subd, ref parent);
                }
                else
                {
                    group = new VpnProfileNode(Path.GetFileName(subd), StringResolver.DecodeString(-814989240));
                    parent.InsertChild(group, 0);
                    ActiveMenu.SaveSnapshot();
                    ImportDirectory(subd, ref group);
                }
            }
        }
    }
}

public sealed class UpdateChecker
{
    private string updateUrl;
    private string downloadPath;
    private string downloadUrl;
    private bool installRequested;
    private WebClient webClient;
    private UpdateForm updateForm;
    private string publicKeyPath;
    private string signature;
    private bool forceCheck;
    private bool silent;

    // check timer
    private long lastCheck;
    private long lastUpdate;
    private System.Threading.Timer timer;
    private System.Threading.TimerCallback timerCallback;
    private static Action upToDateAction;

    public UpdateChecker(string updateUrl)
    {
        forceCheck = false;
        this.updateUrl = updateUrl;
        this.downloadPath = null;
        this.updateForm = new UpdateForm();
        this.updateForm.abortButton.Click += new EventHandler(this.OnCancelClicked);
        this.updateForm.retryButton.Click += new EventHandler(this.StartDownload);
        this.updateForm.startButton.Click += new EventHandler(this.OnInstallClicked);

        publicKeyPath = Path.Combine(AppEnvironment.GetToolsDirectory(), StringResolver.DecodeString(-814970996));
        this.silent = false;
        try
        {
            lastCheck = Convert.ToInt64(SettingsStore.GetValue(StringResolver.DecodeString(-814970984)));
        }
        catch
        {
            // An unreadable stored time falls back to a fixed time long past, so a check becomes
            // due right away, and the fallback is saved.
            lastCheck = AppEnvironment.ToUnixTime(new DateTime(2010, 1, 1));
            SaveCheckTimes();
        }
        try
        {
            lastUpdate = Convert.ToInt64(SettingsStore.GetValue(StringResolver.DecodeString(-814970954)));
        }
        catch
        {
            lastUpdate = AppEnvironment.ToUnixTime(new DateTime(2010, 1, 1));
            SaveCheckTimes();
        }

        timerCallback = new System.Threading.TimerCallback(OnTimer);
        // The first wake comes when the next check is due, and after that the timer fires every
        // hour.
        timer = new System.Threading.Timer(timerCallback, null, SecondsUntilNextCheck() * 1000L, 3600000L);
    }

    private void OnTimer(object stateInfo)
    {
        CheckForUpdates(false);
    }

    // seconds until the timer should wake next:
    private long SecondsUntilNextCheck()
    {
        // A check is allowed one hour after the last attempt, and at most once per day after the
        // last success. The +1 wakes one second past the boundary.
        long renew = (lastCheck + 3600) - AppEnvironment.ToUnixTime(DateTime.Now);
        if (renew <= 0)
        {
            renew = (lastUpdate + 86400) - AppEnvironment.ToUnixTime(DateTime.Now);
            if (renew <= 0)
            {
                // When both times are long past, the wait is one hour, not zero.
                return 3600;
            }
            return renew + 1;
        }

        // Equal times mean the last attempt succeeded, so the next wake is a day after it, not an
        // hour.
        if (lastUpdate == lastCheck)
        {
            renew = (lastUpdate + 86400) - AppEnvironment.ToUnixTime(DateTime.Now) + 1;
            return renew;
        }

        return renew + 1;
    }

    // (24 hr check)
    private bool IsCheckDue()
    {
        // Due only when a day has passed since the last success and at least an hour since the
        // last attempt.
        return AppEnvironment.ToUnixTime(DateTime.Now) - lastUpdate >= 86400 && !(AppEnvironment.ToUnixTime(DateTime.Now) - lastCheck < 3600);
    }

    public void SetSilent(bool value)
    {
        silent = value;
    }

    public void SaveCheckTimes()
    {
        SettingsStore.SetValue(StringResolver.DecodeString(-814970984), lastCheck.ToString());
        SettingsStore.SetValue(StringResolver.DecodeString(-814970954), lastUpdate.ToString());
    }

    public void CheckForUpdates(bool force)
    {
        forceCheck = force;
        // The check runs on its own thread, so the window is updated only through Invoke.
        new Thread(new ThreadStart(RunCheck)).Start();
    }

    private void RunCheck()
    {
        if (forceCheck || IsCheckDue())
        {
            if (FetchUpdateInfo())
            {
                AppWindow.Instance.Invoke(new UiAction(updateForm.ShowFinished));
                AppWindow.Instance.Invoke(new UiAction(updateForm.Show));
                return;
            }
            if (forceCheck)
            {
                AppWindow window = AppWindow.Instance;
                if (upToDateAction == null)
                {
                    upToDateAction = new Action(ShowUpToDate);
                }
                window.Invoke(upToDateAction);
                forceCheck = false;
            }
        }
    }

    private bool FetchUpdateInfo()
    {
        System.Console.WriteLine(StringResolver.DecodeString(-814970922));
        try
        {
            HttpWebRequest xmlreq = (HttpWebRequest)WebRequest.Create(updateUrl);
            xmlreq.Timeout = 10000; //10 Seconds
            string xmlSource;
            using (WebResponse response = xmlreq.GetResponse())
            using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
            {
                xmlSource = responseReader.ReadToEnd();
            }

            XmlDocument xmlDoc = new XmlDocument();
            // Clearing the resolver stops the document from loading any external resources.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlSource);
            signature = xmlDoc.SelectSingleNode(StringResolver.DecodeString(-814970892)).Attributes[StringResolver.DecodeString(-814971134)].Value;

            Version curVersion = new Version(AppEnvironment.GetFileVersion());
            Version newVersion = new Version(xmlDoc.SelectSingleNode(StringResolver.DecodeString(-814970892)).Attributes[StringResolver.DecodeString(-814971113)].Value);

            // A successful fetch sets both times to now, which puts the next timed check a day
            // away.
            lastCheck = AppEnvironment.ToUnixTime(DateTime.Now);
            lastUpdate = lastCheck;
            SaveCheckTimes();

            timer.Change(SecondsUntilNextCheck() * 1000L, 3600000L);

            if (newVersion > curVersion)
            {
                downloadUrl = xmlDoc.SelectSingleNode(StringResolver.DecodeString(-814970892)).Attributes[StringResolver.DecodeString(-814971099)].Value;
                this.updateForm.SetNavigationUrl(xmlDoc.SelectSingleNode(StringResolver.DecodeString(-814970892)).Attributes[StringResolver.DecodeString(-814971083)].Value);
                this.updateForm.ShowVersionInfo(newVersion, curVersion);
                return true;
            }
        }
        catch
        {
            // On any failure only the attempt time moves forward, so another try comes an hour
            // later.
            lastCheck = AppEnvironment.ToUnixTime(DateTime.Now);
            SaveCheckTimes();
            timer.Change(3600000, 3600000);
            return false;
        }
        return false;
    }

    public void StartDownload(object sender, EventArgs e)
    {
        updateForm.ShowDownloading();
        webClient = new WebClient();
        webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
        webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadCompleted);

        string tempDir = Environment.ExpandEnvironmentVariables(StringResolver.DecodeString(-814971060));
        string[] buffer = downloadUrl.Split('/');
        // The file is named after the last path part of the download URL and stored in the
        // expanded temp folder.
        downloadPath = Path.Combine(tempDir, buffer[buffer.Length - 1]);
        webClient.DownloadFileAsync(new Uri(downloadUrl), downloadPath);
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {
        webClient.CancelAsync();
        updateForm.ShowFinished();
    }

    private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
    {
        // After a cancel the form has already been reset by OnCancelClicked, so nothing else is
        // done.
        if (e.Cancelled)
        {
            return;
        }

        bool fileExistBol = false;
        bool verifyUpdateBol = false;

        // responsible for file download verification
        if (File.Exists(downloadPath))
        {
            fileExistBol = true;
        }
        if (fileExistBol)
        {
            // The installer is offered only when the signature from the update document matches
            // the downloaded file.
            verifyUpdateBol = VerifySignature(downloadPath);
        }
        else
        {
            updateForm.Close();
            AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814971055), StringResolver.DecodeString(-814971031)), Localizer.Translate(StringResolver.DecodeString(-814971776), StringResolver.DecodeString(-814971750)), false, null, null, true, false, false, false, false, false);
            return;
        }

        if (verifyUpdateBol)
        {
            updateForm.ShowReady();
            return;
        }
        updateForm.Close();
        AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814971055), StringResolver.DecodeString(-814971031)), Localizer.Translate(StringResolver.DecodeString(-814971880), StringResolver.DecodeString(-814971843)), false, null, null, true, false, false, false, false, false);
    }

    public void OnInstallClicked(object sender, EventArgs e)
    {
        // The installer is started later through LaunchInstaller, which does nothing unless this
        // flag is set.
        installRequested = true;
        AppWindow.Instance.ExitApplication();
    }

    public void LaunchInstaller()
    {
        if (!installRequested)
        {
            return;
        }
        ProcessStartInfo psim = new ProcessStartInfo();
        psim.FileName = downloadPath;
        psim.Arguments = string.Format(StringResolver.DecodeString(-814971467), AppEnvironment.GetEntryDirectory());
        Process.Start(psim);
    }

    private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        updateForm.SetProgress(e.ProgressPercentage);
        updateForm.SetStatusText(FormatBytes(e.BytesReceived) + StringResolver.DecodeString(-814971445) + FormatBytes(e.TotalBytesToReceive));
    }

    private string FormatBytes(long lenInBytes)
    {
        string[] sizes = new[] { StringResolver.DecodeString(-814993019), StringResolver.DecodeString(-814993284), StringResolver.DecodeString(-814993301), StringResolver.DecodeString(-814971427) };
        // Starts at the largest unit; for 3,145,728 bytes, 1024^2 is the first divisor below the
        // value, which gives 3 with the third unit.
        long max = (long)Math.Pow(1024, sizes.Length - 1);
        foreach (string size in sizes)
        {
            // The comparison is strict, so a value exactly equal to a unit size falls through to
            // the next smaller unit.
            if (lenInBytes > max)
                return string.Format(StringResolver.DecodeString(-814971423), decimal.Divide(lenInBytes, max), size);
            max /= 1024;
        }
        // Zero or negative sizes reach this fallback string.
        return StringResolver.DecodeString(-814992992);
    }

    private bool VerifySignature(string targetPath)
    {
        try
        {
            string rsaPublicKey = File.ReadAllText(publicKeyPath);
            byte[] obtainedSignature = Convert.FromBase64String(signature);
            byte[] fileForChecking = File.ReadAllBytes(targetPath);
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            byte[] shaHashFromFile = sha.ComputeHash(fileForChecking);
            string keyData = string.Empty;
            // The key file is joined into one base64 string with all line breaks and padding
            // spaces removed, then imported as a CSP key blob.
            string[] keyLines = rsaPublicKey.Split(new char[] { '\n', '\r' });
            foreach (string key in keyLines)
            {
                keyData += key.Trim();
            }
            byte[] keyArrayByte = Convert.FromBase64String(keyData);
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            dsa.ImportCspBlob(keyArrayByte);
            DSASignatureDeformatter dsaDeformatter = new DSASignatureDeformatter(dsa);
            dsaDeformatter.SetHashAlgorithm(StringResolver.DecodeString(-814985328));
            // Any exception, such as a bad base64 signature or a missing key file, counts as a
            // failed check.
            return dsaDeformatter.VerifySignature(shaHashFromFile, obtainedSignature);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }

    private static void ShowUpToDate()
    {
        AppEnvironment.ShowOptionsDialog(StringResolver.DecodeString(-814971395), StringResolver.DecodeString(-814971628), false, null, null, true, false, false, false, false, false);
    }

    public delegate void UiAction();
}

public sealed class CertificateViewer
{
    [DllImport("CryptUI.dll", EntryPoint = "CryptUIDlgViewCertificate", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool CryptUIDlgViewCertificate(ref CertViewStruct p0, ref bool p1);

    public static void ViewCertificate(X509Certificate cert)
    {
        CertViewStruct certDlg = default(CertViewStruct);
        // The native dialog reads the struct size first, so it has to be set from the marshalled
        // layout.
        certDlg.Size = Marshal.SizeOf(certDlg);
        certDlg.Certificate = cert.Handle;
        certDlg.Title = StringResolver.DecodeString(-814968638);
        certDlg.Flags = 0x00000010;
        certDlg.Tag = 0;

        bool propertiesChanged = false;
        if (!CryptUIDlgViewCertificate(ref certDlg, ref propertiesChanged))
        {
            // On failure the last Win32 error code is shown, which SetLastError on the import
            // keeps available.
            MessageBox.Show(Marshal.GetLastWin32Error().ToString());
        }
    }

    /// <summary>
    /// The field order and types must match the native struct layout, since the whole struct is
    /// passed by reference.
    /// </summary>
    public struct CertViewStruct
    {
        public int Size;
        public IntPtr Owner;
        public int Flags;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Title;
        public IntPtr Certificate;
        public IntPtr Purposes;
        public int PurposeCount;
        public IntPtr ProviderData;
        public bool UseTrustedUsage;
        public int SignerIndex;
        public int TrustFlags;
        public bool ShowCertificateOnly;
        public int Options;
        public int Reserved;
        public IntPtr CallbackData;
        public int Index;
        public IntPtr Extension;
        public int Tag;
    }
}
