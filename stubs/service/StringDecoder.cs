// Stand-in for the obfuscator's hidden strings of the service: decodes nothing, holds no table of
// texts; each call returns the number's own decimal text, so one number always gives one text.
using System.Globalization;

public static class StringDecoder
{
    public static string dm(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
