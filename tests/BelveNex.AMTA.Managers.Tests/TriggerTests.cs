using System;
using System.Collections.Concurrent;
using System.Linq;
using BelveNex.Constructs.v10;
using BelveNex.Triggers.Stock.Runtime;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class TriggerTests
    {
        [Fact]
        public void TriggersAreDescribedFromWhatTheyAre()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct task = s.AddTask(string.Empty, "Scheduled");
                s.Service.AddScheduleTrigger(task.ID, "<SCHEDULETRIGGER ID=\"{T1}\" TASKID=\"\" START=\"2026-12-15T10:00:00Z\" INTERVAL=\"01:00:00\" />");
                s.Service.AddScheduleTrigger(task.ID, "<SCHEDULETRIGGER ID=\"{T2}\" TASKID=\"\" START=\"2027-01-01T08:30:00Z\" INTERVAL=\"\" />");

                // A non-empty INTERVAL gives "Every interval from start" and an empty one gives
                // "Once at start", with the start in UTC to the minute.
                Assert.Equal(new[] { "{T1}: Every 01:00:00 from 2026-12-15 10:00 UTC", "{T2}: Once at 2027-01-01 08:30 UTC" },
                    s.Manager.GetTaskTriggerDescriptions(s.ID, task.ID).Cast<TriggerDescriptionConstruct>().Select(d => d.ID + ": " + d.Description));
                // A task ID with no triggers yields an empty list rather than an error.
                Assert.Empty(s.Manager.GetTaskTriggerDescriptions(s.ID, "{00000000-0000-0000-0000-00000000000C}"));
                ScheduleTriggerConstruct daily = new ScheduleTriggerConstruct { ID = "{T3}", StartTime = new DateTime(2027, 2, 1, 6, 0, 0, DateTimeKind.Utc), RepeatInterval = TimeSpan.FromDays(1) };
                // A one-day TimeSpan appears in its default format, 1.00:00:00.
                Assert.Equal("Every 1.00:00:00 from 2027-02-01 06:00 UTC", s.Manager.GetTriggerDescription(daily));
                // A bare TriggerConstruct with only the ID {T2} still gets T2's Once description,
                // while {T4}, which no task has, gives an empty string.
                Assert.Equal("Once at 2027-01-01 08:30 UTC", s.Manager.GetTriggerDescription(new TriggerConstruct { ID = "{T2}" }));
                Assert.Equal(string.Empty, s.Manager.GetTriggerDescription(new TriggerConstruct { ID = "{T4}" }));
            }
        }

        [Fact]
        public void ScheduledRunDatesComeFromTheTriggersUnderATriggerLicenceOnly()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct task = s.AddTask(string.Empty, "Scheduled");
                s.AddTask(string.Empty, "Unscheduled");
                // The start is tomorrow at 10:00 UTC, and the window runs from 09:00 to 23:00 that
                // day. Runs at 10:00, 16:00 and 22:00 fall inside it, and the next run, at 04:00
                // the following day, falls outside.
                DateTime start = DateTime.UtcNow.Date.AddDays(1).AddHours(10);
                s.Service.AddScheduleTrigger(task.ID, string.Format("<SCHEDULETRIGGER ID=\"{{T1}}\" TASKID=\"\" START=\"{0:yyyy-MM-ddTHH:mm:ssZ}\" INTERVAL=\"06:00:00\" />", start));
                ConcurrentQueue<string> received = new ConcurrentQueue<string>();
                // A result for the task adds its Text and any other result adds its Name. A reply
                // with no results joins to an empty string.
                s.Manager.ScheduledRunDatesReceived += (id, dates) => received.Enqueue(string.Join(",", dates.Cast<TaskServiceOperationResultConstruct>().Select(d => d.Name == task.ID ? d.Text : d.Name)));
                s.Manager.ScheduledRunDatesReceivedFinished += id => received.Enqueue("finished");
                // The trigger licence ID is the test's own, as the caller's licence would give it.
                string[] licenceIDs = { "test-own-schedule-trigger-licence", string.Empty };
                // Each request waits for its own finished marker before the next one starts, so
                // the queue holds each reply followed by its marker, in order.
                for (int i = 0; i < licenceIDs.Length; i++)
                {
                    s.Manager.StartRequestScheduledRunDatesAsync(new ScheduledRunDatesInfo(s.ID, licenceIDs[i]) { BeginDate = start.AddHours(-1), EndDate = start.AddHours(13) });
                    Assert.True(TestHost.WaitFor(() => received.Count(r => r == "finished") == i + 1));
                }

                string day = start.ToString("yyyy-MM-dd");
                // With the licence ID, the three run times come back with dashes in the time and
                // the unscheduled task adds nothing. With an empty licence ID no dates come back,
                // but the finished event still fires.
                Assert.Equal(new[] { day + " 10-00-00," + day + " 16-00-00," + day + " 22-00-00", "finished", string.Empty, "finished" }, received);
            }
        }
    }
}
