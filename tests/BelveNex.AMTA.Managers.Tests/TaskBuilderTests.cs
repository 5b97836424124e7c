/*
 * Checks that the manager launches task builder processes and tracks them until they exit. The
 * launched processes are found by reading /proc for children of the test process that run
 * AMTB.exe. They are killed in a finally block so none outlive the test, after which the manager
 * must report none still open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelveNex.Constructs.v10;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class TaskBuilderTests
    {
        [Fact]
        public void TaskBuildersOpenTheStepsAndAreTrackedUntilTheyEnd()
        {
            // Taken before the session, so every builder this test starts has a later start time
            // than this.
            DateTime began = DateTime.Now.AddSeconds(-1);
            using (TestSession s = new TestSession())
            {
                // The task has a password, which the edit request below supplies for its ID.
                ManagedTaskConstruct t = s.AddTask(s.ID, "T", "pw");
                try
                {
                    s.Manager.EditTaskSteps(s.ID, t.ID, string.Empty);
                    s.Manager.RequestTaskStepsEditAsync(s.ID, new Dictionary<string, string> { { t.ID, "pw" } });
                    // Together with the two calls above, this makes three launches;
                    // LaunchTaskBuilder must return a positive value.
                    int launched = s.Manager.LaunchTaskBuilder("<STEPS/>", t.ID, "T", "T.aml", s.Connection, string.Empty, IntPtr.Zero, s.ID);

                    Assert.True(launched > 0);
                    // Three AMTB.exe children are expected, one per launching call.
                    Assert.True(TestHost.WaitFor(() => TaskBuilders(began).Count == 3));
                    Assert.True(s.Manager.AreTaskBuildersStillOpen());
                }
                finally
                {
                    foreach (Process builder in TaskBuilders(began))
                        builder.Kill();
                }
                // The manager notices the exits only after the kills, so the check waits for it.
                Assert.True(TestHost.WaitFor(() => !s.Manager.AreTaskBuildersStillOpen()));
            }
        }

        /// <summary>
        /// The AMTB.exe processes that this test process started since the time.
        /// </summary>
        private static List<Process> TaskBuilders(DateTime since)
        {
            // Process ID as text, for comparison with the parent field in /proc/<pid>/stat.
            string parent = Process.GetCurrentProcess().Id.ToString();
            List<Process> builders = new List<Process>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // Reads each process's stat and command line from /proc, which ties this
                    // helper to Linux.
                    string stat = File.ReadAllText("/proc/" + process.Id + "/stat");
                    string commandLine = File.ReadAllText("/proc/" + process.Id + "/cmdline");
                    // The command name in stat sits in parentheses and may hold spaces, so fields
                    // are taken after the last ')'. Skipping ") " leaves the state first and the
                    // parent ID second. The command line must also name AMTB.exe, and the process
                    // must have started no earlier than since.
                    if (stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == parent && commandLine.Contains("AMTB.exe") && process.StartTime >= since)
                        builders.Add(process);
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException)
                {
                    // The process has ended meanwhile.
                }
            }
            return builders;
        }
    }
}
