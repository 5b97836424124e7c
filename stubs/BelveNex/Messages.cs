// Stand-in for the outside library BelveNex.Messages.WCF.AMTS (not available here): the request and
// response messages of the task service, plain data carriers with the members their users read.
using System;
using System.Collections;
using BelveNex.Constructs.v10;
using BelveNex.Constructs.v10.Licensing;
using BelveNex.Triggers.Stock.Runtime;

namespace BelveNex.Messages.WCF.AMTS
{
    /// <summary>
    /// The licence type of a connection.
    /// </summary>
    public enum BelveNexLicenseType
    {
        NotLicensed = 0,
        Premium,
        Professional,
        RunTime
    }

    public enum AuthenticationResultCodes_t
    {
        NotAuthenticated = 0,
        Allowed,
        InvalidPassword,
        InvalidHashedPassword,
        PasswordAlreadySet,
        PasswordNotSet
    }

    /// <summary>
    /// Base of every message: each new message gets a unique ID.
    /// </summary>
    [Serializable]
    public class MessageBase
    {
        public string MessageID { get; set; } = Guid.NewGuid().ToString();
        public string Token { get; set; }
    }

    /// <summary>
    /// Base of every response: it names the request it answers.
    /// </summary>
    [Serializable]
    public class ResponseMessageBase : MessageBase
    {
        public string ResponseToMessageID { get; set; }
    }

    [Serializable]
    public class AuthenticationRequestMessage : MessageBase
    {
        public string Password { get; set; }
        public string VersionNumber { get; set; }
    }

    [Serializable]
    public class AuthenticationResponseMessage : ResponseMessageBase
    {
        public AuthenticationResultCodes_t ResultCode { get; set; }
    }

    [Serializable]
    public class FolderRequestMessage : MessageBase
    {
        public FolderConstruct Folder { get; set; }
    }

    [Serializable]
    public class FolderResponseMessage : ResponseMessageBase
    {
        public FolderConstruct Folder { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetFolderStructureRequestMessage : MessageBase
    {
        public string RootFolderID { get; set; }
    }

    [Serializable]
    public class GetFolderStructureResponseMessage : ResponseMessageBase
    {
        public ArrayList Folders { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetFolderContentsRequestMessage : MessageBase
    {
        public string FolderID { get; set; }
    }

    [Serializable]
    public class GetFolderContentsResponseMessage : ResponseMessageBase
    {
        public string FolderID { get; set; }
        public ArrayList Folders { get; set; }
        public ArrayList Tasks { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTaskAndFolderNamesRequestMessage : MessageBase
    {
        public string RootFolderID { get; set; }
        public bool NamesAsPaths { get; set; }
        public bool IncludeEmptyFolders { get; set; }
    }

    [Serializable]
    public class GetTaskAndFolderNamesResponseMessage : ResponseMessageBase
    {
        public ArrayList Names { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetFolderPropertiesRequestMessage : MessageBase
    {
        public string FolderID { get; set; }
    }

    [Serializable]
    public class GetFolderPropertiesResponseMessage : ResponseMessageBase
    {
        public int FolderCount { get; set; }
        public int TaskCount { get; set; }
        public string FolderPath { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class DeleteFoldersRequestMessage : MessageBase
    {
        public ArrayList FolderIdentifiers { get; set; }
        public bool DeleteAssociatedTaskFile { get; set; }
        public bool StopOnFirstError { get; set; }
    }

    [Serializable]
    public class DeleteFoldersResponseMessage : ResponseMessageBase
    {
        public ArrayList PerFolderResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class TaskRequestMessage : MessageBase
    {
        public ManagedTaskConstruct Task { get; set; }
        public string Password { get; set; }
    }

    [Serializable]
    public class TaskResponseMessage : ResponseMessageBase
    {
        public ManagedTaskConstruct Task { get; set; }
        public TaskServiceObjectInformationConstruct Information { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class ValidateTaskPasswordRequestMessage : MessageBase
    {
        public string ID { get; set; }
        public string Password { get; set; }
    }

    [Serializable]
    public class ValidateTaskPasswordResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class SetEncryptedStateOfTaskRequestMessage : MessageBase
    {
        public string ID { get; set; }
        public string Password { get; set; }
        public bool Encrypt { get; set; }
    }

    [Serializable]
    public class SetEncryptedStateOfTaskResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class SetEnabledStateOfTasksRequestMessage : MessageBase
    {
        public ArrayList TaskIdentifiers { get; set; }
        public bool Enabled { get; set; }
    }

    [Serializable]
    public class SetEnabledStateOfTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class DeleteTasksRequestMessage : MessageBase
    {
        public ArrayList TaskIdentifiers { get; set; }
        public bool DeleteAssociatedTaskFile { get; set; }
    }

    [Serializable]
    public class DeleteTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTaskStepsRequestMessage : MessageBase
    {
        public string TaskID { get; set; }
        public string Password { get; set; }
    }

    [Serializable]
    public class GetTaskStepsResponseMessage : ResponseMessageBase
    {
        public string TaskID { get; set; }
        public string TaskName { get; set; }
        public string TaskFileName { get; set; }
        public string AML { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class SetTaskStepsRequestMessage : MessageBase
    {
        public string TaskID { get; set; }
        public string Password { get; set; }
        public string AML { get; set; }
    }

    [Serializable]
    public class SetTaskStepsResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class ExportTasksRequestMessage : MessageBase
    {
        public ArrayList TaskIdentifiers { get; set; }
    }

    [Serializable]
    public class ExportTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class ImportTasksRequestMessage : MessageBase
    {
        public string FolderID { get; set; }
        public ArrayList TaskNames { get; set; }
        public ArrayList TaskContentsBase64Strings { get; set; }
        public ArrayList Passwords { get; set; }
        public bool GenerateUniqueNames { get; set; }
        public bool GenerateUniqueIDs { get; set; }
        public bool OverwriteExistingIDs { get; set; }
        public bool ImportTriggers { get; set; }
        public bool RunOnImport { get; set; }
        public bool DefaultRunElevated { get; set; }
    }

    [Serializable]
    public class ImportTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class CopyTasksRequestMessage : MessageBase
    {
        public string DestinationFolderID { get; set; }
        public ArrayList CutCopyObjects { get; set; }
    }

    [Serializable]
    public class CopyTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList CutCopyObjects { get; set; }
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class MoveTasksRequestMessage : MessageBase
    {
        public string DestinationFolderID { get; set; }
        public ArrayList CutCopyObjects { get; set; }
    }

    [Serializable]
    public class MoveTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList CutCopyObjects { get; set; }
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class RunTaskRequestMessage : MessageBase
    {
        public string TaskID { get; set; }
        public string Password { get; set; }
    }

    [Serializable]
    public class RunTaskResponseMessage : ResponseMessageBase
    {
        public string InstanceID { get; set; }
        public TaskRunRequestResult_t Result { get; set; }
    }

    [Serializable]
    public class StopRunningTasksRequestMessage : MessageBase
    {
        public ArrayList InstanceIDsToStop { get; set; }
    }

    [Serializable]
    public class StopRunningTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class StopAllRunningTasksRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class StopAllRunningTasksResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class DequeueTasksRequestMessage : MessageBase
    {
        public ArrayList InstanceIDsToDequeue { get; set; }
    }

    [Serializable]
    public class DequeueTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class DequeueAllTasksRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class DequeueAllTasksResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class DequeueAndRunTasksRequestMessage : MessageBase
    {
        public ArrayList InstanceIDsToDequeue { get; set; }
    }

    [Serializable]
    public class DequeueAndRunTasksResponseMessage : ResponseMessageBase
    {
        public ArrayList PerTaskResults { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class DequeueAndRunAllTasksRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class DequeueAndRunAllTasksResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTaskServiceInformationRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class GetTaskServiceInformationResponseMessage : ResponseMessageBase
    {
        public TaskServiceInformationConstruct Information { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTaskProcessingStatisticsRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class GetTaskProcessingStatisticsResponseMessage : ResponseMessageBase
    {
        public ArrayList RunningTasks { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetMessagesRequestMessage : MessageBase
    {
        public int StartingIndex { get; set; }
    }

    [Serializable]
    public class GetMessagesResponseMessage : ResponseMessageBase
    {
        public ArrayList Messages { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTaskErrorRecordsRequestMessage : MessageBase
    {
        public ArrayList InstanceIDs { get; set; }
    }

    [Serializable]
    public class GetTaskErrorRecordsResponseMessage : ResponseMessageBase
    {
        public ArrayList ErrorRecords { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetEventsRequestMessage : MessageBase
    {
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public TaskServiceEventLogType_t LogType { get; set; }
        public long MaxRecords { get; set; }
        public bool SortAscending { get; set; }
        public TaskServiceEventSortingField_t SortingField { get; set; }
        public TaskServiceEventStatusCodeFilter_t StatusCodeFilter { get; set; }
        public ArrayList TaskIDsFilter { get; set; }
        public ArrayList TaskInstanceIDsFilter { get; set; }
        public ArrayList TaskNamesFilter { get; set; }
    }

    [Serializable]
    public class GetEventsResponseMessage : ResponseMessageBase
    {
        public ArrayList Events { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTaskHistoryEventsRequestMessage : MessageBase
    {
        public string TaskID { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public long MaxRecords { get; set; }
        public bool SortDateAscending { get; set; }
    }

    [Serializable]
    public class GetTaskHistoryEventsResponseMessage : ResponseMessageBase
    {
        public ArrayList Events { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTriggersForTaskServiceRequestMessage : MessageBase
    {
        public TriggerType OfTriggerType { get; set; }
        public bool OnlyActiveTriggers { get; set; }
        public string TaskIDs { get; set; }
    }

    [Serializable]
    public class GetTriggersForTaskServiceResponseMessage : ResponseMessageBase
    {
        public ArrayList Triggers { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTriggerDescriptionsForTaskRequestMessage : MessageBase
    {
        public string ID { get; set; }
    }

    [Serializable]
    public class GetTriggerDescriptionsForTaskResponseMessage : ResponseMessageBase
    {
        public ArrayList Descriptions { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTriggerDescriptionRequestMessage : MessageBase
    {
        public TriggerConstruct TriggerToDescribe { get; set; }
    }

    [Serializable]
    public class GetTriggerDescriptionResponseMessage : ResponseMessageBase
    {
        public TriggerDescriptionConstruct Description { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetTaskServicePreferencesRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class GetTaskServicePreferencesResponseMessage : ResponseMessageBase
    {
        public TaskServicePreferencesConstruct Preferences { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class SetTaskServicePreferencesRequestMessage : MessageBase
    {
        public TaskServicePreferencesConstruct Preferences { get; set; }
    }

    [Serializable]
    public class SetTaskServicePreferencesResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class SetSystemTriggeringStateRequestMessage : MessageBase
    {
        public bool Enable { get; set; }
    }

    [Serializable]
    public class SetSystemTriggeringStateResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class BackupRequestMessage : MessageBase
    {
        public bool IncludeDatabaseAndTasks { get; set; }
        public bool IncludeSystemSettings { get; set; }
    }

    [Serializable]
    public class BackupResponseMessage : ResponseMessageBase
    {
        public string BackupFileBase64 { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class RestoreRequestMessage : MessageBase
    {
        public bool IncludeDatabaseAndTasks { get; set; }
        public bool IncludeSystemSettings { get; set; }
        public string BackupBase64 { get; set; }
    }

    [Serializable]
    public class RestoreResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class CancelBackupRestoreResponseMessage : ResponseMessageBase
    {
        public TaskServiceOperationResult_t Result { get; set; }
    }

    [Serializable]
    public class GetHolidayFileRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class GetHolidayFileResponseMessage : ResponseMessageBase
    {
        public string HolidayFile { get; set; }
        public bool Result { get; set; }
    }

    [Serializable]
    public class SetHolidayFileRequestMessage : MessageBase
    {
        public string HolidayFile { get; set; }
    }

    [Serializable]
    public class SetHolidayFileResponseMessage : ResponseMessageBase
    {
        public bool Result { get; set; }
    }

    [Serializable]
    public class GetLicenseKeyInfoRequestMessage : MessageBase
    {
        public string LicenseKey { get; set; }
    }

    [Serializable]
    public class GetLicenseKeyInfoResponseMessage : ResponseMessageBase
    {
        public ArrayList LicenseKeyInfos { get; set; }
        public string TrialRequestNotice { get; set; }
        public bool ResponseResult { get; set; }
        public string ResponseErrorText { get; set; }
    }

    [Serializable]
    public class ApplyLicenseKeyRequestMessage : MessageBase
    {
        public string LicenseKey { get; set; }
    }

    [Serializable]
    public class ApplyLicenseKeyResponseMessage : ResponseMessageBase
    {
        public LicenseKeyInfo LicenseKeyInfo { get; set; }
        public bool ResponseResult { get; set; }
        public string ResponseErrorText { get; set; }
    }

    [Serializable]
    public class GetTrialLicenseKeyRequestMessage : MessageBase
    {
    }

    [Serializable]
    public class GetTrialLicenseKeyResponseMessage : ResponseMessageBase
    {
        public string TrialLicenseKey { get; set; }
        public bool ResponseResult { get; set; }
        public string ResponseErrorText { get; set; }
    }

    [Serializable]
    public class LicenseResponseMessage : ResponseMessageBase
    {
    }
}
