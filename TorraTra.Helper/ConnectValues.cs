namespace TorraTra.Helper
{
    /// <summary>
    /// The connection values a host hands to a plug-in through BeforeConnection.
    /// </summary>
    public class ConnectValues
    {
        public bool CommonConnect;
        public bool Abort;
        public string ServerName;
        public string UserName;
        public string MachineName;
        public string IsamPort;
        public string UserPassword;
    }
}
