// Example: the caller's part of the client, done with the real classes: the device's license, key and UUID,
// a profile update from the server, then a look-up of the SSIDs given on the command line.
using System;
using Normero.ConnectionHandling;
using Normero.Networking;
using Normero.ProfileHandling;
using Normero.SupplicantManagement;
using Normero.Utilities;
using Normero.VendorCustomization;

namespace Normero.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One vendor license serves both the license provider and UUID creation below.
            VendorLicense vendorLicense = new VendorLicense();
            DesktopLicenseProvider licenseProvider = new DesktopLicenseProvider(vendorLicense);

            DesktopKeyProvider keyProvider = new DesktopKeyProvider();
            // A null key is taken as none stored. A new key is created and saved at once, so later
            // runs reuse it and produce the same signature.
            byte[] key = keyProvider.Retrieve();
            if (key == null)
            {
                key = keyProvider.Create();
                keyProvider.Save(key);
            }

            DesktopUUIDProvider uuidProvider = new DesktopUUIDProvider();
            Guid uuid;
            // Any failure to retrieve is treated as no saved UUID. Only this branch saves, so an
            // existing UUID is never replaced.
            try
            {
                uuid = uuidProvider.Retrieve();
            }
            catch (Exception)
            {
                try
                {
                    uuid = uuidProvider.Create(vendorLicense);
                }
                catch (NotImplementedException)
                {
                    Console.WriteLine("UUID: Create can't run here (no Windows user SID), so a new Guid is saved instead.");
                    uuid = Guid.NewGuid();
                }
                uuidProvider.Save(uuid);
            }
            Console.WriteLine("Platform: {0}, UUID: {1}", licenseProvider.PlatformName, uuid);

            DeviceIdentity identity = new DeviceIdentity(uuid, key);
            Connection connection = new Connection(identity, licenseProvider);
            // The handler prints each state; SignalConnectionStateEvent discards its null return.
            connection.ConnectionStateEvent += (sender, e) =>
            {
                Console.WriteLine("State: {0} {1}", e.State, e.Message);
                return null;
            };
            new Reader(connection, identity, "1.0").Entry();

            // A non-unique list keeps every argument, repeats included.
            ProfileList query = new ProfileList();
            foreach (string name in args)
            {
                SSID ssid = new SSID(name);
                // Wild asks for wildcard profiles as well as exact matches.
                ssid.Wild = true;
                query.Add(new WirelessNetworkProfile { SSID = ssid });
            }
            foreach (WirelessNetworkProfile p in DB.FindProfiles(query))
            {
                Console.WriteLine("Profile: {0} priority {1} {2} key {3} bytes",
                    p.SSID.ToEncodedString(), p.Priority, string.Join("/", p.Security), p.Key == null ? 0 : p.Key.Length);
            }
        }
    }
}
