/*
 * Drives a running service instance through its TCP port, its log, its registry key and its
 * window, checking that it listens, asks each connecting device for its services, fills an icon
 * carousel from received services, manages accounts and relays profiles between listeners. Every
 * test shares one fixture injected through the "Service" collection, so log text, registry values
 * and the Config and ProfileManager singletons carry over between tests. For that reason some
 * tests measure log lines against a baseline taken first, and others undo their changes in finally
 * blocks. Window controls are read and changed through the fixture's Ui and Click helpers, and
 * asynchronous effects are awaited with WaitFor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;

using Microsoft.Win32;

using PortablePersonality.Protocol;
using PortablePersonality.Service;
using Xunit;

namespace PortablePersonality.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, so they never race on the shared
    /// service.
    /// </summary>
    [Collection("Service")]
    public class ServiceTests
    {
        private readonly ServiceFixture m_service;

        public ServiceTests(ServiceFixture service)
        {
            m_service = service;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the log be read while the service still holds it open for
        /// writing. Seeking past the first length bytes returns only text appended later; for
        /// example, a length of 1000 on a 1200-byte file yields the last 200 bytes as text.
        /// </summary>
        private static string LogFileSince(long length)
        {
            using (FileStream log = new FileStream(Config.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(length, SeekOrigin.Begin);
                return new StreamReader(log).ReadToEnd();
            }
        }

        /// <summary>
        /// Splitting on '\n' leaves any trailing '\r' on each line, which does not affect the
        /// Contains match.
        /// </summary>
        private int LogLines(string text)
        {
            return m_service.LogTab.Split('\n').Count(line => line.Contains(text));
        }

        /// <summary>
        /// The message carries the name, description, provider, link and icon file name, then the
        /// icon's byte count and the PNG bytes of a blank 3x2 bitmap; the carousel test checks for
        /// that file name as the label and for a 3x2 image.
        /// </summary>
        private static void SendService(TestDevice device, string name)
        {
            MemoryStream png = new MemoryStream();
            new Bitmap(3, 2).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            byte[] icon = png.ToArray();
            device.Send(PpCommand.SEND_SERVICE_URI, w =>
            {
                w.Write(name);
                w.Write(name + " description");
                w.Write(name + " provider");
                w.Write("http://" + name + ".test/");
                w.Write(name + ".png");
                w.Write(icon.Length);
                w.Write(icon);
            });
        }

        [Fact]
        public void WindowStartsListening()
        {
            // The same startup is checked in both the window's log tab and the log file.
            Assert.Contains("Waiting for connections...", m_service.LogTab);
            Assert.Contains("P2 Service Online. Execution Mode: Listening and Discovering", File.ReadAllText(Config.LogFile));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\PortablePersonality\Service"))
                Assert.True(DateTime.FromOADate(Convert.ToDouble(key.GetValue("StartTime"))) > DateTime.Now.AddHours(-1));
            // Opening and closing a TCP client shows that the port accepts connections.
            using (new TcpClient("127.0.0.1", m_service.Port)) { }
        }

        [Fact]
        public void ConnectedDeviceIsAskedForItsServicesAndLogged()
        {
            // Baselines are needed because the shared log already holds lines from earlier tests.
            int connected = LogLines("Connected to"), asked = LogLines("<--- SendServices"), disconnected = LogLines("Disconnected from");
            using (TestDevice device = new TestDevice(m_service.Port))
            {
                // The first thing a new device receives is a lone SendServices command byte.
                Assert.Equal(new[] { (byte)PpCommand.SendServices }, device.Receive());
                m_service.WaitFor(() => LogLines("Connected to") > connected && LogLines("<--- SendServices") > asked, "the connection");
            }
            // Disposing the device closes its connection, after which a disconnect line must
            // appear.
            m_service.WaitFor(() => LogLines("Disconnected from") > disconnected, "the disconnection");
        }

        [Fact]
        public void ServicesFillTheCarouselAfterAnInvalidMessage()
        {
            TextBox name = m_service.Window.textBoxServiceName;
            // Recording the current size limits the search to text written during this test.
            long logLength = new FileInfo(Config.LogFile).Length;
            ServiceIconRotator rotator = m_service.Field<ServiceIconRotator>("m_serviceRotator");
            Func<string[]> labels = () => m_service.Ui(() => rotator.IconArr.Select(icon => icon.LabelControl.Text).ToArray());
            Action<string> rotate = arrow => m_service.Click(m_service.Field<PictureBox>(arrow));
            using (TestDevice device = new TestDevice(m_service.Port))
            {
                // The invalid command comes first, so the test shows that later messages are still
                // handled after the error is logged.
                device.Send(PpCommand.INVALID);
                SendService(device, "alpha");
                SendService(device, "beta");
                m_service.WaitFor(() => LogLines("---> " + PpCommand.SendService) == 2, "the services");
                Assert.Contains("Invalid Command Type", LogFileSince(logLength));
                // The left slot is empty ("N/A"), the first service sits in the middle and the
                // second on the right; the text boxes describe the middle one.
                Assert.Equal(new[] { "N/A", "alpha.png", "beta.png" }, labels());
                Assert.Equal(new Size(3, 2), m_service.Ui(() => rotator.IconArr[1].PictureBoxControl.Image.Size));
                Assert.Equal(new[] { "alpha", "alpha description", "alpha provider", "http://alpha.test/" }, m_service.Ui(() => new[] {
                    name.Text, m_service.Window.textBoxServiceDescription.Text, m_service.Window.textBoxServiceProvider.Text, m_service.Window.textBoxServiceLink.Text }));

                rotate("pictureBoxLeftArrow");
                Assert.Equal("beta", m_service.Ui(() => name.Text));
                // A service that arrives after a rotation must not change the service on display.
                SendService(device, "gamma");
                m_service.WaitFor(() => LogLines("---> " + PpCommand.SendService) == 3, "the service after a rotation");
                Assert.Equal("beta", m_service.Ui(() => name.Text));
                rotate("pictureBoxRightArrow");
                SendService(device, "delta");
                m_service.WaitFor(() => LogLines("---> " + PpCommand.SendService) == 4, "the left service");
                // With alpha back in the middle, the newly arrived delta fills the previously
                // empty left slot.
                Assert.Equal(new[] { "delta.png", "alpha.png", "beta.png" }, labels());

                rotate("pictureBoxLeftArrow");
                rotate("pictureBoxLeftArrow");
                // After two left rotations gamma is centred, and the right slot shows "N/A"
                // because no service follows it.
                Assert.Equal(new[] { "beta.png", "gamma.png", "N/A" }, labels());
                Assert.Equal("gamma", m_service.Ui(() => name.Text));
                rotate("pictureBoxRightArrow");
                Assert.Equal(new[] { "alpha.png", "beta.png", "gamma.png" }, labels());
                Assert.Equal("beta", m_service.Ui(() => name.Text));
            }

            // Runs after the device is disposed; clicking the centred beta icon, which was sent
            // with a link, selects the second tab and hides the no-link label.
            m_service.Click(rotator.IconArr[1].PictureBoxControl);
            Assert.Equal(1, m_service.Ui(() => m_service.Field<TabControl>("tabControl").SelectedIndex));
            Assert.False(m_service.Ui(() => m_service.Field<Label>("labelNoLinkSpecified").Visible));
        }

        [Fact]
        public void AccountsTabAddsAndRemovesAccounts()
        {
            TabControl tabs = m_service.Field<TabControl>("tabControl");
            TextBox accountName = m_service.Field<TextBox>("m_textBoxAccountName");
            TextBox password = m_service.Field<TextBox>("m_textBoxPassword");
            ListView accounts = m_service.Field<ListView>("m_listViewAccountNames");
            // Each assignment to Text raises TextChanged, so validation runs once per added
            // character, as it would while typing.
            Action<TextBox, string> type = (box, text) => m_service.Ui(() =>
            {
                box.Text = "";
                foreach (char c in text)
                    box.Text += c;
            });
            try
            {
                // Index 3 is the accounts tab.
                m_service.Ui(() => tabs.SelectedIndex = 3);

                type(accountName, "account");
                // The bare name "account" must be flagged: red text and a visible link label.
                Assert.Equal(Color.Red, m_service.Ui(() => accountName.ForeColor));
                Assert.True(m_service.Ui(() => m_service.Field<LinkLabel>("m_linkLabelAccountName").Visible));

                type(accountName, "account1");
                type(password, "password1");
                // Adding the account must update both the list and the Config singleton.
                m_service.Ui(() => m_service.Field<Button>("m_btnAddAccount").PerformClick());
                Assert.Contains("account1", m_service.Ui(() => accounts.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray()));
                Assert.True(Config.Instance.IsAccountAssociated("account1"));

                // Every item is selected before Remove is clicked.
                m_service.Ui(() =>
                {
                    foreach (ListViewItem item in accounts.Items)
                        item.Selected = true;
                    m_service.Field<Button>("m_btnRemoveAccount").PerformClick();
                });
                // An empty list shows a grey placeholder item instead.
                Assert.Equal(new[] { "Add Account Names.." }, m_service.Ui(() => accounts.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray()));
                Assert.Equal(Color.Gray, m_service.Ui(() => accounts.ForeColor));
                Assert.False(Config.Instance.IsAccountAssociated("account1"));
            }
            finally
            {
                // Cleanup runs even if an assertion fails, so later tests start on the first tab
                // without this account.
                Config.Instance.RemoveAssociatedAccount("account1");
                m_service.Ui(() => tabs.SelectedIndex = 0);
            }
        }

        [Fact]
        public void ChangedProfileIsRelayedToItsOtherListeners()
        {
            int created = 0, updated = 0;
            // Counters record how often ProfileManager raises each event during this test.
            ProfileChangedHandler countCreated = (s, c, i, p) => created++;
            ProfileChangedHandler countUpdated = (s, c, i, p) => updated++;
            ProfileManager.Instance.OnProfileCreated += countCreated;
            ProfileManager.Instance.OnProfileUpdated += countUpdated;
            try
            {
                using (TestDevice listener = new TestDevice(m_service.Port))
                using (TestDevice sender = new TestDevice(m_service.Port))
                {
                    // Each device first consumes its initial SendServices byte, so that later
                    // Receive calls return relayed messages.
                    listener.Receive();
                    sender.Receive();
                    listener.Send(PpCommand.SEND_REG_PROFILE_LISTENER, w => w.Write("p1"));
                    sender.Send(PpCommand.SEND_REG_PROFILE_LISTENER, w => w.Write("p1"));
                    m_service.WaitFor(() => LogLines("---> SEND_REG_PROFILE_LISTENER") == 2, "the registrations");

                    // Two versions of the same profile are sent; the first should raise a creation
                    // and the second an update.
                    sender.Send(PpCommand.SEND_PROFILE, w => { w.Write("p1"); w.Write("<profile>1</profile>"); });
                    sender.Send(PpCommand.SEND_PROFILE, w => { w.Write("p1"); w.Write("<profile>2</profile>"); });

                    // The listener must get both versions in send order, each as a command byte,
                    // the profile id and the XML.
                    foreach (string xml in new[] { "<profile>1</profile>", "<profile>2</profile>" })
                    {
                        BinaryReader received = new BinaryReader(new MemoryStream(listener.Receive()));
                        Assert.Equal(PpCommand.SEND_PROFILE, (PpCommand)received.ReadByte());
                        Assert.Equal("p1", received.ReadString());
                        Assert.Equal(xml, received.ReadString());
                    }
                    // Nothing is echoed back to the sender, so waiting 500 for a message ends in
                    // an IOException.
                    Assert.Throws<IOException>(() => sender.Receive(500));
                    Assert.Equal(1, created);
                    Assert.Equal(1, updated);
                    Assert.Contains("<--- SEND_PROFILE", m_service.LogTab);
                }
            }
            finally
            {
                // ProfileManager outlives this test, so the handlers are removed to stop them
                // counting events from other tests.
                ProfileManager.Instance.OnProfileCreated -= countCreated;
                ProfileManager.Instance.OnProfileUpdated -= countUpdated;
            }
        }
    }
}
