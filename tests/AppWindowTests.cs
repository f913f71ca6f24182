using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Xunit;

public class AppWindowTests
{
    // The client runs in its own process: its exit ends the process, and its data folder is under
    // HOME, which points to an empty temp folder here.
    [Fact]
    public void StartsWithEmptyDataFolderAndTakesOpenMainFromThePipe()
    {
        string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(home);
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(AppWindow).Assembly.Location + "\"");
        psi.UseShellExecute = false;
        psi.EnvironmentVariables["HOME"] = home;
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
                    using (var pipe = new NamedPipeClientStream(StringTable.GetText18() + Environment.UserName))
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
            using (var pipe = new NamedPipeClientStream(StringTable.GetText18() + Environment.UserName))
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
