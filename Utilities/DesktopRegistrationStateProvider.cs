using System;
using Microsoft.Win32;
using Normero.ConnectionHandling;
    
namespace Normero.Utilities
{
    /// <summary>
    /// DesktopRegistrationStateProvider. Provides a implementation of IRegistrationStateProvider for Desktops.
    /// </summary>
    public class DesktopRegistrationStateProvider : IRegistrationStateProvider
    {
        /// <summary>
        /// Retrieves a RegistrationState from persisted storage.
        /// </summary>
        /// <returns></returns>
        public RegistrationState Retrieve()
        {
            return this.ReadFromRegistry();
        }

        /// <summary>
        /// Saves RegistrationState to persisted storage.
        /// </summary>
        /// <param name="registrationState">RegistrationState to save.</param>
        public void Save(RegistrationState registrationState)
        {
            this.SaveToRegistry(registrationState);
        }

        /// <summary>
        /// Read the Registration state from the registry
        /// </summary>
        /// <returns></returns>
        private RegistrationState ReadFromRegistry()
        {
            // A missing key or value, or any read error, leaves the state as Unregistered.
            RegistrationState state = RegistrationState.Unregistered;
            using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(
                RegistryConstants.Normero.keyHotspot, false))
            {
                try
                {
                    // If the Hotspot key does not exist, rKey is null and the exception this throws is
                    // swallowed below, giving Unregistered.
                    object valueStr = rKey.GetValue(RegistryConstants.Normero.valueRegistration);
                    // A value of any other kind, such as a string, is treated as Procid_Initiated
                    // rather than parsed.
                    if (null != valueStr)
                    {
                        // Handle registration states not stored as DWord.
                        if (rKey.GetValueKind(RegistryConstants.Normero.valueRegistration) == RegistryValueKind.DWord)
                            state = (RegistrationState)valueStr;
                        else
                            state = RegistrationState.Procid_Initiated;
                    }
                }
                catch (Exception) { }
            }

            return state;
        }

        /// <summary>
        /// Saves the registration state to the Windows Registry
        /// </summary>
        /// <param name="registrationState"></param>
        private void SaveToRegistry(RegistrationState registrationState)
        {
            using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(
                RegistryConstants.Normero.keyHotspot))
            {
                // The state is always written as a DWord so that the next read takes the DWord branch
                // and casts it back.
                rKey.SetValue(RegistryConstants.Normero.valueRegistration, (UInt32)registrationState, 
                    RegistryValueKind.DWord);
            }
        }
    }
}
