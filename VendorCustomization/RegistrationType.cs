/*
 * The registration type a vendor extension reports as ClientRegistrationType.
 */
namespace Normero.VendorCustomization
{
    public enum RegistrationType
    {
        UserAccount
    }
}
