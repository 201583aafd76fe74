namespace PortablePersonality.Protocol
{
    /// <summary>
    /// The type of a message; its value is the first byte of every message.
    /// </summary>
    public enum PpCommand
    {
        INVALID = 0,
        SEND_INITSESSION,
        SEND_ITEM,
        SEND_LIST,
        SEND_INFO,
        SYNC_MEM,
        SEND_PROFILE_INFO,
        SEND_PROFILE,
        SEND_CLEAN_PROFILE,
        REQ_PROFILE,
        REQ_CLEAN_PROFILE,
        SEND_REG_PROFILE_LISTENER,
        REQ_PROFILE_INFO,
        SEND_URI,
        SEND_SERVICE_URI,
        SEND_MSG,
        REQ_CLIENT_INFO,
        SEND_CLIENT_INFO,
        SEND_RELAY,
        SYNC_PROFILE,
        SendServices,
        /// <summary>
        /// The window's name for SEND_SERVICE_URI: a device sends one per service it offers.
        /// </summary>
        SendService = SEND_SERVICE_URI
    }
}
