/*
 * Reads line-based text, from SourceText or from the file at FilePath, into several keyed
 * collections and writes them back out in a fixed order. Load splits the text on newlines and
 * sends lines that begin with a ten-character marker into Settings. It skips empty lines and lines
 * starting with '#' or ';', and sorts the rest into PlainValues or MultiValues depending on
 * whether CollectFields lists the key. Save joins Settings, Headers, PlainValues, NestedLists,
 * ExtraLists, Prefixes, Suffixes and MultiValues into one string in that order and overwrites
 * FilePath. Subclasses can override CollectFields and IsHandledKey to change how Load routes keys.
 * The list getters return copies, but the list setters store the caller's list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class IniFile
{
  

    /*-------------------------------/
     * Variables
    /-------------------------------*/
    public Dictionary<string, string>       PlainValues;
    /// <summary>
    /// Holds values from command lines and from the typed accessors below; Save writes a null value
    /// as the key alone.
    /// </summary>
    public Dictionary<string, string> Settings;
    /// <summary>
    /// Maps each key to every value seen for it, in order; Save writes a null list or a null entry
    /// as the bare key.
    /// </summary>
    public Dictionary<string, List<string>> MultiValues;

    // Hierarchical Lists
    public List<List<string>> NestedLists;
    public List<List<string>> ExtraLists;
    public Dictionary<string, string> Aliases;

    // Text parsed instead of the file when set
    public string SourceText;
    /// <summary>
    /// Save writes each header on its own line right after Settings; GetFirstLineParts splits only
    /// the first one.
    /// </summary>
    public List<string> Headers;
    public List<string> Prefixes;
    public List<string> Suffixes;
    /// <summary>
    /// Load reads this path when SourceText is null; Save builds its text but writes nothing when
    /// it is null.
    /// </summary>
    public string FilePath;
    // Full path of file we are handling

    /*-------------------------------/
     * Constructors
    /-------------------------------*/
    public IniFile()
    {
        PlainValues = new Dictionary<string, string>();
        Settings = new Dictionary<string, string>();
        MultiValues = new Dictionary<string, List<string>>();
        NestedLists = new List<List<string>>();
        ExtraLists = new List<List<string>>();
        Aliases = new Dictionary<string, string>();
        Headers = new List<string>();
        Prefixes = new List<string>();
        Suffixes = new List<string>();
        SourceText = null;
    }

    /// <summary>
    /// Load runs here, before any derived constructor body, so SourceText is still null and the
    /// file is read; any overrides of Load, CollectFields or IsHandledKey already take effect
    /// during this call.
    /// </summary>
    public IniFile(string path)
    {
        PlainValues = new Dictionary<string, string>();
        Settings = new Dictionary<string, string>();
        MultiValues = new Dictionary<string, List<string>>();
        NestedLists = new List<List<string>>();
        ExtraLists = new List<List<string>>();
        Aliases = new Dictionary<string, string>();
        Headers = new List<string>();
        Prefixes = new List<string>();
        Suffixes = new List<string>();
        SourceText = null;
        FilePath = path;
        Load();
    }

    /*-------------------------------/
     * Internal Functions
    /-------------------------------*/

    protected virtual List<string> CollectFields()
    {
        // The default lists no fields, so every key that IsHandledKey does not claim ends up in
        // MultiValues.
        return new List<string>();
    }

    /*-------------------------------/
     * Public Functions
    /-------------------------------*/
    public virtual void Save()
    {
        // Output is built by repeated string concatenation, starting from a resolved prefix, and
        // each entry ends with the same resolved terminator.
        var text = StringResolver.DecodeString(-814982064);
        foreach (var setting in   Settings)
        {
            // A setting with a null value is written without the separator or a value.
            if (setting.Value == null)
                text += StringResolver.DecodeString(-814981757) + setting.Key + StringResolver.DecodeString(-814981558);
            else
                text += StringResolver.DecodeString(-814981757) + setting.Key + StringResolver.DecodeString(-814998583) + setting.Value + StringResolver.DecodeString(-814981558);
        }
        foreach (var header in Headers)
            text += StringResolver.DecodeString(-814981731) + header + StringResolver.DecodeString(-814981558);
        foreach (var plain in    PlainValues)
        {
            // Two resolved keys are left out of the saved plain values.
            if (plain.Key == StringResolver.DecodeString(-814999540) || plain.Key == StringResolver.DecodeString(-814981919)) continue;
            if (plain.Value == null)
                text += plain.Key + StringResolver.DecodeString(-814981558);
            else
                text += plain.Key + StringResolver.DecodeString(-814998583) + plain.Value + StringResolver.DecodeString(-814981558);
        }
        foreach (var nested in NestedLists)
            text += StringResolver.DecodeString(-814981700) + string.Join(StringResolver.DecodeString(-814998583), nested.ToArray()) + StringResolver.DecodeString(-814981558);
        foreach (var extra in    ExtraLists)
            text += StringResolver.DecodeString(-814981695) + string.Join(StringResolver.DecodeString(-814998583), extra.ToArray()) + StringResolver.DecodeString(-814981558);
        foreach (var prefix in Prefixes)
            text += StringResolver.DecodeString(-814981677) + prefix + StringResolver.DecodeString(-814981558);
        foreach (var suffix in Suffixes)
            text += StringResolver.DecodeString(-814981654) + suffix + StringResolver.DecodeString(-814981558);

        foreach (var multi in  MultiValues)
        {
            // One resolved key is left out of the saved multi-values.
            if (multi.Key == StringResolver.DecodeString(-814981725)) continue;
            if (multi.Value == null)
                text += multi.Key + StringResolver.DecodeString(-814981558);
            else
            {
                // Each value gets its own line with the key repeated, so a key holding ["a", "b"]
                // produces two lines; Load reads these back by appending repeats to the same key.
                foreach (var value in multi.Value)
                {
                    if (value == null)
                        text += multi.Key + StringResolver.DecodeString(-814981558);
                    else
                        text += multi.Key + StringResolver.DecodeString(-814998583) + value + StringResolver.DecodeString(-814981558);
                }
            }
        }

        // With no path, the built text is discarded and nothing is written.
        if (FilePath == null) return;

        // The false argument overwrites the file rather than appending to it.
        using (var writer = new System.IO.StreamWriter(FilePath, false))
            writer.Write(text);
    }

    public virtual void Load()
    {
        // Load the File
        string[] lines;
        // SourceText, when set, takes precedence over the file. Load never clears the collections,
        // so loading again adds to what is already there.
        if (SourceText == null)
        {
            try {
                using (var reader = new System.IO.StreamReader(FilePath))
                {
                    var content = reader.ReadToEnd();
                    // Splitting on '\n' alone leaves any '\r' on each line; the Trim below removes
                    // it.
                    lines = content.Split('\n');
                }
            } catch {
                // After a failed read, Load waits one second and tries once more. If that read
                // also fails, it returns and leaves every collection as it was.
                System.Threading.Thread.Sleep(1000);
                try {
                    using (var retryReader = new System.IO.StreamReader(FilePath))
                    {
                        var retryContent = retryReader.ReadToEnd();
                        lines = retryContent.Split('\n');
                    }
                } catch {
                    return;
                }
            }
        }
        else
        {
            lines = SourceText.Split('\n');
        }

        // Parse Lines
        foreach (var rawLine in lines)
        {
            // Surrounding whitespace is trimmed, then every occurrence of a resolved string is
            // removed from the line.
            string line = rawLine.Trim().Replace(StringResolver.DecodeString(-814981558), string.Empty);

            // Command
            if (line.Length > 10 && line.Substring(0, 10) == StringResolver.DecodeString(-814981876))
            {
                // The command name is the second space-separated word, and the words from the
                // third onward are joined into its value.
                var commandName = line.Split(' ')[1];
                var commandParts = line.Split(' ').ToList();
                commandParts.RemoveRange(0, 2);
                var commandValue = string.Join(StringResolver.DecodeString(-814998583), commandParts.ToArray());
                // There is no continue after this block, so a command line is also parsed below as
                // an ordinary key unless it starts with '#' or ';'.
                if (!IsHandledKey(commandName, commandParts))
                    Settings[commandName] = commandValue;
            }

            // Directive
            if (line.Length <= 0 || line[0] == '#' || line[0] == ';')
                continue;

            // Parse parameters out
            var args = SplitArguments(line, false);
            // The key is read with quote marks stripped, while the arguments are split again with
            // quotes kept; for example, 'k "a b"' gives key k and the single argument "a b" with
            // its double quotes.
            var key = args[0];
            args = SplitArguments(line, true);
            args.RemoveAt(0);
            // A null argument list marks a bare key, and each branch below stores it as a null
            // value.
            if (args.Count == 0) args = null;

            // If not overridden
            if (IsHandledKey(key, args))
                continue;

            // If this key belongs in a list
            if (CollectFields().Contains(key))
            {
                // If we've already encountered it, then append, otherwise create
                if (PlainValues.ContainsKey(key))
                {
                    // A list field seen for the first time goes into PlainValues; repeats go into
                    // MultiValues. A repeat with no arguments adds a null entry, which Save writes
                    // as the bare key.
                    if (MultiValues.ContainsKey(key))
                        MultiValues[key].AddRange(args ?? new List<string> { null });
                    else
                        MultiValues[key] = args ?? new List<string> { null };
                }
                else
                {
                    // The first occurrence of a list field is stored as one joined string; only
                    // later occurrences go into MultiValues.
                    if (args != null)
                        PlainValues[key] = string.Join(StringResolver.DecodeString(-814998583), args.ToArray());
                    else
                        PlainValues[key] = null;
                }
            }
            // Otherwise if it should not be combined with spaces
            else
            {
                // No Value
                if (args == null)
                {
                    // A bare key is recorded as a null entry, which Save writes as the bare key.
                    if (MultiValues.ContainsKey(key))
                    {
                        // A key whose list is already null stays null, so later bare repeats are
                        // not recorded.
                        if (MultiValues[key] != null)
                            MultiValues[key].Add(null);
                        else
                            MultiValues[key] = null;
                    }
                    else
                        MultiValues[key] = new List<string> { null };
                }
                // Value
                else
                {
                    // The arguments are joined, split again with quotes kept, and joined once
                    // more, so each line adds one string to the key's list.
                    args = SplitArguments(string.Join(StringResolver.DecodeString(-814998583), args.ToArray()), true);
                    if (MultiValues.ContainsKey(key))
                        MultiValues[key].Add(string.Join(StringResolver.DecodeString(-814998583), args.ToArray()));
                    else
                        MultiValues[key] = new List<string> {string.Join(StringResolver.DecodeString(-814998583), args.ToArray())};
                }
            }
        }
    }

    protected virtual bool IsHandledKey(string key, List<string> args)
    {
        return false;
    }

    /// <summary>
    /// Converts a string of text and turns it into a list of parameters. Spaces seperate parameters, unless placed in quotes
    /// </summary>
    public List<string> SplitArguments(string text, bool keepQuotes)
    {
        // Check
        var inQuotes = false;
        // Records which kind of quote opened the current part; its initial value matters only
        // until the first quote character appears.
        var quote = '"';
        // Starts with one empty part, so the result always has at least one element, even for
        // empty text; Load and ParseMultiValues rely on this when they read element 0.
        var parts = new List<string> { string.Empty };

        foreach (var c in text)
        {
            // Break
            if (c == ' ' && !inQuotes)
            {
                // A run of spaces opens at most one new part: "a  b" gives ["a", "b"]. A leading
                // space is absorbed, but a trailing space leaves an empty final part, so "a "
                // gives ["a", ""].
                if (parts[parts.Count - 1] != string.Empty)
                    parts.Add(string.Empty);

                continue;
            }

            // Ignore these next characters if in double quotes (")
            var ch = c;
            // Single and double quotes both open a quoted part, which only the same kind closes.
            if ((ch == '"' || ch == '\'') && (!inQuotes || ch == quote))
            {
                // Opening and closing toggle together. A quote of the other kind inside a quoted
                // part is kept as a literal character, so "it's" stays one part.
                inQuotes = !inQuotes;
                quote = ch;

                // Escape Removing
                if (!keepQuotes) continue;
                // A kept quote is always written as a double quote, so 'x y' with keepQuotes set
                // gives "x y" in double quotes.
                ch = '"';
            }

            // Every other character, including spaces inside quotes, is appended to the current
            // part.
            parts[parts.Count - 1] += ch;
        }

        return parts;
    }

    public virtual void Normalize()
    {
    }

    public virtual bool IsCustomized()
    {
        return false;
    }

    public virtual void SetNestedLists(List<List<string>> newHierarchicalList)
    {
        // The caller's list is stored itself, so later changes to it show up in what Save writes;
        // the other setters below behave the same way.
        NestedLists = newHierarchicalList;
    }

    public virtual void SetExtraLists(List<List<string>> newHierarchicalList)
    {
        ExtraLists = newHierarchicalList;
    }

    public virtual void ParseDefines()
    {
        // Removes the entry that SetEntry writes and GetEntry reads.
        if (Settings.ContainsKey(StringResolver.DecodeString(-814968615)))
            Settings.Remove(StringResolver.DecodeString(-814968615));
    }

    public virtual void SetEntry(string name, string value, bool flag)
    {
        // Stores the name, the value and one of two resolved markers, chosen by flag, joined under
        // a single resolved key.
        if (flag)
            Settings[StringResolver.DecodeString(-814968615)] = string.Join(StringResolver.DecodeString(-814998583),
                                   new[] { name, value, StringResolver.DecodeString(-814999448) });
        else
            Settings[StringResolver.DecodeString(-814968615)] = string.Join(StringResolver.DecodeString(-814998583),
                                   new[] { name, value, StringResolver.DecodeString(-814999059) });
    }

    public virtual string[] GetEntry()
    {
        if (!Settings.ContainsKey(StringResolver.DecodeString(-814968615))) return null;
        // The stored text is split on single spaces. With one part, the second and third come from
        // resolved defaults; with two parts, only the third does. With three or more, any third
        // part other than the first marker becomes the second marker, and parts past the third are
        // ignored.
        var parts = Settings[StringResolver.DecodeString(-814968615)].Split(' ');
        string first = null, second = null, third = null;

        if (parts.Length == 1)
        {
            first = parts[0];
            second = StringResolver.DecodeString(-815003713);
            third = StringResolver.DecodeString(-814999059);
        }
        else if (parts.Length == 2)
        {
            first = parts[0];
            second = parts[1];
            third = StringResolver.DecodeString(-814999059);
        }
        else
        {
            first = parts[0];
            second = parts[1];
            if (parts[2] == StringResolver.DecodeString(-814999448))
                third = StringResolver.DecodeString(-814999448);
            else
                third = StringResolver.DecodeString(-814999059);
        }

        // The result is returned only when the first part matches one of two resolved names; any
        // other name gives null even though an entry is stored.
        if (first == StringResolver.DecodeString(-814999471) || first == StringResolver.DecodeString(-814999452)) return new[] {first, second, third};
        return null;
    }

    public bool GetFlagState()
    {
        if (!Settings.ContainsKey(StringResolver.DecodeString(-814968597)))
            return false;

        // The comparison is exact and case-sensitive, and any value other than the resolved
        // disabled text counts as enabled; a missing key counts as disabled.
        if (Settings[StringResolver.DecodeString(-814968597)] == StringResolver.DecodeString(-815004315))
            return false;

        return true;
    }

    public void SetFlagState(bool enabled)
    {
        if (enabled)
            Settings[StringResolver.DecodeString(-814968597)] = StringResolver.DecodeString(-815004334);
        else
            Settings[StringResolver.DecodeString(-814968597)] = StringResolver.DecodeString(-815004315);
    }

    public virtual List<List<string>> GetNestedLists()
    {
        // The copy is shallow: the outer list is new, but the inner lists are shared with
        // NestedLists.
        return NestedLists != null ? new List<List<string>>(NestedLists) : null;
    }

    public virtual List<List<string>> GetExtraLists()
    {
        return ExtraLists != null ? new List<List<string>>(ExtraLists) : null;
    }

    public virtual List<string> GetPrefixes()
    {
        return Prefixes != null ? new List<string>(Prefixes) : null;
    }

    public virtual void SetPrefixes(List<string> newList)
    {
        Prefixes = newList;
    }

    public virtual List<string> GetSuffixes()
    {
        return Suffixes != null ? new List<string>(Suffixes) : null;
    }

    public virtual void SetSuffixes(List<string> newList)
    {
        Suffixes = newList;
    }

    public virtual bool GetOptionEnabled()
    {
        if (!Settings.ContainsKey(StringResolver.DecodeString(-815002689)))
            return false;

        var value = Settings[StringResolver.DecodeString(-815002689)];
        // Lowercasing makes the check ignore case. As with GetFlagState, any value other than the
        // disabled text counts as enabled.
        if (value.ToLower() == StringResolver.DecodeString(-815004315))
            return false;

        return true;
    }

    public virtual void SetOptionEnabled(bool enabled)
    {
        if (enabled)
            Settings[StringResolver.DecodeString(-815002689)] = StringResolver.DecodeString(-815004334);
        else
            Settings[StringResolver.DecodeString(-815002689)] = StringResolver.DecodeString(-815004315);
    }

    public virtual void SetName(string name)
    {
        Settings[StringResolver.DecodeString(-814969194)] =
            name;
    }

    public virtual string GetName()
    {
        // A missing name yields a resolved default rather than null.
        if (!Settings.ContainsKey(StringResolver.DecodeString(-814969194)))
            return StringResolver.DecodeString(-814986724);

        return Settings[StringResolver.DecodeString(-814969194)];
    }

    public virtual void SetHeaders(List<string> newList)
    {
        Headers = newList;
    }

    public virtual void HandleParts(string[] parts)
    {
    }

    public string[] GetFirstLineParts()
    {
        var headers = GetHeaders();
        // With no headers, this returns a fixed two-element array whose first element is empty.
        if (headers.Count == 0)
            return new[] {string.Empty, StringResolver.DecodeString(-815004463)};

        return headers[0].Split(' ');
    }

    public virtual List<string> GetHeaders()
    {
        return Headers != null ? new List<string>(Headers) : null;
    }

    public virtual void SetMainValue(string value)
    {
        Settings[StringResolver.DecodeString(-815003635)] =
            value;
    }

    public virtual string GetMainValue()
    {
        // Reads through the indexer, so a missing key throws KeyNotFoundException, unlike
        // GetSetting, which returns an empty string.
        return Settings[StringResolver.DecodeString(-815003635)];
    }

    public virtual bool ContainsPlainKey(string key)
    {
        return PlainValues.ContainsKey(key);
    }

    public virtual List<string> GetMultiValue(string key)
    {
        if (!MultiValues.ContainsKey(key))
            return null;

        // Returns the stored list itself, not a copy, so changes made by the caller alter
        // MultiValues.
        return MultiValues[key];
    }

    public string ToMultiValueText()
    {
        // Uses the same layout as the multi-value part of Save, but with a different resolved line
        // terminator and without skipping any key.
        var text = string.Empty;

        foreach (var multi in  MultiValues)
        {
            if (multi.Value == null)
                text += multi.Key + StringResolver.DecodeString(-814993133);
            else
            {
                foreach (var value in multi.Value)
                {
                    if (value == null)
                        text += multi.Key + StringResolver.DecodeString(-814993133);
                    else
                        text += multi.Key + StringResolver.DecodeString(-814998583) + value + StringResolver.DecodeString(-814993133);
                }
            }
        }

        return text;
    }

    public void SetMultiValue(string key, string value)
    {
        if (value == null)
            MultiValues[key] = null;
        else
            MultiValues[key] = new List<string> { value };
    }

    public void ParseMultiValues(string text)
    {
        // Replaces MultiValues with a new dictionary, discarding everything that Load or earlier
        // calls stored.
        MultiValues = new Dictionary<string, List<string>>();

        // Every occurrence of a resolved string is removed before the text is split into lines.
        text = text.Replace(StringResolver.DecodeString(-814978741), string.Empty);
        var lines = text.Split('\n');
        foreach (var rawLine in lines)
        {
            var line = rawLine.Trim().Replace(StringResolver.DecodeString(-814981558), string.Empty);
            // Directive
            if (line.Length <= 0 || line[0] == '#' || line[0] == ';')
                continue;

            // Parse parameters out
            var key = SplitArguments(line, false)[0];
            // Unlike Load, this path consults neither CollectFields nor IsHandledKey. Every key
            // goes to MultiValues, each line adds one joined entry, and a bare key adds a null
            // entry.
            var args = SplitArguments(line, true);
            args.RemoveAt(0);
            if (args.Count == 0) args = null;

            // If this key was already encountered
            if (MultiValues.ContainsKey(key))
                MultiValues[key].Add(args != null ? string.Join(StringResolver.DecodeString(-814998583), args.ToArray()) : null);
            else
                MultiValues[key] = new List<string> {args != null ? string.Join(StringResolver.DecodeString(-814998583), args.ToArray()) : null};
        }
    }

    public void RemoveMultiValue(string key)
    {
        if (MultiValues.ContainsKey(key))
            MultiValues.Remove(key);
    }

    public void RemoveSetting(string key)
    {
        if (Settings.ContainsKey(key))
            Settings.Remove(key);
    }

    public void SetSetting(string key, string value)
    {
        Settings[key] = value;
    }

    /// <summary>
    /// A missing key and a key holding an empty string both return an empty string.
    /// </summary>
    public string GetSetting(string key)
    {
        if (!Settings.ContainsKey(key))
            return string.Empty;

        return Settings[key];
    }

    public void RemovePlainValue(string key)
    {
        if (PlainValues.ContainsKey(key))
            PlainValues.Remove(key);
    }

    public void SetPlainValue(string key, string value)
    {
        PlainValues[key] = value;
    }

    public bool ContainsPlainValue(string key)
    {
        if (!PlainValues.ContainsKey(key))
            return false;

        return true;
    }

    public bool HasMultiValue(string key)
    {
        if (!MultiValues.ContainsKey(key))
            return false;

        return true;
    }

    public string GetPlainValue(string key)
    {
        if (!PlainValues.ContainsKey(key))
            return string.Empty;

        return PlainValues[key];
    }

    public void SetFilePath(string path)
    {
        FilePath = path;
    }

    /// <summary>
    /// Returns the directory part of FilePath; a null FilePath gives null.
    /// </summary>
    public string GetDirectory()
    {
        return System.IO.Path.GetDirectoryName(FilePath);
    }

    public string GetFileNameOnly()
    {
        // Takes the last segment of the directory, which names the containing folder rather than
        // the file: for a path like C:\a\b\c.ini it returns "b".
        return System.IO.Path.GetFileName(GetDirectory());
    }

    public string GetFilePathValue()
    {
        return FilePath;
    }

    public virtual bool HasHeaders()
    {
        return Headers.Count > 0;
    }

    public void SetBooleanOption(bool enabled)
    {
        if (enabled)
            Settings[StringResolver.DecodeString(-814968827)] = StringResolver.DecodeString(-815004334);
        else
            Settings[StringResolver.DecodeString(-814968827)] = StringResolver.DecodeString(-815004315);
    }

    public bool GetBooleanOption()
    {
        if (!Settings.ContainsKey(StringResolver.DecodeString(-814968827)))
            return false;

        var value = Settings[StringResolver.DecodeString(-814968827)];
        // True only when the lowercased value equals the resolved enabled text. GetOptionEnabled
        // does the reverse, so a value matching neither text is false here but true there.
        if (value.ToLower() == StringResolver.DecodeString(-815004334))
            return true;

        return false;
    }
}
