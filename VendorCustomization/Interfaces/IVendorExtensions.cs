/*
 * Vendor hook for the user-code element and for registration elements, which are read by index
 * against getRegElementCount and set by name, optionally at an index.
 */
namespace Normero.VendorCustomization.Interfaces
{
    public interface IVendorExtensions
    {
        string ElementUserCode { get; }
        bool ValidateUserCode(string usercode);
        int getRegElementCount();
        string getElementNameAt(int index);
        string getElementValueAt(int index);
        RegistrationType ClientRegistrationType { get; }
        void setElement(string elementName, string elementValue, int index);
        void setElement(string elementName, string elementValue);
    }
}
