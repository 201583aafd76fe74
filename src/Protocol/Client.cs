using System;
using CF.ambiNET;

namespace PortablePersonality.Protocol
{
    /// <summary>
    /// What is known of a client.
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// The Guid of the client's device.
        /// </summary>
        public Guid ID { get; set; }
    }

    /// <summary>
    /// The controller's record of one device.
    /// </summary>
    public class Client
    {
        public Device Device { get; set; }
        public ClientInfo Info { get; set; }
    }
}
