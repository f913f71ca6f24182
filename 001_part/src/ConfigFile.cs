using System.Collections.Generic;

/// <summary>
/// The profile file of the first kind. Lines that Save writes into the lists (headers, nested and
/// extra lists, prefixes, suffixes) are read back into them.
/// </summary>
public sealed class ConfigFile : IniFile
{
    /// <param name="sourceText">text parsed instead of the file when not null</param>
    public ConfigFile(string path, bool performLoad, string sourceText)
    {
        FilePath = path;
        SourceText = sourceText;
        if (performLoad)
            Load();
    }

    /// <summary>
    /// The keys whose values are kept whole in PlainValues.
    /// </summary>
    protected override List<string> CollectFields()
    {
        List<string> list = base.CollectFields();
        list.Add(StringResolver.DecodeString(-814982110));
        list.Add(StringResolver.DecodeString(-814998643));
        return list;
    }

    protected override bool IsHandledKey(string key, List<string> args)
    {
        return ReadListLine(this, key, args) || base.IsHandledKey(key, args);
    }

    /// <summary>
    /// The first element says whether one of the plain-value keys is present, the second holds it.
    /// </summary>
    public object[] FindFirstPresentKey()
    {
        foreach (string key in CollectFields())
        {
            if (ContainsPlainKey(key))
                return new object[] { true, key };
        }
        return new object[] { false, string.Empty };
    }

    /// <summary>
    /// Adds a line to the list that Save writes it from: Save puts each list's word and a space
    /// before the values.
    /// </summary>
    internal static bool ReadListLine(IniFile file, string key, List<string> args)
    {
        if (args == null)
            return false;
        string start = key + StringResolver.DecodeString(-814998583);
        string values = string.Join(StringResolver.DecodeString(-814998583), args.ToArray());
        if (start == StringResolver.DecodeString(-814981731))
            file.Headers.Add(values);
        else if (start == StringResolver.DecodeString(-814981700))
            file.NestedLists.Add(args);
        else if (start == StringResolver.DecodeString(-814981695))
            file.ExtraLists.Add(args);
        else if (start == StringResolver.DecodeString(-814981677))
            file.Prefixes.Add(values);
        else if (start == StringResolver.DecodeString(-814981654))
            file.Suffixes.Add(values);
        else
            return false;
        return true;
    }
}
