using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The client's main window runs in this process on a thread of its own with its message loop, as
// Launcher.Main runs it; before it starts, a profile of the first kind waits in the primary store.
public class ClientWindowFixture
{
    public const string Key = "40";

    public ClientWindowFixture()
    {
        ClientStart.Once();
        string folder = Path.Combine(AppEnvironment.GetPrimaryStorePath(), Key);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, StringResolver.DecodeString(-815004364)), "# a profile" + Environment.NewLine);
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread ui = new Thread(() =>
        {
            new AppWindow();
            ready.Set();
            Application.Run();
        });
        ui.IsBackground = true;
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        ready.WaitOne();
    }
}

[CollectionDefinition("client window")]
public class ClientWindowCollection : ICollectionFixture<ClientWindowFixture>
{
}

[Collection("client window")]
public class ConnectionTests
{
    static ConnectionClient Client()
    {
        return (ConnectionClient)ProfileManager.Items[ClientWindowFixture.Key];
    }

    static bool WaitFor(Func<bool> condition)
    {
        DateTime until = DateTime.Now.AddSeconds(30);
        while (!condition() && DateTime.Now < until)
        {
            Thread.Sleep(100);
        }
        return condition();
    }

    static object OnWindow(Func<object> action)
    {
        return AppWindow.Instance.Invoke(action);
    }

    [Fact]
    public void ProfilesOfTheFirstKindLoadIntoItemsTheTreeAndTheCatalog()
    {
        Assert.IsType<ConnectionClient>(ProfileManager.Items[ClientWindowFixture.Key]);
        Assert.Contains(SettingsStore.GetEntries(), entry => entry.profileName == ClientWindowFixture.Key);
        Assert.True((int)OnWindow(() => AppWindow.Instance.CatalogGrid.Rows.Count) > 0);
    }

    // The helper request cannot reach the service here (its pipe's server is a hidden name), and
    // no elevation can help, so the code stops the session: the management link is still tried
    // on 127.0.0.1 at the profile's port (6060 + its number) and the profile ends disconnected.
    [Fact]
    public void ConnectFromTheTrayProbesTheAddressAsksTheHelperAndTriesTheManagementLink()
    {
        ConnectionClient client = Client();
        client.GetProfile().Headers.Add("127.0.0.1 1194 udp");
        TcpListener management = new TcpListener(IPAddress.Loopback, 6060 + Convert.ToInt32(ClientWindowFixture.Key));
        management.Start();
        try
        {
            IAsyncResult accepted = management.BeginAcceptTcpClient(null, null);
            // The profile's connect item in the tray menu (its Tag is the profile key).
            OnWindow(() =>
            {
                AppWindow.Instance.trayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().First(item => (string)item.Tag == ClientWindowFixture.Key).PerformClick();
                return null;
            });
            Assert.True(accepted.AsyncWaitHandle.WaitOne(30000));
            Assert.True(WaitFor(() => client.GetState() == NetworkMonitor.StateDisconnected));
            Assert.Equal("127.0.0.1", client.GetPingAddress());
            Assert.Contains(StringResolver.DecodeString(-814981399), client.JoinMessageLog());
        }
        finally
        {
            management.Stop();
            client.GetProfile().Headers.Clear();
        }
    }

    // A disconnect that comes while the management link is being set up (the helper's port
    // answers late: its queue is full) ends the session: the stop goes out, the link is closed.
    [Fact]
    public void DisconnectWhileTheManagementLinkOpensClosesIt()
    {
        ConnectionClient client = Client();
        client.GetProfile().Headers.Add("127.0.0.1 1194 udp");
        TcpListener management = new TcpListener(IPAddress.Loopback, 6060 + Convert.ToInt32(ClientWindowFixture.Key));
        management.Start(0);
        TcpClient filler = new TcpClient();
        filler.Connect(IPAddress.Loopback, 6060 + Convert.ToInt32(ClientWindowFixture.Key));
        try
        {
            client.ClearMessageLog();
            OnWindow(() =>
            {
                AppWindow.Instance.trayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().First(item => (string)item.Tag == ClientWindowFixture.Key).PerformClick();
                return null;
            });
            Assert.True(WaitFor(() => client.JoinMessageLog().Contains(StringResolver.DecodeString(-814981399))));
            OnWindow(() => { client.Disconnect(); return null; });
            management.AcceptTcpClient().Close();
            IAsyncResult accepted = management.BeginAcceptTcpClient(null, null);
            Assert.True(accepted.AsyncWaitHandle.WaitOne(10000));
            NetworkStream link = management.EndAcceptTcpClient(accepted).GetStream();
            link.ReadTimeout = 10000;
            StreamReader helper = new StreamReader(link);
            Assert.Equal(StringResolver.DecodeString(-814978137), helper.ReadLine());
            Assert.Null(helper.ReadLine());
            Assert.True(WaitFor(() => client.GetState() == NetworkMonitor.StateDisconnected));
        }
        finally
        {
            filler.Close();
            management.Stop();
            client.GetProfile().Headers.Clear();
        }
    }

    // The stats timer of a session that ends without a stop (the helper gone) stops with it.
    [Fact]
    public void ASessionsStatsTimerEndsWithTheSession()
    {
        ConnectionClient client = Client();
        int ticks = 0;
        client.AddMessageListener((item, text) => Interlocked.Increment(ref ticks));
        client.DispatchMessage(">" + StringResolver.DecodeString(-814977375) + ":1," + StringResolver.DecodeString(-814978059) + ",SUCCESS,10.8.0.6");
        Assert.True(WaitFor(() => ticks > 0));
        // What the end of the session's read loop does.
        client.Restart();
        client.SetState(NetworkMonitor.StateDisconnected);
        Thread.Sleep(1500);
        int after = ticks;
        Thread.Sleep(2500);
        Assert.Equal(after, ticks);
    }

    // A state message of the management link takes the profile to connected with its address and
    // the tray's text follows; the details window follows the chosen profile and clears its log;
    // a disconnect from the catalog then stops it.
    [Fact]
    public void StateMessageConnectsTheDetailsWindowFollowsAndTheCatalogDisconnects()
    {
        ConnectionClient client = Client();
        string message = ">" + StringResolver.DecodeString(-814977375) + ":1," + StringResolver.DecodeString(-814978059) + ",SUCCESS,10.8.0.6";
        client.DispatchMessage(message);
        Assert.Equal(NetworkMonitor.StateConnected, client.GetState());
        Assert.Equal("10.8.0.6", client.GetNameLabel());
        Assert.StartsWith("1 connected", (string)OnWindow(() => AppWindow.Instance.trayIcon.Text));

        // Opened from the tray menu, then pointed at this profile through its profile menu.
        MainForm details = (MainForm)OnWindow(() =>
        {
            AppWindow.Instance.trayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().First(item => item.Text == "Details").PerformClick();
            MainForm form = Application.OpenForms.OfType<MainForm>().First();
            ToolStripItem choice = form.comboContextMenu.Items.Cast<ToolStripItem>().First(item => (string)item.Tag == ClientWindowFixture.Key);
            if (form.itemSelector.SelectedItem != client)
            {
                choice.PerformClick();
            }
            return form;
        });
        Assert.Same(client, OnWindow(() => details.itemSelector.SelectedItem));
        client.LogMessage("a line");
        Assert.Equal(client.GetStateName(), (string)OnWindow(() => details.titleLabel.Text));
        Assert.Equal("10.8.0.6", (string)OnWindow(() => details.secondInfoLabel.Text));
        Assert.Contains("a line", (string)OnWindow(() => details.notesBox.Text));
        OnWindow(() =>
        {
            // The notes page is opened with its picture button, then cleared with its button.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(details.notesButton, new object[] { EventArgs.Empty });
            details.clearNotesButton.PerformClick();
            return null;
        });
        Assert.Equal(string.Empty, (string)OnWindow(() => details.notesBox.Text));
        Assert.Equal(string.Empty, client.JoinMessageLog());

        // Disconnect from the catalog: the profile's row, then the toolbar's first button.
        OnWindow(() =>
        {
            DataGridView grid = AppWindow.Instance.CatalogGrid;
            grid.Rows.Cast<DataGridViewRow>().First(row => ((string)row.Cells[0].Value).Trim() == client.GetDisplayName()).Selected = true;
            AppWindow.Instance.Controls.OfType<ToolStrip>().First().Items[0].PerformClick();
            return null;
        });
        Assert.False(client.IsOperational());
        Assert.Equal(NetworkMonitor.StateFailed, (int)OnWindow(() => client.GetState()));
        OnWindow(() => { details.Close(); return null; });
        client.Restart();
        client.SetState(NetworkMonitor.StateDisconnected);
    }
}
