/*
 * Holds the device identity and the license provider, and builds a ConnectWrapper over the same
 * identity. Listeners subscribe to ConnectionStateEvent. SignalConnectionStateEvent wraps mode,
 * state, data and message in ConnectionStateEventArgs and calls the handlers synchronously on the
 * caller's thread.
 */
using Normero.Utilities;

namespace Normero.ConnectionHandling
{
    public enum UIHandlingMode
    {
        Concurrent
    }

    public enum State
    {
        UpdatingProviders,
        UpdatedProviders,
        NoNewProviders,
        FailedProviderUpdate
    }

    public delegate object ConnectionStateEventHandler(object sender, ConnectionStateEventArgs e);

    /// <summary>
    /// The device's connection: its identity, license and state events.
    /// </summary>
    public class Connection
    {
        public Connection(DeviceIdentity identity, ILicenseProvider licenseProvider)
        {
            this.Identity = identity;
            this.LicenseProvider = licenseProvider;
            this.ConnectWrapper = new ConnectWrapper(identity);
        }

        public DeviceIdentity Identity { get; private set; }
        public ILicenseProvider LicenseProvider { get; private set; }
        public ConnectWrapper ConnectWrapper { get; private set; }

        public event ConnectionStateEventHandler ConnectionStateEvent;

        /// <summary>
        /// Raises ConnectionStateEvent with the given mode, state, object and message.
        /// </summary>
        public void SignalConnectionStateEvent(UIHandlingMode mode, State state, object data, string message)
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot leave a null delegate to invoke.
            ConnectionStateEventHandler handler = ConnectionStateEvent;
            if (handler != null)
            {
                // With several handlers, only the last one's return value comes back, and it is
                // discarded here.
                handler(this, new ConnectionStateEventArgs(mode, state, data, message));
            }
        }
    }
}
