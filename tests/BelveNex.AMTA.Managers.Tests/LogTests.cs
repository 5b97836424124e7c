/*
 * Walks a task event log over a date range that the manager splits into slices. It checks that
 * events reach TaskEventsReceived slice by slice, that a slice with no events delivers nothing,
 * and that LogEventsReceivedFinished closes the walk. Every handler pushes into one concurrent
 * queue, so the order of deliveries across event kinds can be compared.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using BelveNex.Constructs.v10;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class LogTests
    {
        [Fact]
        public void EventLogIsWalkedInSlicesUntilFinished()
        {
            using (TestSession s = new TestSession())
            {
                // 24 queries a day gives one-hour slices, so the range from 30 minutes ago to 150
                // minutes ahead is three slices; one record per query means the slice holding both
                // runs yields only its newest event.
                s.Manager.DesktopUserPreferences.ReportQueriesPerDay = 24;
                s.Manager.DesktopUserPreferences.ReportMaxRecordsPerQuery = 1;
                ConcurrentQueue<string> received = new ConcurrentQueue<string>();
                DateTime newest = DateTime.MinValue;
                s.Manager.TaskEventsReceived += (id, events) =>
                {
                    // Keeps the time of the first delivered event, used below to place a range
                    // whose slice boundary falls exactly on it.
                    newest = events.Cast<TaskServiceEventConstruct>().First().EventTime;
                    received.Enqueue(string.Join("|", events.Cast<TaskServiceEventConstruct>().Select(e => e.Text)));
                };
                // System and audit handlers are attached so that a delivery of the wrong log type
                // would show up in the queue.
                s.Manager.SystemEventsReceived += (id, events) => received.Enqueue("system");
                s.Manager.AuditEventsReceived += (id, events) => received.Enqueue("audit");
                s.Manager.LogEventsReceivedFinished += id => received.Enqueue("finished");
                s.Manager.RequestTaskRunAsync(s.AddTask(string.Empty, "First").ID, string.Empty);
                s.Manager.RequestTaskRunAsync(s.AddTask(string.Empty, "Second").ID, string.Empty);

                // Three one-hour slices, walked from the newest; the runs fall in the oldest.
                DateTime now = DateTime.UtcNow;
                s.Manager.StartRequestLogRecordsAsync(new EventLogInfo(s.ID, TaskServiceEventLogType_t.Task) { BeginDate = now.AddMinutes(-30), EndDate = now.AddMinutes(150) });

                Assert.True(TestHost.WaitFor(() => received.Contains("finished")));
                // Only one delivery precedes "finished": the two newer, empty slices raise no
                // TaskEventsReceived, and no system or audit events arrive.
                Assert.Equal(new[] { "Task \"Second\" started.", "finished" }, received);

                // An event on the boundary between two slices comes back once.
                received = new ConcurrentQueue<string>();
                // The range runs 1.5 hours, from 30 minutes before newest to one hour after.
                // Walked from the end, the first one-hour slice begins at newest and the next ends
                // there, so the event sits on the boundary and must come back once, not in both
                // slices.
                s.Manager.StartRequestLogRecordsAsync(new EventLogInfo(s.ID, TaskServiceEventLogType_t.Task) { BeginDate = newest.AddMinutes(-30), EndDate = newest.AddHours(1) });
                Assert.True(TestHost.WaitFor(() => received.Contains("finished")));
                Assert.Equal(new[] { "Task \"Second\" started.", "finished" }, received);
            }
        }
    }
}
