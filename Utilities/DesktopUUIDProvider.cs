using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using Normero.ConnectionHandling;
using System.Security.Principal;

namespace Normero.Utilities
{
    /// <summary>
    /// DesktopUUIDProvider class.
    /// </summary>
    public class DesktopUUIDProvider : IUUIDProvider
    {
        /// <summary>
        /// Creates an UUID based on the Machine GUID, User SID and the License.
        /// </summary>
        /// <remarks>
        /// If getting the Machine GUID fails, we create an empty GUID which is ok.
        /// </remarks>
        /// <returns>UUID.</returns>
        public Guid Create(Normero.VendorCustomization.Interfaces.IVendorLicense vendorLicense)
        {
            // The identifier mixes the current user's SID with the machine GUID, so each user on
            // the same machine gets a different UUID.
            Guid machineId;
            SecurityIdentifier currentUser = WindowsIdentity.GetCurrent().User; 

            byte[] sidArray;
           
            DesktopLicenseProvider licenseProvider = new DesktopLicenseProvider(vendorLicense);
            string machineGuid = ""; 
            RegistryKey myKey = null;
            try
            {
                myKey = Registry.LocalMachine.OpenSubKey(
                    RegistryConstants.Microsoft.keyCryptography);

                machineGuid = (string)myKey.GetValue(RegistryConstants.Microsoft.valueMachineGUID);
                machineId = new Guid(machineGuid);

                if (machineId.Equals(Guid.Empty))
                {
                    throw new Exception("Machine GUID is empty");
                }
            } 
            catch (Exception)
            {
                // Any failure to read or parse the machine GUID, or an all-zero value, falls back
                // to Guid.Empty, so the UUID then rests on the SID and license alone.
                machineId = Guid.Empty;
            } 
            finally
            {
                if (myKey != null)
                    myKey.Close();
            }

            // Create byte array for SID.
            sidArray = new byte[currentUser.BinaryLength +
                                machineId.ToByteArray().Length];

            // Fill in the SID data.
            currentUser.GetBinaryForm(sidArray, 0);

            // The SID bytes come first and the 16 GUID bytes follow at offset BinaryLength, so a
            // SID of 28 bytes gives a 44-byte array; changing this order changes every generated
            // UUID.
            machineId.ToByteArray().CopyTo(sidArray, currentUser.BinaryLength);

            // The license words depend on the OS detected by DesktopLicenseProvider, so the same
            // user on another Windows version gets a different UUID.
            Guid UUID = ConnectWrapper.GenerateUUID(licenseProvider.License, sidArray);

            // Log these values in order to help with debugging.
            StringBuilder sb = new StringBuilder("[", 80);
            int i = 0;
            // Each license word is written as eight hex digits, giving for two words
            // "[Ox0000000a,Ox000000ff]".
            foreach (uint u in licenseProvider.License)
            {
                sb.Append(string.Format("Ox{0:x8}", u));
                if (++i < licenseProvider.License.Length)
                    sb.Append(",");
            }
            sb.Append("]");
            Connect.Log(
                string.Format("DesktopUUIDProvider.Create (Bug:21918) UUID:{0} RegistryMachineGuid:{1} SID:{2} License:{3}:{4}",
                    UUID.ToString(), machineGuid, currentUser.ToString(), licenseProvider.PlatformName, sb));
            return UUID;
        }

        /// <summary>
        /// Retrieve UUID from persisted storage.
        /// </summary>
        /// <returns>UUID</returns>
        public Guid Retrieve()
        {
            return this.ReadFromRegistry();
        }

        /// <summary>
        /// Save UUID to persisted storage.
        /// </summary>
        /// <param name="uuid">UUID to be saved.</param>
        public void Save(Guid uuid)
        {
            this.SaveToRegistry(uuid);
        }

        /// <summary>
        /// Read the UUID from the registry.
        /// </summary>
        /// <returns></returns>
        private Guid ReadFromRegistry()
        {
            using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(
                    RegistryConstants.Normero.keyCommon, false))
            {
                // Throws if the key or value is missing or the value is not a GUID string; callers
                // must handle that case.
                return new Guid((string)rKey.GetValue(RegistryConstants.Normero.valueUUID));
            }
        }

        /// <summary>
        /// Save the uuid to the Windows Registry
        /// </summary>
        /// <param name="uuid"></param>
        private void SaveToRegistry(Guid uuid)
        {
            using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(
                RegistryConstants.Normero.keyCommon))
            {
                // Stored as the GUID string form so that ReadFromRegistry can parse it back with new
                // Guid.
                rKey.SetValue(RegistryConstants.Normero.valueUUID, uuid.ToString(), 
                    RegistryValueKind.String);
            }
        }
    }
}
