/*
 * Switches the shared localization resources to a language. SetLocale maps the requested name,
 * then OverrideResourceManager loads a resource assembly from a Languages subfolder beside this
 * assembly and installs its resource manager. Finally the mapped culture is applied.
 */
using System;
using System.Resources;
using System.Windows;
using System.Globalization;
using System.IO;
using System.Reflection;
using FollowerCore.Utilities;
using SmartAudio.Localization;

namespace FollowerCore
{
    public class SetLocalization
    {
        public void SetLocale(String language)
        {
            var table = LocalizationManager.LocalizationTable;
			string mappedLanguage = LocalizationManager.GetMappedName(language);
			FollowerLog.Log("SmartAudioApp:SetLocale()", Severity.INFORMATION, "Initial language name: '" + language + "'; mapped language name: '" + mappedLanguage + "'");
            try
            {
				// The culture is built first, so an unknown name throws ArgumentException before
				// the resource manager changes.
				CultureInfo culture = new CultureInfo(mappedLanguage);
				OverrideResourceManager(mappedLanguage, mappedLanguage);
				// This must follow the override, because the override sets Culture to null.
				SmartAudio.Localization.Properties.Resources.Culture = culture;
            } 
            catch (ArgumentException e)
            {
                FollowerLog.Log("SmartAudioApp:SetLocale", Severity.FATALERROR, e);
            }
        }

		public void OverrideResourceManager(String language, String locale)
		{
			try
			{
				FileInfo fi = new FileInfo(this.GetType().Assembly.Location); 
				// Example: language "fr" gives <assembly folder>\Languages\fr\ followed by
				// LocaleDLLName.
				string path = fi.DirectoryName + @"\Languages\" + language + @"\" + LocalizationManager.LocaleDLLName;
				if (File.Exists(path))
				{
					System.Reflection.Assembly customAssembly = System.Reflection.Assembly.LoadFile(path);
                    string resourceName = string.Format("SmartAudio.Properties.Resources.{0}",
                                                         locale);
                    ResourceManager rm = new ResourceManager(resourceName, customAssembly);
					SmartAudio.Localization.Properties.Resources.Culture = null;
                    SmartAudio.Localization.Properties.Resources.ResourceManager = rm;
				}
				else
				{
					// A missing file leaves the previous resource manager in place, and SetLocale
					// still applies the culture.
					FollowerLog.Log("SmartAudioApp::OverrideResourceManager()", Severity.FATALERROR, "Language file (" + path + ") not found");
				}
			}
			catch (Exception ex)
			{
                // Any failure is logged and swallowed here, so SetLocale goes on to set the
                // culture.
                FollowerLog.Log("SmartAudioApp::OverrideResourceManager()", Severity.FATALERROR, "Error while overriding resource manager", ex);
			}
		}
	}
}
