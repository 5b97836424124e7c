using System;
using System.Collections.Concurrent;
using System.Linq;
using BelveNex.Constructs.v10;
using BelveNex.TaskService;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class LogTests
    {
        [Fact]
        public void EventLogIsWalkedInSlicesUntilFinished()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            AMConnection connection = TestHost.Connect(manager, service);
            manager.DesktopUserPreferences.ReportQueriesPerDay = 24;
            manager.DesktopUserPreferences.ReportMaxRecordsPerQuery = 1;
            ConcurrentQueue<string> received = new ConcurrentQueue<string>();
            manager.TaskEventsReceived += (id, events) => received.Enqueue(string.Join("|", events.Cast<TaskServiceEventConstruct>().Select(e => e.Text)));
            manager.SystemEventsReceived += (id, events) => received.Enqueue("system");
            manager.AuditEventsReceived += (id, events) => received.Enqueue("audit");
            manager.LogEventsReceivedFinished += id => received.Enqueue("finished");
            manager.RequestTaskRunAsync(TaskSetup.AddTask(manager, connection, "First").ID, string.Empty);
            manager.RequestTaskRunAsync(TaskSetup.AddTask(manager, connection, "Second").ID, string.Empty);

            // Three one-hour slices, walked from the newest; the runs fall in the oldest.
            DateTime now = DateTime.UtcNow;
            manager.StartRequestLogRecordsAsync(new EventLogInfo(connection.ID, TaskServiceEventLogType_t.Task) { BeginDate = now.AddMinutes(-30), EndDate = now.AddMinutes(150) });

            Assert.True(TestHost.WaitFor(() => received.Contains("finished")));
            Assert.Equal(new[] { "Task \"Second\" started.", "finished" }, received);
            manager.CleanupForClosing();
            service.Stop();
        }
    }
}
