// Stand-in for the constructs of the outside library BelveNex.Constructs.v10 (not available here):
// the plain data carriers and enumerations that the operation manager and the task service
// exchange, with only the members that the library's callers use.
using System;

namespace BelveNex.Constructs.v10
{
    #region Enumerations
    /// <summary>
    /// Result of a task service operation. Success, success, OK and Operation_Successful are one value.
    /// </summary>
    public enum TaskServiceOperationResult_t
    {
        Success = 0,
        success = Success,
        OK = Success,
        Operation_Successful = Success,
        NotAuthenticated,
        ObjectNotFound,
        InvalidPassword,
        Name_Exists,
        TaskNameAlreadyExistsInTargetFolder,
        MustBeElevatedToComplete,
        HolidayFileNotExist,
        Invalid_Holiday_File,
        MessageQueueUnavailable,
        InvalidArgument,
        OperationFailed
    }

    /// <summary>
    /// Result of a request to run a task.
    /// </summary>
    public enum TaskRunRequestResult_t
    {
        Task_Launched = 0,
        Message_Sent_To_Local_User,
        Task_Queued,
        Task_Not_Found,
        Task_Disabled,
        Invalid_Password,
        Not_Authenticated
    }

    /// <summary>
    /// Outcome of one task run.
    /// </summary>
    public enum RunTaskResult_t
    {
        Success = 0,
        Stopped,
        UnhandledException
    }

    /// <summary>
    /// Kind of object in the task service's tree.
    /// </summary>
    public enum ConstructType
    {
        Folder = 0,
        Task,
        ManagedFolder
    }

    /// <summary>
    /// How a paste conflict is resolved. KeepBoth, Duplicate and MakeUnique are one value, NoChange and Skip one value.
    /// </summary>
    public enum ConflictResolutionType
    {
        NotResolved = 0,
        AskEachTime,
        BelveNexDefaults,
        Skip,
        NoChange = Skip,
        MakeUnique,
        KeepBoth = MakeUnique,
        Duplicate = MakeUnique,
        MakeUniqueAndReset,
        MakeUniqueAndDeploy,
        Overwrite,
        Cancel
    }

    /// <summary>
    /// Conflict state of one item of a copy or move.
    /// </summary>
    public enum PasteConflictState_t
    {
        NoConflict = 0,
        SoftConflict,
        SoftConflictMakeUnique,
        SoftConflictOverwrite,
        SoftConflictSkip
    }

    public enum TaskServiceMessageType_t
    {
        Stock = 0,
        Task,
        System
    }

    public enum TaskServiceMessageSubType_t
    {
        None = 0,
        Started,
        Finished,
        Error,
        License
    }

    public enum TaskServiceEventLogType_t
    {
        Audit = 0,
        System,
        Task,
        Queue
    }

    public enum TaskServiceEventSortingField_t
    {
        LM_EventLogTime = 0
    }

    public enum TaskServiceEventStatusCodeFilter_t
    {
        useAllMessages = 0
    }

    /// <summary>
    /// Licence agreement editions.
    /// </summary>
    public enum EULA
    {
        NotSet = 0,
        Premium,
        Professional,
        Runtime,
        OEM
    }
    #endregion

    #region Constructs
    /// <summary>
    /// Base of the identified objects of the task service.
    /// </summary>
    [Serializable]
    public class ObjectConstruct
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ParentID { get; set; }
    }

    [Serializable]
    public class FolderConstruct : ObjectConstruct
    {
        public DateTime CreatedOn { get; set; }
    }

    [Serializable]
    public class ManagedTaskConstruct : ObjectConstruct
    {
        public bool PasswordProtectedWrite { get; set; }
        public bool Enabled { get; set; }
        public bool Encrypted { get; set; }
    }

    [Serializable]
    public class TaskServiceObjectInformationConstruct : ObjectConstruct
    {
        public ConstructType AutomationObjectType { get; set; }
        public bool PasswordProtectedWrite { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    [Serializable]
    public class TaskServiceObjectInformationBriefConstruct : ObjectConstruct
    {
        public ConstructType AutomationObjectType { get; set; }
    }

    /// <summary>
    /// Names an object, with its password, in a request.
    /// </summary>
    [Serializable]
    public class ManagedObjectAccessRequestConstruct
    {
        public string ID { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Result of an operation on one item.
    /// </summary>
    [Serializable]
    public class TaskServiceOperationResultConstruct
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public TaskServiceOperationResult_t Result { get; set; }
    }

    /// <summary>
    /// One item of a copy or move.
    /// </summary>
    [Serializable]
    public class CutCopyPasteConstruct
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public PasteConflictState_t ConflictState { get; set; }
    }

    [Serializable]
    public class TaskServiceMessageConstruct
    {
        public int QueueItemIndex { get; set; }
        public DateTime TimeStamp { get; set; }
        public TaskServiceMessageType_t MessageType { get; set; }
        public TaskServiceMessageSubType_t MessageSubType { get; set; }
        /// <summary>
        /// The task's ID.
        /// </summary>
        public string ID { get; set; }
        public string InstanceID { get; set; }
        public string Text { get; set; }
    }

    [Serializable]
    public class ManagedTaskErrorRecordConstruct
    {
        public string TaskID { get; set; }
        public string InstanceID { get; set; }
        public RunTaskResult_t Result { get; set; }
        public string ErrorText { get; set; }
    }

    [Serializable]
    public class TaskServiceInformationConstruct
    {
        public int TaskCount { get; set; }
        public int RunningCount { get; set; }
        public int QueuedCount { get; set; }
        public bool TriggeringEnabled { get; set; }
    }

    [Serializable]
    public class TaskServicePreferencesConstruct
    {
        public int MaxConcurrentTasks { get; set; }
        public int EventLogRetentionDays { get; set; }
    }

    [Serializable]
    public class TaskServiceEventConstruct
    {
        public TaskServiceEventLogType_t Type { get; set; }
        public DateTime EventTime { get; set; }
        public string TaskID { get; set; }
        public string InstanceID { get; set; }
        public string Text { get; set; }
    }

    [Serializable]
    public class TriggerConstruct
    {
        public string ID { get; set; }
        public string AssociatedTaskID { get; set; }
    }

    [Serializable]
    public class TriggerDescriptionConstruct
    {
        public string ID { get; set; }
        public string Description { get; set; }
    }
    #endregion
}
