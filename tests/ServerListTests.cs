/*
 * Saves a server list with one version 0 entry and loads it again; loading must upgrade the entry
 * to version 1 and write that back to the file.
 */
using System.IO;
using System.Xml.Linq;
using TorraTra.Helper;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    public class ServerListTests
    {
        [Fact]
        public void VersionZeroEntriesAreUpgradedAndSaved()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            ctreeACEServers servers = new ctreeACEServers();
            servers.Items.Add(new ACEServer { FriendlyName = "Old", Version = 0, StoredPassword = "not the new form" });
            ACEServers.Save(servers, file);

            ctreeACEServers loaded = ACEServers.Load(file);

            // The keys are withheld, so the old password cannot be read: it is upgraded as empty.
            Assert.Equal(1, loaded.Items[0].Version);
            Assert.Equal("", loaded.Items[0].UserPassword);
            // Read from the file itself, so this proves Load saved the upgrade.
            Assert.Equal("1", XDocument.Load(file).Root.Element("Items").Element("ACEServer").Element("Version").Value);
            File.Delete(file);
        }
    }
}
