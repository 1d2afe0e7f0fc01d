// Stand-in for the utility service's (CxUtilSvc) CxUtilSvcLib.RegistryHelper, which Windows hands
// to RegistryUtils through COM: reads and writes the registry through Microsoft.Win32.RegistryKey.
// FollowerCore embeds the interop type RegistryHiveType_tag, which another assembly can't name, so
// the helper is a transparent proxy for the interface and the hive comes as a boxed number.
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.Win32;
using CxUtilSvcLib;
using FollowerCore.Utilities;

namespace CxUtilSvc
{
	public class RegistryHelperStandIn : RealProxy
	{
		/// <summary>
		/// Mono's registry mixes up keys of the same name that are open on several threads at once,
		/// so one call at a time.
		/// </summary>
		private static readonly object _registryLock = new object();

		public RegistryHelperStandIn() : base(typeof(RegistryHelper))
		{
		}

		/// <summary>
		/// Does COM activation's part: hands a new stand-in to RegistryUtils as its helper.
		/// </summary>
		public static RegistryHelperStandIn HandToRegistryUtils()
		{
			RegistryHelperStandIn helper = new RegistryHelperStandIn();
			typeof(RegistryUtils).GetField("_RegistryHelper", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, helper.GetTransparentProxy());
			RegistryUtils._isAvailable = true;
			return helper;
		}

		/// <summary>
		/// The language id last given to SetLocalizedEP.
		/// </summary>
		public string LocalizedEP { get; private set; }

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = call.Args;
			object result = true;
			try
			{
				lock (_registryLock)
				{
					switch (call.MethodName)
					{
						case "GetVersion":
							Version version = Assembly.GetExecutingAssembly().GetName().Version;
							args = new object[] { (uint)version.Major, (uint)version.Minor, (uint)version.Build, (uint)version.Revision };
							break;
						case "ReadRegistryInt32":
							object read = Read(args);
							args[3] = read is int ? unchecked((uint)(int)read) : 0u;
							result = read is int;
							break;
						case "ReadRegistryString":
							args[3] = Read(args) as string;
							result = args[3] != null;
							break;
						case "WriteRegistryInt32":
							Write(args, unchecked((int)(uint)args[3]), RegistryValueKind.DWord);
							break;
						case "WriteRegistryString":
							Write(args, args[3], RegistryValueKind.String);
							break;
						case "KeyExists":
							using (RegistryKey root = OpenBaseKey(args))
							using (RegistryKey key = root.OpenSubKey((string)args[1]))
							{
								result = key != null;
							}
							break;
						case "SetLocalizedEP":
							LocalizedEP = (string)args[0];
							result = null;
							break;
					}
				}
			}
			catch (Exception e)
			{
				return new ReturnMessage(e, call);
			}
			return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
		}

		private static RegistryKey OpenBaseKey(object[] args)
		{
			return RegistryKey.OpenBaseKey((RegistryHive)Convert.ToInt32(args[0]), RegistryView.Default);
		}

		/// <summary>
		/// The value named by args[2] under the key args[1], or null when either is missing.
		/// </summary>
		private static object Read(object[] args)
		{
			using (RegistryKey root = OpenBaseKey(args))
			using (RegistryKey key = root.OpenSubKey((string)args[1]))
			{
				return key == null ? null : key.GetValue((string)args[2]);
			}
		}

		/// <summary>
		/// Writes the value named by args[2] under the key args[1], creating the key.
		/// </summary>
		private static void Write(object[] args, object value, RegistryValueKind kind)
		{
			using (RegistryKey root = OpenBaseKey(args))
			using (RegistryKey key = root.CreateSubKey((string)args[1]))
			{
				key.SetValue((string)args[2], value, kind);
			}
		}
	}
}
