using System;
using System.IO;

// The client's start as AppWindow runs it (translations, options, remembered credentials), once per
// test run, in an application-data folder of its own.
static class ClientStart
{
    static bool started;

    public static void Once()
    {
        lock (typeof(ClientStart))
        {
            if (started)
            {
                return;
            }
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Localizer.Initialize();
            SettingsStore.Load();
            CredentialVault.Load();
            started = true;
        }
    }
}
