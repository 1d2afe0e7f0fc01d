/*
 * Gives installer tools two installers, one for the process account and one for the service
 * itself. Both take the name from CxService.CxServiceName, so the installed name always matches
 * the ServiceName that CxService sets.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace CxMonSvc
{
    /// <summary>
    /// Registers CxService (LocalSystem, automatic start); found by ManagedInstallerClass.InstallHelper.
    /// </summary>
    [RunInstaller(true)]
    public class CxServiceInstaller : System.Configuration.Install.Installer
    {
        public CxServiceInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = CxService.CxServiceName, StartType = ServiceStartMode.Automatic });
        }
    }
}
