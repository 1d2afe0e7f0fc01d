/*
 * Runs as a Windows service that watches the sync values under GlobalDefinitions.AppSyncKey in
 * HKEY_LOCAL_MACHINE. It writes each change and each monitor error to the event log through
 * CxEventLog. OnStart logs an error when RegistryUtils.IsAvailable is false, but it still starts
 * every monitor. Watch builds one RegistryMonitor per value, hooks both of its events, keeps it in
 * _monitors and starts it. OnStop disposes the kept monitors and empties the list, so a later
 * OnStart builds a fresh set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;
using CxMonSvc.Util;
using FollowerCore;
using FollowerCore.Utilities;

namespace CxMonSvc
{
    /// <summary>
    /// Watches the sync values under HKEY_LOCAL_MACHINE\GlobalDefinitions.AppSyncKey and writes
    /// each change to the event log.
    /// </summary>
    class CxService : ServiceBase
    {
        public const string CxServiceName = "CxMonSvc";

        private readonly List<IDisposable> _monitors = new List<IDisposable>();

        public CxService()
        {
            ServiceName = CxServiceName;
        }

        protected override void OnStart(string[] args)
        {
            if (!RegistryUtils.IsAvailable())
            {
                CxEventLog.Log("CxService::OnStart Utility service (CxUtilSvc) is not available", EventLogEntryType.Error);
            }
            // T is inferred from the default, so the six integer values get RegistryMonitor<int>
            // and the app-close value gets RegistryMonitor<string>.
            Watch(GlobalDefinitions.SyncModeValue, 0);
            Watch(GlobalDefinitions.SyncSspValue, 0);
            Watch(GlobalDefinitions.SyncIbnrValue, 0);
            Watch(GlobalDefinitions.SyncMicValue, 0);
            Watch(GlobalDefinitions.SyncJackValue, 0);
            Watch(GlobalDefinitions.SyncUtilValue, 0);
            Watch(GlobalDefinitions.SyncAppCloseValue, "");
        }

        protected override void OnStop()
        {
            foreach (IDisposable monitor in _monitors)
            {
                monitor.Dispose();
            }
            _monitors.Clear();
        }

        private void Watch<T>(string valueName, T defaultValue)
        {
            RegistryMonitor<T> monitor = new RegistryMonitor<T>(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, valueName, defaultValue);
            monitor.RegistryKeyChangedEvent += (sender, e) =>
            {
                RegistryMonitor<T>.RegistryValueEventArgs args = (RegistryMonitor<T>.RegistryValueEventArgs)e;
                CxEventLog.Log(string.Format("{0} {1}: before = '{2}', after = '{3}'", monitor._registryValueName, args.type, args.valueBefore, args.valueAfter), EventLogEntryType.Information);
            };
            monitor.ErrorEvent += (sender, e) =>
            {
                CxEventLog.Log(string.Format("{0} monitor error: {1}", monitor._registryValueName, e.GetException()), EventLogEntryType.Error);
            };
            // The monitor is kept before Start, so OnStop disposes it whatever Start returns.
            _monitors.Add(monitor);
            monitor.Start();
        }
    }
}
