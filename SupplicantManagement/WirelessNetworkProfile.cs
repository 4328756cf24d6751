using System.Collections.Generic;
using Normero.Networking;

namespace Normero.SupplicantManagement
{
    /// <summary>
    /// A wireless network with its security and key.
    /// </summary>
    public class WirelessNetworkProfile
    {
        public SSID SSID { get; set; }
        public int Priority { get; set; }
        public bool HiddenSSID { get; set; }
        public bool Personal { get; set; }

        /// <summary>
        /// The security types the network accepts.
        /// </summary>
        public List<Security.Type> Security { get; } = new List<Security.Type>();

        public byte[] Key { get; set; }
    }
}
