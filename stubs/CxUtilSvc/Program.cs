// Stand-in for what Windows does before CxMonSvc runs: COM activation hands RegistryUtils the
// utility service's RegistryHelper. This entry point sets it, then runs CxMonSvc.exe's own
// entry point with the same arguments.
using System.Reflection;

namespace CxUtilSvc
{
	static class Program
	{
		static void Main(string[] args)
		{
			RegistryHelperStandIn.HandToRegistryUtils();
			Assembly.Load("CxMonSvc").EntryPoint.Invoke(null, new object[] { args });
		}
	}
}
