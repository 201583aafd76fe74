/*
 * Holds the latest XML for each profile ID in a locked dictionary. After each store it raises
 * OnProfileCreated for a new ID or OnProfileUpdated for a known one, passing the sending client's
 * ClientInfo. The controller calls Receive for each SEND_PROFILE message that carries at least two
 * arguments.
 */
using System.Collections.Generic;

using PortablePersonality.Protocol;

namespace PortablePersonality.Service
{
    /// <summary>
    /// Keeps the last profile received for each profile ID, in memory, and tells when one is
    /// created or updated.
    /// </summary>
    public class ProfileManager
    {
        private static readonly ProfileManager s_instance = new ProfileManager();

        private readonly Dictionary<string, MemoryProfile> m_profiles = new Dictionary<string, MemoryProfile>();

        public event ProfileChangedHandler OnProfileCreated;
        public event ProfileChangedHandler OnProfileUpdated;

        private ProfileManager()
        {
        }

        public static ProfileManager Instance { get { return s_instance; } }

        /// <summary>
        /// Stores a profile a client sent.
        /// </summary>
        internal void Receive(Client client, string profileID, string xml)
        {
            MemoryProfile profile = new MemoryProfile(profileID, xml);
            bool created;
            lock (m_profiles)
            {
                // Checking and storing under one lock means that when two first receipts of the
                // same ID arrive at once, only one reports created.
                created = !m_profiles.ContainsKey(profileID);
                m_profiles[profileID] = profile;
            }
            ProfileChangedHandler handler = created ? OnProfileCreated : OnProfileUpdated;
            // Raised outside the lock, so handlers can call back in; the same object is passed
            // both as IProfileInfo and as IMemoryProfile.
            handler?.Invoke(this, client.Info, profile, profile);
        }

        private class MemoryProfile : IProfileInfo, IMemoryProfile
        {
            public MemoryProfile(string profileID, string xml)
            {
                ProfileID = profileID;
                Xml = xml;
            }

            public string ProfileID { get; private set; }
            public string Xml { get; private set; }
        }
    }
}
