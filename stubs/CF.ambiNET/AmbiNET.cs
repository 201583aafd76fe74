// Stand-in for the AmbiNET device-networking framework, which can't be had: it loads no
// communicator plug-ins and has one of its own, which carries whole messages over TCP on
// 127.0.0.1 at the port in AMBINET_PORT (4150 when unset). It probes for no devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CF.ambiNET
{
    public delegate void DeviceHandler(object sender, Device device);
    public delegate void DataReceivedHandler(object sender, Device device, byte[] data, int dataSize);

    public enum ExecutionMode { Listening, ListeningAndProbing }

    /// <summary>
    /// A device connected to the framework: here, one TCP connection.
    /// </summary>
    public class Device
    {
        public Guid GUID { get; } = Guid.NewGuid();
        internal TcpClient Connection;
    }

    public class AmbiNET
    {
        public static AmbiNET Instance { get; } = new AmbiNET();

        public event DeviceHandler OnDeviceAvailable;
        public event DeviceHandler OnDeviceUnavailable;
        public event DeviceHandler OnDeviceConnected;
        public event DeviceHandler OnDeviceDisconnected;
        public event DataReceivedHandler OnDataReceived;

        private TcpListener m_listener;
        private readonly List<Device> m_devices = new List<Device>();

        /// <summary>
        /// Would load the communicator plug-ins matching the pattern; the stand-in has its own.
        /// </summary>
        public void Init(string pattern)
        {
        }

        /// <summary>
        /// Listens on 127.0.0.1 at AMBINET_PORT, in either mode.
        /// </summary>
        public void Start(ExecutionMode mode)
        {
            string port = Environment.GetEnvironmentVariable("AMBINET_PORT");
            m_listener = new TcpListener(IPAddress.Loopback, String.IsNullOrEmpty(port) ? 4150 : int.Parse(port));
            m_listener.Start();
            TcpListener listener = m_listener;
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the listener and every connection.
        /// </summary>
        public void Stop()
        {
            if (m_listener != null)
                m_listener.Stop();
            m_listener = null;
            lock (m_devices)
            {
                foreach (Device device in m_devices)
                    device.Connection.Close();
            }
        }

        /// <summary>
        /// Sends one message: its length as a little-endian Int32, then its bytes. A connection that
        /// has closed drops it; its reader reports the disconnection.
        /// </summary>
        public void Send(Device device, byte[] data)
        {
            byte[] frame = new byte[4 + data.Length];
            BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
            data.CopyTo(frame, 4);
            try
            {
                lock (device)
                    device.Connection.GetStream().Write(frame, 0, frame.Length);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    Device device = new Device { Connection = listener.AcceptTcpClient() };
                    lock (m_devices)
                        m_devices.Add(device);
                    new Thread(() => Serve(device)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(Device device)
        {
            OnDeviceAvailable?.Invoke(this, device);
            OnDeviceConnected?.Invoke(this, device);
            try
            {
                BinaryReader reader = new BinaryReader(device.Connection.GetStream());
                while (true)
                {
                    int size = reader.ReadInt32();
                    byte[] data = reader.ReadBytes(size);
                    if (data.Length < size)
                        break;
                    OnDataReceived?.Invoke(this, device, data, data.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (m_devices)
                m_devices.Remove(device);
            device.Connection.Close();
            OnDeviceDisconnected?.Invoke(this, device);
            OnDeviceUnavailable?.Invoke(this, device);
        }
    }
}
