namespace Normero.Utilities
{
    /// <summary>
    /// Creates, persists and retrieves the device key.
    /// </summary>
    public interface IKeyProvider
    {
        byte[] Create();
        byte[] Retrieve();
        void Save(byte[] keyBytes);
    }
}
