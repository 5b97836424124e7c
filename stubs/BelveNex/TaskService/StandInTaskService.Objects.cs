// Stand-in for the BelveNex Task Service (not available here): its folders, tasks, steps, export and import, copy and move, and licence answers.
using System;
using System.Linq;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;

namespace BelveNex.TaskService
{
    public partial class StandInTaskService
    {
        /// <summary>
        /// Adds a folder; a sibling of the same name fails.
        /// </summary>
        internal FolderResponseMessage AddFolder(FolderRequestMessage request)
        {
            FolderResponseMessage response = new FolderResponseMessage();
            string parentID = request.Folder.ParentID ?? string.Empty;
            if (string.IsNullOrEmpty(request.Folder.Name) || (parentID.Length > 0 && !m_Folders.ContainsKey(parentID)))
            {
                response.Result = TaskServiceOperationResult_t.InvalidArgument;
            }
            else if (m_Folders.Values.Any(f => f.ParentID == parentID && f.Name == request.Folder.Name))
            {
                response.Result = TaskServiceOperationResult_t.Name_Exists;
            }
            else
            {
                FolderRecord folder = new FolderRecord { ID = NewID(), Name = request.Folder.Name, ParentID = parentID, CreatedOn = DateTime.UtcNow };
                m_Folders.Add(folder.ID, folder);
                LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Folder \"{0}\" added.", folder.Name), null, null);
                response.Folder = ToFolderConstruct(folder);
            }
            return response;
        }

        internal FolderResponseMessage ModifyFolder(FolderRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal FolderResponseMessage GetFolder(FolderRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetFolderStructureResponseMessage GetFolderStructure(GetFolderStructureRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetFolderContentsResponseMessage GetFolderContents(GetFolderContentsRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTaskAndFolderNamesResponseMessage GetTaskAndFolderNames(GetTaskAndFolderNamesRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetFolderPropertiesResponseMessage GetFolderProperties(GetFolderPropertiesRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal DeleteFoldersResponseMessage DeleteFolders(DeleteFoldersRequestMessage request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds a task with empty steps; a task of the same name in the folder fails. A password
        /// protects the task for writing.
        /// </summary>
        internal TaskResponseMessage AddTask(TaskRequestMessage request)
        {
            TaskResponseMessage response = new TaskResponseMessage();
            string parentID = request.Task.ParentID ?? string.Empty;
            if (string.IsNullOrEmpty(request.Task.Name) || (parentID.Length > 0 && !m_Folders.ContainsKey(parentID)))
            {
                response.Result = TaskServiceOperationResult_t.InvalidArgument;
            }
            else if (m_Tasks.Values.Any(t => t.ParentID == parentID && t.Name == request.Task.Name))
            {
                response.Result = TaskServiceOperationResult_t.TaskNameAlreadyExistsInTargetFolder;
            }
            else
            {
                TaskRecord task = new TaskRecord
                {
                    ID = NewID(),
                    Name = request.Task.Name,
                    ParentID = parentID,
                    Password = request.Password ?? string.Empty,
                    PasswordProtectedWrite = !string.IsNullOrEmpty(request.Password),
                    AML = EmptySteps,
                    CreatedOn = DateTime.UtcNow
                };
                m_Tasks.Add(task.ID, task);
                LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" added.", task.Name), task.ID, null);
                response.Task = ToManagedTaskConstruct(task);
                response.Information = ToInformationConstruct(task);
            }
            return response;
        }

        internal TaskResponseMessage ModifyTask(TaskRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal TaskResponseMessage GetTask(TaskRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal ValidateTaskPasswordResponseMessage ValidateTaskPassword(ValidateTaskPasswordRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTaskStepsResponseMessage GetTaskSteps(GetTaskStepsRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal SetTaskStepsResponseMessage SetTaskSteps(SetTaskStepsRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal SetEncryptedStateOfTaskResponseMessage SetEncryptedStateOfTask(SetEncryptedStateOfTaskRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal SetEnabledStateOfTasksResponseMessage SetEnabledStateOfTasks(SetEnabledStateOfTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal DeleteTasksResponseMessage DeleteTasks(DeleteTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal ExportTasksResponseMessage ExportTasks(ExportTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal ImportTasksResponseMessage ImportTasks(ImportTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal CopyTasksResponseMessage CopyTasks(CopyTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal MoveTasksResponseMessage MoveTasks(MoveTasksRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetLicenseKeyInfoResponseMessage GetLicenseKeyInfo(GetLicenseKeyInfoRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal ApplyLicenseKeyResponseMessage ApplyLicenseKey(ApplyLicenseKeyRequestMessage request)
        {
            throw new NotImplementedException();
        }

        internal GetTrialLicenseKeyResponseMessage GetTrialLicenseKey(GetTrialLicenseKeyRequestMessage request)
        {
            throw new NotImplementedException();
        }
    }
}
