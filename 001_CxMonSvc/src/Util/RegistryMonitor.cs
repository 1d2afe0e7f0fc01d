/*
 * Watches one registry value of type T on a background thread and raises RegistryKeyChangedEvent
 * with the old and new value when it is added, deleted or changed. The constructor checks T
 * through RegistryUtils and writes the default value when the value is absent. Start then launches
 * the thread only if the value exists. The thread opens the key, reads a baseline, and loops: it
 * registers a change notification, then waits on either that notification or the terminate event
 * set by Stop. Failures inside the thread go to ErrorEvent, and PauseNotifications suppresses both
 * events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.IO;
using FollowerCore.Utilities;

namespace CxMonSvc.Util
{
    public class RegistryMonitor<T> : IDisposable
    {
        private object _threadLock = new object();
        /// <summary>
        /// Set by Stop to end the thread loop; Start resets it before each new thread, so an
        /// earlier stop does not end the new thread at once.
        /// </summary>
        private ManualResetEvent _eventTerminate = new ManualResetEvent(false);

        #region Events

        public enum EventType
        {
            ValueAdded = 0,
            ValueDeleted,
            ValueModified,
            NoChange
        }

        public class RegistryValueEventArgs : EventArgs
        {
            public EventType type;
            public T valueBefore;
            public T valueAfter;

            public RegistryValueEventArgs(EventType type, T valueBefore, T valueAfter)
            {
                this.type = type;
                this.valueBefore = valueBefore;
                this.valueAfter = valueAfter;
            }
        }

        public event EventHandler RegistryKeyChangedEvent;

        protected virtual void OnRegistryKeyChanged(RegistryValueEventArgs args)
        {
            // Paused changes are not queued: the thread still advances its baseline, so a change
            // made during the pause is never reported afterwards.
            if (_pausedNotifying) return;
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null reference.
            EventHandler eChanged = RegistryKeyChangedEvent;
            if (eChanged != null)
            {
                eChanged(this, args);
            }
        }

        public event ErrorEventHandler ErrorEvent;

        protected virtual void OnError(Exception e)
        {
            if (_pausedNotifying) return;
            ErrorEventHandler eError = ErrorEvent;
            if (eError != null)
            {
                eError(this, new ErrorEventArgs(e));
            }
        }

        #endregion

        #region Constructors, Destructors

        public RegistryMonitor(Microsoft.Win32.RegistryHive registryHive, string keyPath, string valueName, T defaultValue)
        {
            _registryHive = registryHive;
            _registryKey = keyPath;
            _registryValueName = valueName;
            _defaultValue = defaultValue;
            _pausedNotifying = false;

            // Throws before anything is written when RegistryUtils rejects the default value for
            // T.
            if (!RegistryUtils.CheckType<T>(defaultValue))
            {
                throw new ArgumentException();
            }

            if (!RegistryUtils.KeyExists(registryHive, keyPath, valueName))
            {
                // Strings are stored as string values; any other T is stored as a 32-bit integer
                // through Convert.ToInt32.
                if (_defaultValue.GetType() == typeof(string))
                {
                    RegistryUtils.WriteString(registryHive, keyPath, valueName, defaultValue.ToString());
                }
                else
                {
                    RegistryUtils.WriteInt32(registryHive, keyPath, valueName, Convert.ToInt32(defaultValue));
                }
            }
        }

        #endregion

        public void Dispose()
        {
            // Stop runs before _disposed is set because Stop itself throws once disposed, so a
            // second Dispose throws ObjectDisposedException.
            Stop();
            _disposed = true;
            GC.SuppressFinalize(this);

        }

        public bool IsMonitoring
        {
            // True from Start until the thread clears _thread on exit, including exit after an
            // error.
            get { return _thread != null; }
        }

        public bool PauseNotifications
        {
            get
            {

                if (_disposed) { throw new ObjectDisposedException(null, "This instance is already disposed"); }
                return _pausedNotifying;
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(null, "This instance is already disposed"); }
                _pausedNotifying = value;
            }
        }


        public bool Start()
        {
            if (_disposed) { throw new ObjectDisposedException(null, "This instance is already disposed"); }

            // Returns false without starting when the value is missing, for example if it was
            // deleted after construction.
            if (!RegistryUtils.KeyExists(_registryHive, _registryKey, _registryValueName))
            {
                return false;
            }
            lock (_threadLock)
            {
                // A second Start while the thread runs creates nothing, but still logs and returns
                // true.
                if (!IsMonitoring)
                {
                    _eventTerminate.Reset();

                    _thread = new Thread(new ThreadStart(MonitorThread));
                    _thread.IsBackground = true;
                    _thread.Start();
                }
            }
            CxEventLog.Log(string.Format("RegistryMonitor::Start Key = {0}", _registryValueName), System.Diagnostics.EventLogEntryType.Information);
            return true;
        }

        /// <summary>
        /// Stops the monitoring thread and returns once it has terminated. Has no effect if the monitor has not been started.
        /// </summary>
        public void Stop()
        {
            if (_disposed) { throw new ObjectDisposedException(null, "This instance is already disposed"); }
            // Unpausing here means a later Start reports changes again without the caller
            // resetting the flag.
            _pausedNotifying = false;

            lock (_threadLock)
            {
                Thread thread = _thread;
                if (thread != null)
                {
                    _eventTerminate.Set();
                    // Join waits until the loop sees the terminate event and closes its handles;
                    // holding the lock keeps a concurrent Start from creating a second thread
                    // meanwhile.
                    thread.Join();
                }
            }
            CxEventLog.Log(string.Format("RegistryMonitor::Stop Key = {0}", _registryValueName), System.Diagnostics.EventLogEntryType.Information);
        }

        #region Private members

        #region Thread loop and setup

        private Microsoft.Win32.RegistryHive _registryHive;
        private string _registryKey;
        public string _registryValueName;
        private T _defaultValue;
        private bool _pausedNotifying;

        private Thread _thread;
        private bool _disposed;

        private void MonitorThread()
        {
            try
            {
                ThreadLoop();
            }
            catch (Exception e)
            {
                OnError(e);
            }
            // Cleared on every exit path, so IsMonitoring turns false and Start may create a fresh
            // thread.
            _thread = null;
        }

        private void ThreadLoop()
        {
            IntPtr key = IntPtr.Zero;
            // A nonzero result is a Win32 error code; the Win32Exception thrown for it reaches
            // subscribers through OnError in MonitorThread.
            int result = RegistryUtils.OpenKeyForNotification(_registryHive, _registryKey, ref key);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }

            T value;
            bool keyExists;

            value = _defaultValue;
            // Baseline for later comparisons; keyExists records whether the value was present when
            // monitoring began.
            keyExists = RegistryUtils.Read(_registryHive, _registryKey, _registryValueName, ref value);

            //We use the EventObj to tell when the Windows Event has been fired, or when
            //we've been asked to terminate.
            AutoResetEvent eventObj = new AutoResetEvent(false);

            try
            {
                // Index 0 is the change notification and index 1 termination; the WaitAny check
                // below depends on this order.
                WaitHandle[] eventList = new WaitHandle[] { eventObj, _eventTerminate };

                //Loop until we've been asked to terminate.
                while (!_eventTerminate.WaitOne(0, true))
                {
                    //Register for Windows Event.
                    Microsoft.Win32.SafeHandles.SafeWaitHandle eventHandle = eventObj.SafeWaitHandle;
                    // Registered again on each pass so every wait has a pending notification for
                    // the next change.
                    result = RegistryUtils.RegisterForKeyNotification(key, eventHandle);

                    if (result != 0)
                    {
                        throw new Win32Exception(result);
                    }

                    //Wait until either one is asynchronously signalled.
                    if (WaitHandle.WaitAny(eventList) == 0)
                    {
                        //Registry key has been updated.
                        T currentValue = _defaultValue;
                        bool currentKeyExists = RegistryUtils.Read(_registryHive, _registryKey, _registryValueName, ref currentValue);

                        // Present both times gives ValueModified, present then absent
                        // ValueDeleted, absent then present ValueAdded.
                        EventType eventType = GetEventType(keyExists, currentKeyExists);

                        // A signal that leaves presence and data unchanged raises nothing, for
                        // example a rewrite of the same data.
                        if ((keyExists != currentKeyExists) || (!EqualityComparer<T>.Default.Equals(value, currentValue)))
                        {
                            RegistryValueEventArgs args = new RegistryValueEventArgs(eventType, value, currentValue);
                            // Fire our notification event.
                            OnRegistryKeyChanged(args);

                            // The baseline advances only after a reported difference, so the next
                            // comparison is against the last reported state.
                            keyExists = currentKeyExists;
                            value = currentValue;
                        }
                    }
                }
            }
            finally
            {
                //Close the registry key we opened.
                if (key != IntPtr.Zero)
                {
                    RegistryUtils.CloseKey(key);
                }
                // Closed after the key, which ends the registration that signals it.
                eventObj.Close();
            }
        }
        private EventType GetEventType(bool before, bool after)
        {
            if (before && after)
                return EventType.ValueModified;
            else if (before && !after)
                return EventType.ValueDeleted;
            else if (!before && after)
                return EventType.ValueAdded;
            // Reached only when the value was absent both before and after.
            return EventType.NoChange;
        }
        #endregion

        #endregion
    }
}
