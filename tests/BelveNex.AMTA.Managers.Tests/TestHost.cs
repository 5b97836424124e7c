using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BelveNex.AMTA.Managers;
using BelveNex.Constructs.v10.Licensing;
using BelveNex.TaskService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelveNex.AMTA.Managers.Tests
{
    /// <summary>
    /// Does the calling program's part: starts stand-in services, creates managers, connects.
    /// </summary>
    internal static class TestHost
    {
        private static int m_NextPort = 20000 + Process.GetCurrentProcess().Id % 20000;

        /// <summary>
        /// A manager that keeps its preferences in a folder of its own.
        /// </summary>
        public static OperationManager NewManager()
        {
            string folder = Path.Combine(Path.GetTempPath(), "amta-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            return new OperationManager();
        }

        /// <summary>
        /// Starts a stand-in service on a fresh port of a loopback address.
        /// </summary>
        public static StandInTaskService StartService(string host = "127.0.0.1", string password = "secret")
        {
            return StandInTaskService.Start(host, Interlocked.Increment(ref m_NextPort), password);
        }

        /// <summary>
        /// Opens a connection to the service and makes it the current one.
        /// </summary>
        public static AMConnection Connect(OperationManager manager, StandInTaskService service, string password = "secret")
        {
            AMConnection connection = new AMConnection { HostName = service.Host, Port = service.Port, Password = password };
            manager.OpenConnection(connection);
            manager.CurrentConnectionID = connection.ID;
            return connection;
        }

        /// <summary>
        /// The test's own licence for the connection, which gets it behind the licence check.
        /// </summary>
        public static void License(AMConnection connection)
        {
            connection.LicenseKeyInfo = new LicenseKeyInfo { AM_Premium = 1, StatusFlag = LicenseKeyStatusFlag.Valid };
        }

        /// <summary>
        /// Waits up to ten seconds for the condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
