// Stand-in for the SmartAudio.Localization library's resources class, which this project can't
// have: shaped like a designer-made one, with the default English text in Resources.resx.
namespace SmartAudio.Localization.Properties
{
	using System.Globalization;
	using System.Resources;

	public class Resources
	{
		private static ResourceManager resourceMan;

		/// <summary>
		/// The embedded English resources until a caller sets a language pack's manager.
		/// </summary>
		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("SmartAudio.Localization.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
			set { resourceMan = value; }
		}

		public static CultureInfo Culture { get; set; }

		public static string SA_OK { get { return ResourceManager.GetString("SA_OK", Culture); } }
		public static string SA_CANCEL { get { return ResourceManager.GetString("SA_CANCEL", Culture); } }
		public static string SA_XAML_Close { get { return ResourceManager.GetString("SA_XAML_Close", Culture); } }
		public static string SA_XAML_Minimize { get { return ResourceManager.GetString("SA_XAML_Minimize", Culture); } }
		public static string WAVES_GENERAL_OFF { get { return ResourceManager.GetString("WAVES_GENERAL_OFF", Culture); } }
		public static string WAVES_GENERAL_ON { get { return ResourceManager.GetString("WAVES_GENERAL_ON", Culture); } }
		public static string SA_Title_AudioControls { get { return ResourceManager.GetString("SA_Title_AudioControls", Culture); } }
		public static string AdvancedString { get { return ResourceManager.GetString("AdvancedString", Culture); } }
		public static string AutoStartString { get { return ResourceManager.GetString("AutoStartString", Culture); } }
		public static string AutoConferenceString { get { return ResourceManager.GetString("AutoConferenceString", Culture); } }
		public static string AttachToSkypeString { get { return ResourceManager.GetString("AttachToSkypeString", Culture); } }
		public static string MuteMicString { get { return ResourceManager.GetString("MuteMicString", Culture); } }
		public static string UnmuteMicString { get { return ResourceManager.GetString("UnmuteMicString", Culture); } }
		public static string AlwaysEnableIbnrString { get { return ResourceManager.GetString("AlwaysEnableIbnrString", Culture); } }
		public static string AlwaysDisableIbnrString { get { return ResourceManager.GetString("AlwaysDisableIbnrString", Culture); } }
		public static string ThisCallIbnrEnableString { get { return ResourceManager.GetString("ThisCallIbnrEnableString", Culture); } }
		public static string ThisCallIbnrDisableString { get { return ResourceManager.GetString("ThisCallIbnrDisableString", Culture); } }
		public static string SA_MICNR { get { return ResourceManager.GetString("SA_MICNR", Culture); } }
		public static string SA_CHKSPNOISERED { get { return ResourceManager.GetString("SA_CHKSPNOISERED", Culture); } }
		public static string ExitString { get { return ResourceManager.GetString("ExitString", Culture); } }
		public static string BypassString { get { return ResourceManager.GetString("BypassString", Culture); } }
		public static string MusicString { get { return ResourceManager.GetString("MusicString", Culture); } }
		public static string VoiceString { get { return ResourceManager.GetString("VoiceString", Culture); } }
		public static string WAVES_MAIN_PRESET_2 { get { return ResourceManager.GetString("WAVES_MAIN_PRESET_2", Culture); } }
		public static string VoipString { get { return ResourceManager.GetString("VoipString", Culture); } }
		public static string CNXT_SSP_ONLY_MY_VOICE { get { return ResourceManager.GetString("CNXT_SSP_ONLY_MY_VOICE", Culture); } }
		public static string WAVES_MVP_Conference { get { return ResourceManager.GetString("WAVES_MVP_Conference", Culture); } }
		public static string InputDescString { get { return ResourceManager.GetString("InputDescString", Culture); } }
		public static string AutomaticString { get { return ResourceManager.GetString("AutomaticString", Culture); } }
		public static string IbnrAllCallsString { get { return ResourceManager.GetString("IbnrAllCallsString", Culture); } }
		public static string ErrorOccuredString { get { return ResourceManager.GetString("ErrorOccuredString", Culture); } }
	}
}
