/*
 * Installs or removes the running executable as a Windows service by passing its own assembly path
 * to ManagedInstallerClass.InstallHelper, adding the /u switch for removal. Both methods report
 * only success or failure as a bool.
 */
using System.Reflection;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CxMonSvc.Util
{
    class Installer
    {
        /// <summary>
        /// get exe path
        /// </summary>
        private static readonly string _exePath = Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// 服务安装
        /// </summary>
        public static bool Install()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new string[] { _exePath });
            }
            catch
            {
                // Any exception is discarded, so the caller learns only that the step failed, not
                // why.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 服务卸载
        /// </summary>
        public static bool Uninstall()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new string[] { "/u", _exePath });
            }
            catch
            {
                return false;
            }
            return true;
        }
 
    }
}
