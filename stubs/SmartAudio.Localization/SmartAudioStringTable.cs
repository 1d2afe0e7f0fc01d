// Stand-in for the SmartAudio.Localization library's SmartAudioStringTable, which this project
// can't have: the base class of a string table, with the registration its users call.
namespace SmartAudio.Localization
{
	public class SmartAudioStringTable
	{
		/// <summary>
		/// Makes the table the one LocalizationManager.LocalizationTable returns.
		/// </summary>
		public static void RegisterStringTable(SmartAudioStringTable table)
		{
			LocalizationManager.LocalizationTable = table;
		}
	}
}
