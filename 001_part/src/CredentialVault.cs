/*
 * Stores per-user credentials as records in an XML vault file, with each secret encrypted through
 * Windows DPAPI and saved as Base64. Load must run first: it sets the file path and fills the
 * in-memory list that every other method reads. Three key families are used, all built from the
 * caller's names: server keys (config, user and server), and two prefixed keys (config and user),
 * each with its own prefix. Each add or remove method rebuilds its key the same way its lookup
 * does, so a change to one key format must be made in every method of that family.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

public static class CredentialVault
{
    /// <summary>
    /// In-memory copy of the vault; the add, remove and clear methods that write pass this whole
    /// list to XmlConfigFile.SaveEntries, replacing the file contents.
    /// </summary>
    private static List<CredentialRecord> Credentials_List;
    private static string Save_Path;
    /// <summary>
    /// Passed as the optional entropy to both Protect and Unprotect, so data encrypted with one
    /// byte sequence only decrypts with the same one.
    /// </summary>
    private static Byte[] Additional_Entropy = UTF8Encoding.UTF8.GetBytes(@"entropy.example");

    public static void Load()
    {
        // The file name is fixed under the application's data root, so every call to Load reads
        // the same vault.
        Save_Path = Path.Combine(AppEnvironment.GetDataRootPath(), @"Vault.xml");

        if (File.Exists(Save_Path))
        {
            Credentials_List = XmlConfigFile.LoadEntries(Save_Path);
        }
        else
        {
            Credentials_List = new List<CredentialRecord>();
            // Writing the empty list at once means the next Load finds the file and takes the
            // LoadEntries branch.
            XmlConfigFile.SaveEntries(Save_Path, Credentials_List);
        }
    }

    public static void AddEntry(string configName, string username, string server, string password, string profileKey)
    {
        // Server key: configName, a separator, username, another separator, then server;
        // FindCredentials and RemoveEntry build the identical string.
        string _Key = configName + StringResolver.DecodeString(-814975348) + username + StringResolver.DecodeString(-814998941) + server;

        CredentialRecord _Profile = new CredentialRecord(_Key);

        _Profile.Label = username;
        _Profile.Note = server;
        _Profile.Account = Encrypt(ToSecureString(profileKey));
        // The profile key is encrypted into Account and the password into Server, which is why the
        // lookups read Server first.
        _Profile.Server = Encrypt(ToSecureString(password));

        // No existing record is checked, so adding the same key twice keeps both; the lookups and
        // removals stop at the first match.
        Credentials_List.Add(_Profile);

        XmlConfigFile.SaveEntries(Save_Path, Credentials_List);
    }

    public static string[] FindCredentials(string configName, string username, string server)
    {
        string _Key = configName + StringResolver.DecodeString(-814975348) + username + StringResolver.DecodeString(-814998941) + server;

        foreach (var item in Credentials_List)
        {
            // Returns on the first record whose id matches exactly, so a later duplicate is never
            // read.
            if (item.RecordId == _Key)
            {
                string[] _Credentials = new string[2];

                _Credentials[0] = Decrypt(item.Server); // Password

                _Credentials[1] = Decrypt(item.Account); // Profile Key

                return _Credentials;
            }
        }

        // If credentials do not exist, return null
        return null;
    }

    public static void AddCredential(string configName, string username, string password, string profileKey)
    {
        // Uses a different prefix from AddKeyedEntry's keys, so records from the two methods never
        // collide even for the same config and user.
        string _Key = StringResolver.DecodeString(-814975338) + configName + StringResolver.DecodeString(-814998941) + username;

        CredentialRecord _Profile = new CredentialRecord(_Key);

        _Profile.Label = configName;
        _Profile.Note = username;
        _Profile.Account = Encrypt(ToSecureString(profileKey));
        _Profile.Server = Encrypt(ToSecureString(password));

        Credentials_List.Add(_Profile);

        XmlConfigFile.SaveEntries(Save_Path, Credentials_List);
    }

    public static string[] LookupCredentials(string configName, string username)
    {
        // Any exception, such as the list still being null before Load, yields null, the same
        // result as a missing record.
        try
        {
            string _Key = StringResolver.DecodeString(-814975338) + configName + StringResolver.DecodeString(-814998941) + username;

            foreach (var item in Credentials_List)
            {
                if (item.RecordId == _Key)
                {
                    string[] _Credentials = new string[2];

                    _Credentials[0] = Decrypt(item.Server); // Password

                    _Credentials[1] = Decrypt(item.Account); // Profile Key

                    return _Credentials;
                }
            }

            // If credentials do not exist, return null
            return null;
        }
        catch
        {
            return null;
        }
    }

    public static void AddKeyedEntry(string password, string configName, string username)
    {
        string _Key = StringResolver.DecodeString(-814984699) + configName + StringResolver.DecodeString(-814998941) + username;

        // Only Account is filled here; GetPassword reads this field back.
        CredentialRecord _Profile = new CredentialRecord(_Key, configName, username);

        _Profile.Account = Encrypt(ToSecureString(password));

        Credentials_List.Add(_Profile);

        XmlConfigFile.SaveEntries(Save_Path, Credentials_List);
    }

    public static string GetPassword(string configName, string username)
    {
        try
        {
            string _Key = StringResolver.DecodeString(-814984699) + configName + StringResolver.DecodeString(-814998941) + username;

            foreach (var item in Credentials_List)
            {
                if (item.RecordId == _Key)
                {
                    // A stored value that cannot be decrypted gives an empty string, while a
                    // missing key gives null, so callers can tell the two apart.
                    return Decrypt(item.Account);
                }
            }

            // Password not found
            return null;

        }
        catch
        {
            return null;
        }
    }

    public static void RemoveByKey(string configName, string username)
    {
        string _Key = StringResolver.DecodeString(-814984699) + configName + StringResolver.DecodeString(-814998941) + username;

        foreach (var item in Credentials_List)
        {
            if (item.RecordId == _Key)
            {
                // Returning straight after Remove is required, because continuing the foreach over
                // a modified List throws InvalidOperationException.
                Credentials_List.Remove(item);
                XmlConfigFile.SaveEntries(Save_Path, Credentials_List);
                return;
            }
        }
    }

    public static void RemoveEntry(string configName, string username, string server)
    {
        string _Key = configName + StringResolver.DecodeString(-814975348) + username + StringResolver.DecodeString(-814998941) + server;

        foreach (var item in Credentials_List)
        {
            if (item.RecordId == _Key)
            {
                Credentials_List.Remove(item);
                XmlConfigFile.SaveEntries(Save_Path, Credentials_List);
                return;
            }
        }
    }

    public static void RemoveByName(string configName, string username)
    {
        List<CredentialRecord> _Removal_List = new List<CredentialRecord>();

        foreach (var item in Credentials_List)
        {
            // Set Removal List

            // Remove by config
            if (item.Label != null && item.Label == configName)
            {
                _Removal_List.Add(item);
            }

            // Remove by user
            else if (item.Secret != null && item.Secret == username)
            {
                _Removal_List.Add(item);
            }
        }

        // remove
        foreach (CredentialRecord _Item in _Removal_List)
        {
            Credentials_List.Remove(_Item);
        }
    }

    public static void Clear()
    {
        Credentials_List.Clear();
        XmlConfigFile.SaveEntries(Save_Path, Credentials_List);
    }

    public static string Encrypt(SecureString input)
    {
        // The plain text is encoded as UTF-16 before encryption, and Decrypt uses the same
        // encoding to restore it; CurrentUser scope means only the same Windows user can decrypt.
        Byte[] encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(ToPlainText(input)), Additional_Entropy, DataProtectionScope.CurrentUser);

        return Convert.ToBase64String(encryptedData);
    }

    public static string Decrypt(string self)
    {
        try
        {
            // Bad Base64, another user's data or different entropy all throw here and are turned
            // into an empty string.
            return Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(self), Additional_Entropy, DataProtectionScope.CurrentUser));
        }
        catch
        {
            return string.Empty;
        }
    }

    public static string ToPlainText(SecureString secstrPassword)
    {
        // Copies the SecureString contents into an unmanaged BSTR, from which a managed string is
        // then read.
        System.IntPtr _ValuePtr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secstrPassword);
        return Marshal.PtrToStringBSTR(_ValuePtr);
    }

    public static SecureString ToSecureString(string self)
    {
        //first create a secure string
        SecureString _Password_Input = new SecureString();

        //fill the secure string with characters of the clear-text password one by one
        foreach (char _Char in self.ToCharArray())
        {
            // A null input throws at ToCharArray; an empty string gives an empty read-only
            // SecureString.
            _Password_Input.AppendChar(_Char);
        }

        //make the protected string read-only
        _Password_Input.MakeReadOnly();

        return _Password_Input;
    }
}
