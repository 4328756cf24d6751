/*
 * Checks the desktop providers that keep a key, a registration state and a UUID under the current
 * user's registry, plus the license lookup and a named connection event. The registry tests begin
 * by deleting the hotspot subkey tree, with the flag set so no error is raised if it is absent, so
 * each starts from an empty store.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using Normero.ConnectionHandling;
using Normero.Utilities;
using Normero.VendorCustomization;
using Xunit;

namespace Normero.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void LicenseProviderGivesVendorWordsForThisPlatform()
        {
            DesktopLicenseProvider provider = new DesktopLicenseProvider(new VendorLicense());

            // On this platform the provider reports Unknown, so its License must match the
            // vendor's key for OsType.Unknown.
            Assert.Equal("Unknown", provider.PlatformName);
            Assert.Equal(new VendorLicense().LicenseKey(OsType.Unknown), provider.License);
        }

        [Fact]
        public void KeyIsCreatedAndKeptProtected()
        {
            DesktopKeyProvider provider = new DesktopKeyProvider();
            // Before the first Save there is no key, also where the registration state made the registry key.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryConstants.Normero.keyHotspot, false);
            Assert.Null(provider.Retrieve());
            // Saving a registration state writes only the registration value, so Retrieve below
            // must still find no key value.
            new DesktopRegistrationStateProvider().Save(RegistrationState.Unregistered);
            Assert.Null(provider.Retrieve());

            byte[] key = provider.Create();
            Assert.Equal(16, key.Length);
            // Two calls to Create return different bytes, so Create does not return a fixed value.
            Assert.NotEqual(key, provider.Create());

            provider.Save(key);

            Assert.Equal(key, provider.Retrieve());
            using (RegistryKey hotspot = Registry.CurrentUser.OpenSubKey(RegistryConstants.Normero.keyHotspot))
            {
                byte[] stored = (byte[])hotspot.GetValue(RegistryConstants.Normero.valueKey);
                // The stored bytes differ from the key and do not contain its Base64 text, so Save
                // transforms the key before writing it.
                Assert.NotEqual(key, stored);
                Assert.DoesNotContain(Convert.ToBase64String(key), System.Text.Encoding.ASCII.GetString(stored));
            }
        }

        [Fact]
        public void RegistrationStateIsKept()
        {
            DesktopRegistrationStateProvider provider = new DesktopRegistrationStateProvider();
            Registry.CurrentUser.DeleteSubKeyTree(RegistryConstants.Normero.keyHotspot, false);
            Assert.Equal(RegistrationState.Unregistered, provider.Retrieve());

            provider.Save(RegistrationState.Procid_Initiated);
            Assert.Equal(RegistrationState.Procid_Initiated, provider.Retrieve());
            provider.Save(RegistrationState.Unregistered);
            Assert.Equal(RegistrationState.Unregistered, provider.Retrieve());

            using (RegistryKey hotspot = Registry.CurrentUser.CreateSubKey(RegistryConstants.Normero.keyHotspot))
            {
                // Writing the string "0" by hand makes Retrieve report Procid_Initiated, which
                // ties that stored text to that state.
                hotspot.SetValue(RegistryConstants.Normero.valueRegistration, "0", RegistryValueKind.String);
            }
            Assert.Equal(RegistrationState.Procid_Initiated, provider.Retrieve());
        }

        [Fact]
        public void UUIDIsKeptAndGeneratedFromLicenseAndBytes()
        {
            DesktopUUIDProvider provider = new DesktopUUIDProvider();
            Guid uuid = Guid.NewGuid();
            provider.Save(uuid);
            Assert.Equal(uuid, provider.Retrieve());

            // Create's own parts: the UUID it makes is GenerateUUID over the license and the SID and machine bytes.
            byte[] bytes = { 1, 5, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0, 7, 7, 7, 7 };
            Guid generated = ConnectWrapper.GenerateUUID(new uint[] { 1, 2, 3, 4 }, bytes);
            // A cloned array gives the same UUID, so the result depends on the byte contents and
            // not the array reference.
            Assert.Equal(generated, ConnectWrapper.GenerateUUID(new uint[] { 1, 2, 3, 4 }, (byte[])bytes.Clone()));
            Assert.NotEqual(generated, ConnectWrapper.GenerateUUID(new uint[] { 1, 2, 3, 5 }, bytes));
            // Index 14 of the default Guid string is the version digit, so GenerateUUID yields a
            // version 5 UUID.
            Assert.Equal('5', generated.ToString()[14]);
        }

        [Fact]
        public void ConnectedStateIsSignalledByNamedEvent()
        {
            DesktopExternalNotificationProvider provider = new DesktopExternalNotificationProvider();
            // OpenExisting throws when no event has this name, so the event must already exist
            // here.
            using (EventWaitHandle connected = EventWaitHandle.OpenExisting("NormeroConnected"))
            {
                provider.IndicateConnected();
                // WaitOne(0) polls without blocking and returns true only if the event is
                // signalled.
                Assert.True(connected.WaitOne(0));
                provider.IndicateDisconnected();
                Assert.False(connected.WaitOne(0));
            }
        }
    }
}
