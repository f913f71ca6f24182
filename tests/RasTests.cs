using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

// The RAS kinds dial through the rasapi32 stand-in (stubs/native/rasapi32.c), which reads the
// phonebook file the client writes at AppEnvironment.GetUserDataFilePath(). They run beside the
// started main window, whose start takes the network snapshot the connect log reads.
[Collection("client window")]
public class RasTests
{
    public RasTests()
    {
        ClientStart.Once();
    }

    // A profile of the given kind in a new folder of its store; the server is this host.
    static RasConnectionConfig NewProfile(string store, string folder, bool otherKind)
    {
        string dir = Path.Combine(store, folder);
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, StringResolver.DecodeString(-815004364));
        RasConnectionConfig config = otherKind ? (RasConnectionConfig)new ConnectionAuthenticator(file, false) : new UserProfileStore(file, false);
        config.ApplyDefaults();
        config.SetHeaders(new List<string> { "127.0.0.1" });
        config.Save();
        return config;
    }

    static bool WaitFor(RasConnectionManager monitor, int state)
    {
        DateTime until = DateTime.Now.AddSeconds(20);
        while (monitor.GetState() != state && DateTime.Now < until)
        {
            Thread.Sleep(100);
        }
        return monitor.GetState() == state;
    }

    static bool PhonebookHas(string entry)
    {
        string path = AppEnvironment.GetUserDataFilePath();
        return File.Exists(path) && File.ReadAllText(path).Contains("[" + entry + "]");
    }

    static RasConnectionManager Connected(string folder, Action<RasConnectionConfig> setup = null)
    {
        RasConnectionConfig config = NewProfile(AppEnvironment.GetSecondaryStorePath(), folder, false);
        setup?.Invoke(config);
        RasConnectionManager monitor = new RasConnectionManager(config);
        CredentialVault.AddEntry(monitor.GetMessageName(), config.GetFirstLineParts()[0], config.GetDeviceName(), "user", "secret");
        monitor.ConnectWorker();
        return monitor;
    }

    [Fact]
    public void ProfilesOfBothKindsLoadFromTheirStores()
    {
        string folder = Path.GetRandomFileName();
        NewProfile(AppEnvironment.GetSecondaryStorePath(), folder, false);
        NewProfile(AppEnvironment.GetTertiaryStorePath(), folder, true);
        Assert.IsType<UserProfileStore>(new RasConnectionManager(folder, NetworkMonitor.Tertiary).GetSettings());
        Assert.IsType<ConnectionAuthenticator>(new RasConnectionManager(folder, NetworkMonitor.Secondary).GetSettings());
    }

    [Fact]
    public void ConnectWritesTheEntryAndDialsToConnected()
    {
        string folder = Path.GetRandomFileName();
        RasConnectionManager monitor = Connected(folder);
        Assert.True(PhonebookHas(folder));
        Assert.True(WaitFor(monitor, NetworkMonitor.StateConnected));

        // Routes and the address setting on, while no adapter here bears the entry's name.
        RasConnectionManager routed = Connected(Path.GetRandomFileName(), config =>
        {
            config.SetNestedLists(new List<List<string>> { new List<string> { "10.1.0.0" }, new List<string> { "10.2.0.0" }, new List<string> { "10.3.0.0" } });
            config.SetSetting(StringResolver.DecodeString(-815003110), StringResolver.DecodeString(-815003657));
        });
        Assert.True(WaitFor(routed, NetworkMonitor.StateConnected));
    }

    [Fact]
    public void DisconnectHangsUpAndDeletesTheEntry()
    {
        string folder = Path.GetRandomFileName();
        RasConnectionManager monitor = Connected(folder);
        Assert.True(WaitFor(monitor, NetworkMonitor.StateConnected));
        monitor.Disconnect();
        Assert.True(WaitFor(monitor, NetworkMonitor.StateDisconnected));
        Assert.False(PhonebookHas(folder));
    }

    // An entry name split over two lines cannot be found in the phonebook: the dial fails and
    // the code's error path disconnects.
    [Fact]
    public void EntryMissingFromThePhonebookEndsDisconnected()
    {
        string folder = Path.GetRandomFileName() + "\nx";
        RasConnectionManager monitor = Connected(folder);
        Assert.True(WaitFor(monitor, NetworkMonitor.StateDisconnected));
    }
}
