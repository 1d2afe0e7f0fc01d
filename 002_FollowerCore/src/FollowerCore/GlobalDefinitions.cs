/*
 * Holds shared enums, registry value names and helpers for coordinating state through a registry
 * key under HKEY_LOCAL_MACHINE. StripRegMonitorValue reads an integer from that key, clears the
 * given bits and writes the result back. GetDescription reads a DescriptionAttribute from an enum
 * member.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using Microsoft.Win32;

using FollowerCore.Utilities;

namespace FollowerCore
{
	public static class GlobalDefinitions
	{
		/// <summary>
		/// current supported modes (DSP LIB CALL)
		/// </summary>
		public enum OutputModeValues
		{
			Bypass = 0,
			Music = 1,
			Voice = 2,
			Movie = 3
		}

		public enum MicValues
		{
			None = 0,
			Internal = 1,
			External = 2
		}

		public enum SspValues
		{
			OnlyMyVoice = 1,
			Conference = 2,
			Bypass = 3,
		}

		/// <summary>
		/// The flags combine by bitwise OR; InitFlow and Follower use high bits, which leaves the
		/// low bits free for the small flags.
		/// </summary>
		[Flags]
		public enum UtilValues
		{
			None = 0,
			ClassicMode = 1,
			MultiStream = 2,
			CloseApp = 4,
			CloseFollow = 8,
			InitFlow = 0x20000000,
			Follower = 0x40000000,
		}

		[Flags]
		public enum IbnrValues
		{
			AlwaysOff = 0,
			AlwaysOn = 1,
			/// <summary>
			/// ThisCallOff (16) and ThisCallOn (256) sit in bits apart from AlwaysOn (1), so one
			/// value can hold both a standing setting and a per-call setting, e.g. 1 | 256 = 257.
			/// </summary>
			ThisCallOff = 1 << 4,
			ThisCallOn = 1 << 8,
		}

		public enum AppTypes
		{
			None = 0,
			VoIP = 1,
			Player = 2,
			Browser = 3,
			Recording = 4,
		}

		public const string SyncModeValue = "ModeStatus";
		public const string SyncSspValue = "SspStatus";
		public const string SyncIbnrValue = "IbnrStatus";
		public const string SyncMicValue = "MicStatus";
		public const string SyncJackValue = "JackStatus";
		public const string SyncUtilValue = "UtilStatus";
		public const string SyncAppCloseValue = "FollowerAppToClose";
		
		private const string _companyName = "Callario";

		/// <summary>
		/// The path is relative to whatever hive the caller opens; StripRegMonitorValue opens
		/// LocalMachine.
		/// </summary>
		private static string _appSyncKey = @"Software\" + _companyName + @"\Sync";
		public static string AppSyncKey { get { return _appSyncKey; } }

		public static bool Is64BitOs
		{
			get
			{
				bool is64BitOs = false;

				try
				{
					if (!_is64BitOs.HasValue)
					{
						// The variable is tested only for presence, not for its value; any
						// exception leaves the result false.
						is64BitOs = (null != System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
					}
					else
					{
						if (_is64BitOs.Value)
						{
							is64BitOs = true;
						}
					}
				}
				catch (Exception)
				{
				}

				return is64BitOs;
			}
		}

		private static bool? _is64BitOs = null;

		public static void StripRegMonitorValue(string sync, int strip)
		{
			int syncVal = -1;
			if (RegistryUtils.ReadInt32(RegistryHive.LocalMachine, AppSyncKey, sync, ref syncVal))
			{
				// Example: a stored value of 13 (ClassicMode 1 | CloseApp 4 | CloseFollow 8) with
				// a strip of 4 becomes 9; nothing is written if the read fails.
				syncVal &= ~strip;
				RegistryUtils.WriteInt32(RegistryHive.LocalMachine, AppSyncKey, sync, syncVal);
			}
		}

		public static string GetDescription(this Enum value)
		{
			Type type = value.GetType();
			// Enum.GetName returns null for a value that matches no single named member, such as a
			// combination of flags, so such values yield null.
			string name = Enum.GetName(type, value);
			if (name != null)
			{
				FieldInfo field = type.GetField(name);
				if (field != null)
				{
					DescriptionAttribute attr =
								Attribute.GetCustomAttribute(field,
								typeof(DescriptionAttribute)) as DescriptionAttribute;
					if (attr != null)
					{
						return attr.Description;
					}
				}
			}
			// Also reached when the member has no DescriptionAttribute.
			return null;
		}
	}
}
