// Stand-in for the BelveNex Task Service (not available here): its runs and queues, messages and error records, events, triggers, settings, backup and restore, and holiday file.
//
// How a run goes here: a run request for a known, enabled task makes an instance. It starts at once
// when no instance of that task runs, else it waits in the queue. A started run loads its steps as
// AML: steps that do not parse end the run at once with an error (an Error message and an error
// record with the parse error); otherwise it runs until it is stopped. When a run of a task ends,
// the first queued instance of that task starts. Dequeue-and-run starts a queued instance at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Linq;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Triggers.Stock.Runtime;

namespace BelveNex.TaskService
{
    public partial class StandInTaskService
    {
        /// <summary>
        /// A running or queued instance of a task.
        /// </summary>
        private class RunRecord
        {
            public string InstanceID;
            public string TaskID;
            public string TaskName;
            public DateTime Since;
        }

        /// <summary>
        /// What a backup holds; a part left out is null.
        /// </summary>
        [Serializable]
        private class BackupSnapshot
        {
            public Dictionary<string, FolderRecord> Folders;
            public Dictionary<string, TaskRecord> Tasks;
            public TaskServicePreferencesConstruct Preferences;
            public string HolidayFile;
        }

        private readonly List<RunRecord> m_RunningInstances = new List<RunRecord>();
        private readonly List<RunRecord> m_QueuedInstances = new List<RunRecord>();
        private readonly List<ManagedTaskErrorRecordConstruct> m_ErrorRecords = new List<ManagedTaskErrorRecordConstruct>();
        private TaskServicePreferencesConstruct m_Preferences = new TaskServicePreferencesConstruct { MaxConcurrentTasks = 10, EventLogRetentionDays = 30 };
        private bool m_TriggeringEnabled = true;
        private string m_HolidayFile;

        #region For callers of the stand-in
        /// <summary>
        /// Gives a task a schedule trigger written as its AML element (see ScheduleTriggerConstruct); the
        /// trigger belongs to the task whatever its TASKID says.
        /// </summary>
        public void AddScheduleTrigger(string taskID, string triggerAml)
        {
            ScheduleTriggerConstruct trigger = ScheduleTriggerConstruct.FromAml(triggerAml);
            trigger.AssociatedTaskID = taskID;
            lock (m_Lock)
            {
                m_Tasks[taskID].Triggers.Add(trigger);
            }
        }
        #endregion

        #region Runs
        internal RunTaskResponseMessage RunTask(RunTaskRequestMessage request)
        {
            RunTaskResponseMessage response = new RunTaskResponseMessage();
            TaskRecord task;
            if (request.TaskID == null || !m_Tasks.TryGetValue(request.TaskID, out task))
            {
                response.Result = TaskRunRequestResult_t.Task_Not_Found;
            }
            else if (!task.Enabled)
            {
                response.Result = TaskRunRequestResult_t.Task_Disabled;
            }
            else
            {
                RunRecord run = new RunRecord { InstanceID = NewID(), TaskID = task.ID, TaskName = task.Name, Since = DateTime.UtcNow };
                response.InstanceID = run.InstanceID;
                if (m_RunningInstances.Any(r => r.TaskID == task.ID))
                {
                    m_QueuedInstances.Add(run);
                    LogEvent(TaskServiceEventLogType_t.Queue, string.Format("Task \"{0}\" queued.", run.TaskName), run.TaskID, run.InstanceID);
                    response.Result = TaskRunRequestResult_t.Task_Queued;
                }
                else
                {
                    StartRun(run);
                    response.Result = TaskRunRequestResult_t.Task_Launched;
                }
            }
            return response;
        }

        private void StartRun(RunRecord run)
        {
            run.Since = DateTime.UtcNow;
            m_RunningInstances.Add(run);
            string text = string.Format("Task \"{0}\" started.", run.TaskName);
            LogEvent(TaskServiceEventLogType_t.Task, text, run.TaskID, run.InstanceID);
            PostMessage(TaskServiceMessageType_t.Task, TaskServiceMessageSubType_t.Started, run.TaskID, run.InstanceID, text);

            TaskRecord task;
            string error = "The task no longer exists.";
            if (m_Tasks.TryGetValue(run.TaskID, out task))
            {
                try
                {
                    XDocument.Parse(task.AML);
                    error = null;
                }
                catch (XmlException ex)
                {
                    error = "The steps do not load: " + ex.Message;
                }
            }
            if (error != null)
                EndRun(run, RunTaskResult_t.UnhandledException, error);
        }

        /// <summary>
        /// Ends a running instance; the first queued instance of its task then starts.
        /// </summary>
        private void EndRun(RunRecord run, RunTaskResult_t result, string errorText)
        {
            m_RunningInstances.Remove(run);
            if (result == RunTaskResult_t.UnhandledException)
            {
                m_ErrorRecords.Add(new ManagedTaskErrorRecordConstruct { TaskID = run.TaskID, InstanceID = run.InstanceID, Result = result, ErrorText = errorText });
                LogEvent(TaskServiceEventLogType_t.Task, string.Format("Task \"{0}\" failed: {1}", run.TaskName, errorText), run.TaskID, run.InstanceID);
                PostMessage(TaskServiceMessageType_t.Task, TaskServiceMessageSubType_t.Error, run.TaskID, run.InstanceID, errorText);
            }
            else
            {
                string text = string.Format("Task \"{0}\" {1}.", run.TaskName, result == RunTaskResult_t.Stopped ? "stopped" : "finished");
                LogEvent(TaskServiceEventLogType_t.Task, text, run.TaskID, run.InstanceID);
                PostMessage(TaskServiceMessageType_t.Task, TaskServiceMessageSubType_t.Finished, run.TaskID, run.InstanceID, text);
            }

            RunRecord next = m_QueuedInstances.FirstOrDefault(r => r.TaskID == run.TaskID);
            if (next != null)
            {
                m_QueuedInstances.Remove(next);
                StartRun(next);
            }
        }

        private void Dequeue(RunRecord run)
        {
            m_QueuedInstances.Remove(run);
            LogEvent(TaskServiceEventLogType_t.Queue, string.Format("Task \"{0}\" dequeued.", run.TaskName), run.TaskID, run.InstanceID);
        }

        private void DequeueAndRun(RunRecord run)
        {
            if (m_QueuedInstances.Remove(run))
                StartRun(run);
        }

        /// <summary>
        /// Applies the action to each named instance found in the list; an unknown instance ID fails alone.
        /// </summary>
        private static ArrayList ForEachInstance(ArrayList instanceIDs, List<RunRecord> instances, Action<RunRecord> action)
        {
            ArrayList results = new ArrayList();
            foreach (string instanceID in instanceIDs ?? new ArrayList())
            {
                RunRecord run = instances.FirstOrDefault(r => r.InstanceID == instanceID);
                if (run == null)
                {
                    results.Add(new TaskServiceOperationResultConstruct { Name = instanceID, Result = TaskServiceOperationResult_t.ObjectNotFound });
                }
                else
                {
                    action(run);
                    results.Add(new TaskServiceOperationResultConstruct { Name = run.TaskName, Result = TaskServiceOperationResult_t.Success });
                }
            }
            return results;
        }

        internal StopRunningTasksResponseMessage StopRunningTasks(StopRunningTasksRequestMessage request)
        {
            return new StopRunningTasksResponseMessage { PerTaskResults = ForEachInstance(request.InstanceIDsToStop, m_RunningInstances, r => EndRun(r, RunTaskResult_t.Stopped, null)) };
        }

        internal StopAllRunningTasksResponseMessage StopAllRunningTasks(StopAllRunningTasksRequestMessage request)
        {
            foreach (RunRecord run in m_RunningInstances.ToList())
            {
                EndRun(run, RunTaskResult_t.Stopped, null);
            }
            return new StopAllRunningTasksResponseMessage();
        }

        internal DequeueTasksResponseMessage DequeueTasks(DequeueTasksRequestMessage request)
        {
            return new DequeueTasksResponseMessage { PerTaskResults = ForEachInstance(request.InstanceIDsToDequeue, m_QueuedInstances, Dequeue) };
        }

        internal DequeueAllTasksResponseMessage DequeueAllTasks(DequeueAllTasksRequestMessage request)
        {
            m_QueuedInstances.ToList().ForEach(Dequeue);
            return new DequeueAllTasksResponseMessage();
        }

        internal DequeueAndRunTasksResponseMessage DequeueAndRunTasks(DequeueAndRunTasksRequestMessage request)
        {
            return new DequeueAndRunTasksResponseMessage { PerTaskResults = ForEachInstance(request.InstanceIDsToDequeue, m_QueuedInstances, DequeueAndRun) };
        }

        internal DequeueAndRunAllTasksResponseMessage DequeueAndRunAllTasks(DequeueAndRunAllTasksRequestMessage request)
        {
            m_QueuedInstances.ToList().ForEach(DequeueAndRun);
            return new DequeueAndRunAllTasksResponseMessage();
        }

        internal GetTaskServiceInformationResponseMessage GetTaskServiceInformation(GetTaskServiceInformationRequestMessage request)
        {
            return new GetTaskServiceInformationResponseMessage
            {
                Information = new TaskServiceInformationConstruct { TaskCount = m_Tasks.Count, RunningCount = m_RunningInstances.Count, QueuedCount = m_QueuedInstances.Count, TriggeringEnabled = m_TriggeringEnabled }
            };
        }

        /// <summary>
        /// The running instances as Task events and then the queued ones as Queue events, each with
        /// the time it started or was queued and the task's name as its text.
        /// </summary>
        internal GetTaskProcessingStatisticsResponseMessage GetTaskProcessingStatistics(GetTaskProcessingStatisticsRequestMessage request)
        {
            ArrayList instances = new ArrayList();
            foreach (RunRecord run in m_RunningInstances.Concat(m_QueuedInstances))
            {
                TaskServiceEventLogType_t type = m_RunningInstances.Contains(run) ? TaskServiceEventLogType_t.Task : TaskServiceEventLogType_t.Queue;
                instances.Add(new TaskServiceEventConstruct { Type = type, EventTime = run.Since, TaskID = run.TaskID, InstanceID = run.InstanceID, Text = run.TaskName });
            }
            return new GetTaskProcessingStatisticsResponseMessage { RunningTasks = instances };
        }
        #endregion

        #region Messages and error records
        /// <summary>
        /// The queued messages from StartingIndex on; none when nothing is new.
        /// </summary>
        internal GetMessagesResponseMessage GetMessages(GetMessagesRequestMessage request)
        {
            ArrayList messages = new ArrayList();
            lock (m_Messages)
            {
                messages.AddRange(m_Messages.Skip(Math.Max(0, request.StartingIndex)).ToList());
            }
            return new GetMessagesResponseMessage { Messages = messages };
        }

        internal GetTaskErrorRecordsResponseMessage GetTaskErrorRecords(GetTaskErrorRecordsRequestMessage request)
        {
            ArrayList instanceIDs = request.InstanceIDs ?? new ArrayList();
            return new GetTaskErrorRecordsResponseMessage { ErrorRecords = new ArrayList(m_ErrorRecords.Where(e => instanceIDs.Contains(e.InstanceID)).ToList()) };
        }
        #endregion

        #region Events
        /// <summary>
        /// The events that match, with EventTime in [begin, end], at most maxRecords of them (all when
        /// it is not positive). The log is kept in time order.
        /// </summary>
        private ArrayList SelectEvents(Func<TaskServiceEventConstruct, bool> match, DateTime begin, DateTime end, long maxRecords, bool ascending)
        {
            List<TaskServiceEventConstruct> events;
            lock (m_Events)
            {
                events = m_Events.Where(e => match(e) && e.EventTime >= begin && e.EventTime <= end).ToList();
            }
            if (!ascending)
                events.Reverse();
            return new ArrayList(events.Take(maxRecords > 0 ? (int)Math.Min(maxRecords, int.MaxValue) : events.Count).ToList());
        }

        internal GetEventsResponseMessage GetEvents(GetEventsRequestMessage request)
        {
            ArrayList taskIDs = request.TaskIDsFilter ?? new ArrayList();
            ArrayList instanceIDs = request.TaskInstanceIDsFilter ?? new ArrayList();
            ArrayList taskNames = request.TaskNamesFilter ?? new ArrayList();
            Func<TaskServiceEventConstruct, bool> match = e => e.Type == request.LogType
                && (taskIDs.Count == 0 || taskIDs.Contains(e.TaskID))
                && (instanceIDs.Count == 0 || instanceIDs.Contains(e.InstanceID))
                && (taskNames.Count == 0 || (e.TaskID != null && m_Tasks.ContainsKey(e.TaskID) && taskNames.Contains(m_Tasks[e.TaskID].Name)));
            return new GetEventsResponseMessage { Events = SelectEvents(match, request.BeginDate, request.EndDate, request.MaxRecords, request.SortAscending) };
        }

        internal GetTaskHistoryEventsResponseMessage GetTaskHistoryEvents(GetTaskHistoryEventsRequestMessage request)
        {
            Func<TaskServiceEventConstruct, bool> match = e => e.Type == TaskServiceEventLogType_t.Task && e.TaskID == request.TaskID;
            return new GetTaskHistoryEventsResponseMessage { Events = SelectEvents(match, request.BeginDate, request.EndDate, request.MaxRecords, request.SortDateAscending) };
        }
        #endregion

        #region Triggers
        private static string Describe(ScheduleTriggerConstruct trigger)
        {
            string start = trigger.StartTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            if (trigger.RepeatInterval > TimeSpan.Zero)
                return string.Format(CultureInfo.InvariantCulture, "Every {0:c} from {1} UTC", trigger.RepeatInterval, start);
            return string.Format("Once at {0} UTC", start);
        }

        /// <summary>
        /// The schedule triggers (the only trigger type here) of the named tasks, all tasks when none is
        /// named, as AML; a disabled task's triggers are not active.
        /// </summary>
        internal GetTriggersForTaskServiceResponseMessage GetTriggersForTaskService(GetTriggersForTaskServiceRequestMessage request)
        {
            string[] taskIDs = (request.TaskIDs ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            ArrayList triggers = new ArrayList();
            foreach (TaskRecord task in m_Tasks.Values.Where(t => (taskIDs.Length == 0 || taskIDs.Contains(t.ID)) && (t.Enabled || !request.OnlyActiveTriggers)))
            {
                triggers.AddRange(task.Triggers.Select(t => t.ToAml()).ToList());
            }
            return new GetTriggersForTaskServiceResponseMessage { Triggers = triggers };
        }

        internal GetTriggerDescriptionsForTaskResponseMessage GetTriggerDescriptionsForTask(GetTriggerDescriptionsForTaskRequestMessage request)
        {
            GetTriggerDescriptionsForTaskResponseMessage response = new GetTriggerDescriptionsForTaskResponseMessage();
            TaskRecord task;
            if (request.ID == null || !m_Tasks.TryGetValue(request.ID, out task))
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
            else
                response.Descriptions = new ArrayList(task.Triggers.Select(t => new TriggerDescriptionConstruct { ID = t.ID, Description = Describe(t) }).ToList());
            return response;
        }

        /// <summary>
        /// Describes a schedule trigger as sent, or the stored trigger with the ID of another trigger construct.
        /// </summary>
        internal GetTriggerDescriptionResponseMessage GetTriggerDescription(GetTriggerDescriptionRequestMessage request)
        {
            GetTriggerDescriptionResponseMessage response = new GetTriggerDescriptionResponseMessage();
            ScheduleTriggerConstruct trigger = request.TriggerToDescribe as ScheduleTriggerConstruct;
            if (trigger == null && request.TriggerToDescribe != null)
                trigger = m_Tasks.Values.SelectMany(t => t.Triggers).FirstOrDefault(t => t.ID == request.TriggerToDescribe.ID);
            if (trigger == null)
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
            else
                response.Description = new TriggerDescriptionConstruct { ID = trigger.ID, Description = Describe(trigger) };
            return response;
        }
        #endregion

        #region Settings, backup and restore
        internal GetTaskServicePreferencesResponseMessage GetTaskServicePreferences(GetTaskServicePreferencesRequestMessage request)
        {
            return new GetTaskServicePreferencesResponseMessage { Preferences = m_Preferences };
        }

        internal SetTaskServicePreferencesResponseMessage SetTaskServicePreferences(SetTaskServicePreferencesRequestMessage request)
        {
            SetTaskServicePreferencesResponseMessage response = new SetTaskServicePreferencesResponseMessage();
            if (request.Preferences == null)
            {
                response.Result = TaskServiceOperationResult_t.InvalidArgument;
            }
            else
            {
                m_Preferences = request.Preferences;
                string text = string.Format("Preferences set: at most {0} concurrent tasks, events kept {1} days.", m_Preferences.MaxConcurrentTasks, m_Preferences.EventLogRetentionDays);
                LogEvent(TaskServiceEventLogType_t.Audit, text, null, null);
                LogEvent(TaskServiceEventLogType_t.System, text, null, null);
            }
            return response;
        }

        internal SetSystemTriggeringStateResponseMessage SetSystemTriggeringState(SetSystemTriggeringStateRequestMessage request)
        {
            m_TriggeringEnabled = request.Enable;
            LogEvent(TaskServiceEventLogType_t.System, request.Enable ? "Triggering turned on." : "Triggering turned off.", null, null);
            return new SetSystemTriggeringStateResponseMessage();
        }

        /// <summary>
        /// The parts asked for, as the base64 of a serialized snapshot.
        /// </summary>
        internal BackupResponseMessage Backup(BackupRequestMessage request)
        {
            BackupSnapshot snapshot = new BackupSnapshot();
            if (request.IncludeDatabaseAndTasks)
            {
                snapshot.Folders = m_Folders;
                snapshot.Tasks = m_Tasks;
            }
            if (request.IncludeSystemSettings)
            {
                snapshot.Preferences = m_Preferences;
                snapshot.HolidayFile = m_HolidayFile;
            }
            LogEvent(TaskServiceEventLogType_t.System, "Backup made.", null, null);
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, snapshot);
                return new BackupResponseMessage { BackupFileBase64 = Convert.ToBase64String(stream.ToArray()) };
            }
        }

        /// <summary>
        /// Replaces each part that is asked for and that the backup holds; a backup that does not read fails.
        /// </summary>
        internal RestoreResponseMessage Restore(RestoreRequestMessage request)
        {
            BackupSnapshot snapshot;
            try
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(request.BackupBase64)))
                {
                    snapshot = (BackupSnapshot)new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return new RestoreResponseMessage { Result = TaskServiceOperationResult_t.OperationFailed };
            }
            if (request.IncludeDatabaseAndTasks && snapshot.Tasks != null)
            {
                m_Folders = snapshot.Folders;
                m_Tasks = snapshot.Tasks;
            }
            if (request.IncludeSystemSettings && snapshot.Preferences != null)
            {
                m_Preferences = snapshot.Preferences;
                m_HolidayFile = snapshot.HolidayFile;
            }
            LogEvent(TaskServiceEventLogType_t.System, "Restored from a backup.", null, null);
            return new RestoreResponseMessage();
        }

        internal GetHolidayFileResponseMessage GetHolidayFile(GetHolidayFileRequestMessage request)
        {
            return new GetHolidayFileResponseMessage { HolidayFile = m_HolidayFile, Result = m_HolidayFile != null };
        }

        /// <summary>
        /// Keeps the holiday file when every non-empty line is a date.
        /// </summary>
        internal SetHolidayFileResponseMessage SetHolidayFile(SetHolidayFileRequestMessage request)
        {
            DateTime date;
            bool valid = request.HolidayFile != null && request.HolidayFile.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)
                .All(l => DateTime.TryParse(l, CultureInfo.InvariantCulture, DateTimeStyles.None, out date));
            if (valid)
            {
                m_HolidayFile = request.HolidayFile;
                LogEvent(TaskServiceEventLogType_t.Audit, "Holiday file changed.", null, null);
            }
            return new SetHolidayFileResponseMessage { Result = valid };
        }
        #endregion
    }
}
