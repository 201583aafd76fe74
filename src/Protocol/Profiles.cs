namespace PortablePersonality.Protocol
{
    /// <summary>
    /// Identifies a profile.
    /// </summary>
    public interface IProfileInfo
    {
        string ProfileID { get; }
    }

    /// <summary>
    /// A profile held in memory.
    /// </summary>
    public interface IMemoryProfile
    {
        /// <summary>
        /// The profile as received.
        /// </summary>
        string Xml { get; }
    }

    /// <summary>
    /// Meta data of a synchronization session.
    /// </summary>
    public class SyncSessionMetaData
    {
    }
}
