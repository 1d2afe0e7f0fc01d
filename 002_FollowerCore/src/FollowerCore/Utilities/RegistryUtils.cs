/*
 * Reads and writes 32-bit integer and string registry values through a COM RegistryHelper, and
 * watches keys for changes through advapi32 directly. IsAvailable must run first: it waits for the
 * CxUtilSvc Windows service, creates the shared static helper and checks its version, and until
 * the helper exists every read, write and KeyExists call returns false. Public methods take
 * Microsoft.Win32.RegistryHive, map it to RegistryHiveType_tag, call a private overload that talks
 * to the helper, and log the outcome through FollowerLog. Notification callers open a key,
 * register an event on it and close the handle themselves.
 */
namespace FollowerCore.Utilities
{
    using CxUtilSvcLib;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Threading;

    public class RegistryUtils
    {
        /// <summary>
        /// IsAvailable copies GetVersion's answer here and, once it is true, returns it without
        /// checking the service again; a false value makes the next call repeat the whole check,
        /// including the service wait.
        /// </summary>
        public static bool _isAvailable = false;
        private const string _ServiceName = "CxUtilSvc";
        private const int KEY_WOW64_64KEY = 0x100;
        private const int KEY_NOTIFY = 0x10;
        private const int KEY_READ = 0x20019;
        private const int Int32ByteSize = 4;
        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Created from its CLSID by IsAvailable and shared by every read, write, KeyExists and
        /// SetLocalizedEP call; each of those treats null as failure rather than creating it. It
        /// stays set even when GetVersion reports false.
        /// </summary>
        private static CxUtilSvcLib.RegistryHelper _RegistryHelper;
        /// <summary>
        /// Predefined hive handles for the advapi32 calls. The numbers match both
        /// RegistryHiveType_tag and the .NET RegistryHive members, which is why the private
        /// overloads can cast RegistryHiveType_tag back to RegistryHive for their log text.
        /// </summary>
        private static readonly IntPtr HKEY_CLASSES_ROOT = (IntPtr)(-2147483648);
        private static readonly IntPtr HKEY_CURRENT_USER = (IntPtr)(-2147483647);
        private static readonly IntPtr HKEY_LOCAL_MACHINE = (IntPtr)(-2147483646);
        private static readonly IntPtr HKEY_USERS = (IntPtr)(-2147483645);
        private static readonly IntPtr HKEY_PERFORMANCE_DATA = (IntPtr)(-2147483644);
        private static readonly IntPtr HKEY_CURRENT_CONFIG = (IntPtr)(-2147483643);
        private static readonly IntPtr HKEY_DYN_DATA = (IntPtr)(-2147483642);
        [DllImport("advapi32.dll", EntryPoint="RegOpenKeyEx", SetLastError=true)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int samDesired, out IntPtr phkResult);
        [DllImport("advapi32.dll", EntryPoint="RegNotifyChangeKeyValue", SetLastError=true)]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, NotifcationFlags dwNotifyFilter, SafeHandle hEvent, bool fAsynchronous);
        [DllImport("advapi32.dll", EntryPoint="RegCloseKey", SetLastError=true)]
        private static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// On the first call this can block for about a minute while waiting for CxUtilSvc. It then
        /// creates the helper once and asks it for its version, and caches the result only when it
        /// is true. Any exception, such as a failed COM activation, is logged as FATALERROR and
        /// yields false.
        /// </summary>
        public static bool IsAvailable()
        {
            bool isAvailable;
            uint major;
            uint minor;
            uint build;
            uint revision;
            try
            {
                if (!_isAvailable)
                {
                    if (IsCxUtilityServiceRunning())
                    {
                        if (_RegistryHelper == null)
                        {
                            Type typeFromCLSID = Marshal.GetTypeFromCLSID(new Guid("A5F18A9D-A5A6-4E5B-A803-2425C10C0989"));
                            _RegistryHelper = (CxUtilSvcLib.RegistryHelper)Activator.CreateInstance(typeFromCLSID);
                        }
                        // Activation failures throw and land in the catch below; this guard only
                        // covers a null result.
                        if (_RegistryHelper == null)
                        {
                            return false;
                        }
                        major = 0;
                        minor = 0;
                        build = 0;
                        revision = 0;
                        // The version line below is logged whatever GetVersion returns.
                        isAvailable = _RegistryHelper.GetVersion(out major, out minor, out build, out revision);
                        FollowerLog.Log("RegistryUtils::GetVersion()", Severity.INFORMATION, "Utility service (CxUtilSvc) version " + major.ToString() + "." + minor.ToString() + "." + build.ToString() + "." + revision.ToString());
                        _isAvailable = isAvailable;
                    }
                    else
                    {
                        FollowerLog.Log("RegistryUtils::IsAvailable()", Severity.WARNING, "Callario Utility Service is not running");
                    }
                }
                return _isAvailable;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::IsAvailable()", Severity.FATALERROR, "Failed to get version string from utility service (CxUtilSvc)", exception);
            }
            return false;
        }

        /// <summary>
        /// Picks the typed reader from the runtime type of the incoming value, so value doubles as
        /// the type selector and must be non-null. An int goes to ReadInt32, a string goes to
        /// ReadString, and any other type returns false without a read. Example: with string s =
        /// "", Read(RegistryHive.CurrentUser, @"Software\A", "Name", ref s) reads a string; with s
        /// = null it returns false at once.
        /// </summary>
        public static bool Read<T>(RegistryHive hive, string key, string valueName, ref T value)
        {
            try
            {
                object boxedValue = value;
                if (boxedValue == null)
                {
                    return false;
                }
                int intValue = 0;
                if (boxedValue.GetType() == typeof(int))
                {
                    bool success = ReadInt32(hive, key, valueName, ref intValue);
                    // value is replaced even when the read fails, with 0 here or an empty string
                    // in the string branch, because the local starts at that default and is copied
                    // back regardless of success.
                    boxedValue = intValue;
                    value = (T)boxedValue;
                    return success;
                }
                string stringValue = "";
                if (boxedValue.GetType() == typeof(string))
                {
                    bool success = ReadString(hive, key, valueName, ref stringValue);
                    boxedValue = stringValue;
                    value = (T)boxedValue;
                    return success;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads through the helper and casts the unsigned result to int unchecked, so a stored
        /// 0xFFFFFFFF comes back as -1. value changes only on success. Failures are always logged
        /// as WARNING; successes are logged only when IsRegistryLoggingEnabled is true.
        /// </summary>
        public static bool ReadInt32(RegistryHive hive, string key, string valueName, ref int value)
        {
            bool success = false;
            try
            {
                uint intValue = 0;
                success = ReadInt32(GetHiveAsEnum(hive), key, valueName, ref intValue);
                if (success)
                {
                    value = (int)intValue;
                    if (IsRegistryLoggingEnabled)
                    {
                        FollowerLog.Log("RegistryUtils::ReadInt32(MSFT)", Severity.INFORMATION, GetKeyAndValueAsString<int>(hive, key, valueName, value));
                    }
                }
                else
                {
                    // The -1 is only a placeholder in the log text; value itself is left as it
                    // was.
                    FollowerLog.Log("RegistryUtils::ReadInt32(MSFT)", Severity.WARNING, GetKeyAndValueAsString<int>(hive, key, valueName, -1));
                }
                return success;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::ReadInt32(MSFT)", Severity.FATALERROR, GetKeyAndValueAsString<int>(hive, key, valueName, value), exception);
            }
            return success;
        }

        /// <summary>
        /// Returns false and logs WARNING when IsAvailable has not created the helper. value
        /// receives the helper's output only after the helper reports success.
        /// </summary>
        private static bool ReadInt32(RegistryHiveType_tag hive, string key, string valueName, ref uint value)
        {
            bool success = false;
            try
            {
                uint intValue = 0;
                if (_RegistryHelper != null)
                {
                    success = _RegistryHelper.ReadRegistryInt32(hive, key, valueName, out intValue);
                }
                else
                {
                    FollowerLog.Log("RegistryUtils::ReadInt32()", Severity.WARNING, GetKeyAndValueAsString<uint>((RegistryHive)hive, key, valueName, value));
                }
                if (success)
                {
                    value = intValue;
                }
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::ReadInt32()", Severity.FATALERROR, GetKeyAndValueAsString<uint>((RegistryHive)hive, key, valueName, value), exception);
            }
            return success;
        }

        /// <summary>
        /// Follows the same pattern as the int reader: value is overwritten only on success, a
        /// failure is always logged with an empty value, and a success is logged only when
        /// IsRegistryLoggingEnabled is set.
        /// </summary>
        public static bool ReadString(RegistryHive hive, string key, string valueName, ref string value)
        {
            bool success = false;
            try
            {
                success = ReadString(GetHiveAsEnum(hive), key, valueName, ref value);
                if (success)
                {
                    if (IsRegistryLoggingEnabled)
                    {
                        FollowerLog.Log("RegistryUtils::ReadString(MSFT)", Severity.INFORMATION, GetKeyAndValueAsString<string>(hive, key, valueName, value));
                    }
                }
                else
                {
                    FollowerLog.Log("RegistryUtils::ReadString(MSFT)", Severity.WARNING, GetKeyAndValueAsString<string>(hive, key, valueName, ""));
                }
                return success;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::ReadString(MSFT)", Severity.FATALERROR, GetKeyAndValueAsString<string>(hive, key, valueName, value), exception);
            }
            return success;
        }

        /// <summary>
        /// value comes in by ref, so on failure the caller keeps its previous string; the helper's
        /// output is copied only after it reports success.
        /// </summary>
        private static bool ReadString(RegistryHiveType_tag hive, string key, string valueName, ref string value)
        {
            bool success = false;
            try
            {
                string stringValue = "";
                if (_RegistryHelper != null)
                {
                    success = _RegistryHelper.ReadRegistryString(hive, key, valueName, out stringValue);
                }
                else
                {
                    FollowerLog.Log("RegistryUtils::ReadString()", Severity.WARNING, GetKeyAndValueAsString<string>((RegistryHive)hive, key, valueName, value));
                }
                if (success)
                {
                    value = stringValue;
                }
                return success;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::ReadString()", Severity.FATALERROR, GetKeyAndValueAsString<string>((RegistryHive)hive, key, valueName, value), exception);
            }
            return success;
        }

        /// <summary>
        /// The int is reinterpreted as uint before it reaches the helper, so -1 is written as
        /// 4294967295 and reads back as -1 through ReadInt32.
        /// </summary>
        public static bool WriteInt32(RegistryHive hive, string key, string valueName, int value)
        {
            bool success = false;
            try
            {
                success = WriteInt32(GetHiveAsEnum(hive), key, valueName, (uint)value);
                if (success)
                {
                    if (IsRegistryLoggingEnabled)
                    {
                        FollowerLog.Log("RegistryUtils::WriteInt32(MSFT)", Severity.INFORMATION, GetKeyAndValueAsString<int>(hive, key, valueName, value));
                    }
                }
                else
                {
                    FollowerLog.Log("RegistryUtils::WriteInt32(MSFT)", Severity.WARNING, GetKeyAndValueAsString<int>(hive, key, valueName, value));
                }
                return success;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::WriteInt32(MSFT)", Severity.FATALERROR, GetKeyAndValueAsString<int>(hive, key, valueName, value), exception);
            }
            return success;
        }

        /// <summary>
        /// Unlike the private readers, a missing helper is logged here as FATALERROR; a false
        /// result from the helper is logged only by the public WriteInt32.
        /// </summary>
        private static bool WriteInt32(RegistryHiveType_tag hive, string key, string valueName, uint value)
        {
            bool success = false;
            try
            {
                if (_RegistryHelper != null)
                {
                    success = _RegistryHelper.WriteRegistryInt32(hive, key, valueName, value);
                }
                else
                {
                    FollowerLog.Log("RegistryUtils::WriteInt32()", Severity.FATALERROR, GetKeyAndValueAsString<uint>((RegistryHive)hive, key, valueName, value));
                }
                return success;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::WriteInt32()", Severity.FATALERROR, GetKeyAndValueAsString<uint>((RegistryHive)hive, key, valueName, value), exception);
            }
            return success;
        }

        public static bool WriteString(RegistryHive hive, string key, string valueName, string value)
        {
            bool success = false;
            try
            {
                success = WriteString(GetHiveAsEnum(hive), key, valueName, value);
                if (success)
                {
                    if (IsRegistryLoggingEnabled)
                    {
                        FollowerLog.Log("RegistryUtils::WriteString(MSFT)", Severity.INFORMATION, GetKeyAndValueAsString<string>(hive, key, valueName, value));
                    }
                }
                else
                {
                    FollowerLog.Log("RegistryUtils::WriteString(MSFT)", Severity.WARNING, GetKeyAndValueAsString<string>(hive, key, valueName, value));
                }
                return success;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::WriteString(MSFT)", Severity.FATALERROR, GetKeyAndValueAsString<string>(hive, key, valueName, value), exception);
            }
            return success;
        }

        /// <summary>
        /// Logs FATALERROR on any failure, whether the helper is missing or returns false. A failed
        /// write is therefore logged twice: here, and as WARNING by the public WriteString.
        /// </summary>
        private static bool WriteString(RegistryHiveType_tag hive, string key, string valueName, string value)
        {
            bool success = false;
            try
            {
                if (_RegistryHelper != null)
                {
                    success = _RegistryHelper.WriteRegistryString(hive, key, valueName, value);
                }
                if (!success)
                {
                    FollowerLog.Log("RegistryUtils::WriteString()", Severity.FATALERROR, GetKeyAndValueAsString<string>((RegistryHive)hive, key, valueName, value));
                }
                return success;
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::WriteString()", Severity.FATALERROR, GetKeyAndValueAsString<string>((RegistryHive)hive, key, valueName, value), exception);
            }
            return success;
        }

        /// <summary>
        /// Returns the helper's answer, or false when the helper is missing or throws. The
        /// INFORMATION line is written whether or not the key exists and does not include the
        /// result.
        /// </summary>
        public static bool KeyExists(RegistryHive hive, string key)
        {
            bool success = false;
            try
            {
                if (_RegistryHelper != null)
                {
                    success = _RegistryHelper.KeyExists(GetHiveAsEnum(hive), key);
                }
                FollowerLog.Log("RegistryUtils::KeyExists()", Severity.INFORMATION, GetKeyAsString(hive, key));
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::KeyExists()", Severity.WARNING, GetKeyAsString(hive, key), exception);
            }
            return success;
        }

        /// <summary>
        /// True when the value exists under the key as an int or a string, the two types Read
        /// handles.
        /// </summary>
        public static bool KeyExists(RegistryHive hive, string key, string valueName)
        {
            bool success = false;
            try
            {
                if (_RegistryHelper != null)
                {
                    RegistryHiveType_tag hiveType = GetHiveAsEnum(hive);
                    uint intValue;
                    string stringValue;
                    // The string read runs only when the int read fails, because ||
                    // short-circuits. Both outputs are discarded, so a value that neither read
                    // accepts counts as absent.
                    success = _RegistryHelper.ReadRegistryInt32(hiveType, key, valueName, out intValue)
                        || _RegistryHelper.ReadRegistryString(hiveType, key, valueName, out stringValue);
                }
                FollowerLog.Log("RegistryUtils::KeyExists()", Severity.INFORMATION, GetKeyAsString(hive, key) + "\n" + valueName);
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::KeyExists()", Severity.WARNING, GetKeyAsString(hive, key) + "\n" + valueName, exception);
            }
            return success;
        }

        /// <summary>
        /// Accepts exactly the values Read&lt;T&gt; can handle: a non-null int or string. Example:
        /// CheckType(5) and CheckType("") are true, while CheckType(5L) and
        /// CheckType&lt;string&gt;(null) are false.
        /// </summary>
        public static bool CheckType<T>(T value)
        {
            try
            {
                object boxedValue = value;
                if (boxedValue == null)
                {
                    return false;
                }
                if (boxedValue.GetType() == typeof(int))
                {
                    return true;
                }
                if (boxedValue.GetType() == typeof(string))
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils.CheckType()", Severity.FATALERROR, exception);
            }
            return false;
        }

        /// <summary>
        /// Path.Combine inserts the backslash, so LocalMachine with "SOFTWARE\App" gives
        /// [HKEY_LOCAL_MACHINE\SOFTWARE\App]. A key starting with a backslash is rooted, and
        /// Path.Combine then returns it without the hive name.
        /// </summary>
        public static string GetKeyAsString(RegistryHive hive, string key)
        {
            return string.Format("[{0}]", Path.Combine(GetHiveAsString(hive), key));
        }

        /// <summary>
        /// Builds the key line plus a name=type line, writing an empty value name as @. A null
        /// valueName throws. Example: CurrentUser, "Software\A", "" and typeof(int) give
        /// [HKEY_CURRENT_USER\Software\A] and @=System.Int32, joined by a newline.
        /// </summary>
        public static string GetKeyAndValueNameAsString(RegistryHive hive, string key, string valueName, Type type)
        {
            string keyString = GetKeyAsString(hive, key);
            if (valueName.Length == 0)
            {
                valueName = "@";
            }
            valueName = valueName + "=";
            valueName = valueName + type.ToString();
            return (keyString + "\n" + valueName);
        }

        /// <summary>
        /// Takes the type from the value itself and appends the value after a colon, so value must
        /// be non-null. Example: "Count" with 5 gives Count=System.Int32:5 on the second line; the
        /// private overloads pass uint, which shows as System.UInt32.
        /// </summary>
        public static string GetKeyAndValueAsString<T>(RegistryHive hive, string key, string valueName, T value)
        {
            string keyString = GetKeyAsString(hive, key);
            if (valueName.Length == 0)
            {
                valueName = "@";
            }
            valueName = valueName + "=";
            valueName = valueName + value.GetType().ToString();
            valueName = valueName + ":";
            valueName = valueName + value.ToString();
            return (keyString + "\n" + valueName);
        }

        /// <summary>
        /// GetHiveAsInt32 runs outside any try, so an unmapped hive value throws ArgumentException
        /// to the caller. Otherwise this returns the Win32 error code from RegOpenKeyEx.
        /// </summary>
        public static int OpenKeyForNotification(RegistryHive hive, string key, ref IntPtr handle)
        {
            IntPtr hiveAsInt32 = GetHiveAsInt32(hive);
            return OpenKeyForNotification(hiveAsInt32, key, ref handle);
        }

        /// <summary>
        /// The access mask adds KEY_WOW64_64KEY to KEY_READ, so the 64-bit registry view is opened
        /// from a 32-bit process as well. handle is set only on success, and the caller must release
        /// it with CloseKey.
        /// </summary>
        private static int OpenKeyForNotification(IntPtr hive, string key, ref IntPtr handle)
        {
            try
            {
                IntPtr keyHandle = IntPtr.Zero;
                // The return value is the Win32 error code; ERROR_SUCCESS means success.
                int result = RegOpenKeyEx(hive, key, 0, KEY_READ | KEY_WOW64_64KEY, out keyHandle);
                if (result == ERROR_SUCCESS)
                {
                    handle = keyHandle;
                }
                return result;
            }
            catch (Exception)
            {
            }
            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Asks Windows to signal hEvent when a subkey is added or removed or a value changes
        /// anywhere in the key's subtree. The call returns at once with a Win32 error code. Each
        /// registration reports a single change, so the caller must register again after every
        /// signal while keyHandle is still open.
        /// </summary>
        public static int RegisterForKeyNotification(IntPtr keyHandle, SafeHandle hEvent)
        {
            return RegNotifyChangeKeyValue(keyHandle, true, (NotifcationFlags.Subkey | NotifcationFlags.Value), hEvent, true);
        }

        /// <summary>
        /// Releases a handle obtained from OpenKeyForNotification and returns the Win32 error code.
        /// </summary>
        public static int CloseKey(IntPtr keyHandle)
        {
            return RegCloseKey(keyHandle);
        }

        /// <summary>
        /// Does nothing, and logs nothing, when the helper has not been created. Helper exceptions
        /// are logged and not rethrown.
        /// </summary>
        public static void SetLocalizedEP(string LangIDStr)
        {
            try
            {
                if (_RegistryHelper != null)
                {
                    _RegistryHelper.SetLocalizedEP(LangIDStr);
                    FollowerLog.Log("RegistryUtils::SetLocalizedEP()", Severity.INFORMATION, LangIDStr);
                }
            }
            catch (Exception exception)
            {
                FollowerLog.Log("RegistryUtils::SetLocalizedEP()", Severity.FATALERROR, LangIDStr, exception);
            }
        }

        /// <summary>
        /// Accepts only the seven full hive names, matched case-sensitively through
        /// String.CompareTo. So "HKLM" or "hkey_users" throw ArgumentException, and a null argument
        /// throws NullReferenceException.
        /// </summary>
        public static RegistryHive LookupHive(string hive)
        {
            if (hive.CompareTo("HKEY_CLASSES_ROOT") == 0)
            {
                return RegistryHive.ClassesRoot;
            }
            if (hive.CompareTo("HKEY_CURRENT_CONFIG") == 0)
            {
                return RegistryHive.CurrentConfig;
            }
            if (hive.CompareTo("HKEY_CURRENT_USER") == 0)
            {
                return RegistryHive.CurrentUser;
            }
            if (hive.CompareTo("HKEY_DYN_DATA") == 0)
            {
                return RegistryHive.DynData;
            }
            if (hive.CompareTo("HKEY_LOCAL_MACHINE") == 0)
            {
                return RegistryHive.LocalMachine;
            }
            if (hive.CompareTo("HKEY_PERFORMANCE_DATA") == 0)
            {
                return RegistryHive.PerformanceData;
            }
            if (hive.CompareTo("HKEY_USERS") == 0)
            {
                return RegistryHive.Users;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Maps each RegistryHive member to its predefined advapi32 handle. An integer cast to
        /// RegistryHive that lies outside the seven members falls through to ArgumentException.
        /// </summary>
        public static IntPtr GetHiveAsInt32(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    return HKEY_CLASSES_ROOT;

                case RegistryHive.CurrentUser:
                    return HKEY_CURRENT_USER;

                case RegistryHive.LocalMachine:
                    return HKEY_LOCAL_MACHINE;

                case RegistryHive.Users:
                    return HKEY_USERS;

                case RegistryHive.PerformanceData:
                    return HKEY_PERFORMANCE_DATA;

                case RegistryHive.CurrentConfig:
                    return HKEY_CURRENT_CONFIG;

                case RegistryHive.DynData:
                    return HKEY_DYN_DATA;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Produces the hive prefix used in every log line; the seven names are the same ones
        /// LookupHive accepts.
        /// </summary>
        public static string GetHiveAsString(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    return "HKEY_CLASSES_ROOT";

                case RegistryHive.CurrentUser:
                    return "HKEY_CURRENT_USER";

                case RegistryHive.LocalMachine:
                    return "HKEY_LOCAL_MACHINE";

                case RegistryHive.Users:
                    return "HKEY_USERS";

                case RegistryHive.PerformanceData:
                    return "HKEY_PERFORMANCE_DATA";

                case RegistryHive.CurrentConfig:
                    return "HKEY_CURRENT_CONFIG";

                case RegistryHive.DynData:
                    return "HKEY_DYN_DATA";
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Only seven of the ten RegistryHiveType_tag values can be reached here. The performance
        /// text, NLS text and local-settings variants have no RegistryHive counterpart.
        /// </summary>
        public static RegistryHiveType_tag GetHiveAsEnum(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    return RegistryHiveType_tag.eHKEY_CLASSES_ROOT;

                case RegistryHive.CurrentUser:
                    return RegistryHiveType_tag.eHKEY_CURRENT_USER;

                case RegistryHive.LocalMachine:
                    return RegistryHiveType_tag.eHKEY_LOCAL_MACHINE;

                case RegistryHive.Users:
                    return RegistryHiveType_tag.eHKEY_USERS;

                case RegistryHive.PerformanceData:
                    return RegistryHiveType_tag.eHKEY_PERFORMANCE_DATA;

                case RegistryHive.CurrentConfig:
                    return RegistryHiveType_tag.eHKEY_CURRENT_CONFIG;

                case RegistryHive.DynData:
                    return RegistryHiveType_tag.eHKEY_DYN_DATA;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Checks once, then retries up to 60 more times with a one-second sleep after each retry.
        /// A service that never starts therefore blocks the caller for roughly 60 seconds over 61
        /// status queries. Because the sleep follows the check, a retry that finds the service
        /// running still waits one second before returning.
        /// </summary>
        private static bool IsCxUtilityServiceRunning()
        {
            bool isRunning = IsCxUtilityServiceRunningNow();
            int retry = 0;
            while (!isRunning && (retry < 60))
            {
                isRunning = IsCxUtilityServiceRunningNow();
                Thread.Sleep(1000);
                FollowerLog.Log("RegistryUtils.IsCxUtilityServiceRunning()", Severity.WARNING, "Retrying connect to utility service (CxUtilSvc) number " + retry.ToString());
                retry++;
            }
            if (!isRunning)
            {
                FollowerLog.Log("RegistryUtils.IsCxUtilityServiceRunning()", Severity.FATALERROR, "Timed out trying to connect to utility service (CxUtilSvc)");
            }
            return isRunning;
        }

        /// <summary>
        /// ServiceController.Status throws InvalidOperationException when no service by this name
        /// exists. That exception escapes the retry loop and ends in IsAvailable's catch, so a
        /// missing service fails at once instead of after the wait.
        /// </summary>
        private static bool IsCxUtilityServiceRunningNow()
        {
            using (ServiceController controller = new ServiceController { ServiceName = _ServiceName })
            {
                return (ServiceControllerStatus.Running == controller.Status);
            }
        }

        /// <summary>
        /// Gates only the INFORMATION lines for successful reads and writes; failures are logged
        /// regardless.
        /// </summary>
        public static bool IsRegistryLoggingEnabled { get; set; }

        /// <summary>
        /// Filter bits passed as dwNotifyFilter to RegNotifyChangeKeyValue;
        /// RegisterForKeyNotification combines Subkey and Value.
        /// </summary>
        [Flags]
        public enum NotifcationFlags
        {
            Subkey = 1,
            Attribute = 2,
            Value = 4,
            Security = 8
        }
    }
}
