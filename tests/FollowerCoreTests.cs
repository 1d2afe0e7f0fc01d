/*
 * Tests FollowerCore through its public members. It covers RegistryUtils reads, writes, key
 * checks, change notification and name helpers, and GlobalDefinitions. It also checks the labels
 * of LocalizableStrings and how SetLocalization switches them to a language pack built during the
 * test. FollowerMediator's delivery rules and the line format of FollowerLog are tested too.
 * Static state that tests change, such as AppSettings.IsSlice, the thread culture and the
 * Resources manager and culture, is put back in finally blocks so other tests see the defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using FollowerCore;
using FollowerCore.Mediator;
using FollowerCore.Utilities;
using SmartAudio.Localization;
using SmartAudio.Localization.Properties;
using Xunit;

namespace Tests
{
    public class FollowerCoreTests
    {
        private const string Key = @"Software\Tests\FollowerCore";

        public FollowerCoreTests()
        {
            Host.UseUtilityService();
        }

        [Fact]
        public void RegistryReadsAndWritesGoThroughTheUtilityService()
        {
            Assert.True(RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "Count", 42));
            Assert.True(RegistryUtils.WriteString(RegistryHive.LocalMachine, Key, "Name", "abc"));
            // Reads the value back with Microsoft.Win32.Registry directly, which returns a DWORD
            // as a boxed int, to show the write reached the registry.
            Assert.Equal(42, Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Key, "Count", null));

            int count = 0;
            string name = "";
            Assert.True(RegistryUtils.ReadInt32(RegistryHive.LocalMachine, Key, "Count", ref count));
            Assert.True(RegistryUtils.ReadString(RegistryHive.LocalMachine, Key, "Name", ref name));
            Assert.Equal(42, count);
            Assert.Equal("abc", name);
            Assert.True(RegistryUtils.KeyExists(RegistryHive.LocalMachine, Key));

            // The language id is expected to reach the utility service's helper unchanged.
            RegistryUtils.SetLocalizedEP("0407");
            Assert.Equal("0407", Host.Helper.LocalizedEP);
        }

        [Fact]
        public void RegistryReadRules()
        {
            RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "All", -1);
            RegistryUtils.WriteString(RegistryHive.LocalMachine, Key, "Text", "abc");

            int value = 5;
            // -1 is stored as the DWORD 0xFFFFFFFF and comes back as -1, not as a large unsigned
            // number.
            Assert.True(RegistryUtils.ReadInt32(RegistryHive.LocalMachine, Key, "All", ref value));
            Assert.Equal(-1, value);
            value = 5;
            // A failed read returns false and leaves the ref argument as it was: 5 here, and
            // "keep" below, where a DWORD is read as a string.
            Assert.False(RegistryUtils.ReadInt32(RegistryHive.LocalMachine, Key, "Missing", ref value));
            Assert.Equal(5, value);
            string text = "keep";
            Assert.False(RegistryUtils.ReadString(RegistryHive.LocalMachine, Key, "All", ref text));
            Assert.Equal("keep", text);

            int number = 0;
            string word = "";
            double ratio = 1.5;
            // Read works for int and string arguments. A double is refused, so the call returns
            // false and ratio keeps 1.5.
            Assert.True(RegistryUtils.Read(RegistryHive.LocalMachine, Key, "All", ref number));
            Assert.True(RegistryUtils.Read(RegistryHive.LocalMachine, Key, "Text", ref word));
            Assert.False(RegistryUtils.Read(RegistryHive.LocalMachine, Key, "All", ref ratio));
            Assert.Equal(-1, number);
            Assert.Equal("abc", word);
            Assert.Equal(1.5, ratio);

            // With a value name, KeyExists checks the value: true for a DWORD or a string, false
            // for a missing value or a missing key.
            Assert.True(RegistryUtils.KeyExists(RegistryHive.LocalMachine, Key, "All"));
            Assert.True(RegistryUtils.KeyExists(RegistryHive.LocalMachine, Key, "Text"));
            Assert.False(RegistryUtils.KeyExists(RegistryHive.LocalMachine, Key, "Missing"));
            Assert.False(RegistryUtils.KeyExists(RegistryHive.LocalMachine, @"Software\Tests\Missing"));
        }

        [Fact]
        public void KeyNotificationSignalsAfterAChange()
        {
            RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "Notify", 1);
            IntPtr handle = IntPtr.Zero;
            // Success is reported as 0, and the handle is then used for registration until
            // CloseKey.
            Assert.Equal(0, RegistryUtils.OpenKeyForNotification(RegistryHive.LocalMachine, Key, ref handle));
            using (AutoResetEvent changed = new AutoResetEvent(false))
            {
                Assert.Equal(0, RegistryUtils.RegisterForKeyNotification(handle, changed.SafeWaitHandle));
                // No signal is expected without a change, then one within five seconds of a write
                // under the key.
                Assert.False(changed.WaitOne(300));
                RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "Notify", 2);
                Assert.True(changed.WaitOne(5000));
                Assert.Equal(0, RegistryUtils.RegisterForKeyNotification(handle, changed.SafeWaitHandle));
                Assert.Equal(0, RegistryUtils.CloseKey(handle));
            }

            IntPtr missing = IntPtr.Zero;
            // A missing key gives the nonzero code 2 and leaves the handle zero.
            Assert.Equal(2, RegistryUtils.OpenKeyForNotification(RegistryHive.LocalMachine, @"Software\Tests\Missing", ref missing));
            Assert.Equal(IntPtr.Zero, missing);
        }

        [Fact]
        public void RegistryNames()
        {
            // The method is called by reflection and compared through Convert.ToInt32, so the test
            // never has to name its return type.
            MethodInfo getHiveAsEnum = typeof(RegistryUtils).GetMethod("GetHiveAsEnum");
            foreach (RegistryHive hive in Enum.GetValues(typeof(RegistryHive)))
            {
                // For every RegistryHive member, the name round-trips through LookupHive, and both
                // the enum form and the pointer form hold the hive's number.
                Assert.Equal(hive, RegistryUtils.LookupHive(RegistryUtils.GetHiveAsString(hive)));
                Assert.Equal((int)hive, Convert.ToInt32(getHiveAsEnum.Invoke(null, new object[] { hive })));
                Assert.Equal((long)(int)hive, RegistryUtils.GetHiveAsInt32(hive).ToInt64());
            }
            // An abbreviation such as HKLM is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => RegistryUtils.LookupHive("HKLM"));

            string key = RegistryUtils.GetKeyAsString(RegistryHive.LocalMachine, @"Software\A");
            Assert.StartsWith("[HKEY_LOCAL_MACHINE", key);
            Assert.EndsWith(@"Software\A]", key);
            // The value line follows the key line after a newline. An empty value name prints as
            // @, then = and the type name. When a value is given, a colon and the value follow, as
            // in Level=System.Int32:5.
            Assert.Equal(key + "\n@=System.Int32", RegistryUtils.GetKeyAndValueNameAsString(RegistryHive.LocalMachine, @"Software\A", "", typeof(int)));
            Assert.Equal(key + "\nLevel=System.Int32:5", RegistryUtils.GetKeyAndValueAsString(RegistryHive.LocalMachine, @"Software\A", "Level", 5));

            Assert.True(RegistryUtils.CheckType(1));
            Assert.True(RegistryUtils.CheckType("a"));
            Assert.False(RegistryUtils.CheckType(1.5));
            // A null string fails the check; the type argument is given explicitly because null
            // alone carries no type.
            Assert.False(RegistryUtils.CheckType<string>(null));
        }

        [Flags]
        private enum Switch
        {
            [Description("Switched off")] Off = 1,
            [Description("Switched on")] On = 2
        }

        [Fact]
        public void SyncDefinitions()
        {
            RegistryUtils.WriteInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "StripTest", 0x4000000A);
            // Stripping CloseFollow from 0x4000000A is expected to leave 0x40000002: bit 0x8 is
            // cleared and the rest are kept.
            GlobalDefinitions.StripRegMonitorValue("StripTest", (int)GlobalDefinitions.UtilValues.CloseFollow);
            int value = 0;
            RegistryUtils.ReadInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "StripTest", ref value);
            Assert.Equal(0x40000002, value);
            // Stripping a value that does not exist must not create it.
            GlobalDefinitions.StripRegMonitorValue("StripMissing", 8);
            Assert.False(RegistryUtils.KeyExists(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "StripMissing"));

            Assert.Equal("Switched on", Switch.On.GetDescription());
            // GetDescription gives null for a combined flags value and for a member without a
            // Description attribute.
            Assert.Null((Switch.Off | Switch.On).GetDescription());
            Assert.Null(GlobalDefinitions.UtilValues.ClassicMode.GetDescription());

            Environment.SetEnvironmentVariable("ProgramFiles(x86)", @"C:\Program Files (x86)");
            // Is64BitOs follows the ProgramFiles(x86) environment variable. When it is present the
            // result is true; setting it to null removes it, giving false.
            Assert.True(GlobalDefinitions.Is64BitOs);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
            Assert.False(GlobalDefinitions.Is64BitOs);
        }

        [Fact]
        public void LabelsComeFromTheRegisteredStringTable()
        {
            LocalizableStrings labels = LocalizableStrings.NamedStrings;
            // NamedStrings is expected to be the very table registered with LocalizationManager.
            Assert.Same(labels, LocalizationManager.LocalizationTable);
            Assert.Equal("OK", labels.OkString);
            Assert.Equal(" Off", labels.Off);
            Assert.Equal("Movie", labels.Movie);
            Assert.Equal("Only My Voice", labels.OnlyMyVoice);
            // IsSlice swaps OnlyMyVoice for the bypass text. It is static, so it is reset in
            // finally for the other tests.
            AppSettings.IsSlice = true;
            try
            {
                Assert.Equal("Bypass", labels.OnlyMyVoice);
            }
            finally
            {
                AppSettings.IsSlice = false;
            }
        }

        [Fact]
        public void CultureDependentLabels()
        {
            LocalizableStrings labels = LocalizableStrings.NamedStrings;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The culture is set on the current thread and restored in finally. en-GB gives
                // the cancellation wording and a non-empty external mic label; de-DE gives the
                // reduction wording and an empty one.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                Assert.Equal("Microphone Noise Cancellation", labels.MicNoiseCancellation);
                Assert.NotEmpty(labels.ExternalMicSsp);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("Microphone Noise Reduction", labels.MicNoiseCancellation);
                Assert.Equal("Speaker Noise Reduction", labels.SpeakerNoiseCancellation);
                Assert.Equal("", labels.ExternalMicSsp);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SetLocaleLoadsTheLanguagePackAndTheLabelsFollow()
        {
            // The pack goes into Languages\de-DE beside SetLocalization's assembly, under the name
            // LocaleDLLName. It holds one resource set with only SA_OK, so a German OK proves the
            // pack's manager is in use.
            string languages = Path.Combine(Path.GetDirectoryName(typeof(SetLocalization).Assembly.Location), "Languages");
            string folder = Directory.CreateDirectory(Path.Combine(languages, "de-DE")).FullName;
            AssemblyBuilder pack = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(Path.GetFileNameWithoutExtension(LocalizationManager.LocaleDLLName)), AssemblyBuilderAccess.Save, folder);
            IResourceWriter resources = pack.DefineDynamicModule("Locale", LocalizationManager.LocaleDLLName).DefineResource("SmartAudio.Properties.Resources.de-DE.resources", "", ResourceAttributes.Public);
            resources.AddResource("SA_OK", "Jawohl");
            pack.Save(LocalizationManager.LocaleDLLName);
            try
            {
                // "de" is expected to be mapped to the specific culture de-DE, the folder built
                // above.
                new SetLocalization().SetLocale("de");
                Assert.Equal("Jawohl", LocalizableStrings.NamedStrings.OkString);
                Assert.Equal("de-DE", Resources.Culture.Name);
            }
            finally
            {
                // Setting null makes the ResourceManager getter build the embedded English manager
                // again on next use. The culture and the Languages folder are cleared too, so
                // later tests read English.
                Resources.ResourceManager = null;
                Resources.Culture = null;
                Directory.Delete(languages, true);
            }
        }

        [Fact]
        public void SetLocaleLogsAMissingPackOrUnknownNameAndTheTextStays()
        {
            try
            {
                // "fr" maps to fr-FR, which has no pack, so the missing path is logged and the
                // English text stays.
                string log = Host.CaptureLog(() => new SetLocalization().SetLocale("fr"));
                Assert.Contains("Languages\\fr-FR\\" + LocalizationManager.LocaleDLLName + ") not found", log);
                Assert.Equal("OK", LocalizableStrings.NamedStrings.OkString);

                log = Host.CaptureLog(() => new SetLocalization().SetLocale("no-such-language"));
                // A name that matches no culture is logged as a FATALERROR with
                // CultureNotFoundException, and the text stays English.
                Assert.Contains("FATALERROR SmartAudioApp:SetLocale: System.Globalization.CultureNotFoundException", log);
                Assert.Equal("OK", LocalizableStrings.NamedStrings.OkString);
            }
            finally
            {
                Resources.Culture = null;
            }
        }

        private class Colleague
        {
            /// <summary>
            /// Static, so deliveries can still be counted after the receiving instance is
            /// unreachable.
            /// </summary>
            public static int Calls;
            public readonly List<object> Received = new List<object>();

            public void OnMessage(object parameter)
            {
                Calls++;
                Received.Add(parameter);
            }

            public static void OnStatic(object parameter)
            {
            }
        }

        private class DerivedColleague : Colleague
        {
            /// <summary>
            /// Private, so derived.OnMessage in the test still binds to Colleague.OnMessage. The
            /// mediator must call that method, not one found by name on the target's type.
            /// </summary>
            private new void OnMessage(object parameter)
            {
            }
        }

        [Fact]
        public void MediatorDeliversToRegisteredColleagues()
        {
            Host.OnUiThread(() =>
            {
                Colleague colleague = new Colleague();
                FollowerMediator.Instance.Register(Messages.ContextMenuSelectionChanged, colleague.OnMessage);
                FollowerMediator.Instance.NotifyColleagues(Messages.ContextMenuSelectionChanged, "Music");
                // Notifying without a parameter delivers null. After UnregisterAll the Voice
                // notification reaches no one, so only Music and null arrive.
                FollowerMediator.Instance.NotifyColleagues(Messages.ContextMenuSelectionChanged);
                FollowerMediator.Instance.UnregisterAll(Messages.ContextMenuSelectionChanged);
                FollowerMediator.Instance.NotifyColleagues(Messages.ContextMenuSelectionChanged, "Voice");
                Assert.Equal(new object[] { "Music", null }, colleague.Received);
            });
        }

        [Fact]
        public void MediatorRules()
        {
            Host.OnUiThread(() =>
            {
                // Unregister with a new delegate over the same method removes the colleague.
                Colleague colleague = new Colleague();
                FollowerMediator.Instance.Register("unregister", colleague.OnMessage);
                // A separate delegate over the same target and method counts as the registered
                // one.
                FollowerMediator.Instance.Unregister("unregister", new Action<object>(colleague.OnMessage));
                FollowerMediator.Instance.NotifyColleagues("unregister", 1);
                Assert.Empty(colleague.Received);

                // A static method, which has no target, is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => FollowerMediator.Instance.Register("static", Colleague.OnStatic));

                // The registered method runs, though the target's own class declares one of that name.
                DerivedColleague derived = new DerivedColleague();
                FollowerMediator.Instance.Register("base", derived.OnMessage);
                FollowerMediator.Instance.NotifyColleagues("base", 2);
                Assert.Equal(new object[] { 2 }, derived.Received);

                // A colleague whose target is gone is dropped.
                Thread thread = new Thread(() => FollowerMediator.Instance.Register("gone", new Colleague().OnMessage));
                thread.Start();
                thread.Join();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                int calls = Colleague.Calls;
                FollowerMediator.Instance.NotifyColleagues("gone", 1);
                Assert.Equal(calls, Colleague.Calls);
            });
        }

        [Fact]
        public void LogWritesOneLineAnEntryThroughTrace()
        {
            string log = Host.CaptureLog(() =>
            {
                FollowerLog.Log("Source1", Severity.WARNING, "message one");
                FollowerLog.Log("Source2", Severity.FATALERROR, "message two", new InvalidOperationException("boom"));
                FollowerLog.Log("Source3", Severity.INFORMATION, new TimeoutException("late"));
            });
            // Each entry is one line: severity, then source and a colon, then the message, then
            // the exception's text after a space. An entry with only an exception puts the
            // exception where the message goes.
            string[] lines = log.TrimEnd().Split('\n');
            Assert.Equal(3, lines.Length);
            Assert.Contains("WARNING Source1: message one", lines[0]);
            Assert.Contains("FATALERROR Source2: message two System.InvalidOperationException: boom", lines[1]);
            Assert.Contains("INFORMATION Source3: System.TimeoutException: late", lines[2]);
        }
    }
}
