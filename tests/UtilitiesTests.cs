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

            Assert.Equal("Unknown", provider.PlatformName);
            Assert.Equal(new VendorLicense().LicenseKey(OsType.Unknown), provider.License);
        }
    }
}
