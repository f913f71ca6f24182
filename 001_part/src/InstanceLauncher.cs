using System.Diagnostics;
using System.Windows.Forms;

/// <summary>
/// Starts a separate instance of the client for the given name (a profile's folder), as the
/// reconnect step does before a new session.
/// </summary>
public sealed class InstanceLauncher
{
    private string name;
    private int timeout;
    private bool hidden;

    /// <param name="timeout">milliseconds to wait for the instance; -1 waits without limit</param>
    /// <param name="hidden">start the instance without a window</param>
    public InstanceLauncher(string name, int timeout, bool hidden)
    {
        this.name = name;
        this.timeout = timeout;
        this.hidden = hidden;
    }

    /// <summary>
    /// Starts the instance and, when wait is set, waits until it ends or the timeout passes.
    /// Returns false when the instance could not be started or did not end in time.
    /// </summary>
    public bool Run(bool wait)
    {
        ProcessStartInfo info = new ProcessStartInfo(Application.ExecutablePath, "\"" + name + "\"");
        info.UseShellExecute = false;
        info.CreateNoWindow = hidden;
        if (hidden)
        {
            info.WindowStyle = ProcessWindowStyle.Hidden;
        }
        Process process;
        try
        {
            process = Process.Start(info);
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
        if (!wait)
        {
            return true;
        }
        bool ended = process.WaitForExit(timeout);
        process.Dispose();
        return ended;
    }
}
