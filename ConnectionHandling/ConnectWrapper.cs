using System;
using System.Security.Cryptography;
using System.Text;
using Normero.Utilities;

namespace Normero.ConnectionHandling
{
    /// <summary>
    /// Device key, UUID and signature operations.
    /// </summary>
    public class ConnectWrapper
    {
        private DeviceIdentity identity;

        public ConnectWrapper(DeviceIdentity identity)
        {
            this.identity = identity;
        }

        /// <summary>
        /// A new random device key of 16 bytes.
        /// </summary>
        public static byte[] CreateKey()
        {
            byte[] key = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }

        /// <summary>
        /// A name-based (version 5) UUID: SHA-1 over the license words, then the bytes.
        /// </summary>
        public static Guid GenerateUUID(uint[] license, byte[] bytes)
        {
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                foreach (uint word in license)
                {
                    byte[] wordBytes = BitConverter.GetBytes(word);
                    sha1.TransformBlock(wordBytes, 0, wordBytes.Length, null, 0);
                }
                sha1.TransformFinalBlock(bytes, 0, bytes.Length);
                hash = sha1.Hash;
            }
            byte[] uuid = new byte[16];
            Array.Copy(hash, uuid, uuid.Length);
            // Guid keeps its third field little-endian, so byte 7 holds the version nibble.
            uuid[7] = (byte)((uuid[7] & 0x0F) | 0x50);
            uuid[8] = (byte)((uuid[8] & 0x3F) | 0x80);
            return new Guid(uuid);
        }

        /// <summary>
        /// The device's signature for the server: Base64 of HMAC-SHA1 of the UUID's text, keyed
        /// with the device key.
        /// </summary>
        public string GetSignature()
        {
            using (HMACSHA1 hmac = new HMACSHA1(identity.Key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(identity.UUID.ToString())));
            }
        }
    }
}
