// Stand-in for the missing text resources that name the service and its pipe (the same names the
// client's resources give): each member returns its own name as a placeholder.
public static class StringTable
{
    public static string GetText04() { return "GetText04"; }
    public static string GetText06() { return "GetText06"; }
}
