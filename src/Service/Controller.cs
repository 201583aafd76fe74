using System;
using System.Collections.Generic;
using System.IO;

using PortablePersonality.Protocol;

using CF.ambiNET;

namespace PortablePersonality.Service
{
    /// <summary>
    /// Keeps the connected devices, turns their messages into commands and sends commands to them.
    /// A message is the command's value in byte 0, then its payload.
    /// </summary>
    public class Controller
    {
        private static readonly Controller s_instance = new Controller();

        /// <summary>
        /// The clients, by their device's GUID.
        /// </summary>
        private readonly Dictionary<Guid, Client> m_clients = new Dictionary<Guid, Client>();

        /// <summary>
        /// The clients registered as listeners of each profile ID.
        /// </summary>
        private readonly Dictionary<string, List<Client>> m_profileListeners = new Dictionary<string, List<Client>>();

        public event CommandReceivedHandler OnCommandReceived;
        public event CommandSentHandler OnCommandSent;

        private Controller()
        {
        }

        public static Controller Instance { get { return s_instance; } }

        public void Callback_ClientAvailable(object sender, Device device)
        {
            lock (m_clients)
                m_clients[device.GUID] = new Client { Device = device, Info = new ClientInfo { ID = device.GUID } };
        }

        public void Callback_ClientUnavailable(object sender, Device device)
        {
            lock (m_clients)
                m_clients.Remove(device.GUID);
        }

        /// <summary>
        /// Asks a device that connects for its services.
        /// </summary>
        public void Callback_ClientConnected(object sender, Device device)
        {
            Send(GetClient(device), PpCommand.SendServices, new byte[0]);
        }

        public void Callback_ClientDisconnected(object sender, Device device)
        {
            lock (m_profileListeners)
            {
                foreach (List<Client> listeners in m_profileListeners.Values)
                    listeners.RemoveAll(listener => listener.Device == device);
            }
        }

        public void Callback_RecvDataFromClient(object sender, Device device, byte[] data, int dataSize)
        {
            Client client = GetClient(device);
            Command command;
            try
            {
                command = new Command((PpCommand)data[0], data, 1, dataSize - 1);
            }
            catch (Exception e)
            {
                // A command that can't be built (unknown type, payload cut short or malformed) is
                // dropped; the device stays connected.
                Config.Instance.Log("Message dropped from " + device.GUID + ": " + e.Message);
                return;
            }

            OnCommandReceived?.Invoke(this, command, client);

            switch (command.CommandType)
            {
                case PpCommand.SEND_REG_PROFILE_LISTENER when command.ArgCount >= 1:
                    lock (m_profileListeners)
                    {
                        string profileID = (string)command.Args[0];
                        if (!m_profileListeners.ContainsKey(profileID))
                            m_profileListeners[profileID] = new List<Client>();
                        m_profileListeners[profileID].Add(client);
                    }
                    break;
                case PpCommand.SEND_PROFILE when command.ArgCount >= 2:
                    ProfileManager.Instance.Receive(client, (string)command.Args[0], (string)command.Args[1]);
                    break;
            }
        }

        /// <summary>
        /// Sends a changed profile to every client listening for it, except the one it came from.
        /// </summary>
        public void Callback_ProfileChanged(object sender, ClientInfo clientInfo, IProfileInfo profileInfo, IMemoryProfile profile)
        {
            List<Client> listeners;
            lock (m_profileListeners)
            {
                if (!m_profileListeners.TryGetValue(profileInfo.ProfileID, out listeners))
                    return;
                listeners = listeners.FindAll(listener => listener.Info.ID != clientInfo.ID);
            }

            MemoryStream payload = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(payload);
            writer.Write(profileInfo.ProfileID);
            writer.Write(profile.Xml);
            foreach (Client listener in listeners)
                Send(listener, PpCommand.SEND_PROFILE, payload.ToArray());
        }

        private Client GetClient(Device device)
        {
            lock (m_clients)
                return m_clients[device.GUID];
        }

        private void Send(Client client, PpCommand type, byte[] payload)
        {
            byte[] message = new byte[payload.Length + 1];
            message[0] = (byte)type;
            payload.CopyTo(message, 1);
            AmbiNET.Instance.Send(client.Device, message);
            OnCommandSent?.Invoke(this, type, client);
        }
    }
}
