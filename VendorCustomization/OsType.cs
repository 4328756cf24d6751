/*
 * Platforms for which IVendorLicense.LicenseKey gives license words.
 */
namespace Normero.VendorCustomization
{
    public enum OsType
    {
        Unknown,
        WinXP,
        WinVista,
        Win7,
        WinMobileSmartphone,
        WinMobilePocketPC
    }
}
