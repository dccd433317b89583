using System.Linq;
using TorraTra.Isam;
using TorraTra.ServerMonitor;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    public class ConnectionTests
    {
        public ConnectionTests()
        {
            Assert.NotNull(StandInServer.Folder);
        }

        private static int Connect(string id, string user, string password, string server, string node)
        {
            Assert.Equal(0, mCtree.RegisterCtree(id));
            int result = ctmon.Logon(user, password, server, 0, "");
            if (result == 0)
                ctmon.SetNode(node);
            return result;
        }

        private static void Disconnect(string id)
        {
            mCtree.SwitchCtree(id);
            ctmon.Logof();
            mCtree.UnRegisterCtree(id);
        }

        [Fact]
        public void LogonChecksServerUserAndPassword()
        {
            Assert.Equal(0, Connect("right", "ADMIN", "secret", "TESTSERVER", "n1"));
            Assert.Equal(518, mCtree.RegisterCtree("right"));
            Assert.Equal(0, ctmon.KeepAlive());
            Disconnect("right");

            Assert.Equal(451, Connect("wrongpwd", "ADMIN", "nope", "#6597@localhost", "n1"));
            Assert.Equal(451, mCtree.Isam_Err);
            Assert.Equal(450, ctmon.Logon("NOBODY", "x", "TESTSERVER"));
            Assert.Equal(133, ctmon.Logon("ADMIN", "secret", "OTHERSERVER"));
            Assert.NotEqual(0, ctmon.KeepAlive());
            mCtree.UnRegisterCtree("wrongpwd");
        }

        [Fact]
        public unsafe void ConnectionsAreListedAndOneIsKilled()
        {
            Assert.Equal(0, Connect("first", "ADMIN", "secret", "TESTSERVER", "nodeA"));
            Assert.Equal(0, Connect("second", "GUEST", "guest", "#6597", "nodeB"));

            int count = 10;
            MUSRPRFEX[] users = new MUSRPRFEX[count];
            Assert.Equal(0, ctmon.UserInfoExt(ctmon.GETCONNINFO, users, &count));
            MUSRPRFEX admin = users.Take(count).Single(u => u.uname == "ADMIN");
            MUSRPRFEX guest = users.Take(count).Single(u => u.uname == "GUEST");
            Assert.Equal("nodeA", admin.unodnam);
            Assert.Equal("nodeB", guest.unodnam);

            mCtree.SwitchCtree("first");
            Assert.Equal(0, ctmon.KillUser(guest.utaskid, guest.uname));
            count = 10;
            Assert.Equal(0, ctmon.UserInfoExt(ctmon.GETCONNINFO, users, &count));
            Assert.DoesNotContain(users.Take(count), u => u.uname == "GUEST");
            Assert.Equal(0, ctmon.KeepAlive());
            mCtree.SwitchCtree("second");
            Assert.Equal(7, ctmon.KeepAlive());

            Disconnect("second");
            Disconnect("first");
        }
    }
}
