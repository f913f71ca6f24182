/*
 * Hosts ViscosityDaemon as a Windows service. OnStart starts the daemon before opening the command
 * pipe, and OnStop tells the pipe listener to stop before stopping the daemon.
 */
using System.ServiceProcess;

namespace ViscosityService
{
    // The Windows service: starts the daemon and its command pipe, stops the daemon on stop.
    public class CommandService : ServiceBase
    {
        public static readonly string Name = StringTable.GetText04();
        public static readonly string PipeName = StringTable.GetText06();

        private readonly ViscosityDaemon daemon = new ViscosityDaemon();
        private CommandPipeServer pipeServer;

        public CommandService()
        {
            ServiceName = Name;
        }

        protected override void OnStart(string[] args)
        {
            daemon.startDaemon();
            pipeServer = new CommandPipeServer(PipeName);
            pipeServer.Start();
        }

        protected override void OnStop()
        {
            // Null when OnStart threw before the pipe server was created.
            if (pipeServer != null)
            {
                pipeServer.Stop();
            }
            daemon.stopDaemon();
        }
    }
}
