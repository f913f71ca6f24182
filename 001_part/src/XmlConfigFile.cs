/*
 * Each save builds a whole XmlDocument in memory and hands it to Write, which replaces the file;
 * each load reads the whole file back. The options file has a Settings root with Option elements
 * (Key and Value attributes) under Options and nested Profile elements under Profiles, handled by
 * the recursive pair WriteProfiles and ReadProfiles. The vault file has a Vault root of Entry
 * elements, one attribute per record field. Readers skip elements with other names, so extra
 * content is ignored rather than rejected.
 */
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Plain XML storage of the client: the options file (key/value options and the saved profile
/// tree) and the credential vault file (a list of CredentialRecord).
/// </summary>
public static class XmlConfigFile
{
    /// <summary>
    /// Writes the options and the profile tree to path. A null profile list (first run) writes
    /// an empty tree.
    /// </summary>
    public static void SaveSettings(string path, Dictionary<string, string> options, List<ProfileSnapshot> profiles)
    {
        XmlDocument document = new XmlDocument();
        XmlElement root = document.CreateElement("Settings");
        document.AppendChild(root);

        // The Options element is always written, even with no options, so the file keeps the same
        // shape.
        XmlElement optionsElement = document.CreateElement("Options");
        root.AppendChild(optionsElement);
        if (options != null)
        {
            foreach (KeyValuePair<string, string> option in options)
            {
                XmlElement optionElement = document.CreateElement("Option");
                optionElement.SetAttribute("Key", option.Key);
                // A null value is stored as an empty attribute, so it reads back as empty text,
                // unlike the record fields in WriteAttribute.
                optionElement.SetAttribute("Value", option.Value ?? string.Empty);
                optionsElement.AppendChild(optionElement);
            }
        }

        XmlElement profilesElement = document.CreateElement("Profiles");
        root.AppendChild(profilesElement);
        if (profiles != null)
        {
            WriteProfiles(document, profilesElement, profiles);
        }

        Write(document, path);
    }

    /// <summary>
    /// Reads a file written by SaveSettings. A file without a profile tree gives an empty list.
    /// </summary>
    public static void LoadSettings(string path, out Dictionary<string, string> options, out List<ProfileSnapshot> profiles)
    {
        XmlDocument document = new XmlDocument();
        // Load throws on a missing or malformed file; the exception reaches the caller and the out
        // parameters are not set.
        document.Load(path);

        // Both outputs are created before any check, so every normal return gives non-null
        // collections.
        options = new Dictionary<string, string>();
        profiles = new List<ProfileSnapshot>();

        XmlElement root = document.DocumentElement;
        if (root == null)
        {
            return;
        }

        // The root's own name is not checked; any root with these children is read.
        XmlElement optionsElement = root["Options"];
        if (optionsElement != null)
        {
            foreach (XmlNode node in optionsElement.ChildNodes)
            {
                XmlElement optionElement = node as XmlElement;
                if (optionElement == null || optionElement.Name != "Option" || !optionElement.HasAttribute("Key"))
                {
                    continue;
                }
                // A repeated key keeps the last value; a missing Value attribute reads as empty
                // text, since GetAttribute returns an empty string for it.
                options[optionElement.GetAttribute("Key")] = optionElement.GetAttribute("Value");
            }
        }

        XmlElement profilesElement = root["Profiles"];
        if (profilesElement != null)
        {
            ReadProfiles(profilesElement, profiles);
        }
    }

    /// <summary>
    /// Reads the credential records of a vault file. Fields missing from the file stay null.
    /// </summary>
    public static List<CredentialRecord> LoadEntries(string path)
    {
        XmlDocument document = new XmlDocument();
        document.Load(path);

        List<CredentialRecord> records = new List<CredentialRecord>();
        if (document.DocumentElement == null)
        {
            return records;
        }

        foreach (XmlNode node in document.DocumentElement.ChildNodes)
        {
            XmlElement entry = node as XmlElement;
            if (entry == null || entry.Name != "Entry")
            {
                continue;
            }

            // The id goes to the constructor; an entry without an Id attribute gives null.
            CredentialRecord record = new CredentialRecord(ReadAttribute(entry, "Id"));
            record.Label = ReadAttribute(entry, "Label");
            record.Note = ReadAttribute(entry, "Note");
            record.Account = ReadAttribute(entry, "Account");
            record.Server = ReadAttribute(entry, "Server");
            record.Secret = ReadAttribute(entry, "Secret");
            records.Add(record);
        }

        return records;
    }

    /// <summary>
    /// Writes the credential records to path, replacing its content.
    /// </summary>
    public static void SaveEntries(string path, List<CredentialRecord> records)
    {
        XmlDocument document = new XmlDocument();
        XmlElement root = document.CreateElement("Vault");
        document.AppendChild(root);

        // Records are written in list order, so LoadEntries returns them in the same order.
        foreach (CredentialRecord record in records)
        {
            XmlElement entry = document.CreateElement("Entry");
            WriteAttribute(entry, "Id", record.RecordId);
            WriteAttribute(entry, "Label", record.Label);
            WriteAttribute(entry, "Note", record.Note);
            WriteAttribute(entry, "Account", record.Account);
            WriteAttribute(entry, "Server", record.Server);
            WriteAttribute(entry, "Secret", record.Secret);
            root.AppendChild(entry);
        }

        Write(document, path);
    }

    private static void WriteProfiles(XmlDocument document, XmlElement parent, List<ProfileSnapshot> profiles)
    {
        foreach (ProfileSnapshot profile in profiles)
        {
            XmlElement element = document.CreateElement("Profile");
            element.SetAttribute("Type", profile.profileType ?? string.Empty);
            element.SetAttribute("Name", profile.profileName ?? string.Empty);
            // The element is attached before its children are written, depth first, so nesting in
            // the file follows nesting in the tree.
            parent.AppendChild(element);
            if (profile.children != null)
            {
                WriteProfiles(document, element, profile.children);
            }
        }
    }

    private static void ReadProfiles(XmlElement parent, List<ProfileSnapshot> profiles)
    {
        foreach (XmlNode node in parent.ChildNodes)
        {
            XmlElement element = node as XmlElement;
            if (element == null || element.Name != "Profile")
            {
                continue;
            }

            // The recursive call fills the snapshot's own children list before the snapshot is
            // added, so each profile enters the list with its whole subtree read.
            ProfileSnapshot profile = new ProfileSnapshot(element.GetAttribute("Type"), element.GetAttribute("Name"));
            ReadProfiles(element, profile.children);
            profiles.Add(profile);
        }
    }

    // Null values are left out, so they read back as null rather than as empty text.
    private static void WriteAttribute(XmlElement element, string name, string value)
    {
        if (value != null)
        {
            element.SetAttribute(name, value);
        }
    }

    private static string ReadAttribute(XmlElement element, string name)
    {
        // HasAttribute tells an absent attribute from an empty one; GetAttribute alone returns
        // empty text for both.
        return element.HasAttribute(name) ? element.GetAttribute(name) : null;
    }

    private static void Write(XmlDocument document, string path)
    {
        XmlWriterSettings settings = new XmlWriterSettings();
        // Indenting adds whitespace between elements; the readers skip any node that is not an
        // element, so it does not change what loads back.
        settings.Indent = true;
        // XmlWriter.Create replaces an existing file at path; disposing the writer flushes and
        // closes it.
        using (XmlWriter writer = XmlWriter.Create(path, settings))
        {
            document.Save(writer);
        }
    }
}
