/// <summary>
/// Builds fonts and font families by name, falling back to the Windows Forms default font whenever
/// construction throws, so callers always get something usable. GetFontFamily remembers in a static
/// list each name that once built a font. On a later call for that name it builds the family
/// directly and skips the trial font. The list is shared by all callers and is not locked.
/// </summary>
public static class FontHelper
{
    /// <summary>
    /// Gains one entry each time an unseen name succeeds; failing names are never added, so they
    /// are tried again on every call.
    /// </summary>
    private static System.Collections.Generic.List<string> verifiedFonts = new System.Collections.Generic.List<string>();

    public static System.Drawing.Font CreateFont(string fontName, float emSize, System.Drawing.FontStyle fontStyle, System.Drawing.GraphicsUnit graphicsUnit, byte gdiCharSet)
    {
        System.Drawing.Font result;
        try
        {
            result = new System.Drawing.Font(fontName, emSize, fontStyle, graphicsUnit, gdiCharSet);
        }
        catch (System.Exception)
        {
            // A copy of the default font, so the caller owns and may dispose what it gets.
            result = (System.Drawing.Font)System.Windows.Forms.Control.DefaultFont.Clone();
        }
        return result;
    }

    public static System.Drawing.Font CreateFontWithSize(string fontName, float emSize)
    {
        System.Drawing.Font result;
        try
        {
            result = new System.Drawing.Font(fontName, emSize);
        }
        catch (System.Exception)
        {
            // A copy of the default font, so the caller owns and may dispose what it gets.
            result = (System.Drawing.Font)System.Windows.Forms.Control.DefaultFont.Clone();
        }
        return result;
    }

    public static System.Drawing.FontFamily GetFontFamily(string name)
    {
        bool flag = FontHelper.verifiedFonts.Contains(name);
        System.Drawing.FontFamily result;
        if (flag)
        {
            result = new System.Drawing.FontFamily(name);
        }
        else
        {
            try
            {
                // A throwaway 8.25-point regular font tests whether the name can be built; it is
                // disposed at once, and only whether it succeeded matters.
                System.Drawing.Font font = new System.Drawing.Font(name, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
                FontHelper.verifiedFonts.Add(name);
                font.Dispose();
                result = new System.Drawing.FontFamily(name);
            }
            catch (System.Exception)
            {
                // Unlike the two create methods, this returns the default font's own family object
                // rather than a copy.
                result = System.Windows.Forms.Control.DefaultFont.FontFamily;
            }
        }
        return result;
    }
}
