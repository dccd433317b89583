using System.IO;
using System.Xml.Linq;
using TorraTra.Helper;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    public class ServerListTests
    {
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
        }

        [Fact]
        public void TwoServersSavedAndLoadedBack()
        {
            string file = TempFile();
            ctreeACEServers servers = new ctreeACEServers();
            servers.Items.Add(new ACEServer { FriendlyName = "Main", HostOrIP = "localhost", UserName = "ADMIN", ServerName = "FAIRSERVER", IsamPortNumber = "5597", UsePort = true });
            servers.Items.Add(new ACEServer { FriendlyName = "Backup", HostOrIP = "localhost", UserName = "GUEST", ServerName = "BACKUP", IsPreferred = true, SslIsamMode = 1, SslIsamCert = "cert.pem" });
            ACEServers.Save(servers, file);

            ctreeACEServers loaded = ACEServers.Load(file);

            Assert.Equal(2, loaded.Items.Count);
            ACEServer main = loaded.GetServer("Main");
            Assert.Equal("FAIRSERVER", main.ServerName);
            Assert.Equal("5597", main.IsamPortNumber);
            Assert.True(main.UsePort);
            Assert.False(main.IsPreferred);
            ACEServer backup = loaded.GetServer("Backup");
            Assert.Equal("GUEST", backup.UserName);
            Assert.True(backup.IsPreferred);
            Assert.Equal(1, backup.SslIsamMode);
            Assert.Equal("cert.pem", backup.SslIsamCert);
            Assert.Null(loaded.GetServer("Missing"));
            Assert.Same(loaded, ACEServers.GetServers());
            File.Delete(file);
        }

        [Fact]
        public void VersionZeroEntriesAreUpgradedAndSaved()
        {
            string file = TempFile();
            ctreeACEServers servers = new ctreeACEServers();
            servers.Items.Add(new ACEServer { FriendlyName = "Old", Version = 0, StoredPassword = "not the new form" });
            ACEServers.Save(servers, file);

            ctreeACEServers loaded = ACEServers.Load(file);

            // The keys are withheld, so the old password cannot be read: it is upgraded as empty.
            Assert.Equal(1, loaded.Items[0].Version);
            Assert.Equal("", loaded.Items[0].UserPassword);
            Assert.Equal("1", XDocument.Load(file).Root.Element("Items").Element("ACEServer").Element("Version").Value);
            File.Delete(file);
        }

        [Fact]
        public void MissingFileGivesAnEmptyList()
        {
            Assert.Empty(ACEServers.Load(TempFile()).Items);
        }
    }
}
