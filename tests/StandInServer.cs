using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// A server folder of the stand-in (stubs/TorraTraTool2), written for the tests.
    /// </summary>
    public static class StandInServer
    {
        public static readonly string Folder = Create();

        private static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), "torratra-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "server.txt"), new[] {
                "name TESTSERVER", "port 6597", "version 11.2.1", "connections 16", "sql on", "sqlcache 40 20 10",
                "user ADMIN secret", "user GUEST guest" });
            Environment.SetEnvironmentVariable("TORRATRA_SERVER_DIR", folder);
            return folder;
        }
    }
}
