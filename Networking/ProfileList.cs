using System;
using System.Collections;
using System.Collections.Generic;
using Normero.SupplicantManagement;

namespace Normero.Networking
{
    /// <summary>
    /// A list of wireless network profiles; a unique list holds each SSID once.
    /// </summary>
    public class ProfileList : IEnumerable<WirelessNetworkProfile>
    {
        private List<WirelessNetworkProfile> profiles = new List<WirelessNetworkProfile>();
        private bool unique;

        public ProfileList() : this(false)
        {
        }

        public ProfileList(bool unique)
        {
            this.unique = unique;
        }

        public int Count
        {
            get { return profiles.Count; }
        }

        /// <summary>
        /// Adds the profile; a unique list skips it when its SSID is already there.
        /// </summary>
        public void Add(WirelessNetworkProfile profile)
        {
            if (unique && ContainsMatch(profile.SSID))
                return;
            profiles.Add(profile);
        }

        /// <summary>
        /// Whether a profile has this SSID, case aside, as the database compares names.
        /// </summary>
        public bool ContainsMatch(SSID ssid)
        {
            foreach (WirelessNetworkProfile p in profiles)
            {
                if (String.Equals(p.SSID.ToEncodedString(), ssid.ToEncodedString(), StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The SSIDs for the log, with priority and security when verbose; never the keys.
        /// </summary>
        public string ToString(bool verbose)
        {
            List<string> names = new List<string>();
            foreach (WirelessNetworkProfile p in profiles)
            {
                names.Add(verbose
                    ? String.Format("{0}({1},{2})", p.SSID.ToEncodedString(), p.Priority, String.Join("/", p.Security))
                    : p.SSID.ToEncodedString());
            }
            return "[" + String.Join(",", names) + "]";
        }

        public IEnumerator<WirelessNetworkProfile> GetEnumerator()
        {
            return profiles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
