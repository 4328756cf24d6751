namespace Normero.Utilities
{
    /// <summary>
    /// Tells other processes whether the client is connected.
    /// </summary>
    public interface IExternalNotificationProvider
    {
        void IndicateConnected();
        void IndicateDisconnected();
    }
}
