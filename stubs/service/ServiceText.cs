// Stand-in for a hidden string of the service: returns its own member name as a placeholder.
public static class ServiceText
{
    public static string al()
    {
        return "al";
    }
}
