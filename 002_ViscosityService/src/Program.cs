/*
 * Entry point: hands a CommandService to the service control manager.
 */
using System.ServiceProcess;

namespace ViscosityService
{
    public static class Program
    {
        public static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new CommandService() });
        }
    }
}
