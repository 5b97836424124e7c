using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using BelveNex.Constructs.v10;
using BelveNex.TaskService;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class RunTests
    {
        [Fact]
        public void PollingOfALicensedConnectionReportsInformationMessagesRunningTasksAndRunErrors()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            AMConnection connection = TestHost.Connect(manager, service);
            ManagedTaskConstruct good = TaskSetup.AddTask(manager, connection, "Good");
            ManagedTaskConstruct bad = TaskSetup.AddTask(manager, connection, "Bad");
            manager.RequestTaskStepsUpdateAsync(connection.ID, bad.ID, string.Empty, "<STEPS><STEP>");
            ConcurrentQueue<TaskServiceInformationConstruct> information = new ConcurrentQueue<TaskServiceInformationConstruct>();
            ConcurrentQueue<Tuple<TaskServiceMessageConstruct, string>> messages = new ConcurrentQueue<Tuple<TaskServiceMessageConstruct, string>>();
            ConcurrentQueue<ArrayList> running = new ConcurrentQueue<ArrayList>();
            ConcurrentQueue<ManagedTaskErrorRecordConstruct> errorWindows = new ConcurrentQueue<ManagedTaskErrorRecordConstruct>();
            ConcurrentQueue<TaskServiceObjectInformationConstruct> changed = new ConcurrentQueue<TaskServiceObjectInformationConstruct>();
            manager.TaskServiceInformationRefreshed += (id, info) => information.Enqueue(info);
            manager.AMTSMessageReceived += (host, message, error) => messages.Enqueue(Tuple.Create(message, error));
            manager.RunningTaskReceived += (conn, tasks) => running.Enqueue(tasks);
            manager.ShowTaskExecutionErrorWindow += (conn, record) => errorWindows.Enqueue(record);
            manager.ChangeExecutedTaskProperties += task => changed.Enqueue(task);

            TestHost.License(connection);
            manager.RequestTaskRunAsync(good.ID, string.Empty);
            manager.RequestTaskRunAsync(bad.ID, string.Empty);

            Assert.True(TestHost.WaitFor(() => information.Any(i => i.RunningCount == 1)
                && running.Any(r => r.Count == 1)
                && messages.Count(m => m.Item1.MessageSubType == TaskServiceMessageSubType_t.Error) == 1));
            TaskServiceInformationConstruct last = information.Last(i => i.RunningCount == 1);
            Assert.Equal(new[] { 2, 0 }, new[] { last.TaskCount, last.QueuedCount });
            Assert.True(last.TriggeringEnabled);
            TaskServiceEventConstruct goodRun = (TaskServiceEventConstruct)running.Last(r => r.Count == 1)[0];
            Assert.Equal(good.ID, goodRun.TaskID);
            Assert.Equal(new[] { good.ID, bad.ID, bad.ID },
                messages.Select(m => m.Item1).Where(m => m.MessageType == TaskServiceMessageType_t.Task).Select(m => m.ID));
            Assert.Contains(messages, m => m.Item1.MessageSubType == TaskServiceMessageSubType_t.Started && m.Item1.InstanceID == goodRun.InstanceID);
            Tuple<TaskServiceMessageConstruct, string> error = messages.Single(m => m.Item1.MessageSubType == TaskServiceMessageSubType_t.Error);
            ManagedTaskErrorRecordConstruct record = Assert.Single(errorWindows);
            Assert.Equal(new[] { bad.ID, error.Item1.InstanceID }, new[] { record.TaskID, record.InstanceID });
            Assert.Equal(RunTaskResult_t.UnhandledException, record.Result);
            Assert.StartsWith("The steps do not load", record.ErrorText);
            Assert.Equal(record.ErrorText, error.Item2);
            Assert.True(TestHost.WaitFor(() => changed.Any(task => task.ID == bad.ID)));
            manager.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void RunRequestLaunchesAKnownTaskAndReportsAnUnknownOne()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            AMConnection connection = TestHost.Connect(manager, service);
            ManagedTaskConstruct task = TaskSetup.AddTask(manager, connection, "Nightly");
            ConcurrentQueue<string> output = new ConcurrentQueue<string>();
            manager.ShowOutputMessage += (host, message, isError) => output.Enqueue(message);

            manager.RequestTaskRunAsync(task.ID, string.Empty);
            manager.RequestTaskRunAsync("{00000000-0000-0000-0000-00000000000A}", string.Empty);

            Assert.True(TestHost.WaitFor(() => output.Count > 0));
            Assert.Equal(new[] { "Task not found" }, output);
            string started = Assert.Single(TaskSetup.History(manager, connection, task.ID));
            Assert.EndsWith(": Task \"Nightly\" started.", started);
            manager.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void RunningAndQueuedInstancesAreStoppedDequeuedAndRun()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            AMConnection connection = TestHost.Connect(manager, service);
            string[] tasks = new[] { "A", "B", "C" }.Select(name => TaskSetup.AddTask(manager, connection, name).ID).ToArray();
            ConcurrentQueue<ArrayList> running = new ConcurrentQueue<ArrayList>();
            ConcurrentQueue<string> errors = new ConcurrentQueue<string>();
            manager.RunningTaskReceived += (conn, list) => running.Enqueue(list);
            manager.ShowErrorMessages += (title, list) => list.ForEach(errors.Enqueue);
            foreach (int i in new[] { 0, 0, 0, 1, 1, 2, 2 })
            {
                manager.RequestTaskRunAsync(tasks[i], string.Empty);
            }
            TestHost.License(connection);
            Assert.True(TestHost.WaitFor(() => running.Any(r => r.Count == 7)));
            TaskServiceEventConstruct[] instances = running.First(r => r.Count == 7).Cast<TaskServiceEventConstruct>().ToArray();
            Func<int, TaskServiceEventLogType_t, string[]> of = (i, type) => instances.Where(e => e.TaskID == tasks[i] && e.Type == type).Select(e => e.InstanceID).ToArray();
            string[] a = of(0, TaskServiceEventLogType_t.Task).Concat(of(0, TaskServiceEventLogType_t.Queue)).ToArray();
            string[] b = of(1, TaskServiceEventLogType_t.Task).Concat(of(1, TaskServiceEventLogType_t.Queue)).ToArray();
            string[] c = of(2, TaskServiceEventLogType_t.Task).Concat(of(2, TaskServiceEventLogType_t.Queue)).ToArray();
            Assert.Equal(new[] { 3, 2, 2 }, new[] { a.Length, b.Length, c.Length });

            manager.RequestDequeueTasksAsync(connection.ID, new[] { a[2], "{00000000-0000-0000-0000-00000000000B}" }.ToList());
            manager.RequestRunQueuedTasksAsync(connection.ID, new[] { a[1] }.ToList());
            manager.RequestStopRunningTasksAsync(connection.ID, new[] { a[0] }.ToList());
            manager.RequestRunAllQueuedTasksAsync(connection.ID);
            manager.RequestTaskRunAsync(tasks[2], string.Empty);
            manager.RequestDequeueAllTasksAsync(connection.ID);
            manager.RequestStopAllRunningTasksAsync(connection.ID);
            while (running.TryDequeue(out ArrayList _)) { }

            Assert.True(TestHost.WaitFor(() => running.Any(r => r.Count == 0)));
            Assert.Equal(new[] { "Object not found: {00000000-0000-0000-0000-00000000000B}" }, errors);
            Func<string[], string, string[]> runs = (ids, name) => new[] { "started", "started", "stopped", "stopped" }
                .Select((what, i) => ids[i % 2] + ": Task \"" + name + "\" " + what + ".").ToArray();
            Assert.Equal(runs(a, "A"), TaskSetup.History(manager, connection, tasks[0]));
            Assert.Equal(runs(b, "B"), TaskSetup.History(manager, connection, tasks[1]));
            Assert.Equal(runs(c, "C"), TaskSetup.History(manager, connection, tasks[2]));
            manager.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void ExecutionHistoryKeepsToItsTaskRangeCountAndOrder()
        {
            OperationManager manager = TestHost.NewManager();
            StandInTaskService service = TestHost.StartService();
            AMConnection connection = TestHost.Connect(manager, service);
            ManagedTaskConstruct task = TaskSetup.AddTask(manager, connection, "Failing");
            ManagedTaskConstruct other = TaskSetup.AddTask(manager, connection, "Other");
            manager.RequestTaskStepsUpdateAsync(connection.ID, task.ID, string.Empty, "not AML");
            DateTime before = DateTime.UtcNow;
            manager.RequestTaskRunAsync(task.ID, string.Empty);
            manager.RequestTaskRunAsync(other.ID, string.Empty);
            Assert.True(TestHost.WaitFor(() => TaskSetup.History(manager, connection, other.ID).Length == 1));

            Func<DateTime, DateTime, long, bool, string[]> history = (begin, end, max, ascending) => manager.GetTaskExecutionHistory(connection.ID, task.ID, begin, end, max, ascending)
                .Events.Cast<TaskServiceEventConstruct>().Select(e => e.Text.Substring(0, 22)).ToArray();
            DateTime after = DateTime.UtcNow.AddMinutes(1);
            Assert.Equal(new[] { "Task \"Failing\" started", "Task \"Failing\" failed:" }, history(before, after, 10, true));
            Assert.Equal(new[] { "Task \"Failing\" failed:" }, history(before, after, 1, false));
            Assert.Empty(history(before.AddHours(-1), before, 10, true));
            manager.CleanupForClosing();
            service.Stop();
        }
    }
}
