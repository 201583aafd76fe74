/*
 * Checks decoding and text formatting through Command, built from a type and a payload written
 * with BinaryWriter; the username rule in PpConverter; and how XmlListChildNodeComparer orders
 * list items by an info key in each merge mode. The expected values pin down the wire layout, the
 * text form of a command and which inputs are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using PortablePersonality.Protocol;
using PortablePersonality.Service;
using Xunit;

namespace PortablePersonality.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Writes the payload only; the command byte and the framing are left out, since Command
        /// takes the type separately.
        /// </summary>
        private static byte[] Payload(Action<BinaryWriter> write)
        {
            MemoryStream payload = new MemoryStream();
            write(new BinaryWriter(payload));
            return payload.ToArray();
        }

        [Fact]
        public void InitSessionDecodesTypedArgumentsAndPrintsThem()
        {
            Guid application = Guid.NewGuid();
            Command command = new Command(PpCommand.SEND_INITSESSION, Payload(w =>
            {
                // Write(byte[]) adds no length prefix, which matches the 16 raw bytes the decoder
                // reads.
                w.Write(application.ToByteArray());
                w.Write((int)PpProfilingMode.Personal);
                w.Write("user0001");
            }));

            Assert.Equal(new object[] { application, PpProfilingMode.Personal, "user0001" }, command.Args);
            // The text form is the type name, two tabs, then the arguments joined by "; ".
            Assert.Equal("SEND_INITSESSION\t\t" + application + "; Personal; user0001", command.ToString());
        }

        [Fact]
        public void ServiceUriDecodesItsSixFields()
        {
            Command command = new Command(PpCommand.SEND_SERVICE_URI, Payload(w =>
            {
                w.Write("Name");
                w.Write("Description");
                w.Write("Provider");
                w.Write("http://service.test/path");
                w.Write("icon.png");
                // The icon's length, as an Int32, comes before its raw bytes.
                w.Write(3);
                w.Write(new byte[] { 1, 2, 3 });
            }));

            Assert.Equal(new object[] { "Name", "Description", "Provider", new Uri("http://service.test/path"), "icon.png", new byte[] { 1, 2, 3 } },
                         command.Args);
        }

        [Fact]
        public void StringCommandDecodesEveryStringToTheEnd()
        {
            Command command = new Command(PpCommand.SEND_ITEM, Payload(w => { w.Write("a"); w.Write("b"); }));

            Assert.Equal(new object[] { "a", "b" }, command.Args);
            // Commands decoded as string lists end with a trailing "; " after the last argument,
            // unlike SEND_INITSESSION.
            Assert.Equal("SEND_ITEM\t\ta; b; ", command.ToString());
        }

        [Fact]
        public void InvalidAndUndecodableTypesAreRefused()
        {
            Assert.Throws<PpCommandParserException>(() => new Command(PpCommand.INVALID, new byte[0]));
            // SendServices, which the controller sends with an empty payload, has no Dec_ method
            // in CommandDecoder and is refused just as INVALID is.
            Assert.Throws<PpCommandParserException>(() => new Command(PpCommand.SendServices, new byte[0]));
        }

        /// <summary>
        /// The bounds: 7 characters fail, 8 and 16 pass, 17 fail, and an underscore fails even at a
        /// valid length.
        /// </summary>
        [Theory]
        [InlineData("abcdefg", false)]
        [InlineData("abcdefg1", true)]
        [InlineData("ABCDEFGH12345678", true)]
        [InlineData("ABCDEFGH123456789", false)]
        [InlineData("abcd_efg1", false)]
        public void UsernameFormatIs8To16Alphanumerics(string name, bool valid)
        {
            Assert.Equal(valid, PpConverter.IsValidUsernameFormat(name));
        }
    }

    public class XmlListChildNodeComparerTests
    {
        private static List<XmlNode> Items(params string[] values)
        {
            XmlDocument document = new XmlDocument();
            // Each item holds one info element with id "key"; an item's InnerText is its value,
            // which is what Sorted returns.
            document.LoadXml("<list>" + string.Concat(values.Select(v => "<item><info id=\"key\">" + v + "</info></item>")) + "</list>");
            return document.DocumentElement.ChildNodes.Cast<XmlNode>().ToList();
        }

        private static string[] Sorted(PpMergeMode mode, params string[] values)
        {
            List<XmlNode> items = Items(values);
            // The key is given as "KEY" against the id "key", so the expected orders also require
            // the key to match regardless of case.
            items.Sort(new XmlListChildNodeComparer("KEY", mode));
            return items.Select(item => item.InnerText).ToArray();
        }

        [Fact]
        public void SortsItemsByTheirInfoKeyInEachMode()
        {
            // Integer order puts 2 before 10, where string order would give 10, 2, 33;
            // alphabetical order places "banana" between "Apple" and "Cherry", ignoring case.
            Assert.Equal(new[] { "2", "10", "33" }, Sorted(PpMergeMode.IntegerAscending, "10", "33", "2"));
            Assert.Equal(new[] { "Apple", "banana", "Cherry" }, Sorted(PpMergeMode.AlphabeticalAscending, "Cherry", "banana", "Apple"));
            Assert.Equal(new[] { "false", "true" }, Sorted(PpMergeMode.BooleanAscending, "true", "false"));
            Assert.Equal(new[] { "33", "10", "2" }, Sorted(PpMergeMode.FloatingPointDescending, "10", "33", "2"));
            Assert.Equal(new[] { "Cherry", "banana", "Apple" }, Sorted(PpMergeMode.AlphabeticalDescending, "banana", "Apple", "Cherry"));
            Assert.Equal(new[] { "true", "false" }, Sorted(PpMergeMode.BooleanDescending, "false", "true"));
        }

        [Fact]
        public void RefusesANonNumberKeyAndAnUnlistedMode()
        {
            List<XmlNode> items = Items("10", "ten");
            // A key that isn't a number throws ArgumentException in a numeric mode.
            Assert.Throws<ArgumentException>(() => new XmlListChildNodeComparer("key", PpMergeMode.FloatingPointAscending).Compare(items[0], items[1]));
            // An unlisted mode throws even when an item is compared with itself.
            Assert.Throws<ArgumentException>(() => new XmlListChildNodeComparer("key", (PpMergeMode)99).Compare(items[0], items[0]));
        }
    }
}
