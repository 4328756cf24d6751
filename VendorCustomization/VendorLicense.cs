/*
 * Maps an OsType to a four-element license key: five known values each return their own readonly
 * field array, and any other value returns a new four-element array.
 */
namespace Normero.VendorCustomization
{
    public class VendorLicense : Interfaces.IVendorLicense
    {
         readonly uint[] windowsXPLicense =    { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };
         readonly uint[] windowsVistaLicense = { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };
         readonly uint[] windows7License =     { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };
         readonly uint[] smartphoneLicense =   { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };
         readonly uint[] pocketpcLicense =     { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };

        public VendorLicense() { }

        /// <summary>
        /// The stored array itself is returned, not a copy; readonly blocks reassigning the field
        /// but not changing its elements, so writes through the result persist.
        /// </summary>
        public uint[] LicenseKey(OsType os)
        {
            if (os == OsType.Win7)
                return windows7License;
            if (os == OsType.WinVista)
                return windowsVistaLicense;
            if (os == OsType.WinXP)
                return windowsXPLicense;
            if (os == OsType.WinMobileSmartphone)
                return smartphoneLicense;
            if (os == OsType.WinMobilePocketPC)
                return pocketpcLicense;
            return new uint[4];
        }
    }
}
