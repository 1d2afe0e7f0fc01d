/*
 * Exposes UI text as instance properties. Most of them read the shared localization resources on
 * every get, so a change of culture or resource manager shows on the next read. The static
 * constructor creates one instance, stores it in NamedStrings and registers it with the base
 * string table before any static member is used. Some entries are fixed English text. A few pick
 * between English text and a resource by the first two letters of the current thread's culture
 * name.
 */
using System.Threading;

using SmartAudio.Localization;

namespace FollowerCore
{
	public class LocalizableStrings : SmartAudioStringTable
	{
		/// <summary>
		/// Runs once per application domain, before the first access to NamedStrings.
		/// </summary>
		static LocalizableStrings()
		{
			NamedStrings = new LocalizableStrings();
			LocalizableStrings.RegisterStringTable(NamedStrings);
		}

		/// <summary>
		/// The setter is public; assigning a new instance does not register it with the string
		/// table.
		/// </summary>
		public static LocalizableStrings NamedStrings { get; set; }

		public string OkString { get { return SmartAudio.Localization.Properties.Resources.SA_OK; } }
		public string CancelString { get { return SmartAudio.Localization.Properties.Resources.SA_CANCEL; } }
		public string CloseString { get { return SmartAudio.Localization.Properties.Resources.SA_XAML_Close; } }
		public string MinimizeString { get { return SmartAudio.Localization.Properties.Resources.SA_XAML_Minimize; } }
		/// <summary>
		/// A leading space is prepended to the resource text for Off and On.
		/// </summary>
		public string Off { get { return " " + SmartAudio.Localization.Properties.Resources.WAVES_GENERAL_OFF; } }
		public string On { get { return " " + SmartAudio.Localization.Properties.Resources.WAVES_GENERAL_ON; } }
		public string AudioControls { get { return SmartAudio.Localization.Properties.Resources.SA_Title_AudioControls; } }
		public string Advanced { get { return SmartAudio.Localization.Properties.Resources.AdvancedString; } }

		public string AutoStart { get { return SmartAudio.Localization.Properties.Resources.AutoStartString; } }
		public string AutoConference { get { return SmartAudio.Localization.Properties.Resources.AutoConferenceString; } }
		public string AttachToSkype { get { return SmartAudio.Localization.Properties.Resources.AttachToSkypeString; } }

		public string MuteMic { get { return SmartAudio.Localization.Properties.Resources.MuteMicString; } }
		public string UnmuteMic { get { return SmartAudio.Localization.Properties.Resources.UnmuteMicString; } }

		public string AlwaysEnableIbnr { get { return SmartAudio.Localization.Properties.Resources.AlwaysEnableIbnrString; } }
		public string AlwaysDisableIbnr { get { return SmartAudio.Localization.Properties.Resources.AlwaysDisableIbnrString; } }
		public string ThisCallIbnrEnable { get { return SmartAudio.Localization.Properties.Resources.ThisCallIbnrEnableString; } }
		public string ThisCallIbnrDisable { get { return SmartAudio.Localization.Properties.Resources.ThisCallIbnrDisableString; } }

		public string ExternalMicSsp
		{
			get
			{
				// The culture comes from the thread's CurrentCulture, not from the resource
				// culture that SetLocale sets; "en-US" gives "en", while "de-DE" gives "de", which
				// falls to the default and returns an empty string.
				string lang = System.Threading.Thread.CurrentThread.CurrentCulture.Name.Substring(0, 2);
				switch (lang)
				{
					case "en":
					return "Changing input processing is only allowed for internal microphones";

					default:
						return "";
				};
			}
		}

		public string MicNoiseCancellation
		{
			get
			{
				// For "en" a fixed English text is used in place of the SA_MICNR resource; every
				// other language reads the resource.
				string lang = System.Threading.Thread.CurrentThread.CurrentCulture.Name.Substring(0, 2);
				switch (lang)
				{
					case "en":
						return "Microphone Noise Cancellation";

					default:
						return SmartAudio.Localization.Properties.Resources.SA_MICNR;
				};
			}
		}

		public string SpeakerNoiseCancellation
		{
			get
			{
				// Same culture test as above, here choosing between fixed English text and the
				// SA_CHKSPNOISERED resource.
				string lang = System.Threading.Thread.CurrentThread.CurrentCulture.Name.Substring(0, 2);
				switch (lang)
				{
					case "en":
						return "Speaker Noise Cancellation";
					
					default:
						return SmartAudio.Localization.Properties.Resources.SA_CHKSPNOISERED;
				};
			}
		}

		/// <summary>
		/// These fixed English texts do not change with the culture.
		/// </summary>
		public string SoundMode { get { return "Sound Mode"; } }
		public string ChangeSoundMode { get { return "Change Sound Mode"; } }

		public string Exit { get { return SmartAudio.Localization.Properties.Resources.ExitString; } }
		public string Bypass { get { return SmartAudio.Localization.Properties.Resources.BypassString; } }
		public string Music { get { return SmartAudio.Localization.Properties.Resources.MusicString; } }
		public string Voice { get { return SmartAudio.Localization.Properties.Resources.VoiceString; } }
		public string Movie { get { return SmartAudio.Localization.Properties.Resources.WAVES_MAIN_PRESET_2; } }
		public string VoIPString { get { return SmartAudio.Localization.Properties.Resources.VoipString; } }
		/// <summary>
		/// When AppSettings.IsSlice is true, the Bypass text is shown in place of the only-my-voice
		/// resource.
		/// </summary>
		public string OnlyMyVoice { get { return AppSettings.IsSlice 
			? Bypass : SmartAudio.Localization.Properties.Resources.CNXT_SSP_ONLY_MY_VOICE; } }
		public string MyVoice { get { return "My Voice"; } }
		public string MultipleVoices { get { return SmartAudio.Localization.Properties.Resources.WAVES_MVP_Conference; } }
		public string Multiple { get { return "Multiple"; } }

		public string InputDesc { get { return SmartAudio.Localization.Properties.Resources.InputDescString; } }

		public string Automatic { get { return SmartAudio.Localization.Properties.Resources.AutomaticString; } }
		public string Auto { get { return "Auto"; } }

		public string IbnrAllCalls { get { return SmartAudio.Localization.Properties.Resources.IbnrAllCallsString; } }

		public string ErrorOccured { get { return SmartAudio.Localization.Properties.Resources.ErrorOccuredString; } }

		public string FollowerMessage { get { 
			// Fixed English text, returned whatever the culture.
			return "Use the above icons for quick control of sound mode and noise cancellation. To minimize the window above, click on the arrow. To open it, click on the SOLTEVO icon."; } }
	}
	
}
