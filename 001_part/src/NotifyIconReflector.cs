/*
 * Uses reflection to look up a non-public instance method of NotifyIcon by a resolved name and
 * returns its MethodInfo.
 */
using System.Reflection;
using System.Windows.Forms;

public sealed class NotifyIconReflector
{
    public static MethodInfo GetNotifyIconMethod()
    {
        var method = typeof (NotifyIcon).GetMethod(StringResolver.DecodeString(-814981941),
                                                BindingFlags.Instance | BindingFlags.NonPublic);
        return method;
    }
}
