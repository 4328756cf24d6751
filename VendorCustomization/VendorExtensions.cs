/*
 * Implements IVendorExtensions with fixed answers: an empty user-code element, acceptance of any
 * user code, zero registration elements and user-account registration.
 */
using System.Windows.Forms ;
using Normero.VendorCustomization;

namespace Normero.VendorCustomization
{
    public class VendorExtensions : Interfaces.IVendorExtensions
   {
        #region IVendorExtensions Members

        public string ElementUserCode
        {
            get { return ""; }
        }

        /// <summary>
        /// Accepts every input, including null or empty, without inspecting it.
        /// </summary>
        public bool ValidateUserCode(string usercode)
        {
            return true;
        }

        public int getRegElementCount()
        {
            return 0;
        }

        /// <summary>
        /// Returns null for any index, which fits getRegElementCount reporting zero elements.
        /// </summary>
        public string getElementNameAt(int index)
        {
            return null;
        }

        public string getElementValueAt(int index)
        {
            return null;
        }

        public RegistrationType ClientRegistrationType
        {
            get { return RegistrationType.UserAccount ; }
        }

        /// <summary>
        /// Both overloads discard their arguments, so the getters never return values set here.
        /// </summary>
        public void setElement(string elementName, string elementValue, int index) { }
        public void setElement(string elementName, string elementValue) { }

        #endregion
    }
}
