using System.IO;
using TorraTra.Isam;
using TorraTra.ServerCounters;
using TorraTra.ServerMonitor;
using Xunit;
using static TorraTra.ServerCounters.ServerCounters;

namespace ctreeACEMonitor.Tests
{
    public class CountersTests : System.IDisposable
    {
        public CountersTests()
        {
            Assert.NotNull(StandInServer.Folder);
            Assert.Equal(0, mCtree.RegisterCtree("counters"));
            Assert.Equal(0, ctmon.Logon("ADMIN", "secret", "TESTSERVER"));
            ctmon.SetNode("countersNode");
        }

        public void Dispose()
        {
            mCtree.SwitchCtree("counters");
            ctmon.Logof();
            mCtree.UnRegisterCtree("counters");
        }

        [Fact]
        public void SystemSnapshotCountsCallsAndConnections()
        {
            ServerCounters system = new ServerCounters(COUNTERS_TYPE.SYSTEM_SNAPSHOT);
            system.Update();
            double calls = system.Counters["scttot_call"].Value;
            Assert.Equal(1, system.Counters["sctnusers"].Value);
            ctmon.KeepAlive();
            ctmon.KeepAlive();
            system.Update();
            Assert.True(system.Counters["scttot_call"].Value >= calls + 3);
        }

        [Fact]
        public void UserSnapshotShowsTheConnection()
        {
            ServerCounters user = new ServerCounters(COUNTERS_TYPE.USER_SNAPSHOT);
            user.Update();
            Assert.Equal("ADMIN", user.Counters["sct_userid"].FormattedValue.Trim());
            Assert.Equal("countersNode", user.Counters["snodname"].FormattedValue.Trim());
        }

        [Fact]
        public void FunctionTimingCountsOnlyWhileOn()
        {
            ServerCounters functions = new ServerCounters(COUNTERS_TYPE.FUNCTIONS);
            functions.ClearFunctionTiming();
            functions.StartFunctionTiming();
            ctmon.KeepAlive();
            ctmon.KeepAlive();
            functions.Update();
            Assert.Equal(2, functions.Counters["cttestfunc"].Value);
            functions.StopFunctionTiming();
            ctmon.KeepAlive();
            functions.Update();
            Assert.Equal(2, functions.Counters["cttestfunc"].Value);
            functions.ClearFunctionTiming();
            functions.Update();
            Assert.Equal(0, functions.Counters["cttestfunc"].Value);
        }

        [Fact]
        public void ConfigurationIoAndSqlFollowTheServerFolder()
        {
            ServerCounters config = new ServerCounters(COUNTERS_TYPE.SYSTEM_CONFIG);
            config.Update();
            Assert.Equal(16, config.Counters["USERS"].Value);

            ServerCounters io = new ServerCounters(COUNTERS_TYPE.IO_PERF);
            io.Update();
            double reads = io.Counters["Read operations"].Value;
            File.AppendAllText(Path.Combine(StandInServer.Folder, "server.txt"), "# touched\n");
            config.Update();
            io.Update();
            Assert.True(io.Counters["Read operations"].Value > reads);

            ServerCounters sql = new ServerCounters(COUNTERS_TYPE.SQLS_SNAPSHOT);
            sql.Update();
            Assert.Equal(40, sql.Counters["sctdscmax"].Value);
        }
    }
}
