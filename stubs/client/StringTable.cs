// Stand-in for the client's missing text resources: each member returns its own name as a placeholder.
public static class StringTable
{
    public static string GetText01() { return "GetText01"; }
    public static string GetText04() { return "GetText04"; }
    public static string GetText05() { return "GetText05"; }
    public static string GetText06() { return "GetText06"; }
    public static string GetText07() { return "GetText07"; }
    public static string GetText08() { return "GetText08"; }
    public static string GetText09() { return "GetText09"; }
    public static string GetText10() { return "GetText10"; }
    public static string GetText11() { return "GetText11"; }
    public static string GetText12() { return "GetText12"; }
    public static string GetText18() { return "GetText18"; }
    public static string GetFormattedText() { return "GetFormattedText"; }
}
