using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using PortablePersonality.Protocol;
using PortablePersonality.Service;
using Xunit;

namespace PortablePersonality.Tests
{
    /// <summary>
    /// The one window of the test run, on a thread of its own that runs its message loop, with
    /// AmbiNET listening on a free port.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public readonly int Port;
        public PpService Window;
        private readonly Thread m_ui;

        public ServiceFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("AMBINET_PORT", Port.ToString());

            ManualResetEvent shown = new ManualResetEvent(false);
            m_ui = new Thread(() =>
            {
                Window = new PpService();
                Window.Show();
                shown.Set();
                Application.Run(Window);
            });
            m_ui.SetApartmentState(ApartmentState.STA);
            m_ui.Start();
            shown.WaitOne();
        }

        public T Ui<T>(Func<T> read)
        {
            return (T)Window.Invoke(read);
        }

        public void Ui(Action action)
        {
            Window.Invoke(action);
        }

        /// <summary>
        /// A control or value the window keeps in a private field.
        /// </summary>
        public T Field<T>(string name)
        {
            return (T)typeof(PpService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);
        }

        /// <summary>
        /// Raises a control's Click as a mouse click does, so the window's own handlers run.
        /// </summary>
        public void Click(Control control)
        {
            Ui(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                                    .Invoke(control, new object[] { EventArgs.Empty }));
        }

        public string LogTab
        {
            get { return Ui(() => Field<TextBox>("textBoxLog").Text); }
        }

        /// <summary>
        /// Waits, with a time limit, until the condition holds on the window's thread.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!Ui(condition))
            {
                Assert.True(DateTime.Now < deadline, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Ui(() => Window.Close());
            m_ui.Join();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// A device as AmbiNET carries it: framed messages over TCP, byte 0 the command.
    /// </summary>
    public class TestDevice : IDisposable
    {
        private readonly TcpClient m_connection;

        public TestDevice(int port)
        {
            m_connection = new TcpClient("127.0.0.1", port);
            m_connection.ReceiveTimeout = 10000;
        }

        public void Send(PpCommand type, Action<BinaryWriter> writePayload = null)
        {
            MemoryStream message = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(message);
            writer.Write((byte)type);
            writePayload?.Invoke(writer);
            BinaryWriter framed = new BinaryWriter(m_connection.GetStream());
            framed.Write((int)message.Length);
            framed.Write(message.ToArray());
        }

        /// <summary>
        /// The next message: its command, then its payload; IOException after the time-out.
        /// </summary>
        public byte[] Receive(int timeout = 10000)
        {
            m_connection.ReceiveTimeout = timeout;
            BinaryReader reader = new BinaryReader(m_connection.GetStream());
            return reader.ReadBytes(reader.ReadInt32());
        }

        public void Dispose()
        {
            m_connection.Close();
        }
    }
}
