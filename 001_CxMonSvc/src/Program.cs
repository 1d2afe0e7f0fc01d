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
            // service. An unknown switch does nothing.
            if (args.Length > 0)
            {
                switch (args[0])
                {
                    case "/install":
                        {
                            Util.Installer.Install();
                            break;
                        }
                    case "/uninstall":
                        {
                            Util.Installer.Uninstall();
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
