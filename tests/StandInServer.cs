using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler run StandInServer.Create when the test assembly loads (net48 has no such attribute).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// A server folder of the stand-in (stubs/TorraTraTool2), written for the tests before any test runs.
    /// </summary>
    public static class StandInServer
    {
        public static string Folder { get; private set; }

        [ModuleInitializer]
        internal static void Create()
        {
            Folder = Path.Combine(Path.GetTempPath(), "torratra-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(Path.Combine(Folder, "server.txt"), new[] {
                "name TESTSERVER", "port 6597", "version 11.2.1", "connections 16", "sql on", "sqlcache 40 20 10",
                "ssl on", "user ADMIN secret", "user GUEST guest" });
            Environment.SetEnvironmentVariable("TORRATRA_SERVER_DIR", Folder);
        }
    }
}
