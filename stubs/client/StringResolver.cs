// Stand-in for the obfuscator's hidden strings of the client: decodes nothing, holds no table of
// texts; each call returns the number's own decimal text, so one number always gives one text.
using System.Globalization;

public static class StringResolver
{
    public static string DecodeString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
