using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using CxUtilSvc;
using FollowerCore.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What Windows gives the program here: the utility service's helper (the stand-in, handed in
    /// as COM activation would), the event log, and a UI thread with a Dispatcher.
    /// </summary>
    static class Host
    {
        public static readonly RegistryHelperStandIn Helper = RegistryHelperStandIn.HandToRegistryUtils();

        private static readonly BlockingCollection<Action> _uiWork = new BlockingCollection<Action>();

        static Host()
        {
            new Thread(() =>
            {
                Dispatcher.CurrentDispatcher.VerifyAccess();
                foreach (Action action in _uiWork.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();
        }

        public static void UseUtilityService()
        {
            Assert.True(RegistryUtils.IsAvailable());
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        public static bool EventLogged(string text, EventLogEntryType type)
        {
            return WaitFor(() =>
            {
                try
                {
                    return new EventLog("Application").Entries.Cast<EventLogEntry>().Any(e => e.EntryType == type && e.Message.Contains(text));
                }
                catch (Exception)
                {
                    // Mono's file event log fails on an entry that is being written: look again.
                    return false;
                }
            });
        }

        /// <summary>
        /// What FollowerLog wrote through Trace while the action ran.
        /// </summary>
        public static string CaptureLog(Action action)
        {
            StringWriter writer = new StringWriter();
            TraceListener listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Runs the action on the UI thread, where the mediator is created and used.
        /// </summary>
        public static void OnUiThread(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _uiWork.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
        }
    }
}
