using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// The profile file of a RAS connection; writes and removes its entry in the phonebook file.
/// </summary>
public class RasConnectionConfig : IniFile
{
    /// <summary>
    /// The name of the phonebook entry: the profile's folder name, unique among the profiles.
    /// </summary>
    public string EntryName
    {
        get { return GetFileNameOnly(); }
    }

    /// <summary>
    /// Routes the line holding the device word to "HandleParts()" and the list lines to their lists.
    /// </summary>
    protected override bool IsHandledKey(string key, List<string> values)
    {
        if (key == StringResolver.DecodeString(-814973386) && values != null)
        {
            HandleParts(values.ToArray());
            return true;
        }
        return ConfigFile.ReadListLine(this, key, values) || base.IsHandledKey(key, values);
    }

    public override void HandleParts(params string[] values)
    {
        PlainValues[StringResolver.DecodeString(-814973386)] = values[0];
    }

    /// <summary>
    /// Gets the device the entry dials through.
    /// </summary>
    public string GetDeviceName()
    {
        return GetPlainValue(StringResolver.DecodeString(-814973386));
    }

    /// <summary>
    /// Gets the name of the network adapter of the connection, which the system names after the entry.
    /// </summary>
    public string GetAdapterName()
    {
        return EntryName;
    }

    /// <summary>
    /// Gets the addresses to route through the connection: the first word of each nested list.
    /// </summary>
    public List<string> GetRouteList()
    {
        return NestedLists.Where(route => route.Count > 0).Select(route => route[0]).ToList();
    }

    /// <summary>
    /// Sets the values of a new profile.
    /// </summary>
    public virtual void ApplyDefaults()
    {
        SetFlagState(false);
        SetOptionEnabled(false);
    }

    /// <summary>
    /// Writes the entry into the phonebook file, replacing an entry of the same name.
    /// </summary>
    public void ConfigureEntryFull()
    {
        List<string> lines = RemoveSection(ReadPhonebook());
        lines.Add("[" + EntryName + "]");
        lines.Add("MEDIA=rastapi");
        lines.Add("Type=2");
        lines.Add("Device=" + GetDeviceName());
        lines.Add("PhoneNumber=" + GetFirstLineParts()[0]);
        lines.Add(string.Empty);
        WritePhonebook(lines);
    }

    /// <summary>
    /// Removes the entry from the phonebook file.
    /// </summary>
    public void DeleteEntry()
    {
        WritePhonebook(RemoveSection(ReadPhonebook()));
    }

    private List<string> ReadPhonebook()
    {
        string path = AppEnvironment.GetUserDataFilePath();
        return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
    }

    private void WritePhonebook(List<string> lines)
    {
        File.WriteAllLines(AppEnvironment.GetUserDataFilePath(), lines.ToArray());
    }

    /// <summary>
    /// Drops this entry's section (its header line up to the next header) from the lines.
    /// </summary>
    private List<string> RemoveSection(List<string> lines)
    {
        List<string> result = new List<string>();
        bool inSection = false;
        foreach (string line in lines)
        {
            if (line.StartsWith("["))
            {
                inSection = line.Trim() == "[" + EntryName + "]";
            }
            if (!inSection)
            {
                result.Add(line);
            }
        }
        return result;
    }
}
