/*
 * Exposes the active session and raises events when it is replaced, when a new session is
 * requested, and for log output.
 */
using System;
using Braratec.Transfer;

namespace Braratec.Transfer
{
    public interface ITransferSessionService
    {
        event Action<string> LogMessage;
        event EventHandler<SessionRequestedEventArgs> SessionRequested;
        event EventHandler<ValueChangedEventArgs<ITransferSession>> CurrentSessionChanged;
        ITransferSession CurrentSession { get; }
    }
}
