using System;

namespace Normero.Utilities
{
    /// <summary>
    /// Creates, persists and retrieves the device UUID.
    /// </summary>
    public interface IUUIDProvider
    {
        Guid Create(Normero.VendorCustomization.Interfaces.IVendorLicense vendorLicense);
        Guid Retrieve();
        void Save(Guid uuid);
    }
}
