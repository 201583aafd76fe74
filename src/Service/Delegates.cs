using System;

using DWORD = System.UInt32;
using PortablePersonality.Protocol;


namespace PortablePersonality.Service
{
    /// <summary>
    /// Method to handle the datareceived event notified by the service when some data was received from the remote end
    /// </summary>
    public delegate void ReceivedDataHandler(object sender, Client client, byte[] data, int dataSize);

    /// <summary>
    /// Method to handle the commandreceived event notified by the service when a new command was notified by the client profile.
    /// We expose the whole command to let the receiver decide what he wants to do with it, so the receiver has the responsability
    /// to handlde the deletion of the command.
    /// </summary>
    public delegate void CommandReceivedHandler(Object sender, Command command, Client client);

    /// <summary>
    /// Method to handle the commandsent event notified by the service when the service sent a command type
    /// </summary>
    public delegate void CommandSentHandler(Object sender, PpCommand commandType, Client client);

    /// <summary>
    /// Method to handle the synchronization c event nofied by the service when a sync event is received in the iasync queue
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="sessionMetaData"></param>
    /// <param name="client"></param>
    public delegate void SynchronizationHandler(Object sender, SyncSessionMetaData sessionMetaData, Client client);

    /// <summary>
    /// Method to handle the ProfileChanged event notified by the client profile manager when a remote profile changes
    /// </summary>
    public delegate void ProfileChangedHandler(Object sender, ClientInfo clientInfo, IProfileInfo profileInfo, IMemoryProfile profile);

    /// <summary>
    /// Method to handle the profile event nofied by the profile appruncount received on the service
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="profileInfo"></param>
    /// <param name="client"></param>
    public delegate void ProfileHandler(Object sender, IProfileInfo profileInfo, Client client);

    /// <summary>
    /// Method to handle the event nofied when user account names have changed
    /// </summary>
    /// <param name="oldAccountNames"></param>
    /// <param name="newAccountNames"></param>
    public delegate void AccountNamesChangedHandler(P2UserAccount[] oldAccountNames, P2UserAccount[] newAccountNames);

}
