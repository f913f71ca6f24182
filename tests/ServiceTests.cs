/*
 * Drives the service assembly directly, under its extern alias. The tests cover the command pipe,
 * the order of ViscosityDaemon's OpenVPN start checks, DNS and MTU registry edits, the signature
 * check, killing processes and launching the configured commands. Tests that change
 * Settings.Default entries restore them in finally. Registry tests create throwaway keys under
 * HKLM and delete them afterwards. The shell recorder and chmod need a Unix-like host.
 */
extern alias ServiceAssembly;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Microsoft.Win32;
using ServiceAssembly::ViscosityService;
using ServiceAssembly::ViscosityService.Properties;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// Frames a request as the service pipe expects it: the words are BinaryFormatter-serialized
    /// and Base64-encoded. The text length is sent as one line, then the text with no line end. The
    /// single reply line is returned.
    /// </summary>
    static string Ask(string pipeName, params string[] words)
    {
        using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
        {
            // Throws a TimeoutException after 5000 ms if no server is listening on the name.
            pipe.Connect(5000);
            // AutoFlush makes each write reach the pipe; otherwise the request could stay buffered
            // while ReadLine waits.
            var writer = new StreamWriter(pipe) { AutoFlush = true };
            var reader = new StreamReader(pipe);
            var memory = new MemoryStream();
            new BinaryFormatter().Serialize(memory, words);
            string text = Convert.ToBase64String(memory.ToArray());
            writer.WriteLine(text.Length.ToString());
            writer.Write(text);
            return reader.ReadLine();
        }
    }

    static string TempDir()
    {
        // Each call makes a fresh random folder, so tests never share files.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    // A shell script that writes the arguments it gets to a file beside it.
    static string ArgumentRecorder(string dir)
    {
        string script = Path.Combine(dir, "record.sh");
        // The script appends all its arguments as one line to args.txt, so successive calls give
        // one line each, in call order.
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" >> \"" + Path.Combine(dir, "args.txt") + "\"\n");
        // Waits for chmod so the script is executable before any command runs it.
        Process.Start("chmod", "+x " + script).WaitForExit();
        return script;
    }

    [Fact]
    public void PipeAnswersServiceReadyWithVersion()
    {
        // A unique pipe name keeps this server apart from any other instance.
        string name = "tests-" + Guid.NewGuid().ToString("N");
        new ViscosityDaemon().startDaemon();
        var server = new CommandPipeServer(name);
        server.Start();
        try
        {
            Assert.Equal(Settings.Default.serviceVersion, Ask(name, "serviceReady"));
            // An unknown command is answered with an empty line rather than an error.
            Assert.Equal(string.Empty, Ask(name, "noSuchCommand"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void HelperStartEndsInTheDaemonsAnswers()
    {
        new ViscosityDaemon().startDaemon();
        string helperDir = TempDir();
        string configDir = TempDir();
        // With no helper file present, the start fails with NoOpenVPN before the empty config
        // folder is looked at.
        Assert.Equal(Settings.Default.kViscosityServiceErrorNoOpenVPN, ViscosityDaemon.startOpenVPN(configDir, helperDir, null, null));

        File.WriteAllText(Path.Combine(helperDir, Settings.Default.openVPNFileName), "not a signed program");
        // Any file with the helper's name passes the presence check; the empty config folder then
        // gives NoConfig.
        Assert.Equal(Settings.Default.kViscosityServiceErrorNoConfig, ViscosityDaemon.startOpenVPN(configDir, helperDir, null, null));

        File.WriteAllText(Path.Combine(configDir, "config.openvpn"), "# comment\nremote host.example 1194\n");
        // With a config present, the non-program helper file gives CannotStartInvalidOpenVPN.
        Assert.Equal(Settings.Default.kViscosityServiceErrorCannotStartInvalidOpenVPN, ViscosityDaemon.startOpenVPN(configDir, helperDir, null, null));

        // The blocked event words are hidden strings; the stand-in gives their placeholder.
        File.WriteAllText(Path.Combine(configDir, "config.openvpn"), "remote host.example 1194\n" + ServiceAssembly::StringDecoder.dm(358498680) + " script.bat\n");
        // The blocked word yields AlternativeHelperNameNeeded instead of the invalid-helper error,
        // so the config is scanned before the helper is validated.
        Assert.Equal(Settings.Default.kViscosityServiceErrorAlternativeHelperNameNeeded, ViscosityDaemon.startOpenVPN(configDir, helperDir, null, null));
        // A tab after the word is matched the same as a space.
        File.WriteAllText(Path.Combine(configDir, "config.openvpn"), "remote host.example 1194\n" + ServiceAssembly::StringDecoder.dm(358498680) + "\tscript.bat\n");
        Assert.Equal(Settings.Default.kViscosityServiceErrorAlternativeHelperNameNeeded, ViscosityDaemon.startOpenVPN(configDir, helperDir, null, null));

        // A config that another program holds fails the start, and the service is free again for the next one.
        using (new FileStream(Path.Combine(configDir, "config.openvpn"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            // FileShare.None locks the config, so the service's read of it throws an IOException
            // or a subtype.
            Assert.ThrowsAny<IOException>(() => ViscosityDaemon.startOpenVPN(configDir, helperDir, null, null));
        }
        // Run on a task with a 10 second limit, so a start still blocked after the failed one
        // fails the test instead of hanging it.
        Task<string> next = Task.Run(() => ViscosityDaemon.startOpenVPN(configDir, helperDir, null, null));
        Assert.True(next.Wait(10000));
        Assert.Equal(Settings.Default.kViscosityServiceErrorAlternativeHelperNameNeeded, next.Result);
    }

    [Fact]
    public void DnsSetupReadsOtherAdaptersWithoutTheirRegistryKey()
    {
        // Every active adapter but the connection's own is looked up under the interface key; here none has one.
        // Mono has no management classes, so the run ends where the adapters' settings are written.
        Exception error = Record.Exception(() => ViscosityDaemon.setupDNS("{" + Guid.NewGuid().ToString().ToUpper() + "}"));
        // Only a NullReferenceException fails this test; other exceptions, or none at all, are
        // accepted.
        Assert.IsNotType<NullReferenceException>(error);
    }

    [Fact]
    public void UnsignedFileFailsSignatureCheck()
    {
        string file = Path.Combine(TempDir(), "unsigned.exe");
        // A copy of the test assembly is an unsigned file; a missing path must also give false
        // rather than throw.
        File.Copy(typeof(ServiceTests).Assembly.Location, file);
        Assert.False(EnvironmentHelper.VerifyFileSignature(file));
        Assert.False(EnvironmentHelper.VerifyFileSignature(file + ".missing"));
    }

    [Fact]
    public void KillsOnlyAProcessWithTheHelpersName()
    {
        Process sleeper = Process.Start("sleep", "30");
        string saved = Settings.Default.openVPNJustName;
        try
        {
            // The process's name differs from openVPNJustName, so it must still be running after
            // 500 ms.
            ViscosityDaemon.killOpenVPNProcess(sleeper.Id.ToString());
            Assert.False(sleeper.WaitForExit(500));

            // Naming the helper "sleep" makes the same process id match, and the kill then goes
            // through.
            Settings.Default["openVPNJustName"] = "sleep";
            ViscosityDaemon.killOpenVPNProcess(sleeper.Id.ToString());
            Assert.True(sleeper.WaitForExit(5000));
        }
        finally
        {
            Settings.Default["openVPNJustName"] = saved;
            if (!sleeper.HasExited)
            {
                sleeper.Kill();
            }
        }
    }

    [Fact]
    public void DnsSuffixListAddAndRemoveInRegistry()
    {
        string saved = Settings.Default.dnsSearchKey;
        string key = @"SOFTWARE\ServiceTests\" + Guid.NewGuid().ToString("N");
        Registry.LocalMachine.CreateSubKey(key).Close();
        Settings.Default["dnsSearchKey"] = key;
        try
        {
            // Add merges without duplicates and keeps order: "a,b" then "b,c" gives "a,b,c";
            // removing "b" leaves "a,c".
            ViscosityDaemon.addDNSSuffixSearchList("a.example,b.example");
            ViscosityDaemon.addDNSSuffixSearchList("b.example,c.example");
            Assert.Equal("a.example,b.example,c.example", Registry.LocalMachine.OpenSubKey(key).GetValue(Settings.Default.dnsSearchValueName));
            ViscosityDaemon.removeDNSSuffixSearchList("b.example");
            Assert.Equal("a.example,c.example", Registry.LocalMachine.OpenSubKey(key).GetValue(Settings.Default.dnsSearchValueName));
        }
        finally
        {
            Settings.Default["dnsSearchKey"] = saved;
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }
    }

    [Fact]
    public void MtuValueIsSetAndRemovedInRegistry()
    {
        string guid = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
        // setMTUValue writes under the interface key for the given GUID, so the test creates that
        // key first.
        string key = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + guid;
        Registry.LocalMachine.CreateSubKey(key).Close();
        try
        {
            ViscosityDaemon.setMTUValue(guid, "1400");
            // The string "1400" is stored as the integer 1400, not as text.
            Assert.Equal(1400, Registry.LocalMachine.OpenSubKey(key).GetValue("MTU"));
            ViscosityDaemon.removeMTUValue(guid);
            Assert.Null(Registry.LocalMachine.OpenSubKey(key).GetValue("MTU"));
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }
    }

    [Fact]
    public void RouteAndAddressCommandsStartTheProgramsTheirSettingsName()
    {
        string dir = TempDir();
        string script = ArgumentRecorder(dir);
        string savedRoute = Settings.Default.commandRoute;
        string savedNetwork = Settings.Default.commandNetworkConfiguration;
        // Both settings point at the recorder, so each call leaves its arguments as one line in
        // args.txt.
        Settings.Default["commandRoute"] = script;
        Settings.Default["commandNetworkConfiguration"] = script;
        try
        {
            // The route text is expected back unchanged as the recorded arguments.
            ViscosityDaemon.routeCommand("add 10.8.0.0 mask 255.255.255.0 10.8.0.1");
            ViscosityDaemon.setIPv6Gateway("tun0", "fd00::1");
            ViscosityDaemon.setMTUOnLiveDevice("tun0", "1400");
            string[] lines = File.ReadAllLines(Path.Combine(dir, "args.txt"));
            Assert.Equal("add 10.8.0.0 mask 255.255.255.0 10.8.0.1", lines[0]);
            // The expected line is the formatted setting with quotes removed, since the shell
            // strips them before echo joins the arguments.
            Assert.Equal(string.Format(Settings.Default.kViscosityArgumentIPv6Gateway, "tun0", "fd00::1").Replace("\"", ""), lines[1]);
            Assert.Equal(string.Format(Settings.Default.kViscosityArgumentIPv4MTU, "tun0", "1400").Replace("\"", ""), lines[2]);
        }
        finally
        {
            Settings.Default["commandRoute"] = savedRoute;
            Settings.Default["commandNetworkConfiguration"] = savedNetwork;
        }
    }
}
