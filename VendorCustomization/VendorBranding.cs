/*
 * Supplies fixed branding text through IVendorBranding: the vendor name, application name, product
 * URL and staging URL come from private constants, while the login, logout and account brand texts
 * are null.
 */
namespace Normero.VendorCustomization
{
    public class VendorBranding : Interfaces.IVendorBranding
    {
        const string vendorName = "Normero";
        const string vendorApplicationName  = "Easy WiFi";
        const string vendorUrl = "http://www.product.example/";
        const string stagingUrl = "http://my.staging.vendor.example/";

        public string VendorName
        {
            get { return vendorName; }
        } 

        public string VendorUrl
        {
            get { return vendorUrl; }
        }

        public string VendorApplicationName
        {
            get { return vendorApplicationName; }
        }

        public string StagingUrl
        {
            get { return stagingUrl; }
        }

        /// <summary>
        /// Yields null rather than a string, as do LogoutText and AccountBrandText.
        /// </summary>
        public string LoginText
        {
            get { return null; }
        }
        
        public string LogoutText
        {
            get { return null; }
        }

        public string AccountBrandText
        {
            get { return null; }
        }
    }
}
