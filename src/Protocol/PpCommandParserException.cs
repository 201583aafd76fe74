using System;

namespace PortablePersonality.Protocol
{
    /// <summary>
    /// Thrown when a message can't be turned into a Command.
    /// </summary>
    public class PpCommandParserException : Exception
    {
        public PpCommandParserException(string message)
            : base(message)
        { }
    }
}
