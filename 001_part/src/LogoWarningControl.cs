/// <summary>
/// Turns a logo warning off or on by forwarding to two entry points of a native library; each
/// public method makes exactly one call.
/// </summary>
public sealed class LogoWarningControl
{
    [System.Runtime.InteropServices.DllImport("ViscosityServiceXP.dll", EntryPoint="LogoWarningOff")]
    private static extern void LogoWarningOff();

    [System.Runtime.InteropServices.DllImport("ViscosityServiceXP.dll", EntryPoint="LogoWarningOn")]
    private static extern void LogoWarningOn();

    public static void DisableLogoWarning()
    {
        LogoWarningOff();
    }

    public static void EnableLogoWarning()
    {
        LogoWarningOn();
    }
}
