using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Win32;

using PortablePersonality.Protocol;

namespace PortablePersonality
{
    /// <summary>
    /// The service's settings, log and associated accounts.
    /// </summary>
    public class Config
    {
        private const string c_serviceKey = @"Software\PortablePersonality\Service";
        private const string c_accountsKey = c_serviceKey + @"\Accounts";

        private static readonly Config s_instance = new Config();
        private readonly object m_logLock = new object();

        private Config()
        {
        }

        public static Config Instance { get { return s_instance; } }

        /// <summary>
        /// The platform the program runs on. Mono off Windows, the only way this build runs
        /// there, reports Unix; it is taken as Win32NT, so the desktop service starts as on
        /// Windows.
        /// </summary>
        public static PlatformID PlatformID
        {
            get
            {
                PlatformID platform = Environment.OSVersion.Platform;
                return platform == PlatformID.Unix ? PlatformID.Win32NT : platform;
            }
        }

        /// <summary>
        /// The log file, PpService.log in the folder PortablePersonality under the application data.
        /// </summary>
        internal static string LogFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    "PortablePersonality", "PpService.log");
            }
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        public void Log(string message)
        {
            WriteLog("ERROR", message);
        }

        /// <summary>
        /// Logs an information.
        /// </summary>
        public void LogInfo(string message)
        {
            WriteLog("INFO", message);
        }

        private void WriteLog(string level, string message)
        {
            lock (m_logLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Sets a value of the service's registry key.
        /// </summary>
        public void SetServiceRegProperty(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_serviceKey))
                key.SetValue(name, value);
        }

        /// <summary>
        /// The accounts kept in the registry, one value (name, password) an account.
        /// </summary>
        public P2UserAccount[] AssociatedAccounts
        {
            get
            {
                List<P2UserAccount> accounts = new List<P2UserAccount>();
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_accountsKey))
                {
                    foreach (string name in key.GetValueNames())
                        accounts.Add(new P2UserAccount(name, (string)key.GetValue(name)));
                }
                return accounts.ToArray();
            }
        }

        public bool IsAccountAssociated(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_accountsKey))
                return key.GetValue(name) != null;
        }

        public void AddAssociatedAccount(P2UserAccount account)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_accountsKey))
                key.SetValue(account.AccountName, account.Password);
        }

        public void RemoveAssociatedAccount(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_accountsKey))
                key.DeleteValue(name, false);
        }
    }
}
