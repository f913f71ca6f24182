/*
 * Migrates VPN profiles from older folders under the support directory into the current layout and
 * the stored profile tree. RefreshProfiles copies the branding file, merges old settings, wraps
 * the stored entries in a root snapshot and loads the installed configs, then migrates each source
 * folder that holds configuration files. Migrate_Directory and Delete_Configuration work on the
 * shared root, key list and config map that RefreshProfiles sets, so they are only valid after
 * Load_Configs has run. The updated tree is written back only if at least one folder was migrated,
 * and a service command then cleans up.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

public static class ProfileScanner
{
    /// <summary>
    /// Tree being rebuilt; migrated profiles are added under it and deleted configs are removed
    /// from it by folder name.
    /// </summary>
    private static ProfileSnapshot _Root;
    /// <summary>
    /// Names already taken by installed or newly imported configs; it is passed to the import call
    /// so it can avoid clashes.
    /// </summary>
    private static List<string> __ConfigsKeys;
    /// <summary>
    /// Installed configs keyed by their [server] setting, or by folder name when that setting is
    /// empty.
    /// </summary>
    private static Dictionary<string, IniFile> _ConfigsList;

    public static void CleanUpTempFolder()
    {
        // Without a support directory there is nothing to clean, so no service command is sent.
        if (!Directory.Exists(AppEnvironment.GetSupportDirectory()))
        {
            return;
        }

        string[] _Target_Paths =
        {
            StringResolver.DecodeString(-814975324)
        };

        AppEnvironment.RunServiceCommand(_Target_Paths, false);
    }

    public static void RefreshProfiles()
    {
        if (!Directory.Exists(AppEnvironment.GetSupportDirectory()))
        {
            return;
        }

        //Old Paths
        string _VPNServers_Path          = Path.Combine(AppEnvironment.GetSupportDirectory(), @"VPN_Servers");
        string _Imported_Configs_Path    = Path.Combine(AppEnvironment.GetSupportDirectory(), StringResolver.DecodeString(-814975292));
        string _All_Profiles_Path        = Path.Combine(AppEnvironment.GetSupportDirectory(), @"[All Profiles]");
        string _Replacement_Configs_Path = Path.Combine(AppEnvironment.GetSupportDirectory(), StringResolver.DecodeString(-814975247));
        string _Settings_File_Path       = Path.Combine(AppEnvironment.GetSupportDirectory(), StringResolver.DecodeString(-814975467));
        string _Config_Branding_Path     = Path.Combine(AppEnvironment.GetSupportDirectory(), @"Configuration.xml");

        // Counts the source folders that were migrated; stored entries are rewritten only when it
        // is above zero.
        int _Migrated_Contents = 0;

        //Transfer Configuration.xml
        if (File.Exists(_Config_Branding_Path))
        {
            // An existing Configuration.xml in the data root is overwritten by the one from the
            // support directory.
            File.Copy(_Config_Branding_Path, Path.Combine(AppEnvironment.GetDataRootPath(), @"Configuration.xml"), overwrite: true);
        }

        //Merge stored settings
        if (File.Exists(_Settings_File_Path))
        {
            SettingsStore.MergeFrom(_Settings_File_Path);
        }

        List<ProfileSnapshot> _Existing_Entries = SettingsStore.GetEntries();
        // The root starts from the entries already stored, so migrated profiles are added beside
        // them rather than replacing them.
        _Root = new ProfileSnapshot(StringResolver.DecodeString(-814975456), StringResolver.DecodeString(-814975456), _Existing_Entries);

        // Must run before any Migrate_Directory call, which reads and changes the list and map
        // filled here.
        Load_Configs(out _ConfigsList, out __ConfigsKeys);

        ProfileSnapshot _Pending_Section = new ProfileSnapshot();

        //Configurations, Security, Rules
        if (Has_Configurations(_VPNServers_Path))
        {
            if (__ConfigsKeys.Count > 0)
            {
                string _Heading    = Localizer.Translate(@"str_573", StringResolver.DecodeString(-814975416));
                string _Prompt     = string.Format(Localizer.Translate(@"str_574", StringResolver.DecodeString(-814975095)), StringTable.GetText01());

                // Only the first returned value is used: a bool true migrates with custom_endpoint
                // true, the string "Cancelled" migrates with it false, and any other result skips
                // the folder without counting it.
                object _Choice = AppEnvironment.ShowOptionsDialog(_Heading, _Prompt, false, null, null, true, true, false, false, false, false)[0];

                if (_Choice.GetType() == typeof(bool) && (bool)_Choice == true)
                {
                    Migrate_Directory(_VPNServers_Path, ref _Root, true, false); // migrate with external config
                    _Migrated_Contents += 1;
                }
                else if (_Choice.GetType() == typeof(string) && (string)_Choice == @"Cancelled")
                {
                    Migrate_Directory(_VPNServers_Path, ref _Root, false, false); // migrate with servers.xml config
                    _Migrated_Contents += 1;
                }
            }
            else
            {
                // With no installed configs there is nothing to replace, so no question is asked.
                Migrate_Directory(_VPNServers_Path, ref _Root, true, false);
                _Migrated_Contents += 1;
            }
        }

        if (Has_Configurations(_Imported_Configs_Path))
        {
            Migrate_Directory(_Imported_Configs_Path, ref _Root, true, false);
            _Migrated_Contents += 1;
        }

        if (Has_Configurations(_All_Profiles_Path))
        {
            Migrate_Directory(_All_Profiles_Path, ref _Root, false, false);
            _Migrated_Contents += 1;
        }

        if (Has_Configurations(_Replacement_Configs_Path))
        {
            // Before a replacement import, every installed config whose boolean option is set is
            // deleted, and its key is freed only if the delete succeeded.
            foreach (var _item in _ConfigsList.Values)
            {
                if (_item.GetBooleanOption() && Delete_Configuration(_item.GetDirectory()))
                {
                    __ConfigsKeys.Remove(_item.GetMainValue());
                }
            }

            Migrate_Directory(_Replacement_Configs_Path, ref _Root, true, true);
            _Migrated_Contents += 1;
        }

        if (_Migrated_Contents > 0)
        {
            _Root.children.AddRange(_Pending_Section.children);
            SettingsStore.SetEntries(_Root.children);
        }

        CleanUpTempFolder();
    }

    private static void Migrate_Directory(string input, ref ProfileSnapshot additionalCollections, bool custom_endpoint, bool client_protocol)
    {
        List<string> _File_Extensions_List = new List<string>();
        // List.Contains compares exactly, so only lower-case ".ovpn" and ".conf" files are
        // imported.
        _File_Extensions_List.Add(@".ovpn");
        _File_Extensions_List.Add(@".conf");

        // A folder with any files is handled as a leaf and its subfolders are not visited; only a
        // folder with no files is searched for subfolders.
        string[] _Files = Directory.GetFiles(input);

        if (_Files.Length > 0)
        {
            foreach (string _Item in _Files)
            {
                if (_File_Extensions_List.Contains(new FileInfo(_Item).Extension))
                {
                    IniFile _ClientConfig = new IniFile(_Item);

                    string _ExistingServer_Key   = _ClientConfig.GetSetting(@"[server]");

                    // With custom_endpoint set, an imported file whose [server] key matches an
                    // installed config replaces it, and the old directory is deleted first. If it
                    // cannot be deleted, its key stays in the list of taken names.
                    if (custom_endpoint && _ExistingServer_Key != string.Empty && _ConfigsList.ContainsKey(_ExistingServer_Key) && Delete_Configuration(_ConfigsList[_ExistingServer_Key].GetDirectory()))
                    {
                        __ConfigsKeys.Remove(_ExistingServer_Key);
                    }

                    // The taken-names list lets the import choose a name that does not clash; the
                    // first response item says whether it succeeded.
                    object[] _Response = AppEnvironment.ExpandAndStoreItems(_Item, out int _index, out string _name, true, true, false, true, __ConfigsKeys, client_protocol, (Dictionary<string, string>)null);

                    if ((bool)_Response[0])
                    {
                        // The new name is reserved at once, so later files in the same run cannot
                        // take it.
                        __ConfigsKeys.Add(_name);
                        additionalCollections.children.Add(new ProfileSnapshot(_Response[1].ToString(), _index.ToString(), null));
                    }
                }
            }
        }
        else
        {
            // Example: input holds A\x.ovpn and B\C\y.ovpn; A has files, so x is added straight to
            // the current parent, while B has none, so it gets its own node, C's entry y goes
            // under B, and B is added to the parent.
            var _Directories = Directory.GetDirectories(input);

            foreach (var _folder in _Directories)
            {
                if (Directory.GetFiles(_folder).Length > 0)
                {
                    Migrate_Directory(_folder, ref additionalCollections, custom_endpoint, client_protocol);
                }
                else
                {
                    // A node is added for a folder without files even when nothing is found below
                    // it.
                    ProfileSnapshot _Config_Root = new ProfileSnapshot(@"directory", Path.GetFileName(_folder), null);
                    Migrate_Directory(_folder, ref _Config_Root, custom_endpoint, client_protocol);
                    additionalCollections.children.Add(_Config_Root);
                }
            }
        }
    }

    private static bool Delete_Configuration(string path)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch
        {
            // If the delete fails, the tree node is kept, so the tree and the disk stay
            // consistent, and the caller keeps the config's key.
            return false;
        }

        // Empty entries are dropped, so a path ending in a backslash, such as "D:\Cfg\Work\",
        // still yields "Work" as the title.
        string[] _Path_Split = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        string _Config_Title = _Path_Split[_Path_Split.Length - 1];

        _Root.RemoveNamedChild(_Config_Title, null);
        return true;
    }

    private static void Load_Configs(out Dictionary<string, IniFile> dict, out List<string> keys)
    {
        keys = new List<string>();
        dict = new Dictionary<string, IniFile>();

        // Each returned folder is expected to hold an ovpn_config.xml, which is read as the
        // config.
        string[] _Configs = AppEnvironment.FindInstallDirectories();

        foreach (string _folder in _Configs)
        {
            IniFile _ClientConfig = new IniFile(Path.Combine(_folder, @"ovpn_config.xml"));

            string _Key = _ClientConfig.GetSetting("[server]");
            if (_Key == string.Empty)
            {
                _Key = Path.GetFileName(_folder);
                // The folder name is written back as the main value so the config has a key from
                // then on.
                _ClientConfig.SetMainValue(_Key);
            }

            // The indexer overwrites, so when two folders share a key the map keeps the last one
            // while the list holds the key twice.
            dict[_Key] = _ClientConfig;
            keys.Add(_Key);
        }
    }

    private static bool Has_Configurations(string path)
    {
        // A folder counts only if it exists and FindDatabaseFiles finds at least one file in it.
        if (Directory.Exists(path) && AppEnvironment.FindDatabaseFiles(path).Count > 0)
        {
            return true;
        }

        return false;
    }
}
