/*
 * Tests service settings through the manager: service preferences, the triggering switch and its
 * system event, data backup and restore to a file, and the holiday file. Each test queues what the
 * manager's events deliver and waits until the expected marker or count arrives before comparing
 * order and content.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using BelveNex.Constructs.v10;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PreferencesAreReadAndSet()
        {
            using (TestSession s = new TestSession())
            {
                int finished = 0;
                // Counting completions lets the wait below see exactly the one completion of the
                // set request.
                s.Manager.SetTaskServicePreferencesFinished += () => finished++;

                TaskServicePreferencesConstruct before = s.Manager.GetTaskServicePreferences();
                s.Manager.RequestSetTaskServicePreferencesAsync(new TaskServicePreferencesConstruct { MaxConcurrentTasks = 3, EventLogRetentionDays = 7 });

                Assert.True(TestHost.WaitFor(() => finished == 1));
                TaskServicePreferencesConstruct after = s.Manager.GetTaskServicePreferences();
                // The service starts at 10 concurrent tasks and 30 retention days, and both values
                // are replaced by 3 and 7.
                Assert.Equal(new[] { 10, 30, 3, 7 }, new[] { before.MaxConcurrentTasks, before.EventLogRetentionDays, after.MaxConcurrentTasks, after.EventLogRetentionDays });
            }
        }

        [Fact]
        public void TriggeringTurnedOffIsLoggedAsASystemEvent()
        {
            using (TestSession s = new TestSession())
            {
                ConcurrentQueue<string> received = new ConcurrentQueue<string>();
                s.Manager.SetSystemTriggeringStateFinished += () => received.Enqueue("set");
                s.Manager.SystemEventsReceived += (id, events) => received.Enqueue(string.Join("|", events.Cast<TaskServiceEventConstruct>().Select(e => e.Text)));
                s.Manager.LogEventsReceivedFinished += id => received.Enqueue("finished");

                s.Manager.RequestTaskTriggeringStateChangedAsync(false);
                // The change must finish before the system log is read, or its event could be
                // missing from the range.
                Assert.True(TestHost.WaitFor(() => received.Contains("set")));
                s.Manager.StartRequestLogRecordsAsync(new EventLogInfo(s.ID, TaskServiceEventLogType_t.System) { BeginDate = DateTime.UtcNow.AddHours(-1), EndDate = DateTime.UtcNow.AddHours(1) });

                Assert.True(TestHost.WaitFor(() => received.Contains("finished")));
                Assert.Equal("set", received.First());
                // The entry after "set" is the system events text, beginning with the turn-off
                // event.
                Assert.StartsWith("Triggering turned off.|", received.ElementAt(1));
            }
        }

        [Fact]
        public void BackupIsWrittenToAFileAndRestoredFromIt()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct kept = s.AddTask(string.Empty, "Kept");
                ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
                s.Manager.ShowWindowProgressCircle += show => seen.Enqueue(show ? "circle" : "done");
                s.Manager.HolidayFileReceived += content => seen.Enqueue(content);
                s.Manager.ShowOutputMessage += (host, message, isError) => seen.Enqueue(message);
                // A holiday file is saved before the backup so that the restore below brings this
                // content back.
                s.Manager.RequestHolidayFileSaveAsync("2026-12-25");
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bak");

                // The backup shows the progress circle and hides it when done, after which the
                // file must not be empty.
                s.Manager.RequestDataBackupAsync(true, true, file);
                Assert.True(TestHost.WaitFor(() => seen.Contains("done")));
                Assert.True(new FileInfo(file).Length > 0);

                // A new task and a new holiday file are added after the backup; the restore brings
                // back the backed-up state, so the file read next is the old one, "Later" is not
                // found, and "Kept" runs.
                ManagedTaskConstruct later = s.AddTask(string.Empty, "Later");
                s.Manager.RequestHolidayFileSaveAsync("2027-01-01");
                s.Manager.RequestDataRestoreAsync(true, true, file);
                s.Manager.RequestHolidayFileAsync();
                s.Manager.RequestTaskRunAsync(later.ID, string.Empty);
                s.Manager.RequestTaskRunAsync(kept.ID, string.Empty);

                // Six entries: circle and done for the backup and for the restore, the restored
                // holiday text, and the output for the missing task.
                Assert.True(TestHost.WaitFor(() => seen.Count == 6));
                Assert.Equal(new[] { "circle", "done", "circle", "done", "2026-12-25", "Task not found" }, seen);
                // "Kept" survives the restore and runs once.
                Assert.Single(s.History(kept.ID));
                File.Delete(file);
            }
        }

        [Fact]
        public void RestoreOfAnUnreadableFileSendsNothingAndOfANonBackupFails()
        {
            using (TestSession s = new TestSession())
            {
                ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
                s.Manager.ShowWindowProgressCircle += show => seen.Enqueue(show ? "circle" : "done");
                s.Manager.ShowErrorMessage += (title, message) => seen.Enqueue(message);
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bak");

                // The file does not exist yet, and the restore shows neither the circle nor an
                // error.
                s.Manager.RequestDataRestoreAsync(true, true, file);
                Assert.Empty(seen);

                File.WriteAllText(file, "not a backup");
                s.Manager.RequestDataRestoreAsync(true, true, file);
                Assert.True(TestHost.WaitFor(() => seen.Contains("done")));
                // Text that is not a backup fails between the circle being shown and hidden.
                Assert.Equal(new[] { "circle", "Operation failed", "done" }, seen);
                File.Delete(file);
            }
        }

        [Fact]
        public void HolidayFileIsMissingThenRefusedWhenInvalidThenKept()
        {
            using (TestSession s = new TestSession())
            {
                ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
                s.Manager.ShowErrorMessage += (title, message) => seen.Enqueue(message);
                s.Manager.HolidayFileReceived += content => seen.Enqueue(content);
                string holidays = "2026-12-25\r\n\r\n2027-01-01\r\n";

                // Requested in this order: reading before any save finds no file, the save with an
                // unparsable line is refused, and the valid file, blank line included, is kept and
                // read back unchanged.
                s.Manager.RequestHolidayFileAsync();
                s.Manager.RequestHolidayFileSaveAsync("2026-12-25\r\nnot a date");
                s.Manager.RequestHolidayFileSaveAsync(holidays);
                s.Manager.RequestHolidayFileAsync();

                Assert.True(TestHost.WaitFor(() => seen.Count == 3));
                Assert.Equal(new[] { "Holiday file not exist", "Invalid holiday file", holidays }, seen);
            }
        }
    }
}
