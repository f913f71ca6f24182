using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace ViscosityService
{
    public static class EnvironmentHelper
    {
        // Asks the system for an unused port on the loopback address, for the helper's management link.
        public static int GetFreeTcpPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The folder the service's program file lies in; the helper and its versions live below it.
        public static string GetInstallRoot()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        // The folder of the adapter driver and its device tool.
        public static string GetDriverStoreDirectory()
        {
            return Path.Combine(GetInstallRoot(), "drivers");
        }

        // The shared program-data folder of the service.
        public static string GetAppDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VpnService");
        }

        // The data file beside the program; when present the helper runs without the plugin.
        public static string GetDataDirectory()
        {
            return Path.Combine(GetInstallRoot(), "data");
        }

        public static bool IsWindowsVistaOrLater()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        public static bool IsWindows7OrLater()
        {
            Version version = Environment.OSVersion.Version;
            return Environment.OSVersion.Platform == PlatformID.Win32NT && (version.Major > 6 || (version.Major == 6 && version.Minor >= 1));
        }

        // True only when the file carries an Authenticode signature whose certificate chain verifies.
        public static bool VerifyFileSignature(string path)
        {
            try
            {
                X509Certificate2 certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                X509Chain chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                return chain.Build(certificate);
            }
            catch
            {
                return false;
            }
        }
    }
}
