// Stand-in for the BelveNex Task Service (not available here): its runs and queues, messages and error records, events, triggers, settings, backup and restore, and holiday file.
using System;
using BelveNex.Messages.WCF.AMTS;

namespace BelveNex.TaskService
{
    public partial class StandInTaskService
    {
        internal RunTaskResponseMessage RunTask(RunTaskRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal StopRunningTasksResponseMessage StopRunningTasks(StopRunningTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal StopAllRunningTasksResponseMessage StopAllRunningTasks(StopAllRunningTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal DequeueTasksResponseMessage DequeueTasks(DequeueTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal DequeueAllTasksResponseMessage DequeueAllTasks(DequeueAllTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal DequeueAndRunTasksResponseMessage DequeueAndRunTasks(DequeueAndRunTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal DequeueAndRunAllTasksResponseMessage DequeueAndRunAllTasks(DequeueAndRunAllTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTaskServiceInformationResponseMessage GetTaskServiceInformation(GetTaskServiceInformationRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTaskProcessingStatisticsResponseMessage GetTaskProcessingStatistics(GetTaskProcessingStatisticsRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetMessagesResponseMessage GetMessages(GetMessagesRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTaskErrorRecordsResponseMessage GetTaskErrorRecords(GetTaskErrorRecordsRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetEventsResponseMessage GetEvents(GetEventsRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTaskHistoryEventsResponseMessage GetTaskHistoryEvents(GetTaskHistoryEventsRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTriggersForTaskServiceResponseMessage GetTriggersForTaskService(GetTriggersForTaskServiceRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTriggerDescriptionsForTaskResponseMessage GetTriggerDescriptionsForTask(GetTriggerDescriptionsForTaskRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTriggerDescriptionResponseMessage GetTriggerDescription(GetTriggerDescriptionRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTaskServicePreferencesResponseMessage GetTaskServicePreferences(GetTaskServicePreferencesRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal SetTaskServicePreferencesResponseMessage SetTaskServicePreferences(SetTaskServicePreferencesRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal SetSystemTriggeringStateResponseMessage SetSystemTriggeringState(SetSystemTriggeringStateRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal BackupResponseMessage Backup(BackupRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal RestoreResponseMessage Restore(RestoreRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetHolidayFileResponseMessage GetHolidayFile(GetHolidayFileRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal SetHolidayFileResponseMessage SetHolidayFile(SetHolidayFileRequestMessage request)
        {
            throw new NotImplementedException();
        }
    }
}
