using System.ServiceProcess;

namespace CxMonSvc
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main(string[] args)
        {
            // With any argument the process only handles the switch and exits without running the
            // service. An unknown switch does nothing; a failed install or uninstall exits with 1.
            if (args.Length > 0)
            {
                switch (args[0])
                {
                    case "/install":
                        {
                            if (!Util.Installer.Install()) System.Environment.ExitCode = 1;
                            break;
                        }
                    case "/uninstall":
                        {
                            if (!Util.Installer.Uninstall()) System.Environment.ExitCode = 1;
                            break;
                        }
                }
                return;
            }
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new CxService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
