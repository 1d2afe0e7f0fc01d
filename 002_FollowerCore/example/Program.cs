using System;
using System.Diagnostics;
using System.Windows.Threading;
using FollowerCore;
using FollowerCore.Mediator;
using FollowerCore.Utilities;

namespace Example
{
    /// <summary>
    /// What a follower application does with FollowerCore. Usage: Example.exe [language]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // FollowerLog writes through Trace; show its lines on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            Console.WriteLine("Utility service available: " + RegistryUtils.IsAvailable());

            // The mediator belongs to the thread's Dispatcher, which a WPF application's UI thread has.
            Dispatcher.CurrentDispatcher.VerifyAccess();
            FollowerMediator.Instance.Register(Messages.ContextMenuSelectionChanged, new Program().OnSelectionChanged);
            FollowerMediator.Instance.NotifyColleagues(Messages.ContextMenuSelectionChanged, "Music");

            PrintLabels();
            if (args.Length > 0)
            {
                new SetLocalization().SetLocale(args[0]);
                PrintLabels();
            }
        }

        private void OnSelectionChanged(object parameter)
        {
            Console.WriteLine("Colleague notified: " + parameter);
        }

        private static void PrintLabels()
        {
            LocalizableStrings labels = LocalizableStrings.NamedStrings;
            Console.WriteLine("Labels: {0} | {1} | {2} | {3} | {4}", labels.OkString, labels.CancelString, labels.Music, labels.OnlyMyVoice, labels.ErrorOccured);
        }
    }
}
