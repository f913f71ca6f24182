/*
 * Looks up a non-public instance method of the WinForms NotifyIcon by a resolved name using
 * reflection. It returns null if no such method exists.
 */
using System.Reflection;
using System.Windows.Forms;

public static class NotifyIconHelper
{
	public static MethodInfo GetNotifyIconInternalMethod()
	{
		MethodInfo show_balloon_tip;
		show_balloon_tip = typeof(NotifyIcon).GetMethod(StringResolver.DecodeString(-814981941), BindingFlags.NonPublic | BindingFlags.Instance);
		return show_balloon_tip;
	}
}
