using System;

namespace Normero.SupplicantManagement
{
    public static class ProfileStore
    {
        /// <summary>
        /// The bytes of a key stored as hex text, two digits a byte.
        /// </summary>
        public static byte[] ParseHexString(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
