/*
 * Turns a command's payload, the message bytes after the command byte, into the argument list a
 * command carries, with one public Dec_ method per decodable command type, each appending to the
 * list it is handed. Reader wraps the payload in a BinaryReader. Most types go through
 * DecodeStrings, while SEND_INITSESSION, SEND_SERVICE_URI and SEND_URI read fixed typed fields and
 * leave any bytes after those fields unread.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PortablePersonality.Protocol;

namespace PortablePersonality.Service
{
    /// <summary>
    /// Decodes the payload of each command type into its arguments. The fields are written as
    /// .NET's BinaryWriter writes them; a payload cut short throws EndOfStreamException.
    /// </summary>
    internal static class CommandDecoder
    {
        /// <summary>
        /// Reads the whole array from position 0; every decoder opens its own reader, so no
        /// position carries over between calls.
        /// </summary>
        private static BinaryReader Reader(byte[] payload)
        {
            return new BinaryReader(new MemoryStream(payload));
        }

        /// <summary>
        /// Strings, one after another, to the end of the payload.
        /// </summary>
        private static void DecodeStrings(List<object> args, byte[] payload)
        {
            BinaryReader reader = Reader(payload);
            // Stops exactly at the payload's end, so an empty payload yields no arguments, and a
            // length prefix that runs past the end throws EndOfStreamException from ReadString.
            // Example: "a" then "b" is written as 01 61 01 62, four bytes, and is read back as two
            // strings.
            while (reader.BaseStream.Position < reader.BaseStream.Length)
                args.Add(reader.ReadString());
        }

        /// <summary>
        /// Guid application ID, profiling mode, user ID.
        /// </summary>
        public static void Dec_SEND_INITSESSION(ref List<object> args, byte[] payload)
        {
            BinaryReader reader = Reader(payload);
            // The Guid is 16 raw bytes with no length prefix; a shorter payload gives fewer bytes,
            // and the Guid constructor then throws ArgumentException.
            args.Add(new Guid(reader.ReadBytes(16)));
            // Any Int32 is cast without a range check, so values other than 0 (Anonymous) and 1
            // (Personal) pass through as unnamed enum values.
            args.Add((PpProfilingMode)reader.ReadInt32());
            args.Add(reader.ReadString());
        }

        /// <summary>
        /// Name, description, provider, link, icon file name and icon bytes.
        /// </summary>
        public static void Dec_SEND_SERVICE_URI(ref List<object> args, byte[] payload)
        {
            BinaryReader reader = Reader(payload);
            args.Add(reader.ReadString());
            args.Add(reader.ReadString());
            args.Add(reader.ReadString());
            // The fourth string must be an absolute URI, or the Uri constructor throws
            // UriFormatException.
            args.Add(new Uri(reader.ReadString()));
            args.Add(reader.ReadString());
            int length = reader.ReadInt32();
            // At the stream's end ReadBytes returns fewer bytes rather than throwing, so the count
            // is checked to raise the same EndOfStreamException as the other fields; a negative
            // length makes ReadBytes throw ArgumentOutOfRangeException.
            byte[] icon = reader.ReadBytes(length);
            if (icon.Length < length)
                throw new EndOfStreamException();
            args.Add(icon);
        }

        /// <summary>
        /// A single string is read as a URI, and any bytes after it are ignored.
        /// </summary>
        public static void Dec_SEND_URI(ref List<object> args, byte[] payload)
        {
            args.Add(new Uri(Reader(payload).ReadString()));
        }

        /// <summary>
        /// These types carry only strings, each decoded to the payload's end; the argument count
        /// isn't checked here, which is why the controller checks ArgCount before it reads Args.
        /// </summary>
        public static void Dec_SEND_ITEM(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_SEND_LIST(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_SEND_INFO(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_SEND_PROFILE_INFO(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        /// <summary>Profile ID, then profile XML.</summary>
        public static void Dec_SEND_PROFILE(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_SEND_CLEAN_PROFILE(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_REQ_PROFILE(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_REQ_CLEAN_PROFILE(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        /// <summary>Profile ID.</summary>
        public static void Dec_SEND_REG_PROFILE_LISTENER(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_REQ_PROFILE_INFO(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_SEND_MSG(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_REQ_CLIENT_INFO(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_SEND_CLIENT_INFO(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
        public static void Dec_SEND_RELAY(ref List<object> args, byte[] payload) { DecodeStrings(args, payload); }
    }
}
