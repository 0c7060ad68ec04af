/*
 * Entry point that gives one Service1 to the service control manager and blocks while it runs.
 */
using System.ServiceProcess;

namespace EVMENO
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{
				new Service1()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
