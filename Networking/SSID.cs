namespace Normero.Networking
{
    /// <summary>
    /// A network name.
    /// </summary>
    public class SSID
    {
        private string name;

        public SSID(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Set by the caller to ask for wildcard profiles as well.
        /// </summary>
        public bool Wild { get; set; }

        /// <summary>
        /// The name as the profile table stores it.
        /// </summary>
        public string ToEncodedString()
        {
            return name;
        }
    }
}
