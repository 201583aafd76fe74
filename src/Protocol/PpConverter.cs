using System;

namespace PortablePersonality.Protocol
{
    /// <summary>
    /// Conversions and format checks of the protocol's values.
    /// </summary>
    public static class PpConverter
    {
        /// <summary>
        /// Gives the name of a command.
        /// </summary>
        public static string PpCommand2String(PpCommand command)
        {
            return command.ToString();
        }

        /// <summary>
        /// A user name (and a password) consists of 8 to 16 ASCII letters or digits.
        /// </summary>
        public static bool IsValidUsernameFormat(string name)
        {
            if (name == null || name.Length < 8 || name.Length > 16)
                return false;
            foreach (char c in name)
            {
                if (c > 127 || !Char.IsLetterOrDigit(c))
                    return false;
            }
            return true;
        }
    }
}
