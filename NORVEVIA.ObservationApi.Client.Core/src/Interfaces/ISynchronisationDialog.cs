/*
 * Synchronization progress dialog: format-and-args messages, a cancelling text, and IDisposable
 * for its lifetime.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public interface ISynchronisationDialog : IDisposable
    {
        void UpdateMessage(string format, params object[] args);
        void SetCancelRequestedMessage(string cancellingText);
    }
}
