/*
 * Builds a decoded protocol command from a command type and a slice of a received byte buffer. The
 * constructor copies the slice into a private buffer. ParseCommandArgs then passes that copy and
 * an empty argument list to the matching CommandDecoder routine, which fills the list by
 * reference. Callers read the result through CommandType, Args and ArgCount, and ToString gives a
 * one-line summary built from the decoded arguments. Any type not listed in ParseCommandArgs makes
 * construction throw PpCommandParserException, while SYNC_MEM and SYNC_PROFILE are accepted with
 * no arguments.
 */
using System;
using System.Collections.Generic;

using PortablePersonality.Protocol;

namespace PortablePersonality.Service
{
    public class Command
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Converts a byte[] to a corresponding Command depending on the type of command it is.
        /// </summary>
        /// <param name="commandType">the command type</param>
        /// <param name="payload">byte array</param>
        public Command(PpCommand commandType, byte[] payload) 
            : this(commandType, payload, 0, payload.Length)
        { }

        /// <summary>
        /// Converts a byte[] to a corresponding Command depending on the type of command it is.
        /// </summary>
        /// <param name="commandType">the command type</param>
        /// <param name="payload">The byte array to convert.</param>
        /// <param name="length">Length of valid data.</param>
        public Command(PpCommand commandType, byte[] payload, int length)
            : this(commandType, payload, 0, length)
        { }

        /// <summary>
        /// Converts a byte[] to a corresponding Command depending on the type of command it is.
        /// </summary>
        /// <param name="commandType">the command type</param>
        /// <param name="payload">The byte array to convert.</param>
        /// <param name="start">The start position of the valid data.</param>
        /// <param name="length">Length of valid data (including start position).</param>
        public Command(PpCommand commandType, byte[] payload, int start, int length)
        {
            // This check runs before anything is copied, so a constructed Command never carries
            // INVALID as its type.
            if(commandType == PpCommand.INVALID)
                throw new PpCommandParserException("Invalid Command Type");

            this.m_commandID = commandType;

            // The copy holds exactly length bytes, starting at start: start 4 and length 10 copy
            // payload[4] through payload[13]. Array.Copy throws if that range runs past the end of
            // payload. The decoders see only this copy, and later changes to the caller's array do
            // not reach it.
            this.m_rawPayload = new byte[length];
            Array.Copy(payload, start, this.m_rawPayload, 0, length);

            // The list must exist before parsing, because each decoder appends to it. It stays
            // empty for SYNC_MEM and SYNC_PROFILE.
            this.m_commandArgs = new List<object>();

            // Parsing runs last, once the type and payload are set. A decoder that throws aborts
            // construction, so no half-parsed Command is returned.
            this.ParseCommandArgs();

        }

        #endregion

        #region PROPERTIES
        public PpCommand CommandType { get{ return this.m_commandID; } }
        /// <summary>
        /// Returns the live list rather than a copy, so changes made by a caller also show in
        /// ArgCount and ToString.
        /// </summary>
        public List<Object> Args { get { return this.m_commandArgs; } }
        public int ArgCount { get { return this.m_commandArgs.Count; } }
        #endregion

        #region HELPERS

        public override string ToString()
        {
            // Every type starts with its name and two tabs. Only the cases below append arguments
            // to that.
            string tmp = (PpConverter.PpCommand2String(this.m_commandID) + "\t\t");
            switch (this.m_commandID)
            {   
                // The three arguments are printed only when the decoder produced exactly three.
                // Otherwise only the name is returned.
                case PpCommand.SEND_INITSESSION:
                    //Guid appID, Enums.ProfilingMode profMode, String userID
                    if (this.m_commandArgs.Count == 3)
                        tmp +=
                              ((Guid)this.m_commandArgs[0]).ToString() + "; " //Application ID
                            + ((PpProfilingMode)this.m_commandArgs[1]).ToString() + "; " //Profiling Mode
                            + (String)this.m_commandArgs[2]; //User ID
                    break;
                // Each argument is cast to string and followed by "; ", so arguments "a" and "b"
                // give "a; b; ". An argument of another type makes the cast throw
                // InvalidCastException. SYNC_MEM is never decoded, so it adds nothing here.
                case PpCommand.SEND_ITEM:
                case PpCommand.SEND_LIST:
                case PpCommand.SEND_INFO:
                case PpCommand.SYNC_MEM:
                    for (int i = 0; i < this.m_commandArgs.Count; i++)
                        tmp += (String)this.m_commandArgs[i] + "; ";
                    break;
                // All other types, including decoded ones such as SEND_PROFILE, show only the
                // name.
                case PpCommand.INVALID:
                default:
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Chooses the decoder from m_commandID. Each decoder gets the argument list by ref and the
        /// private payload copy, and it decides how many arguments to add and of what types.
        /// </summary>
        private void ParseCommandArgs()
        {
            switch (this.m_commandID)
            {
                case PpCommand.SEND_INITSESSION:
                    CommandDecoder.Dec_SEND_INITSESSION(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_ITEM:
                    CommandDecoder.Dec_SEND_ITEM(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_LIST:
                    CommandDecoder.Dec_SEND_LIST(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_INFO:
                    CommandDecoder.Dec_SEND_INFO(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_PROFILE_INFO:
                    CommandDecoder.Dec_SEND_PROFILE_INFO(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_PROFILE:
                    CommandDecoder.Dec_SEND_PROFILE(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_CLEAN_PROFILE:
                    CommandDecoder.Dec_SEND_CLEAN_PROFILE(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.REQ_PROFILE:
                    CommandDecoder.Dec_REQ_PROFILE(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.REQ_CLEAN_PROFILE:
                    CommandDecoder.Dec_REQ_CLEAN_PROFILE(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_REG_PROFILE_LISTENER:
                    CommandDecoder.Dec_SEND_REG_PROFILE_LISTENER(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.REQ_PROFILE_INFO:
                    CommandDecoder.Dec_REQ_PROFILE_INFO(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_URI:
                    CommandDecoder.Dec_SEND_URI(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_SERVICE_URI:
                    CommandDecoder.Dec_SEND_SERVICE_URI(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_MSG:
                    CommandDecoder.Dec_SEND_MSG(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.REQ_CLIENT_INFO:
                    CommandDecoder.Dec_REQ_CLIENT_INFO(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_CLIENT_INFO:
                    CommandDecoder.Dec_SEND_CLIENT_INFO(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                case PpCommand.SEND_RELAY:
                    CommandDecoder.Dec_SEND_RELAY(ref this.m_commandArgs, this.m_rawPayload);
                    break;
                // These two types are accepted without decoding: their argument list stays empty
                // and no exception is raised.
                case PpCommand.SYNC_MEM:
                case PpCommand.SYNC_PROFILE:
                    break;
                case PpCommand.INVALID:
                    throw new PpCommandParserException("Command of type \"INVALID\" cannot be parsed.");
                // A command type needs a case here before a Command of that type can be
                // constructed.
                default:
                    throw new PpCommandParserException("Command of type \""+this.m_commandID.ToString()+"\" cannot be parsed.");
            }

        }

        #endregion

        /// <summary>
        /// Overwritten in the constructor. INVALID is only the value before construction finishes.
        /// </summary>
        private PpCommand m_commandID = PpCommand.INVALID;
        private List<Object> m_commandArgs = null;
        private byte[] m_rawPayload = null;

    }
}
