/*
 * Event data for ConnectionStateEvent. The constructor's four values are stored once, in
 * properties whose setters are private to this class.
 */
using System;

namespace Normero.ConnectionHandling
{
    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionStateEventArgs(UIHandlingMode mode, State state, object data, string message)
        {
            this.Mode = mode;
            this.State = state;
            this.Data = data;
            this.Message = message;
        }

        public UIHandlingMode Mode { get; private set; }
        public State State { get; private set; }
        public object Data { get; private set; }
        public string Message { get; private set; }
    }
}
