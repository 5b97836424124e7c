// Stand-in for the outside client library BelveNex.Communications.Client.AMTS (not available here):
// the callback interface that the operation manager implements, and a small working AMTSProxy that
// talks to the stand-in task service (BelveNex.TaskService.StandInTaskService) found by Host and Port
// in this process. Requests and replies are copied through serialization, as over a real channel.
// Synchronous calls answer on the caller's thread; each ...Async call returns at once and its reply
// is delivered later, in the order of this proxy's requests, on the proxy's own delivery thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.TaskService;

namespace BelveNex.Communications.Client.AMTS
{
    /// <summary>
    /// Receives the replies of asynchronous calls and the state of the channel.
    /// </summary>
    public interface IAMTSClient
    {
        void AddFolderResponseAsync(FolderResponseMessage response);
        void AddTaskResponseAsync(TaskResponseMessage response);
        void ApplyLicenseKeyResponseAsync(ApplyLicenseKeyResponseMessage response);
        void BackupResponseAsync(BackupResponseMessage response);
        void CancelBackupRestoreResponseAsync(CancelBackupRestoreResponseMessage response);
        void CopyTasksResponseAsync(CopyTasksResponseMessage response);
        void DeleteFoldersResponseAsync(DeleteFoldersResponseMessage response);
        void DeleteTasksResponseAsync(DeleteTasksResponseMessage response);
        void DequeueAllTasksResponseAsync(DequeueAllTasksResponseMessage response);
        void DequeueAndRunAllTasksResponseAsync(DequeueAndRunAllTasksResponseMessage response);
        void DequeueAndRunTasksResponseAsync(DequeueAndRunTasksResponseMessage response);
        void DequeueTasksResponseAsync(DequeueTasksResponseMessage response);
        void ExportTasksResponseAsync(ExportTasksResponseMessage response);
        void GetEventsResponseAsync(GetEventsResponseMessage response);
        void GetFolderContentsResponseAsync(GetFolderContentsResponseMessage response);
        void GetFolderStructureResponseAsync(GetFolderStructureResponseMessage response);
        void GetHolidayFileResponseAsync(GetHolidayFileResponseMessage response);
        void GetLicenseKeyInfoResponseAsync(GetLicenseKeyInfoResponseMessage response);
        void GetMessagesResponseAsync(GetMessagesResponseMessage response);
        void GetTaskAndFolderNamesResponseAsync(GetTaskAndFolderNamesResponseMessage response);
        void GetTaskProcessingStatisticsResponseAsync(GetTaskProcessingStatisticsResponseMessage response);
        void GetTaskResponseAsync(TaskResponseMessage response);
        void GetTaskServiceInformationResponseAsync(GetTaskServiceInformationResponseMessage response);
        void GetTaskStepsResponseAsync(GetTaskStepsResponseMessage response);
        void GetTrialLicenseKeyResponseAsync(GetTrialLicenseKeyResponseMessage response);
        void GetTriggersForTaskServiceResponseAsync(GetTriggersForTaskServiceResponseMessage Response);
        void HandleChannelDisconnection(string proxyConnectionID);
        void HandleProxyException(string proxyConnectionID, Exception exception);
        void ImportTasksResponseAsync(ImportTasksResponseMessage response);
        void LicenseResponseAsync(LicenseResponseMessage response);
        void ModifyFolderResponseAsync(FolderResponseMessage response);
        void ModifyTaskResponseAsync(TaskResponseMessage response);
        void MoveTasksResponseAsync(MoveTasksResponseMessage response);
        void RestoreResponseAsync(RestoreResponseMessage response);
        void RunTaskResponseAsync(RunTaskResponseMessage response);
        void SetEnabledStateOfTasksResponseAsync(SetEnabledStateOfTasksResponseMessage response);
        void SetEncryptedStateOfTaskResponseAsync(SetEncryptedStateOfTaskResponseMessage response);
        void SetHolidayFileResponseAsync(SetHolidayFileResponseMessage response);
        void SetSystemTriggeringStateResponseAsync(SetSystemTriggeringStateResponseMessage response);
        void SetTaskServicePreferencesResponseAsync(SetTaskServicePreferencesResponseMessage response);
        void SetTaskStepsResponseAsync(SetTaskStepsResponseMessage response);
        void StopAllRunningTasksResponseAsync(StopAllRunningTasksResponseMessage response);
        void StopRunningTasksResponseAsync(StopRunningTasksResponseMessage response);
        void ValidateTaskPasswordResponseAsync(ValidateTaskPasswordResponseMessage response);
    }

    /// <summary>
    /// Client of one task service.
    /// </summary>
    public class AMTSProxy
    {
        private StandInTaskService m_Service;
        private BlockingCollection<Action> m_Deliveries;

        public string ProxyConnectionID { get; set; }
        public IAMTSClient ClientImplementor { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// Opens the channel to the service at Host and Port.
        /// </summary>
        public void Open()
        {
            StandInTaskService service = StandInTaskService.Find(Host, Port);
            if (service == null)
                throw new EndpointNotFoundException(string.Format("No task service listens at {0}:{1}.", Host, Port));

            BlockingCollection<Action> deliveries = new BlockingCollection<Action>();
            Thread thread = new Thread(() => Deliver(deliveries)) { IsBackground = true, Name = "AMTSProxy " + ProxyConnectionID };
            thread.Start();
            m_Deliveries = deliveries;
            m_Service = service;
            service.Attach(this);
        }

        /// <summary>
        /// Closes the channel; replies not yet delivered are dropped.
        /// </summary>
        public void Close()
        {
            StandInTaskService service = m_Service;
            m_Service = null;
            if (service != null)
                service.Detach(this);
            if (m_Deliveries != null)
                m_Deliveries.CompleteAdding();
        }

        /// <summary>
        /// Called by the service when it stops.
        /// </summary>
        internal void ServiceStopped()
        {
            Close();
            if (ClientImplementor != null)
                ClientImplementor.HandleChannelDisconnection(ProxyConnectionID);
        }

        public AuthenticationResponseMessage Authenticate(AuthenticationRequestMessage request)
        {
            return Call(request, Service.Authenticate);
        }

        public FolderResponseMessage AddFolder(FolderRequestMessage request)
        {
            return Call(request, Service.AddFolder);
        }

        public TaskResponseMessage AddTask(TaskRequestMessage request)
        {
            return Call(request, Service.AddTask);
        }

        public CopyTasksResponseMessage CopyTasks(CopyTasksRequestMessage request)
        {
            return Call(request, Service.CopyTasks);
        }

        public DeleteFoldersResponseMessage DeleteFolders(DeleteFoldersRequestMessage request)
        {
            return Call(request, Service.DeleteFolders);
        }

        public DeleteTasksResponseMessage DeleteTasks(DeleteTasksRequestMessage request)
        {
            return Call(request, Service.DeleteTasks);
        }

        public ExportTasksResponseMessage ExportTasks(ExportTasksRequestMessage request)
        {
            return Call(request, Service.ExportTasks);
        }

        public FolderResponseMessage GetFolder(FolderRequestMessage request)
        {
            return Call(request, Service.GetFolder);
        }

        public GetFolderContentsResponseMessage GetFolderContents(GetFolderContentsRequestMessage request)
        {
            return Call(request, Service.GetFolderContents);
        }

        public GetFolderPropertiesResponseMessage GetFolderProperties(GetFolderPropertiesRequestMessage request)
        {
            return Call(request, Service.GetFolderProperties);
        }

        public GetLicenseKeyInfoResponseMessage GetLicenseKeyInfo(GetLicenseKeyInfoRequestMessage request)
        {
            return Call(request, Service.GetLicenseKeyInfo);
        }

        public TaskResponseMessage GetTask(TaskRequestMessage request)
        {
            return Call(request, Service.GetTask);
        }

        public GetTaskErrorRecordsResponseMessage GetTaskErrorRecords(GetTaskErrorRecordsRequestMessage request)
        {
            return Call(request, Service.GetTaskErrorRecords);
        }

        public GetTaskHistoryEventsResponseMessage GetTaskHistoryEvents(GetTaskHistoryEventsRequestMessage request)
        {
            return Call(request, Service.GetTaskHistoryEvents);
        }

        public GetTaskServicePreferencesResponseMessage GetTaskServicePreferences(GetTaskServicePreferencesRequestMessage request)
        {
            return Call(request, Service.GetTaskServicePreferences);
        }

        public GetTaskStepsResponseMessage GetTaskSteps(GetTaskStepsRequestMessage request)
        {
            return Call(request, Service.GetTaskSteps);
        }

        public GetTriggerDescriptionResponseMessage GetTriggerDescription(GetTriggerDescriptionRequestMessage request)
        {
            return Call(request, Service.GetTriggerDescription);
        }

        public GetTriggerDescriptionsForTaskResponseMessage GetTriggerDescriptionsForTask(GetTriggerDescriptionsForTaskRequestMessage request)
        {
            return Call(request, Service.GetTriggerDescriptionsForTask);
        }

        public GetTriggersForTaskServiceResponseMessage GetTriggersForTaskService(GetTriggersForTaskServiceRequestMessage request)
        {
            return Call(request, Service.GetTriggersForTaskService);
        }

        public ImportTasksResponseMessage ImportTasks(ImportTasksRequestMessage request)
        {
            return Call(request, Service.ImportTasks);
        }

        public TaskResponseMessage ModifyTask(TaskRequestMessage request)
        {
            return Call(request, Service.ModifyTask);
        }

        public MoveTasksResponseMessage MoveTasks(MoveTasksRequestMessage request)
        {
            return Call(request, Service.MoveTasks);
        }

        public ValidateTaskPasswordResponseMessage ValidateTaskPassword(ValidateTaskPasswordRequestMessage request)
        {
            return Call(request, Service.ValidateTaskPassword);
        }

        public void AddFolderAsync(FolderRequestMessage request)
        {
            CallAsync(request, Service.AddFolder, ClientImplementor.AddFolderResponseAsync);
        }

        public void AddTaskAsync(TaskRequestMessage request)
        {
            CallAsync(request, Service.AddTask, ClientImplementor.AddTaskResponseAsync);
        }

        public void ApplyLicenseKeyAsync(ApplyLicenseKeyRequestMessage request)
        {
            CallAsync(request, Service.ApplyLicenseKey, ClientImplementor.ApplyLicenseKeyResponseAsync);
        }

        public void BackupAsync(BackupRequestMessage request)
        {
            CallAsync(request, Service.Backup, ClientImplementor.BackupResponseAsync);
        }

        public void CopyTasksAsync(CopyTasksRequestMessage request)
        {
            CallAsync(request, Service.CopyTasks, ClientImplementor.CopyTasksResponseAsync);
        }

        public void DeleteFoldersAsync(DeleteFoldersRequestMessage request)
        {
            CallAsync(request, Service.DeleteFolders, ClientImplementor.DeleteFoldersResponseAsync);
        }

        public void DeleteTasksAsync(DeleteTasksRequestMessage request)
        {
            CallAsync(request, Service.DeleteTasks, ClientImplementor.DeleteTasksResponseAsync);
        }

        public void DequeueAllTasksAsync(DequeueAllTasksRequestMessage request)
        {
            CallAsync(request, Service.DequeueAllTasks, ClientImplementor.DequeueAllTasksResponseAsync);
        }

        public void DequeueAndRunAllTasksAsync(DequeueAndRunAllTasksRequestMessage request)
        {
            CallAsync(request, Service.DequeueAndRunAllTasks, ClientImplementor.DequeueAndRunAllTasksResponseAsync);
        }

        public void DequeueAndRunTasksAsync(DequeueAndRunTasksRequestMessage request)
        {
            CallAsync(request, Service.DequeueAndRunTasks, ClientImplementor.DequeueAndRunTasksResponseAsync);
        }

        public void DequeueTasksAsync(DequeueTasksRequestMessage request)
        {
            CallAsync(request, Service.DequeueTasks, ClientImplementor.DequeueTasksResponseAsync);
        }

        public void GetEventsAsync(GetEventsRequestMessage request)
        {
            CallAsync(request, Service.GetEvents, ClientImplementor.GetEventsResponseAsync);
        }

        public void GetFolderContentsAsync(GetFolderContentsRequestMessage request)
        {
            CallAsync(request, Service.GetFolderContents, ClientImplementor.GetFolderContentsResponseAsync);
        }

        public void GetFolderStructureAsync(GetFolderStructureRequestMessage request)
        {
            CallAsync(request, Service.GetFolderStructure, ClientImplementor.GetFolderStructureResponseAsync);
        }

        public void GetHolidayFileAsync(GetHolidayFileRequestMessage request)
        {
            CallAsync(request, Service.GetHolidayFile, ClientImplementor.GetHolidayFileResponseAsync);
        }

        public void GetLicenseKeyInfoAsync(GetLicenseKeyInfoRequestMessage request)
        {
            CallAsync(request, Service.GetLicenseKeyInfo, ClientImplementor.GetLicenseKeyInfoResponseAsync);
        }

        public void GetMessagesAsync(GetMessagesRequestMessage request)
        {
            CallAsync(request, Service.GetMessages, ClientImplementor.GetMessagesResponseAsync);
        }

        public void GetTaskAndFolderNamesAsync(GetTaskAndFolderNamesRequestMessage request)
        {
            CallAsync(request, Service.GetTaskAndFolderNames, ClientImplementor.GetTaskAndFolderNamesResponseAsync);
        }

        public void GetTaskAsync(TaskRequestMessage request)
        {
            CallAsync(request, Service.GetTask, ClientImplementor.GetTaskResponseAsync);
        }

        public void GetTaskProcessingStatisticsAsync(GetTaskProcessingStatisticsRequestMessage request)
        {
            CallAsync(request, Service.GetTaskProcessingStatistics, ClientImplementor.GetTaskProcessingStatisticsResponseAsync);
        }

        public void GetTaskServiceInformationAsync(GetTaskServiceInformationRequestMessage request)
        {
            CallAsync(request, Service.GetTaskServiceInformation, ClientImplementor.GetTaskServiceInformationResponseAsync);
        }

        public void GetTaskStepsAsync(GetTaskStepsRequestMessage request)
        {
            CallAsync(request, Service.GetTaskSteps, ClientImplementor.GetTaskStepsResponseAsync);
        }

        public void GetTrialLicenseKeyAsync(GetTrialLicenseKeyRequestMessage request)
        {
            CallAsync(request, Service.GetTrialLicenseKey, ClientImplementor.GetTrialLicenseKeyResponseAsync);
        }

        public void ImportTasksAsync(ImportTasksRequestMessage request)
        {
            CallAsync(request, Service.ImportTasks, ClientImplementor.ImportTasksResponseAsync);
        }

        public void ModifyFolderAsync(FolderRequestMessage request)
        {
            CallAsync(request, Service.ModifyFolder, ClientImplementor.ModifyFolderResponseAsync);
        }

        public void ModifyTaskAsync(TaskRequestMessage request)
        {
            CallAsync(request, Service.ModifyTask, ClientImplementor.ModifyTaskResponseAsync);
        }

        public void MoveTasksAsync(MoveTasksRequestMessage request)
        {
            CallAsync(request, Service.MoveTasks, ClientImplementor.MoveTasksResponseAsync);
        }

        public void RestoreAsync(RestoreRequestMessage request)
        {
            CallAsync(request, Service.Restore, ClientImplementor.RestoreResponseAsync);
        }

        public void RunTaskAsync(RunTaskRequestMessage request)
        {
            CallAsync(request, Service.RunTask, ClientImplementor.RunTaskResponseAsync);
        }

        public void SetEnabledStateOfTasksAsync(SetEnabledStateOfTasksRequestMessage request)
        {
            CallAsync(request, Service.SetEnabledStateOfTasks, ClientImplementor.SetEnabledStateOfTasksResponseAsync);
        }

        public void SetEncryptedStateOfTaskAsync(SetEncryptedStateOfTaskRequestMessage request)
        {
            CallAsync(request, Service.SetEncryptedStateOfTask, ClientImplementor.SetEncryptedStateOfTaskResponseAsync);
        }

        public void SetHolidayFileAsync(SetHolidayFileRequestMessage request)
        {
            CallAsync(request, Service.SetHolidayFile, ClientImplementor.SetHolidayFileResponseAsync);
        }

        public void SetSystemTriggeringStateAsync(SetSystemTriggeringStateRequestMessage request)
        {
            CallAsync(request, Service.SetSystemTriggeringState, ClientImplementor.SetSystemTriggeringStateResponseAsync);
        }

        public void SetTaskServicePreferencesAsync(SetTaskServicePreferencesRequestMessage request)
        {
            CallAsync(request, Service.SetTaskServicePreferences, ClientImplementor.SetTaskServicePreferencesResponseAsync);
        }

        public void SetTaskStepsAsync(SetTaskStepsRequestMessage request)
        {
            CallAsync(request, Service.SetTaskSteps, ClientImplementor.SetTaskStepsResponseAsync);
        }

        public void StopAllRunningTasksAsync(StopAllRunningTasksRequestMessage request)
        {
            CallAsync(request, Service.StopAllRunningTasks, ClientImplementor.StopAllRunningTasksResponseAsync);
        }

        public void StopRunningTasksAsync(StopRunningTasksRequestMessage request)
        {
            CallAsync(request, Service.StopRunningTasks, ClientImplementor.StopRunningTasksResponseAsync);
        }

        private StandInTaskService Service
        {
            get
            {
                StandInTaskService service = m_Service;
                if (service == null)
                    throw new ObjectDisposedException("AMTSProxy");
                return service;
            }
        }

        private TResponse Call<TRequest, TResponse>(TRequest request, Func<TRequest, TResponse> operation)
            where TRequest : MessageBase
            where TResponse : ResponseMessageBase
        {
            return Answer(Service, Copy(request), operation);
        }

        private void CallAsync<TRequest, TResponse>(TRequest request, Func<TRequest, TResponse> operation, Action<TResponse> callback)
            where TRequest : MessageBase
            where TResponse : ResponseMessageBase
        {
            StandInTaskService service = Service;
            TRequest sent = Copy(request);
            BlockingCollection<Action> deliveries = m_Deliveries;
            try
            {
                deliveries.Add(() =>
                {
                    TResponse response;
                    try
                    {
                        response = Answer(service, sent, operation);
                    }
                    catch (Exception ex)
                    {
                        ClientImplementor.HandleProxyException(ProxyConnectionID, ex);
                        return;
                    }
                    callback(response);
                });
            }
            catch (InvalidOperationException)
            {
                throw new ObjectDisposedException("AMTSProxy");
            }
        }

        private static TResponse Answer<TRequest, TResponse>(StandInTaskService service, TRequest request, Func<TRequest, TResponse> operation)
            where TRequest : MessageBase
            where TResponse : ResponseMessageBase
        {
            TResponse response = Copy(service.Execute(request, operation));
            if (response.Token == null)
                response.Token = request.Token;
            response.ResponseToMessageID = request.MessageID;
            return response;
        }

        private static void Deliver(BlockingCollection<Action> deliveries)
        {
            foreach (Action delivery in deliveries.GetConsumingEnumerable())
            {
                delivery();
            }
        }

        /// <summary>
        /// Copies a message as the channel would, so that neither side shares objects with the other.
        /// </summary>
        private static T Copy<T>(T message)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, message);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
