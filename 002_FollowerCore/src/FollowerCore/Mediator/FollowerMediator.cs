using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Threading;
using FollowerCore.Utilities;


namespace FollowerCore.Mediator
{
    #region FollowerMediator

    /// <summary>
    /// This class provides a way for objects to send messages
    /// to each other without having a reference to the object
    /// (loose coupling by using a common medium).
    /// 
    /// It relies on the .NET 3.0 Dispatcher.
    /// </summary>
    public class FollowerMediator : DispatcherObject
    {
        #region Fields
        /// <summary>
        /// Stores a Dictionary of Message Types and
        /// a List of Actions ("Colleagues").
        /// </summary>
        private readonly MessageToActionsMap _messageToCallbacksMap;

        /// <summary>
        /// Static instance of this class.
        /// </summary>
        private static FollowerMediator _Instance;
        #endregion

        #region Properties

        /// <summary>
        /// The mediator is created on first read, so the thread that first reads Instance owns the
        /// Dispatcher that every later notification is delivered on.
        /// </summary>
        public static FollowerMediator Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new FollowerMediator();
                }
                return _Instance;
            }
        }
        #endregion

        /// <summary>
        /// The map is allocated only on the instance that becomes the shared one, and the first
        /// instance constructed is kept for all later reads of Instance.
        /// </summary>
        public FollowerMediator()
        {
            if (_Instance == null)
            {
                // This class relies heavily on the .NET 3.0
                // Dispatcher, so we must ensure it is accessible.
                if (Dispatcher == null)
                {
                    throw new InvalidOperationException(
                        "Cannot create Mediator on a thread that does not have a Dispatcher.");
                }

                // Allocate our Dictionary.
                _messageToCallbacksMap = new MessageToActionsMap();

                _Instance = this;
            }

        }

        /// <summary>
        /// Adds a Message type and Colleague's
        /// callback to the Dictionary.
        /// </summary>
        public void Register(object message, Action<object> callback)
        {
            if (message == null)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::Register()", Severity.INFORMATION, "Null message encountered");
                throw new ArgumentNullException("message");
            }

            if (callback == null)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::Register()", Severity.FATALERROR, "Null callback encountered");
                throw new ArgumentNullException("callback");
            }

            // A static method has no Target. Its WeakAction would wrap null, never report IsAlive,
            // and so would be dropped on the first notification without ever running.
            if (callback.Target == null)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::Register()", Severity.FATALERROR, "Null target encountered");
                throw new ArgumentException(
                    "The 'callback' delegate must reference an instance method.");
            }

            // The same callback registered twice is stored twice and runs twice per notification.
            _messageToCallbacksMap.AddAction(message, callback);
        }

        /// <summary>
        /// Unregister a Message type and its callback from our Dictionary.
        /// </summary>
        public void Unregister(object message, Action<object> callback)
        {
            if (message == null)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::Unregister()", Severity.INFORMATION, "Null message encountered");
                throw new ArgumentNullException("message");
            }

            if (callback == null)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::Unregister()", Severity.INFORMATION, "Null callback encountered");
                throw new ArgumentNullException("callback");
            }

            if (callback.Target == null)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::Unregister()", Severity.INFORMATION, "Null target encountered");
                throw new ArgumentException(
                    "The 'callback' delegate must reference an instance method.");
            }

            // Matching relies on WeakAction.Equals, so a different delegate over the same target
            // and method removes the stored entry.
            _messageToCallbacksMap.RemoveAction(message, callback);
        }

        /// <summary>
        /// Unregister a Message type and all of its callbacks from our Dictionary.
        /// </summary>
        public void UnregisterAll(object message)
        {
            if (message == null)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::UnregisterAll()", Severity.INFORMATION, "Null message encountered");
                throw new ArgumentNullException("message");
            }

            _messageToCallbacksMap.RemoveAllActions(message);
        }

        /// <summary>
        /// Calls all Callbacks for the specified message.
        /// </summary>
        public void NotifyColleagues(object message)
        {
            NotifyColleagues(message, null);
        }

        /// <summary>
        /// Calls all Callbacks for the specified message
        /// with the parameter supplied.
        /// </summary>
        public void NotifyColleagues(object message, object parameter)
        {
            // Exceptions, including any thrown by a callback, are logged here and not rethrown to
            // the sender.
            try
            {
                // Synchronize here according to the
                // API requirements of Register and Notify.
                if (CheckAccess())
                {
                    // The live callbacks are copied into strong delegates before any of them runs.
                    // A callback that registers or unregisters during delivery changes the map,
                    // not this list.
                    List<Action<object>> actions = _messageToCallbacksMap.GetActions(message);

                    // Peform the actions as well.
                    if (actions != null)
                    {
                        // Callbacks run in registration order. If one throws, the ones after it
                        // are skipped for this notification.
                        actions.ForEach(action =>
                        {
                            action(parameter);
                        });
                    }
                }
                else
                {
                    // From another thread, delivery is queued at Send priority and this call
                    // returns before any callback has run. The re-entered call then takes the
                    // CheckAccess branch on the UI thread.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        NotifyColleagues(message, parameter);
                    }), DispatcherPriority.Send);
                }
            }
            catch (Exception e)
            {
                FollowerLog.Log("AppFollower.Mediator.FollowerMediator::NotifyColleagues()", Severity.FATALERROR, e);
            }

        }
    }

    #endregion

    /// <summary>
    /// Provides a storage class for keeping track of messages
    /// and related WeakReferences to colleagues (callbacks).
    /// </summary>
    internal class MessageToActionsMap
    {
        /// <summary>
        /// Dictionary to maintain a list of actions to be notified
        /// for states sent.
        /// </summary>
        private readonly Dictionary<object, List<WeakAction>> _map;

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal MessageToActionsMap()
        {
            _map = new Dictionary<object, List<WeakAction>>();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Add an action to the map. If this is a new
        /// key, create a new action list as well.
        /// </summary>
        /// <param name="message">Message name.</param>
        /// <param name="callback">Colleague action (callback).</param>
        internal void AddAction(object message, Action<object> callback)
        {
            try
            {
                if (message == null)
                {
                    FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::AddAction()", Severity.WARNING, "Null message encountered");
                    throw new ArgumentNullException("message");
                }

                if (callback == null)
                {
                    FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::AddAction()", Severity.WARNING, "Null callback encountered");
                    throw new ArgumentNullException("callback");
                }

                // Create a new key for an action list if necessary.
                if (!_map.ContainsKey(message))
                    _map[message] = new List<WeakAction>();

                _map[message].Add(new WeakAction(callback));

            }
            catch (Exception e)
            {
                FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::AddAction()", Severity.FATALERROR, e.Message, e);
            }
        }

        /// <summary>
        /// Remove an action from the map.
        /// </summary>
        /// <param name="message">Message name.</param>
        /// <param name="callback">Colleague action (callback).</param>
        internal void RemoveAction(object message, Action<object> callback)
        {
            try
            {
                // Verify that the message type exists
                if (!_map.ContainsKey(message))
                {
                    FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::RemoveAction()", Severity.WARNING, "Message not found -> " + message.ToString());
                    return;
                }

                // Look for and remove the callback.
                WeakAction weakAction = new WeakAction(callback);

                // Contains and Remove compare with WeakAction.Equals: same live target by
                // reference and same method. A freshly wrapped copy of a registered callback
                // therefore matches.
                if (!_map[message].Contains(weakAction))
                {
                    FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::RemoveAction()", Severity.WARNING, "Message not found -> " + message.ToString());
                    return;
                }

                // Remove the callback. The message type itself stays.
                _map[message].Remove(weakAction);
            }
            catch (Exception e)
            {
                FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::AddAction()", Severity.FATALERROR, e.Message, e);
            }

        }

        /// <summary>
        /// Remove all actions for a message.
        /// </summary>
        /// <param name="message">Message name.</param>
        internal void RemoveAllActions(object message)
        {
            try
            {
                // Verify that the message type exists
                if (!_map.ContainsKey(message))
                {
                    // Removing an unknown message is a silent no-op.
                    return;
                }

                // Remove the message type from our dictionary.
                _map.Remove(message);
            }
            catch (Exception e)
            {
                FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::AddAction()", Severity.FATALERROR, e.Message, e);
            }
        }

        /// <summary>
        /// Looks for a given message, and if all of its actions contain valid targets,
        /// it returns the actions.  Otherwise, it removes the defunct reference.
        /// </summary>
        /// <param name="message">Message name.</param>
        /// <returns>List of Actions that need to be performed</returns>
        internal List<Action<object>> GetActions(object message)
        {
            if (message == null)
            {
                FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::GetActions()", Severity.WARNING, "Null message encountered");
                throw new ArgumentNullException("message");
            }

            // No registration for the message yields null, not an empty list. Callers must check
            // for null.
            if (!_map.ContainsKey(message))
            {
                FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::GetActions()", Severity.INFORMATION, "No colleagues found: " + message);
                return null;
            }

            List<Action<object>> actions = null;

            try
            {
                List<WeakAction> weakActions = _map[message];
                actions = new List<Action<object>>();

                for (int i = 0; i < weakActions.Count; ++i)
                {
                    WeakAction weakAction = weakActions[i];

                    // If the Callback points to a valid target then get the Action.
                    if (weakAction.IsAlive)
                    {
                        // The target can be collected after the check; its callback is then left out.
                        Action<object> action = weakAction.CreateAction();
                        if (action != null)
                        {
                            actions.Add(action);
                        }
                    }
                    // Otherwise make the WeakRef cleanup tasks.
                    else
                    {
                        // Stepping the index back keeps the next entry from being skipped. For
                        // [dead A, live B], A is removed at i = 0, i becomes -1, and the loop
                        // reads B at 0.
                        weakActions.RemoveAt(i);
                        --i;
                    }
                }

                // Verify that there are colleagues left.
                RemoveMessageIfNecessary(weakActions, message);
            }
            catch (Exception e)
            {
                FollowerLog.Log("AppFollower.Mediator.MessageToActionsMap::GetActions()", Severity.FATALERROR, e.Message, e);
                return null;
            }

            return actions;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Removes a message type and its Callbacks if there are no
        /// valid callbacks available (everyone is using WeakReferences).
        /// </summary>
        private void RemoveMessageIfNecessary(List<WeakAction> weakActions, object message)
        {
            // An emptied list removes the key, so a later GetActions returns null and a later
            // AddAction starts a fresh list.
            if (weakActions.Count == 0)
            {
                _map.Remove(message);
            }
        }
        #endregion
    }

    #region WeakAction
    /// <summary>
    /// This class makes it possible for a Message Receiver or Messenger
    /// to maintain only a weak reference to a callback, so the source of
    /// the Callback can be garbage collected.  Without WeakReferences,
    /// the mediator could just store direct references to the delegates,
    /// but this would hold onto them and leak them.
    /// </summary>
    internal class WeakAction : WeakReference
    {
        /// <summary>
        /// We must store MethodInfo in order to generate our Actions.
        /// </summary>
        private readonly System.Reflection.MethodInfo _method;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal WeakAction(Action<object> action)
            : base(action.Target)
        {
            _method = action.Method;
        }

        /// <summary>
        /// Two weak actions are equal when they reference the same target and method.
        /// </summary>
        public override bool Equals(object obj)
        {
            WeakAction other = obj as WeakAction;
            // Targets are compared by reference, so two distinct receivers that are equal by value
            // still count as separate registrations.
            return other != null && ReferenceEquals(Target, other.Target) && Equals(_method, other._method);
        }

        public override int GetHashCode()
        {
            // Only the method feeds the hash, because the target can be collected and would change
            // the hash while the object sits in a collection. Equal actions still share a method,
            // so they hash alike.
            return _method != null ? _method.GetHashCode() : 0;
        }

        /// <summary>
        /// Creates a generic Action for us that we can keep a WeakReference to.
        /// </summary>
        /// <remarks>
        /// This is derived from Delegate, which accepts a variable amount of
        /// parameters.  By constraining the Associative delegates to accepting a
        /// single parameter, the following code could be further constrained and simplified,
        /// in the name of performance.
        /// </remarks>
        internal Action<object> CreateAction()
        {
            // Make sure we are still alive.
            object target = Target;
            if (target == null) 
                return null;

            try
            {
                // The delegate is rebuilt from the stored method against the live target on every
                // call. Only a method taking a single object parameter binds to Action<object>.
                return Delegate.CreateDelegate(typeof(Action<object>), target, _method) as Action<object>;
            }
            catch (Exception e)
            {
                FollowerLog.Log("AppFollower.Mediator.WeakAction::CreateAction()", Severity.FATALERROR, "Failed to create message callback delegate" + e.Message, e);
                return null;
            }
        }
    }
    #endregion
}
