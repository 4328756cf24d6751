using System;
using System.Text;
using Microsoft.Win32;
using Normero.ConnectionHandling;
using System.Security.Cryptography;

namespace Normero.Utilities
{
    /// <summary>
    /// DesktopKeyProvider. Provides a implementation of IKeyProvider for Desktops.
    /// </summary>
    public class DesktopKeyProvider: IKeyProvider
    {
        /// <summary>
        /// Creates a key.
        /// </summary>
        /// <returns></returns>
        public byte[] Create()
        {
            return ConnectWrapper.CreateKey();
        }

        /// <summary>
        /// Retrieves a Key from persisted storage.
        /// </summary>
        /// <returns></returns>
        public byte[] Retrieve()
        {
            return this.ReadFromRegistry();
        }

        /// <summary>
        /// Saves Key to persisted storage.
        /// </summary>
        /// <param name="keyBytes">byte array with key to save.</param>
        public void Save(byte[] keyBytes)
        {
            this.SaveToRegistry(keyBytes);
        }

        /// <summary>
        /// Read the Key from the registry.
        /// </summary>
        /// <returns></returns>
        private byte[] ReadFromRegistry()
        {
            // Uses the current user registry.
            using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(
                RegistryConstants.Normero.keyHotspot, false))
            {
                // Decrypt and chnage from base 64 string to byte array; before the first Save there is no key: null.
                byte[] encryptedKeyBytes = (rKey == null) ? null : (byte[])rKey.GetValue(RegistryConstants.Normero.valueKey);
                if (encryptedKeyBytes == null)
                {
                    return null;
                }
                // Protection is bound to the current Windows user, so a value written by another user
                // or copied from another profile cannot be unprotected here.
                byte[] unprotectedKeyBytes = ProtectedData.Unprotect(encryptedKeyBytes, null, DataProtectionScope.CurrentUser);
                ASCIIEncoding encoding = new ASCIIEncoding();
                String encodedString = encoding.GetString(unprotectedKeyBytes);
                // The stored form is Base64 text in ASCII inside the protected blob; this step
                // reverses the encoding done in SaveToRegistry.
                return Convert.FromBase64String(encodedString);
            }
        }

        /// <summary>
        /// Save the key to the Windows Registry
        /// </summary>
        /// <param name="Key"></param>
        private void SaveToRegistry(byte[] Key)
        {
            // This uses the HKEY_CURRENT_USER so that per-user transparent 
            // registration may be supported.

            using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(
                RegistryConstants.Normero.keyHotspot))
            {
                // Figure user current user scope and write the encrypted key to the registry.
                string encodedValue = Convert.ToBase64String(Key);
                ASCIIEncoding encoding = new ASCIIEncoding();
                // Base64 output holds only ASCII characters, so the ASCII round trip through
                // ReadFromRegistry loses nothing.
                byte[] encodedKey= encoding.GetBytes(encodedValue);
                byte[] protectedKey = ProtectedData.Protect(encodedKey, null, DataProtectionScope.CurrentUser);

                // Written as a binary value because ReadFromRegistry casts it straight to byte[].
                rKey.SetValue(RegistryConstants.Normero.valueKey, protectedKey, RegistryValueKind.Binary);
            }
        }
    }
}
