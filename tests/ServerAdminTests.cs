using System.Collections.Generic;
using System.IO;
using TorraTra.ServerAdmin;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// Security administration (ctsa) as examples/ServerAdmin calls it.
    /// </summary>
    public class ServerAdminTests
    {
        [Fact]
        public void AnAdministratorListsTheUsersAndGroups()
        {
            string settings = Path.Combine(StandInServer.Folder, "server.txt");
            string[] saved = File.ReadAllLines(settings);
            File.AppendAllLines(settings, new[] { "group ADMIN Administrators", "group GUEST Guests", "member ADMIN ADMIN", "member GUEST GUEST" });
            try
            {
                // GUEST's logon is refused and ADMIN's succeeds.
                Assert.Equal(589, ctsa.Logon("GUEST", "guest", "", "TESTSERVER"));
                Assert.Equal(0, ctsa.Logon("ADMIN", "secret", "", "TESTSERVER"));
                List<string> listed = new List<string>();
                ctsa.USRINFO usr = new ctsa.USRINFO();
                // UserNext and GroupNext fill the struct passed by ref until they return false, so
                // all users come before the groups.
                while (ctsa.UserNext(ref usr))
                    listed.Add(usr.usr_id + " " + usr.usr_group);
                ctsa.GRPINFO grp = new ctsa.GRPINFO();
                while (ctsa.GroupNext(ref grp))
                    listed.Add(grp.grp_id + " " + grp.grp_desc);
                ctsa.Logof();
                Assert.Equal(new[] { "ADMIN ADMIN", "GUEST GUEST", "ADMIN Administrators", "GUEST Guests" }, listed);
            }
            finally
            {
                File.WriteAllLines(settings, saved);
            }
        }
    }
}
