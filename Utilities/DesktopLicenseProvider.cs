/*
 * Detects the Windows version once, in the static constructor, from Environment.OSVersion, and
 * keeps a display name and an OsType in static fields shared by every instance. Only Windows XP,
 * Vista and 7 map to a specific OsType. Some other versions get just a name, and versions no case
 * matches keep the Unknown name. PlatformName returns the detected name, and License passes the
 * detected OsType to the vendor license given to the constructor to get the key words.
 */
using System;

using Normero.VendorCustomization;
using Normero.VendorCustomization.Interfaces;

namespace Normero.Utilities
{
    public class DesktopLicenseProvider : ILicenseProvider
    {
        // Platform name and identifier constants.
        private const string unknownPlatformName = "Unknown";
        private const string windowsXPPlatformName = "Windows XP";
        private const string windowsVistaPlatformName = "Windows Vista";
        private const string windows7PlatformName = "Windows 7";

        // Platform identifier and name.
        private static OsType platform = OsType.Unknown;
        /// <summary>
        /// Both statics keep these defaults when no case below matches; for example, NT version 6.2
        /// or 10.0 stays Unknown.
        /// </summary>
        private static string platformName = unknownPlatformName;

        // The vendor license.
        private IVendorLicense vendorLicense;

        /// <summary>
        /// Determines the platform actually in use.
        /// </summary>
        static DesktopLicenseProvider()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            switch (osInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    // The 9x family is told apart by minor version alone, so version 4.10 gives
                    // Windows 98; OsType stays Unknown for all three.
                    switch (osInfo.Version.Minor)
                    { 
                        case 0:
                            platformName = "Windows 95";
                            break;
                        case 10:
                            platformName = "Windows 98";
                            break;
                        case 90:
                            platformName = "Windows ME";
                            break;
                    }
                break;

                case PlatformID.Win32NT:
                    // Trimming down NT 4 family.
                    switch (osInfo.Version.Major)
                    { 
                        case 3:
                            platformName = "Windws NT 3.51";
                        break;

                        case 4:
                            platformName = "Windows NT 4";
                        break;

                        // Major 5 covers several products; only minor 1 (XP) also sets an OsType.
                        case 5:
                            switch (osInfo.Version.Minor)
                            { 
                                case 0:
                                    platformName = "Windows 2000";
                                break;

                                // Windows XP platform found. set it and return.
                                case 1:
                                    platformName = windowsXPPlatformName;
                                    platform = OsType.WinXP;
                                // Returning here has the same effect as the break used for Vista,
                                // since nothing follows the outer switch.
                                return;

                                case 2:
                                    platformName = "Windows Server 2003";
                                break;
                             }
                        break;

                        // Under major 6, minor 0 is Vista and minor 1 is Windows 7; any other
                        // minor leaves both fields at Unknown.
                        case 6:
                            switch (osInfo.Version.Minor)
                            { 
                                case 0:
                                     platformName = windowsVistaPlatformName;
                                     platform = OsType.WinVista;
                                break;

                                // To be added as needed to distinguish between W7, Server 2008, 2008 R2, etc.
                                case 1:
                                     platformName = windows7PlatformName;
                                     platform = OsType.Win7;
                                return;
                             }
                        break;
                    }
                break;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DesktopLicenseProvider(IVendorLicense vendorLicense)
        {
            // The vendor license is only used when License is read.
            this.vendorLicense = vendorLicense;
        }

        /// <summary>
        /// Return the Platform Name.
        /// </summary>
        public String PlatformName
        {
            get 
            {
                return (platformName);
            }
        }

       /// <summary>
       /// Return the license created.
       /// </summary>
        public uint[] License
        {
            get 
            {
                // Each read asks the vendor license again, using the platform detected at type
                // load, so every instance passes the same OsType.
                return (this.vendorLicense.LicenseKey(platform));
            }
        }
   }
}
