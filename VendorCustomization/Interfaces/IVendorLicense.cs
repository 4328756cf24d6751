namespace Normero.VendorCustomization.Interfaces
{
    public interface IVendorLicense
    {
        /// <summary>
        /// The license words for the given platform.
        /// </summary>
        uint[] LicenseKey(OsType os);
    }
}
