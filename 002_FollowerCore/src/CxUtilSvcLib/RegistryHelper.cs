namespace CxUtilSvcLib
{
	/// <summary>
	/// The registry helper that the utility service (CxUtilSvc) serves; RegistryUtils calls only
	/// these members.
	/// </summary>
	public interface RegistryHelper
	{
		bool GetVersion(out uint major, out uint minor, out uint build, out uint revision);
		bool ReadRegistryInt32(RegistryHiveType_tag hive, string key, string valueName, out uint value);
		bool ReadRegistryString(RegistryHiveType_tag hive, string key, string valueName, out string value);
		bool WriteRegistryInt32(RegistryHiveType_tag hive, string key, string valueName, uint value);
		bool WriteRegistryString(RegistryHiveType_tag hive, string key, string valueName, string value);
		bool KeyExists(RegistryHiveType_tag hive, string key);
		void SetLocalizedEP(string langId);
	}
}
