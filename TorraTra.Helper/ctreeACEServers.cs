using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TorraTra.Helper
{
    /// <summary>
    /// The server list that ACEServers loads from and saves to ACEServers.xml.
    /// </summary>
    public class ctreeACEServers
    {
        public List<ACEServer> Items = new List<ACEServer>();

        public ACEServer GetServer(string friendlyName)
        {
            return Items.Find(server => server.FriendlyName == friendlyName);
        }
    }

    public class ACEServer
    {
        /// <summary>
        /// 0 marks an entry whose password was stored in the older form; ACEServers.Load upgrades it.
        /// </summary>
        public int Version = 1;
        public string FriendlyName;
        public string HostOrIP;
        public string UserName;
        public string ServerName;
        public string IsamPortNumber;
        public bool UsePort;
        public bool IsPreferred;
        public int SslIsamMode;
        public string SslIsamCert;

        /// <summary>
        /// The password as it is stored in the file, encrypted.
        /// </summary>
        [XmlElement("UserPassword")]
        public string StoredPassword = "";

        /// <summary>
        /// The clear password. A value that cannot be decrypted or encrypted reads and stores as empty.
        /// </summary>
        [XmlIgnore]
        public string UserPassword
        {
            get
            {
                if (string.IsNullOrEmpty(StoredPassword))
                    return "";
                if (Version == 0)
                    return ACEServers.GetDecryptedValue(StoredPassword);
                try
                {
                    return ACEServers.Decrypt(StoredPassword);
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                try
                {
                    StoredPassword = string.IsNullOrEmpty(value) ? "" : ACEServers.Encrypt(value);
                }
                catch (Exception)
                {
                    StoredPassword = "";
                }
            }
        }
    }
}
