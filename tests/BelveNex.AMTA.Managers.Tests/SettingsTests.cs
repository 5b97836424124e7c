using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using BelveNex.Constructs.v10;
using BelveNex.TaskService;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PreferencesAreReadAndSet()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            TestHost.Connect(manager, service);
            int finished = 0;
            manager.SetTaskServicePreferencesFinished += () => finished++;

            TaskServicePreferencesConstruct before = manager.GetTaskServicePreferences();
            manager.RequestSetTaskServicePreferencesAsync(new TaskServicePreferencesConstruct { MaxConcurrentTasks = 3, EventLogRetentionDays = 7 });

            Assert.True(TestHost.WaitFor(() => finished == 1));
            TaskServicePreferencesConstruct after = manager.GetTaskServicePreferences();
            Assert.Equal(new[] { 10, 30, 3, 7 }, new[] { before.MaxConcurrentTasks, before.EventLogRetentionDays, after.MaxConcurrentTasks, after.EventLogRetentionDays });
            manager.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void TriggeringTurnedOffIsLoggedAsASystemEvent()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            AMConnection connection = TestHost.Connect(manager, service);
            ConcurrentQueue<string> received = new ConcurrentQueue<string>();
            manager.SetSystemTriggeringStateFinished += () => received.Enqueue("set");
            manager.SystemEventsReceived += (id, events) => received.Enqueue(string.Join("|", events.Cast<TaskServiceEventConstruct>().Select(e => e.Text)));
            manager.LogEventsReceivedFinished += id => received.Enqueue("finished");

            manager.RequestTaskTriggeringStateChangedAsync(false);
            Assert.True(TestHost.WaitFor(() => received.Contains("set")));
            manager.StartRequestLogRecordsAsync(new EventLogInfo(connection.ID, TaskServiceEventLogType_t.System) { BeginDate = DateTime.UtcNow.AddHours(-1), EndDate = DateTime.UtcNow.AddHours(1) });

            Assert.True(TestHost.WaitFor(() => received.Contains("finished")));
            Assert.Equal("set", received.First());
            Assert.StartsWith("Triggering turned off.|", received.ElementAt(1));
            manager.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void BackupIsWrittenToAFileAndRestoredFromIt()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            AMConnection connection = TestHost.Connect(manager, service);
            ManagedTaskConstruct kept = TaskSetup.AddTask(manager, connection, "Kept");
            ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
            manager.ShowWindowProgressCircle += show => seen.Enqueue(show ? "circle" : "done");
            manager.HolidayFileReceived += content => seen.Enqueue(content);
            manager.ShowOutputMessage += (host, message, isError) => seen.Enqueue(message);
            manager.RequestHolidayFileSaveAsync("2026-12-25");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bak");

            manager.RequestDataBackupAsync(true, true, file);
            Assert.True(TestHost.WaitFor(() => seen.Contains("done")));
            Assert.True(new FileInfo(file).Length > 0);

            ManagedTaskConstruct later = TaskSetup.AddTask(manager, connection, "Later");
            manager.RequestHolidayFileSaveAsync("2027-01-01");
            manager.RequestDataRestoreAsync(true, true, file);
            manager.RequestHolidayFileAsync();
            manager.RequestTaskRunAsync(later.ID, string.Empty);
            manager.RequestTaskRunAsync(kept.ID, string.Empty);

            Assert.True(TestHost.WaitFor(() => seen.Count == 6));
            Assert.Equal(new[] { "circle", "done", "circle", "done", "2026-12-25", "Task not found" }, seen);
            Assert.Single(TaskSetup.History(manager, connection, kept.ID));
            File.Delete(file);
            manager.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void RestoreOfAnUnreadableFileSendsNothingAndOfANonBackupFails()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            TestHost.Connect(manager, service);
            ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
            manager.ShowWindowProgressCircle += show => seen.Enqueue(show ? "circle" : "done");
            manager.ShowErrorMessage += (title, message) => seen.Enqueue(message);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bak");

            manager.RequestDataRestoreAsync(true, true, file);
            Assert.Empty(seen);

            File.WriteAllText(file, "not a backup");
            manager.RequestDataRestoreAsync(true, true, file);
            Assert.True(TestHost.WaitFor(() => seen.Contains("done")));
            Assert.Equal(new[] { "circle", "Operation failed", "done" }, seen);
            File.Delete(file);
            manager.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void HolidayFileIsMissingThenRefusedWhenInvalidThenKept()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            TestHost.Connect(manager, service);
            ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
            manager.ShowErrorMessage += (title, message) => seen.Enqueue(message);
            manager.HolidayFileReceived += content => seen.Enqueue(content);
            string holidays = "2026-12-25\r\n\r\n2027-01-01\r\n";

            manager.RequestHolidayFileAsync();
            manager.RequestHolidayFileSaveAsync("2026-12-25\r\nnot a date");
            manager.RequestHolidayFileSaveAsync(holidays);
            manager.RequestHolidayFileAsync();

            Assert.True(TestHost.WaitFor(() => seen.Count == 3));
            Assert.Equal(new[] { "Holiday file not exist", "Invalid holiday file", holidays }, seen);
            manager.CleanupForClosing();
            service.Stop();
        }
    }
}
