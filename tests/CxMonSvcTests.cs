/*
 * Exercises the CxMonSvc executable by reflection, because CxService is not public. The tests
 * build the service, call its protected OnStart and OnStop, find its installer and run its entry
 * point with switches. The RegistryMonitor tests change values under HKEY_LOCAL_MACHINE through
 * RegistryUtils. They then take the resulting events from a BlockingCollection with a five-second
 * timeout, so each step waits for its own notification in order. xUnit makes a new instance for
 * each test, so the constructor's Host.UseUtilityService call runs before every one.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using CxMonSvc.Util;
using FollowerCore;
using FollowerCore.Utilities;
using Xunit;

namespace Tests
{
    public class CxMonSvcTests
    {
        private const string Key = @"Software\Tests\Monitor";
        /// <summary>
        /// RegistryMonitor&lt;int&gt; is a public type of the executable, so its assembly is the
        /// handle for reaching the non-public CxService by name.
        /// </summary>
        private static readonly Assembly Exe = typeof(RegistryMonitor<int>).Assembly;

        public CxMonSvcTests()
        {
            Host.UseUtilityService();
        }

        private static ServiceBase NewService()
        {
            return (ServiceBase)Activator.CreateInstance(Exe.GetType("CxMonSvc.CxService"));
        }

        /// <summary>
        /// OnStart and OnStop are protected. Looking them up on ServiceBase and invoking them on
        /// the instance runs CxService's overrides through virtual dispatch. The name must match
        /// exactly one method, or GetMethod throws AmbiguousMatchException.
        /// </summary>
        private static void Call(ServiceBase service, string method, params object[] args)
        {
            typeof(ServiceBase).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        /// <summary>
        /// The key and the value must both exist: a missing key leaves subKey null, and a missing
        /// value makes DeleteValue throw ArgumentException.
        /// </summary>
        private static void DeleteValue(string key, string valueName)
        {
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(key, true))
            {
                subKey.DeleteValue(valueName);
            }
        }

        /// <summary>
        /// Takes the next queued event and fails after five seconds, so events must arrive in the
        /// order the test expects them.
        /// </summary>
        private static void AssertNext<T>(BlockingCollection<RegistryMonitor<T>.RegistryValueEventArgs> events, RegistryMonitor<T>.EventType type, T before, T after)
        {
            RegistryMonitor<T>.RegistryValueEventArgs args;
            Assert.True(events.TryTake(out args, 5000), "no event");
            Assert.Equal(type, args.type);
            Assert.Equal(before, args.valueBefore);
            Assert.Equal(after, args.valueAfter);
        }

        [Fact]
        public void ServiceWatchesTheSyncValuesAndLogsEachChange()
        {
            // Clears the sync key so that only the jack value, set to 1 just after, exists when
            // the monitors start. Passing false keeps DeleteSubKeyTree from throwing when the key
            // is absent.
            Registry.LocalMachine.DeleteSubKeyTree(GlobalDefinitions.AppSyncKey, false);
            RegistryUtils.WriteInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, GlobalDefinitions.SyncJackValue, 1);
            ServiceBase service = NewService();
            Call(service, "OnStart", new object[] { new string[0] });
            try
            {
                foreach (string name in new[] { GlobalDefinitions.SyncModeValue, GlobalDefinitions.SyncSspValue, GlobalDefinitions.SyncIbnrValue, GlobalDefinitions.SyncMicValue, GlobalDefinitions.SyncUtilValue, GlobalDefinitions.SyncAppCloseValue })
                {
                    Assert.True(Host.EventLogged("RegistryMonitor::Start Key = " + name, EventLogEntryType.Information), name);
                }
                RegistryUtils.WriteInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, GlobalDefinitions.SyncJackValue, 2);
                // The text follows the format in CxService.Watch: value name, event type, then
                // before and after in quotes. Here before is 1, from the write before OnStart, and
                // after is 2, from this write.
                Assert.True(Host.EventLogged("JackStatus ValueModified: before = '1', after = '2'", EventLogEntryType.Information));
                RegistryUtils.WriteString(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, GlobalDefinitions.SyncAppCloseValue, "player.exe");
                // Before is empty because the app-close monitor was given "" as its default.
                Assert.True(Host.EventLogged("FollowerAppToClose ValueModified: before = '', after = 'player.exe'", EventLogEntryType.Information));
            }
            finally
            {
                // Stopping in finally disposes the monitors even when an assertion fails, so they
                // do not keep watching the key during later tests.
                Call(service, "OnStop");
            }
            Assert.True(Host.EventLogged("RegistryMonitor::Stop Key = " + GlobalDefinitions.SyncAppCloseValue, EventLogEntryType.Information));
        }

        [Fact]
        public void InstallFindsTheServiceInstallerInTheExe()
        {
            // ManagedInstallerClass.InstallHelper is not implemented on Mono: check what it would run.
            Type type = Exe.GetTypes().Single(t => t.GetCustomAttributes<RunInstallerAttribute>().Any(a => a.RunInstaller));
            Installer installer = (Installer)Activator.CreateInstance(type);
            ServiceInstaller serviceInstaller = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(NewService().ServiceName, serviceInstaller.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, serviceInstaller.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
        }

        [Fact]
        public void UninstallAndUnknownSwitchesDoNotRunTheService()
        {
            TextWriter console = Console.Out;
            TextWriter error = Console.Error;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                // Both switches are expected to return without writing to either stream. Standard
                // output and standard error share one StringWriter, and both are restored in
                // finally.
                Exe.EntryPoint.Invoke(null, new object[] { new[] { "/uninstall" } });
                Exe.EntryPoint.Invoke(null, new object[] { new[] { "/unknown" } });
            }
            finally
            {
                Console.SetOut(console);
                Console.SetError(error);
            }
            Assert.Equal("", output.ToString());
        }

        [Fact]
        public void MonitorReportsEachChangeWithBeforeAndAfter()
        {
            BlockingCollection<RegistryMonitor<int>.RegistryValueEventArgs> events = new BlockingCollection<RegistryMonitor<int>.RegistryValueEventArgs>();
            using (RegistryMonitor<int> monitor = new RegistryMonitor<int>(RegistryHive.LocalMachine, Key, "Level", 4))
            {
                monitor.RegistryKeyChangedEvent += (sender, e) => events.Add((RegistryMonitor<int>.RegistryValueEventArgs)e);
                Assert.True(monitor.Start());
                Assert.True(monitor.IsMonitoring);

                RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "Level", 9);
                // Level starts at the constructor's default 4, so the first write is a
                // modification from 4 to 9. Deleting then reports 9 to 0, and writing again
                // reports an addition from 0 to 6.
                AssertNext(events, RegistryMonitor<int>.EventType.ValueModified, 4, 9);
                DeleteValue(Key, "Level");
                AssertNext(events, RegistryMonitor<int>.EventType.ValueDeleted, 9, 0);
                RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "Level", 6);
                AssertNext(events, RegistryMonitor<int>.EventType.ValueAdded, 0, 6);

                // No event while paused, and the baseline still moves.
                monitor.PauseNotifications = true;
                RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "Level", 7);
                // Gives the paused write time to be noticed; the next event then shows 7, not 6,
                // as its before value.
                Thread.Sleep(1000);
                monitor.PauseNotifications = false;
                RegistryUtils.WriteInt32(RegistryHive.LocalMachine, Key, "Level", 8);
                AssertNext(events, RegistryMonitor<int>.EventType.ValueModified, 7, 8);

                monitor.Stop();
                Assert.False(monitor.IsMonitoring);
            }
        }

        [Fact]
        public void MonitorDefaultStartAndErrorRules()
        {
            // The default is written only when the value is missing.
            RegistryUtils.WriteString(RegistryHive.LocalMachine, Key, "Name", "kept");
            using (RegistryMonitor<string> monitor = new RegistryMonitor<string>(RegistryHive.LocalMachine, Key, "Name", "default"))
            {
                string name = "";
                Assert.True(RegistryUtils.ReadString(RegistryHive.LocalMachine, Key, "Name", ref name));
                Assert.Equal("kept", name);

                // Start is false when the value is missing.
                DeleteValue(Key, "Name");
                Assert.False(monitor.Start());
                Assert.False(monitor.IsMonitoring);
            }
            // A double monitor is refused at construction, as RegistryUtils.CheckType(1.5) is
            // false in FollowerCoreTests.
            Assert.Throws<ArgumentException>(() => new RegistryMonitor<double>(RegistryHive.LocalMachine, Key, "Ratio", 1.5));

            // The default lands in HKEY_CLASSES_ROOT; the advapi32 stand-in serves HKEY_LOCAL_MACHINE
            // only, so opening the key for notification fails and the error ends monitoring.
            BlockingCollection<Exception> errors = new BlockingCollection<Exception>();
            using (RegistryMonitor<int> monitor = new RegistryMonitor<int>(RegistryHive.ClassesRoot, Key, "Level", 3))
            {
                // Construction alone writes the default 3 into HKEY_CLASSES_ROOT, before Start is
                // called.
                Assert.Equal(3, Registry.GetValue(@"HKEY_CLASSES_ROOT\" + Key, "Level", null));
                monitor.ErrorEvent += (sender, e) => errors.Add(e.GetException());
                // Start still returns true; the failure comes later through ErrorEvent.
                Assert.True(monitor.Start());
                Exception error;
                Assert.True(errors.TryTake(out error, 5000));
                Assert.IsType<Win32Exception>(error);
                // IsMonitoring turns false after the error rather than at once, so the test waits
                // for it.
                Assert.True(Host.WaitFor(() => !monitor.IsMonitoring));
            }
        }
    }
}
