/*
 * Tests that profile text round-trips through IniFile and ConfigFile. Repeated keys collect their
 * values in file order, with each line's words after the key joined by Space. Comment lines are
 * not written back on Save.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

public class IniFileTests
{
    // The program's separators are hidden strings; the stand-in gives their placeholders.
    static readonly string Space = StringResolver.DecodeString(-814998583);
    static readonly string LineEnd = StringResolver.DecodeString(-814981558);

    [Fact]
    public void ProfileTextIsReadAndWrittenBack()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(path, "# a comment\r\n; another comment\r\nremote one.example 1194\r\nremote two.example 443\r\nauth-user-pass 'pass file.txt'\r\n");
        try
        {
            var profile = new IniFile(path);
            // Each "remote" line gives one list entry. For example, "remote one.example 1194"
            // becomes "one.example" + Space + "1194".
            Assert.Equal(new List<string> { "one.example" + Space + "1194", "two.example" + Space + "443" }, profile.GetMultiValue("remote"));
            // The single-quoted argument holding a space stays one value and comes back in double
            // quotes. It is saved in that form too.
            Assert.Equal(new List<string> { "\"pass file.txt\"" }, profile.GetMultiValue("auth-user-pass"));
            Assert.False(profile.HasMultiValue("#"));

            profile.Save();

            string expected = "remote" + Space + "one.example" + Space + "1194" + LineEnd
                + "remote" + Space + "two.example" + Space + "443" + LineEnd
                + "auth-user-pass" + Space + "\"pass file.txt\"" + LineEnd;
            // The saved file must be exactly the decoded prefix followed by the three key lines.
            // Neither comment line appears in it.
            Assert.Equal(StringResolver.DecodeString(-814982064) + expected, File.ReadAllText(path));
        }
        finally
        {
            // Runs in finally so the temporary file is removed even when an assertion fails.
            File.Delete(path);
        }
    }

    // A bare key, and a list field repeated bare and then with words, are kept and written back.
    [Fact]
    public void BareKeysAndRepeatedListFieldsAreKept()
    {
        string list = StringResolver.DecodeString(-814982110), path = Path.GetTempFileName();
        var profile = new ConfigFile(null, true, list + " a\n" + list + "\n" + list + " b c\n" + list + "\nnobind\n");
        // Bare occurrences of the key give null entries, and "b c" splits into two entries. The
        // "a" from the first line is not in the result.
        Assert.Equal(new List<string> { null, "b", "c", null }, profile.GetMultiValue(list));
        Assert.Equal(new List<string> { null }, profile.GetMultiValue("nobind"));
        // The profile was built from text with a null path, so a path must be set before Save.
        profile.SetFilePath(path);
        profile.Save();
        Assert.Contains("nobind" + LineEnd, File.ReadAllText(path));
        File.Delete(path);
    }
}
