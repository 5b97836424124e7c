// Stand-in for the BelveNex Task Service (not available here): its folders, tasks, steps, export and import, copy and move, and licence answers.
using System;
using BelveNex.Messages.WCF.AMTS;

namespace BelveNex.TaskService
{
    public partial class StandInTaskService
    {
        internal FolderResponseMessage AddFolder(FolderRequestMessage request)
        {
            throw new NotImplementedException();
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

        internal TaskResponseMessage AddTask(TaskRequestMessage request)
        {
            throw new NotImplementedException();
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
