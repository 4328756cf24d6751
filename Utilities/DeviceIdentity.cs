using System;

namespace Normero.Utilities
{
    /// <summary>
    /// The device's UUID and key, as the UUID and key providers give them.
    /// </summary>
    public class DeviceIdentity
    {
        public DeviceIdentity(Guid uuid, byte[] key)
        {
            this.UUID = uuid;
            this.Key = key;
        }

        public Guid UUID { get; private set; }

        public byte[] Key { get; private set; }
    }
}
