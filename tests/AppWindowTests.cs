using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class AppWindowTests
{
    // The client runs in its own process: its exit ends the process, and its data folder is under
    // HOME, which points to an empty temp folder here. Its pipe is named after USER (Mono reads the
    // user name from it), so it does not meet the pipe of the window that runs in this process.
    [Fact]
    public void StartsWithEmptyDataFolderAndTakesOpenMainFromThePipe()
    {
        string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(home);
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(AppWindow).Assembly.Location + "\"");
        psi.UseShellExecute = false;
        psi.EnvironmentVariables["HOME"] = home;
        string user = "u" + Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
        psi.EnvironmentVariables["USER"] = user;
        psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
        psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
        Process client = Process.Start(psi);
        try
        {
            bool sent = false;
            DateTime until = DateTime.Now.AddSeconds(60);
            while (!sent && !client.HasExited && DateTime.Now < until)
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(StringTable.GetText18() + user))
                    {
                        pipe.Connect(500);
                        using (var writer = new StreamWriter(pipe))
                        {
                            writer.WriteLine(StringTable.GetText01());
                            writer.WriteLine("OpenMain");
                            sent = true;
                        }
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (IOException)
                {
                }
            }
            Assert.True(sent);
            // The first copy keeps listening: a second command reaches it too, and it is still up.
            using (var pipe = new NamedPipeClientStream(StringTable.GetText18() + user))
            {
                pipe.Connect(5000);
            }
            Assert.False(client.HasExited);
        }
        finally
        {
            if (!client.HasExited)
            {
                client.Kill();
            }
            Directory.Delete(home, true);
        }
    }
}

// The catalog's actions in the running main window: the catalog, the tray menu and the saved tree
// follow them, and the tree is read back by a new load of the options.
[Collection("client window")]
public class CatalogTests
{
    public CatalogTests()
    {
        ClientStart.Once();
    }

    static ToolStripItem Action(string text)
    {
        return AppWindow.Instance.Controls.OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().First(item => item.Text == text);
    }

    static DataGridViewRow Row(string name)
    {
        return AppWindow.Instance.CatalogGrid.Rows.Cast<DataGridViewRow>().LastOrDefault(row => ((string)row.Cells[0].Value).Trim() == name);
    }

    static bool Saved(string name)
    {
        SettingsStore.Load();
        return SettingsStore.GetEntries().Any(entry => entry.profileName == name);
    }

    static bool InTray(string name)
    {
        return AppWindow.Instance.trayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Any(item => item.Text == name);
    }

    [Fact]
    public void OpenMainShowsTheCatalogWhereAGroupIsAddedRenamedAndRemoved()
    {
        using (var pipe = new NamedPipeClientStream(StringTable.GetText18() + Environment.UserName))
        {
            pipe.Connect(5000);
            using (var writer = new StreamWriter(pipe))
            {
                writer.WriteLine(StringTable.GetText01());
                writer.WriteLine("OpenMain");
            }
        }
        DateTime until = DateTime.Now.AddSeconds(10);
        while (!(bool)AppWindow.Instance.Invoke(new Func<bool>(() => AppWindow.Instance.Visible)) && DateTime.Now < until)
        {
            Thread.Sleep(100);
        }
        Assert.True((bool)AppWindow.Instance.Invoke(new Func<bool>(() => AppWindow.Instance.Visible)));

        string name = Path.GetRandomFileName();
        AppWindow.Instance.Invoke(new Action(() =>
        {
            Action("Add group").PerformClick();
            Row(StringResolver.DecodeString(-814969371)).Selected = true;
            Action("Rename").PerformClick();
            AppWindow.Instance.CatalogGrid.EditingControl.Text = name;
            AppWindow.Instance.CatalogGrid.EndEdit();
        }));
        Assert.True((bool)AppWindow.Instance.Invoke(new Func<bool>(() => Row(name) != null && InTray(name))));
        Assert.True(Saved(name));

        AppWindow.Instance.Invoke(new Action(() =>
        {
            Row(name).Selected = true;
            Action("Remove").PerformClick();
        }));
        Assert.False((bool)AppWindow.Instance.Invoke(new Func<bool>(() => Row(name) != null || InTray(name))));
        Assert.False(Saved(name));
    }
}
