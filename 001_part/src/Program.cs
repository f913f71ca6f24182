using System;
using System.IO;
using System.IO.Pipes;
using System.Windows.Forms;
using System.Threading;
using System.ServiceProcess;

/// <summary>
/// Single-instance launcher. The first copy owns the mutex and runs the UI. A later copy handles a
/// few commands locally, then forwards its arguments over a per-user named pipe and exits.
/// </summary>
static class Launcher
{
    /// <summary>
    /// The mutex name is built from the application title with spaces removed, so every copy
    /// running under that title competes for the same mutex.
    /// </summary>
    static Mutex _Mutex = new Mutex(initiallyOwned: true, name: StringTable.GetText01().Replace(@" ", string.Empty) + @"_MainMutex");

    /// <summary>
    /// Der Haupteinstiegspunkt für die Anwendung.
    /// </summary>
    [STAThread]
    static void Main()
    {
        //If another instance is already running compaired from Applicatin Name
        if (!_Mutex.WaitOne(TimeSpan.Zero, true))
        {
            //if reached here, another instance of this application was already running, so pass an argument to and close.
            string[] cmd_Arguments = Environment.GetCommandLineArgs();

            //Check there is any command line arguments or not.
            if (cmd_Arguments.Length <= 1)
            {
                // With no arguments, the running copy is still told to show its main window.
                // Element 0 carries the title so the receiver always gets the same shape of
                // message.
                cmd_Arguments = new string[] { StringTable.GetText01(), @"OpenMain" };
            }
            else
            {
                //check the command line arguments and act accordingly
                switch (cmd_Arguments[1])
                {
                    case @"ReStart":
                        // Stop errors are swallowed on purpose, for example when the service is
                        // already stopped, so that the start below is still attempted.
                        try
                        {
                            ServiceController _Service = new ServiceController();
                            _Service.ServiceName = StringTable.GetText04();
                            _Service.Stop();
                            // Without a timeout this wait blocks until the service reports
                            // Stopped, however long that takes.
                            _Service.WaitForStatus(ServiceControllerStatus.Stopped);
                        }
                        catch (Exception)
                        {
                        }

                        // The start uses a fresh controller rather than reusing the one from the
                        // stop block. Any failure here, including the 10-second timeout, is
                        // ignored, and the command is still forwarded afterwards.
                        try
                        {
                            ServiceController _Service = new ServiceController();
                            _Service.ServiceName = StringTable.GetText04();
                            _Service.Start();
                            _Service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    case @"Exit":
                        //if IPC recieves the Exit command, the stop file is created or removed before exiting.
                        string _IPC_StopFile = AppEnvironment.GetResourcePath();

                        // "Exit START" creates the stop file. Any other Exit form removes it.
                        // Either way this copy ends without forwarding anything.
                        if (cmd_Arguments.Length > 2 && cmd_Arguments[2] == @"START")
                        {
                            if (!File.Exists(_IPC_StopFile))
                            {
                                try
                                {
                                    // The FileStream returned here is never disposed, so the
                                    // handle stays open until the process exits just below.
                                    File.Create(_IPC_StopFile);
                                }
                                catch (Exception)
                                {
                                    //if can't create stop file, just exit
                                    Environment.Exit(0);
                                }
                            }
                        }
                        else
                        {
                            if (File.Exists(_IPC_StopFile))
                            {
                                try
                                {
                                    File.Delete(_IPC_StopFile);
                                }
                                catch
                                {
                                    //if can't delete the stop file, just exit
                                    Environment.Exit(0);
                                }
                            }
                        }
                        Environment.Exit(0);
                        break;

                    // Kill only ends this second copy. Nothing is sent over the pipe.
                    case @"Kill":
                        //if IPC recieves the Kill command, just kill the application.
                        Environment.Exit(0);
                        break;

                    default:
                        break;
                }
            }

            //Send the commands to the first instance of the program
            using (var npipeClient = new NamedPipeClientStream(StringTable.GetText18() + Environment.UserName))
            using (var writer = new StreamWriter(npipeClient))
            {
                //Connect to server
                npipeClient.Connect(timeout: 2000);

                //Send the commands
                foreach (string _Info in cmd_Arguments)
                {
                    // The pipe carries one argument per line, with the program path or title
                    // first. The receiver has to read it using the same layout.
                    writer.WriteLine(_Info);
                }
            }

            //Close this session
            Environment.Exit(0);
        }

        // Only the first instance gets this far. The window is created before the message loop
        // starts, and Application.Run without a form keeps running until ExitThread is called.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
        new AppWindow();
        Application.Run();
    }

    static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
        MessageBox.Show(string.Format(@"{0}" + Environment.NewLine + Environment.NewLine + "{1}", e.Exception.InnerException, e.Exception.StackTrace));
    }
}
