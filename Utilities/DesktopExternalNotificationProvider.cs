/*
 * Signals connection state to other processes through a named, manual-reset system event:
 * IndicateConnected sets it, IndicateDisconnected resets it, and waiters stay released until a
 * reset.
 */
using System.Threading;

namespace Normero.Utilities
{
    public class DesktopExternalNotificationProvider : IExternalNotificationProvider
    {
        private const string connectedEventName = "NormeroConnected";

        private EventWaitHandle connectedEventWaitHandle = 
           new EventWaitHandle(false, EventResetMode.ManualReset, connectedEventName);



        public void IndicateConnected()
        {
            connectedEventWaitHandle.Set();
        }

        public void IndicateDisconnected()
        {
            connectedEventWaitHandle.Reset();
        }
    }
}
