/*
 * Exercises task runs through the manager: polling of a licensed connection, single run requests,
 * stopping, dequeuing and running queued instances, and reading a task's execution history. Each
 * test subscribes concurrent queues to the manager's events, starts work with async requests, and
 * waits with TestHost.WaitFor until the expected events have arrived before asserting on their
 * content and order. s.History gives a task's recorded lines as instance ID, a colon and the event
 * text, which the tests match against started, stopped and failed texts.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using BelveNex.Constructs.v10;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class RunTests
    {
        [Fact]
        public void PollingOfALicensedConnectionReportsInformationMessagesRunningTasksAndRunErrors()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct good = s.AddTask(string.Empty, "Good");
                ManagedTaskConstruct bad = s.AddTask(string.Empty, "Bad");
                // Unclosed steps text makes every run of "Bad" fail, which produces the error
                // message, the error window and the property change checked below.
                s.Manager.RequestTaskStepsUpdateAsync(s.ID, bad.ID, string.Empty, "<STEPS><STEP>");
                ConcurrentQueue<TaskServiceInformationConstruct> information = new ConcurrentQueue<TaskServiceInformationConstruct>();
                ConcurrentQueue<Tuple<TaskServiceMessageConstruct, string>> messages = new ConcurrentQueue<Tuple<TaskServiceMessageConstruct, string>>();
                ConcurrentQueue<ArrayList> running = new ConcurrentQueue<ArrayList>();
                ConcurrentQueue<ManagedTaskErrorRecordConstruct> errorWindows = new ConcurrentQueue<ManagedTaskErrorRecordConstruct>();
                ConcurrentQueue<TaskServiceObjectInformationConstruct> changed = new ConcurrentQueue<TaskServiceObjectInformationConstruct>();
                s.Manager.TaskServiceInformationRefreshed += (id, info) => information.Enqueue(info);
                s.Manager.AMTSMessageReceived += (host, message, error) => messages.Enqueue(Tuple.Create(message, error));
                s.Manager.RunningTaskReceived += (conn, tasks) => running.Enqueue(tasks);
                s.Manager.ShowTaskExecutionErrorWindow += (conn, record) => errorWindows.Enqueue(record);
                s.Manager.ChangeExecutedTaskProperties += task => changed.Enqueue(task);

                // The connection is licensed before any run is requested, so the polled events
                // below all belong to a licensed connection.
                TestHost.License(s.Connection);
                s.Manager.RequestTaskRunAsync(good.ID, string.Empty);
                s.Manager.RequestTaskRunAsync(bad.ID, string.Empty);

                // Waits for a poll showing "Good" still running alone, while "Bad" has already
                // failed with exactly one error message.
                Assert.True(TestHost.WaitFor(() => information.Any(i => i.RunningCount == 1)
                    && running.Any(r => r.Count == 1)
                    && messages.Count(m => m.Item1.MessageSubType == TaskServiceMessageSubType_t.Error) == 1));
                TaskServiceInformationConstruct last = information.Last(i => i.RunningCount == 1);
                // Two tasks exist, and nothing is left in the queue once "Bad" has failed.
                Assert.Equal(new[] { 2, 0 }, new[] { last.TaskCount, last.QueuedCount });
                Assert.True(last.TriggeringEnabled);
                TaskServiceEventConstruct goodRun = (TaskServiceEventConstruct)running.Last(r => r.Count == 1)[0];
                Assert.Equal(good.ID, goodRun.TaskID);
                // Task messages come in this order: one for "Good", then two for "Bad", its start
                // and its error.
                Assert.Equal(new[] { good.ID, bad.ID, bad.ID },
                    messages.Select(m => m.Item1).Where(m => m.MessageType == TaskServiceMessageType_t.Task).Select(m => m.ID));
                Assert.Contains(messages, m => m.Item1.MessageSubType == TaskServiceMessageSubType_t.Started && m.Item1.InstanceID == goodRun.InstanceID);
                Tuple<TaskServiceMessageConstruct, string> error = messages.Single(m => m.Item1.MessageSubType == TaskServiceMessageSubType_t.Error);
                // The failure opens exactly one error window, tied to the same run instance as the
                // error message and carrying the same text.
                ManagedTaskErrorRecordConstruct record = Assert.Single(errorWindows);
                Assert.Equal(new[] { bad.ID, error.Item1.InstanceID }, new[] { record.TaskID, record.InstanceID });
                Assert.Equal(RunTaskResult_t.UnhandledException, record.Result);
                Assert.StartsWith("The steps do not load", record.ErrorText);
                Assert.Equal(record.ErrorText, error.Item2);
                // After the failure the manager reports the properties of "Bad" as changed.
                Assert.True(TestHost.WaitFor(() => changed.Any(task => task.ID == bad.ID)));

                // Polls that bring nothing new leave the next poll free to bring the next run.
                int ticks = information.Count;
                // Waiting for more than two further polls makes sure some polls have come back
                // with nothing new before the next run is requested.
                Assert.True(TestHost.WaitFor(() => information.Count > ticks + 2));
                s.Manager.RequestTaskRunAsync(bad.ID, string.Empty);
                // A second error message shows that the quiet polls did not stop the later run
                // from being reported.
                Assert.True(TestHost.WaitFor(() => messages.Count(m => m.Item1.MessageSubType == TaskServiceMessageSubType_t.Error) == 2));
            }
        }

        [Fact]
        public void RunRequestLaunchesAKnownTaskAndReportsAnUnknownOne()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct task = s.AddTask(string.Empty, "Nightly");
                ConcurrentQueue<string> output = new ConcurrentQueue<string>();
                s.Manager.ShowOutputMessage += (host, message, isError) => output.Enqueue(message);

                s.Manager.RequestTaskRunAsync(task.ID, string.Empty);
                // An ID that no task has: the only output message is "Task not found", while the
                // known task runs once.
                s.Manager.RequestTaskRunAsync("{00000000-0000-0000-0000-00000000000A}", string.Empty);

                Assert.True(TestHost.WaitFor(() => output.Count > 0));
                Assert.Equal(new[] { "Task not found" }, output);
                string started = Assert.Single(s.History(task.ID));
                // A history line ends with the event text after the instance ID and ": ".
                Assert.EndsWith(": Task \"Nightly\" started.", started);
            }
        }

        [Fact]
        public void RunningAndQueuedInstancesAreStoppedDequeuedAndRun()
        {
            using (TestSession s = new TestSession())
            {
                string[] tasks = new[] { "A", "B", "C" }.Select(name => s.AddTask(string.Empty, name).ID).ToArray();
                ConcurrentQueue<ArrayList> running = new ConcurrentQueue<ArrayList>();
                ConcurrentQueue<string> errors = new ConcurrentQueue<string>();
                s.Manager.RunningTaskReceived += (conn, list) => running.Enqueue(list);
                s.Manager.ShowErrorMessages += (title, list) => list.ForEach(errors.Enqueue);
                // Seven run requests: three for A and two each for B and C, made before licensing
                // so that they pile up.
                foreach (int i in new[] { 0, 0, 0, 1, 1, 2, 2 })
                {
                    s.Manager.RequestTaskRunAsync(tasks[i], string.Empty);
                }
                // After licensing, the wait needs the running list that holds all seven instances,
                // both running and queued.
                TestHost.License(s.Connection);
                Assert.True(TestHost.WaitFor(() => running.Any(r => r.Count == 7)));
                TaskServiceEventConstruct[] instances = running.First(r => r.Count == 7).Cast<TaskServiceEventConstruct>().ToArray();
                // of(i, type) picks the instance IDs of task i with the given event type. a, b and
                // c list Task-type instances before Queue-type ones, so the requests below treat
                // a[0] as running and a[1] and a[2] as queued.
                Func<int, TaskServiceEventLogType_t, string[]> of = (i, type) => instances.Where(e => e.TaskID == tasks[i] && e.Type == type).Select(e => e.InstanceID).ToArray();
                string[] a = of(0, TaskServiceEventLogType_t.Task).Concat(of(0, TaskServiceEventLogType_t.Queue)).ToArray();
                string[] b = of(1, TaskServiceEventLogType_t.Task).Concat(of(1, TaskServiceEventLogType_t.Queue)).ToArray();
                string[] c = of(2, TaskServiceEventLogType_t.Task).Concat(of(2, TaskServiceEventLogType_t.Queue)).ToArray();
                // A has three instances, B and C two each.
                Assert.Equal(new[] { 3, 2, 2 }, new[] { a.Length, b.Length, c.Length });

                // Dequeues A's third instance; the second ID matches no instance and produces the
                // single "Object not found" error asserted below.
                s.Manager.RequestDequeueTasksAsync(s.ID, new[] { a[2], "{00000000-0000-0000-0000-00000000000B}" }.ToList());
                s.Manager.RequestRunQueuedTasksAsync(s.ID, new[] { a[1] }.ToList());
                s.Manager.RequestStopRunningTasksAsync(s.ID, new[] { a[0] }.ToList());
                s.Manager.RequestRunAllQueuedTasksAsync(s.ID);
                // The extra run of C requested here leaves no line in C's history: only c[0] and
                // c[1] start and stop.
                s.Manager.RequestTaskRunAsync(tasks[2], string.Empty);
                s.Manager.RequestDequeueAllTasksAsync(s.ID);
                s.Manager.RequestStopAllRunningTasksAsync(s.ID);
                // Drains the running lists received so far, so the wait below can only be met by a
                // list reported after these requests.
                while (running.TryDequeue(out ArrayList _)) { }

                // An empty running list means every instance has been stopped or dequeued.
                Assert.True(TestHost.WaitFor(() => running.Any(r => r.Count == 0)));
                Assert.Equal(new[] { "Object not found: {00000000-0000-0000-0000-00000000000B}" }, errors);
                // Expected history for two instances: ids[i % 2] alternates, giving id0 started,
                // id1 started, id0 stopped, id1 stopped. For A, a[2] was dequeued, so it never
                // appears.
                Func<string[], string, string[]> runs = (ids, name) => new[] { "started", "started", "stopped", "stopped" }
                    .Select((what, i) => ids[i % 2] + ": Task \"" + name + "\" " + what + ".").ToArray();
                Assert.Equal(runs(a, "A"), s.History(tasks[0]));
                Assert.Equal(runs(b, "B"), s.History(tasks[1]));
                Assert.Equal(runs(c, "C"), s.History(tasks[2]));
            }
        }

        [Fact]
        public void ExecutionHistoryKeepsToItsTaskRangeCountAndOrder()
        {
            using (TestSession s = new TestSession())
            {
                ManagedTaskConstruct task = s.AddTask(string.Empty, "Failing");
                ManagedTaskConstruct other = s.AddTask(string.Empty, "Other");
                // Text that is not AML makes the run fail, so the task gets a started line and a
                // failed line.
                s.Manager.RequestTaskStepsUpdateAsync(s.ID, task.ID, string.Empty, "not AML");
                DateTime before = DateTime.UtcNow.AddMilliseconds(-1); // the service keeps event times to the millisecond
                s.Manager.RequestTaskRunAsync(task.ID, string.Empty);
                s.Manager.RequestTaskRunAsync(other.ID, string.Empty);
                // "Other" is requested after "Failing", and its one history line is taken as the
                // sign that the failing run has been recorded.
                Assert.True(TestHost.WaitFor(() => s.History(other.ID).Length == 1));

                // Queries only "Failing" and cuts each text to 22 characters, exactly the length
                // of "Task \"Failing\" started" and of "Task \"Failing\" failed:", so the failure
                // detail is dropped.
                Func<DateTime, DateTime, long, bool, string[]> history = (begin, end, max, ascending) => s.Manager.GetTaskExecutionHistory(s.ID, task.ID, begin, end, max, ascending)
                    .Events.Cast<TaskServiceEventConstruct>().Select(e => e.Text.Substring(0, 22)).ToArray();
                DateTime after = DateTime.UtcNow.AddMinutes(1);
                // Ascending with a maximum of 10 returns both events, oldest first; the run of
                // "Other" is left out.
                Assert.Equal(new[] { "Task \"Failing\" started", "Task \"Failing\" failed:" }, history(before, after, 10, true));
                // Descending with a maximum of 1 keeps only the newest event, the failure.
                Assert.Equal(new[] { "Task \"Failing\" failed:" }, history(before, after, 1, false));
                // A range ending at before, just ahead of the run, holds none of its events.
                Assert.Empty(history(before.AddHours(-1), before, 10, true));
            }
        }
    }
}
