/*
 * Adapts an Action to INotifyDisposed: Create wraps the action, and each NotifyDisposed call runs
 * it again.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class NotifyDisposedAction : INotifyDisposed
    {
        private readonly Action _action;

        /// <summary>
        /// Protected, so outside code goes through Create or a subclass; a null action is rejected
        /// here rather than when notifying.
        /// </summary>
        protected NotifyDisposedAction(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            _action = action;
        }

        public void NotifyDisposed()
        {
            _action();
        }

        public static INotifyDisposed Create(Action action)
        {
            return new NotifyDisposedAction(action);
        }
    }
}
