// Stand-in for the SmartAudio.Localization library's LocalizationManager, which this project
// can't have: the registered string table, language name mapping and language pack file name.
using System;
using System.Globalization;

namespace SmartAudio.Localization
{
	public static class LocalizationManager
	{
		/// <summary>
		/// File name of a language pack assembly under Languages\&lt;culture&gt;.
		/// </summary>
		public const string LocaleDLLName = "SmartAudio.Locale.dll";

		public static SmartAudioStringTable LocalizationTable { get; internal set; }

		/// <summary>
		/// The culture name of the language pack for a requested name: a neutral name such as "de"
		/// gives its specific culture; a name that can't be mapped comes back unchanged.
		/// </summary>
		public static string GetMappedName(string language)
		{
			try
			{
				CultureInfo culture = new CultureInfo(language);
				return culture.IsNeutralCulture ? CultureInfo.CreateSpecificCulture(language).Name : culture.Name;
			}
			catch (ArgumentException)
			{
				return language;
			}
		}
	}
}
