namespace Normero.Utilities
{
    /// <summary>
    /// This class provides a set of string constants that are used anywhere
    /// in the desktop code that needs to access the Windows Registry.
    /// </summary>
    public static class RegistryConstants
    {
        /// <summary>
        /// Hotspot related keys and value constants.
        /// </summary>
        public static class Normero
        {
            /// <summary>
            /// Holds the UUID, apart from the Hotspot key that holds the key and registration
            /// state.
            /// </summary>
            public const string keyCommon = "Software\\Normero\\Common";

            // Main Key.
            public const string keyHotspot = "Software\\Normero\\Hotspot";

            // Values.
            public const string valueRegistration = "registration";
            /// <summary>
            /// Its data is a DPAPI-protected binary blob, not the raw key.
            /// </summary>
            public const string valueKey = "key";

            /// <summary>
            /// Stored as a GUID string.
            /// </summary>
            public const string valueUUID = "uuid";

            public const string valueInstalled = "Installed";
        }

        /// <summary>
        /// Microsoft related keys and value constants.
        /// </summary>
        public static class Microsoft
        {
            /// <summary>
            /// Read from HKEY_LOCAL_MACHINE; the other Normero keys live under HKEY_CURRENT_USER.
            /// </summary>
            public const string keyCryptography = "SOFTWARE\\Microsoft\\Cryptography";
            public const string valueMachineGUID = "MachineGuid";
            public const string keyRun = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        }
    }
}
