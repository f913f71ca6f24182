using System;
using System.Threading;

/// <summary>
/// The session helpers of the RAS connection: names, scripts, firewall rules and the notification state.
/// </summary>
public sealed partial class RasConnectionManager
{
    /// <summary>
    /// Gets the name of the connection shown to the user.
    /// </summary>
    /// <returns>The profile's name.</returns>
    private string GetCurrentConnectionName()
    {
        return GetDisplayName();
    }

    /// <summary>
    /// Runs the profile's script for the current step of the connection.
    /// </summary>
    /// <returns>"true" if the script ran successfully.</returns>
    private bool RunConnectScript()
    {
        return RunProfileScript();
    }

    /// <summary>
    /// Blocks inbound traffic on the RAS connection's interfaces with a firewall rule named after the entry.
    /// </summary>
    private void ApplyFirewallRules()
    {
        int exitCode;
        AppEnvironment.RunProcess("netsh", "advfirewall firewall add rule name=\"" + ConnectionPath.EntryName + "\" dir=in action=block interfacetype=ras", 10000, out exitCode);
    }

    /// <summary>
    /// Removes the firewall rule added by "ApplyFirewallRules()".
    /// </summary>
    private void RemoveFirewallRules()
    {
        int exitCode;
        AppEnvironment.RunProcess("netsh", "advfirewall firewall delete rule name=\"" + ConnectionPath.EntryName + "\"", 10000, out exitCode);
    }

    private sealed partial class WaitState
    {
        /// <summary>
        /// Gets the kind of notification this state waits for.
        /// </summary>
        public RasInterop.NotificationKind GetKind()
        {
            return kind;
        }

        /// <summary>
        /// Sets the event that RAS signals.
        /// </summary>
        public void SetWaitEvent(AutoResetEvent paramEvent)
        {
            waitEvent = paramEvent;
        }

        /// <summary>
        /// Sets the registration of the wait on the thread pool.
        /// </summary>
        public void SetRegistration(RegisteredWaitHandle paramRegistration)
        {
            registration = paramRegistration;
        }

        /// <summary>
        /// Ends the wait and releases the event.
        /// </summary>
        public void Unregister()
        {
            if (registration != null)
            {
                registration.Unregister(null);
                registration = null;
            }
            if (waitEvent != null)
            {
                waitEvent.Close();
                waitEvent = null;
            }
        }
    }
}
