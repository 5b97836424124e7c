// Stand-in for the BelveNex Task Service (not available here): its folders, tasks, steps, export and import, copy and move, and licence answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Triggers.Stock.Runtime;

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
            if (string.IsNullOrEmpty(request.Folder.Name) || !FolderExists(parentID))
            {
                response.Result = TaskServiceOperationResult_t.InvalidArgument;
            }
            else if (FolderNameUsed(parentID, request.Folder.Name, null))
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

        /// <summary>
        /// Renames or moves a folder: the construct's name and, unless it is null, its parent. A
        /// sibling of the same name answers Name_Exists; a folder cannot move below itself.
        /// </summary>
        internal FolderResponseMessage ModifyFolder(FolderRequestMessage request)
        {
            FolderResponseMessage response = new FolderResponseMessage();
            FolderRecord folder;
            if (request.Folder == null || request.Folder.ID == null || !m_Folders.TryGetValue(request.Folder.ID, out folder))
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            string parentID = request.Folder.ParentID == null ? folder.ParentID : IncomingFolderID(request.Folder.ParentID);
            if (string.IsNullOrEmpty(request.Folder.Name) || !FolderExists(parentID) || parentID == folder.ID || FoldersBelow(folder.ID).Contains(parentID))
            {
                response.Result = TaskServiceOperationResult_t.InvalidArgument;
            }
            else if (FolderNameUsed(parentID, request.Folder.Name, folder.ID))
            {
                response.Result = TaskServiceOperationResult_t.Name_Exists;
            }
            else
            {
                LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Folder \"{0}\" modified to \"{1}\".", FolderPath(folder.ID, string.Empty), request.Folder.Name), null, null);
                folder.Name = request.Folder.Name;
                folder.ParentID = parentID;
                response.Folder = ToFolderConstruct(folder);
            }
            return response;
        }

        /// <summary>
        /// Answers one folder by its ID.
        /// </summary>
        internal FolderResponseMessage GetFolder(FolderRequestMessage request)
        {
            FolderResponseMessage response = new FolderResponseMessage();
            FolderRecord folder;
            if (request.Folder != null && request.Folder.ID != null && m_Folders.TryGetValue(request.Folder.ID, out folder))
                response.Folder = ToFolderConstruct(folder);
            else
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
            return response;
        }

        /// <summary>
        /// Answers every folder, or every folder below RootFolderID, parents before their children.
        /// </summary>
        internal GetFolderStructureResponseMessage GetFolderStructure(GetFolderStructureRequestMessage request)
        {
            GetFolderStructureResponseMessage response = new GetFolderStructureResponseMessage { Folders = new ArrayList() };
            string rootID = IncomingFolderID(request.RootFolderID);
            if (!FolderExists(rootID))
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
            else
                response.Folders.AddRange(FoldersBelow(rootID).Select(id => ToFolderConstruct(m_Folders[id])).ToList());
            return response;
        }

        /// <summary>
        /// Answers the folders and tasks directly in one folder, each ordered by name.
        /// </summary>
        internal GetFolderContentsResponseMessage GetFolderContents(GetFolderContentsRequestMessage request)
        {
            GetFolderContentsResponseMessage response = new GetFolderContentsResponseMessage { FolderID = request.FolderID, Folders = new ArrayList(), Tasks = new ArrayList() };
            string folderID = IncomingFolderID(request.FolderID);
            if (!FolderExists(folderID))
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            response.Folders.AddRange(m_Folders.Values.Where(f => f.ParentID == folderID).OrderBy(f => f.Name, StringComparer.Ordinal).Select(ToInformationConstruct).ToList());
            response.Tasks.AddRange(TasksIn(folderID).OrderBy(t => t.Name, StringComparer.Ordinal).Select(ToInformationConstruct).ToList());
            return response;
        }

        /// <summary>
        /// Answers the tasks below a folder at any depth and, with IncludeEmptyFolders, the folders
        /// below it that hold no task at any depth. With NamesAsPaths each Name is the path below
        /// the folder asked for, e.g. "\\B\\Task".
        /// </summary>
        internal GetTaskAndFolderNamesResponseMessage GetTaskAndFolderNames(GetTaskAndFolderNamesRequestMessage request)
        {
            GetTaskAndFolderNamesResponseMessage response = new GetTaskAndFolderNamesResponseMessage { Names = new ArrayList() };
            string rootID = IncomingFolderID(request.RootFolderID);
            if (!FolderExists(rootID))
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            List<string> folderIDs = FoldersBelow(rootID);
            foreach (string folderID in new[] { rootID }.Concat(folderIDs))
            {
                foreach (TaskRecord task in TasksIn(folderID).OrderBy(t => t.Name, StringComparer.Ordinal))
                {
                    response.Names.Add(new TaskServiceObjectInformationBriefConstruct { ID = task.ID, Name = request.NamesAsPaths ? FolderPath(task.ParentID, rootID) + "\\" + task.Name : task.Name, ParentID = OutgoingParentID(task.ParentID), AutomationObjectType = ConstructType.Task });
                }
            }
            if (request.IncludeEmptyFolders)
            {
                foreach (FolderRecord folder in folderIDs.Select(id => m_Folders[id]).Where(f => CountTasks(f.ID) == 0))
                {
                    response.Names.Add(new TaskServiceObjectInformationBriefConstruct { ID = folder.ID, Name = request.NamesAsPaths ? FolderPath(folder.ID, rootID) : folder.Name, ParentID = OutgoingParentID(folder.ParentID), AutomationObjectType = ConstructType.Folder });
                }
            }
            return response;
        }

        /// <summary>
        /// Answers how many folders and tasks lie below a folder, at any depth, and its path.
        /// </summary>
        internal GetFolderPropertiesResponseMessage GetFolderProperties(GetFolderPropertiesRequestMessage request)
        {
            GetFolderPropertiesResponseMessage response = new GetFolderPropertiesResponseMessage();
            string folderID = IncomingFolderID(request.FolderID);
            if (!FolderExists(folderID))
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            response.FolderCount = FoldersBelow(folderID).Count;
            response.TaskCount = CountTasks(folderID);
            response.FolderPath = folderID.Length == 0 ? "\\" : FolderPath(folderID, string.Empty);
            return response;
        }

        /// <summary>
        /// Deletes folders with their subfolders. A folder that holds tasks at any depth fails
        /// alone unless DeleteAssociatedTaskFile is set, which deletes the tasks with it.
        /// StopOnFirstError leaves the folders after a failure untouched and unanswered.
        /// </summary>
        internal DeleteFoldersResponseMessage DeleteFolders(DeleteFoldersRequestMessage request)
        {
            DeleteFoldersResponseMessage response = new DeleteFoldersResponseMessage { PerFolderResults = new ArrayList() };
            foreach (ManagedObjectAccessRequestConstruct identifier in request.FolderIdentifiers ?? new ArrayList())
            {
                FolderRecord folder;
                TaskServiceOperationResultConstruct result = new TaskServiceOperationResultConstruct { Name = identifier.ID };
                if (identifier.ID == null || !m_Folders.TryGetValue(identifier.ID, out folder))
                {
                    result.Result = TaskServiceOperationResult_t.ObjectNotFound;
                }
                else if (!request.DeleteAssociatedTaskFile && CountTasks(folder.ID) > 0)
                {
                    result.Name = folder.Name;
                    result.Result = TaskServiceOperationResult_t.OperationFailed;
                    result.Text = "The folder holds tasks.";
                }
                else
                {
                    result.Name = folder.Name;
                    LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Folder \"{0}\" deleted.", FolderPath(folder.ID, string.Empty)), null, null);
                    HashSet<string> gone = new HashSet<string>(FoldersBelow(folder.ID)) { folder.ID };
                    foreach (TaskRecord task in m_Tasks.Values.Where(t => gone.Contains(t.ParentID)).ToList())
                    {
                        m_Tasks.Remove(task.ID);
                        LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" deleted with its folder.", task.Name), task.ID, null);
                    }
                    foreach (string id in gone)
                        m_Folders.Remove(id);
                }
                response.PerFolderResults.Add(result);
                if (request.StopOnFirstError && result.Result != TaskServiceOperationResult_t.Success)
                    break;
            }
            return response;
        }

        /// <summary>
        /// Adds a task with empty steps; a task of the same name in the folder fails. A password
        /// protects the task for writing.
        /// </summary>
        internal TaskResponseMessage AddTask(TaskRequestMessage request)
        {
            TaskResponseMessage response = new TaskResponseMessage();
            string parentID = request.Task.ParentID ?? string.Empty;
            if (string.IsNullOrEmpty(request.Task.Name) || !FolderExists(parentID))
            {
                response.Result = TaskServiceOperationResult_t.InvalidArgument;
            }
            else if (TaskNameUsed(parentID, request.Task.Name, null))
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

        /// <summary>
        /// Renames, moves, enables or disables a task from the construct's Name, ParentID (null
        /// keeps the parent) and Enabled. A write-protected task needs its password; another task
        /// of the same name in the folder answers Name_Exists.
        /// </summary>
        internal TaskResponseMessage ModifyTask(TaskRequestMessage request)
        {
            TaskResponseMessage response = new TaskResponseMessage();
            TaskRecord task = FindTask(request.Task == null ? null : request.Task.ID);
            if (task == null)
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            string parentID = request.Task.ParentID == null ? task.ParentID : IncomingFolderID(request.Task.ParentID);
            if (!WriteAllowed(task, request.Password))
            {
                response.Result = TaskServiceOperationResult_t.InvalidPassword;
            }
            else if (string.IsNullOrEmpty(request.Task.Name) || !FolderExists(parentID))
            {
                response.Result = TaskServiceOperationResult_t.InvalidArgument;
            }
            else if (TaskNameUsed(parentID, request.Task.Name, task.ID))
            {
                response.Result = TaskServiceOperationResult_t.Name_Exists;
            }
            else
            {
                LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" modified to \"{1}\".", task.Name, request.Task.Name), task.ID, null);
                task.Name = request.Task.Name;
                task.ParentID = parentID;
                task.Enabled = request.Task.Enabled;
                response.Task = ToManagedTaskConstruct(task);
                response.Information = ToInformationConstruct(task);
            }
            return response;
        }

        /// <summary>
        /// Answers one task by Task.ID; reading needs no password.
        /// </summary>
        internal TaskResponseMessage GetTask(TaskRequestMessage request)
        {
            TaskResponseMessage response = new TaskResponseMessage();
            TaskRecord task = FindTask(request.Task == null ? null : request.Task.ID);
            if (task == null)
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            response.Task = ToManagedTaskConstruct(task);
            response.Information = ToInformationConstruct(task);
            return response;
        }

        /// <summary>
        /// Answers Success when the password opens the task for writing; a task without a password
        /// takes any.
        /// </summary>
        internal ValidateTaskPasswordResponseMessage ValidateTaskPassword(ValidateTaskPasswordRequestMessage request)
        {
            return new ValidateTaskPasswordResponseMessage { Result = Write(request.ID, request.Password, task => { }) };
        }

        /// <summary>
        /// Answers a task's steps as AML, with the name of its task file.
        /// </summary>
        internal GetTaskStepsResponseMessage GetTaskSteps(GetTaskStepsRequestMessage request)
        {
            GetTaskStepsResponseMessage response = new GetTaskStepsResponseMessage { TaskID = request.TaskID };
            TaskRecord task = FindTask(request.TaskID);
            if (task == null)
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            response.TaskName = task.Name;
            response.TaskFileName = string.Concat(task.Name.Split(System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':' }).ToArray())) + ".aml";
            response.AML = task.AML;
            return response;
        }

        /// <summary>
        /// Replaces a task's steps; a write-protected task needs its password.
        /// </summary>
        internal SetTaskStepsResponseMessage SetTaskSteps(SetTaskStepsRequestMessage request)
        {
            return new SetTaskStepsResponseMessage
            {
                Result = Write(request.TaskID, request.Password, task =>
                {
                    task.AML = request.AML ?? string.Empty;
                    LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Steps of task \"{0}\" saved.", task.Name), task.ID, null);
                })
            };
        }

        /// <summary>
        /// Marks a task file encrypted or plain; a write-protected task needs its password.
        /// </summary>
        internal SetEncryptedStateOfTaskResponseMessage SetEncryptedStateOfTask(SetEncryptedStateOfTaskRequestMessage request)
        {
            return new SetEncryptedStateOfTaskResponseMessage
            {
                Result = Write(request.ID, request.Password, task =>
                {
                    task.Encrypted = request.Encrypt;
                    LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" {1}.", task.Name, request.Encrypt ? "encrypted" : "decrypted"), task.ID, null);
                })
            };
        }

        /// <summary>
        /// Enables or disables tasks, each on its own; a write-protected task needs its password.
        /// </summary>
        internal SetEnabledStateOfTasksResponseMessage SetEnabledStateOfTasks(SetEnabledStateOfTasksRequestMessage request)
        {
            return new SetEnabledStateOfTasksResponseMessage
            {
                PerTaskResults = WriteEach(request.TaskIdentifiers, task =>
                {
                    task.Enabled = request.Enabled;
                    LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" {1}.", task.Name, request.Enabled ? "enabled" : "disabled"), task.ID, null);
                })
            };
        }

        /// <summary>
        /// Deletes tasks, each on its own; a write-protected task needs its password. The task file
        /// is the task here, so DeleteAssociatedTaskFile changes nothing.
        /// </summary>
        internal DeleteTasksResponseMessage DeleteTasks(DeleteTasksRequestMessage request)
        {
            return new DeleteTasksResponseMessage
            {
                PerTaskResults = WriteEach(request.TaskIdentifiers, task =>
                {
                    m_Tasks.Remove(task.ID);
                    LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" deleted.", task.Name), task.ID, null);
                })
            };
        }

        /// <summary>
        /// Answers, per task, its task file (see TaskFile) as base64 of UTF-16 text in Text.
        /// </summary>
        internal ExportTasksResponseMessage ExportTasks(ExportTasksRequestMessage request)
        {
            ExportTasksResponseMessage response = new ExportTasksResponseMessage { PerTaskResults = new ArrayList() };
            foreach (ManagedObjectAccessRequestConstruct identifier in request.TaskIdentifiers ?? new ArrayList())
            {
                TaskRecord task = FindTask(identifier.ID);
                TaskServiceOperationResultConstruct result = new TaskServiceOperationResultConstruct { Name = task == null ? identifier.ID : task.Name };
                if (task == null)
                    result.Result = TaskServiceOperationResult_t.ObjectNotFound;
                else
                    result.Text = Convert.ToBase64String(Encoding.Unicode.GetBytes(TaskFile(task)));
                response.PerTaskResults.Add(result);
            }
            return response;
        }

        /// <summary>
        /// Imports task files (base64 of UTF-16 text) into FolderID. Each name is TaskNames' entry or,
        /// without one, the name in the file; a text without the task element is taken as bare steps.
        /// A name used in the folder fails, or is made unique with GenerateUniqueNames.
        /// OverwriteExistingIDs replaces the task of the file's ID, or else the task of that name in
        /// the folder (a write-protected one needs Passwords' entry). Otherwise the file's ID is
        /// kept unless GenerateUniqueIDs is set or the ID is taken. ImportTriggers gives the task the
        /// file's triggers. RunOnImport runs each imported task.
        /// </summary>
        internal ImportTasksResponseMessage ImportTasks(ImportTasksRequestMessage request)
        {
            ImportTasksResponseMessage response = new ImportTasksResponseMessage { PerTaskResults = new ArrayList() };
            string folderID = IncomingFolderID(request.FolderID);
            if (!FolderExists(folderID))
            {
                response.Result = TaskServiceOperationResult_t.ObjectNotFound;
                return response;
            }
            ArrayList contents = request.TaskContentsBase64Strings ?? new ArrayList();
            for (int i = 0; i < contents.Count; i++)
            {
                string fileName = null, fileID = null, steps;
                List<ScheduleTriggerConstruct> triggers;
                try
                {
                    ReadTaskFile(Encoding.Unicode.GetString(Convert.FromBase64String((string)contents[i])), out fileName, out fileID, out steps, out triggers);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException)
                {
                    response.PerTaskResults.Add(new TaskServiceOperationResultConstruct { Name = Entry(request.TaskNames, i), Result = TaskServiceOperationResult_t.InvalidArgument });
                    continue;
                }
                string name = Entry(request.TaskNames, i) ?? fileName;
                TaskRecord existing = !request.OverwriteExistingIDs ? null : FindTask(fileID) ?? TasksIn(folderID).FirstOrDefault(t => t.Name == name);
                TaskServiceOperationResultConstruct result = new TaskServiceOperationResultConstruct { Name = name };
                if (string.IsNullOrEmpty(name))
                    result.Result = TaskServiceOperationResult_t.InvalidArgument;
                else if (existing != null && !WriteAllowed(existing, Entry(request.Passwords, i)))
                    result.Result = TaskServiceOperationResult_t.InvalidPassword;
                else if (TaskNameUsed(folderID, name, existing == null ? null : existing.ID) && !request.GenerateUniqueNames)
                    result.Result = TaskServiceOperationResult_t.TaskNameAlreadyExistsInTargetFolder;
                response.PerTaskResults.Add(result);
                if (result.Result != TaskServiceOperationResult_t.Success)
                    continue;

                TaskRecord task = existing ?? new TaskRecord
                {
                    ID = request.GenerateUniqueIDs || string.IsNullOrEmpty(fileID) || m_Tasks.ContainsKey(fileID) || m_Folders.ContainsKey(fileID) ? NewID() : fileID,
                    Password = string.Empty,
                    CreatedOn = DateTime.UtcNow
                };
                task.Name = result.Name = UniqueTaskName(folderID, name, task.ID);
                task.ParentID = folderID;
                task.AML = steps;
                if (request.ImportTriggers)
                {
                    // The triggers keep their IDs while the task keeps the file's ID.
                    task.Triggers = triggers;
                    task.Triggers.ForEach(t => { t.AssociatedTaskID = task.ID; t.ID = task.ID == fileID ? t.ID : NewID(); });
                }
                m_Tasks[task.ID] = task;
                result.Text = task.ID;
                LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" imported{1}.", task.Name, existing == null ? string.Empty : " over the existing task"), task.ID, null);
                if (request.RunOnImport)
                    RunTask(new RunTaskRequestMessage { TaskID = task.ID });
            }
            return response;
        }

        /// <summary>
        /// Copies tasks to DestinationFolderID; see Paste.
        /// </summary>
        internal CopyTasksResponseMessage CopyTasks(CopyTasksRequestMessage request)
        {
            CopyTasksResponseMessage response = new CopyTasksResponseMessage { CutCopyObjects = new ArrayList(), PerTaskResults = new ArrayList() };
            response.Result = Paste(request.DestinationFolderID, request.CutCopyObjects, false, response.CutCopyObjects, response.PerTaskResults);
            return response;
        }

        /// <summary>
        /// Moves tasks to DestinationFolderID; see Paste.
        /// </summary>
        internal MoveTasksResponseMessage MoveTasks(MoveTasksRequestMessage request)
        {
            MoveTasksResponseMessage response = new MoveTasksResponseMessage { CutCopyObjects = new ArrayList(), PerTaskResults = new ArrayList() };
            response.Result = Paste(request.DestinationFolderID, request.CutCopyObjects, true, response.CutCopyObjects, response.PerTaskResults);
            return response;
        }

        #region Licences
        private const string LicenceRefusal = "This task service has no licence server: it grants, reads and applies no licence key.";

        /// <summary>
        /// Refuses: there is no licence server here.
        /// </summary>
        internal GetLicenseKeyInfoResponseMessage GetLicenseKeyInfo(GetLicenseKeyInfoRequestMessage request)
        {
            return new GetLicenseKeyInfoResponseMessage { LicenseKeyInfos = new ArrayList(), ResponseResult = false, ResponseErrorText = LicenceRefusal, TrialRequestNotice = "No trial licence can be requested from this task service." };
        }

        /// <summary>
        /// Refuses: no key is accepted.
        /// </summary>
        internal ApplyLicenseKeyResponseMessage ApplyLicenseKey(ApplyLicenseKeyRequestMessage request)
        {
            return new ApplyLicenseKeyResponseMessage { ResponseResult = false, ResponseErrorText = LicenceRefusal };
        }

        /// <summary>
        /// Refuses: no trial key is made.
        /// </summary>
        internal GetTrialLicenseKeyResponseMessage GetTrialLicenseKey(GetTrialLicenseKeyRequestMessage request)
        {
            return new GetTrialLicenseKeyResponseMessage { ResponseResult = false, ResponseErrorText = LicenceRefusal };
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The copy or move of items (CutCopyPasteConstruct) into a folder; each item is answered in
        /// objects with its Name and in results. A task sent as NoConflict is only answered, as
        /// CutCopyPasteController first asks before it pastes: SoftConflict when another task uses
        /// its name in the folder (for a copy, the task itself too). A task sent with a resolution
        /// is pasted, unless it conflicts and is not to be made unique or overwrite the other:
        /// SoftConflictMakeUnique gives it a unique name, SoftConflictOverwrite deletes the other
        /// task first (a copy onto itself changes nothing) and SoftConflictSkip leaves it when it
        /// conflicts and pastes it otherwise. A folder item is only answered, SoftConflict when a folder of
        /// its name is in the destination: CutCopyPasteController makes the folder and pastes its
        /// contents itself, then deletes the emptied origin of a move.
        /// </summary>
        private TaskServiceOperationResult_t Paste(string destinationFolderID, ArrayList items, bool move, ArrayList objects, ArrayList results)
        {
            string destinationID = IncomingFolderID(destinationFolderID);
            if (!FolderExists(destinationID))
                return TaskServiceOperationResult_t.ObjectNotFound;
            foreach (CutCopyPasteConstruct item in items ?? new ArrayList())
            {
                TaskServiceOperationResultConstruct result = new TaskServiceOperationResultConstruct { Name = item.ID };
                FolderRecord folder;
                TaskRecord task = FindTask(item.ID);
                if (item.ID != null && m_Folders.TryGetValue(item.ID, out folder))
                {
                    result.Name = item.Name = folder.Name;
                    item.ConflictState = FolderNameUsed(destinationID, folder.Name, null) ? PasteConflictState_t.SoftConflict : PasteConflictState_t.NoConflict;
                }
                else if (task == null)
                {
                    result.Result = TaskServiceOperationResult_t.ObjectNotFound;
                }
                else
                {
                    result.Name = item.Name = task.Name;
                    bool overwrite = item.ConflictState == PasteConflictState_t.SoftConflictOverwrite;
                    TaskRecord other = TasksIn(destinationID).FirstOrDefault(t => t.Name == task.Name && (t != task || !move));
                    if ((item.ConflictState == PasteConflictState_t.SoftConflictSkip && other != null) || (overwrite && other == task))
                    {
                        result.Text = "Left as it is.";
                    }
                    else if (other != null && !overwrite && item.ConflictState != PasteConflictState_t.SoftConflictMakeUnique)
                    {
                        item.ConflictState = PasteConflictState_t.SoftConflict;
                        result.Result = TaskServiceOperationResult_t.TaskNameAlreadyExistsInTargetFolder;
                    }
                    else if (item.ConflictState == PasteConflictState_t.NoConflict)
                    {
                        // Only answered: CutCopyPasteController asks before it pastes.
                    }
                    else
                    {
                        if (overwrite && other != null)
                        {
                            m_Tasks.Remove(other.ID);
                            LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" replaced by a pasted task.", other.Name), other.ID, null);
                        }
                        TaskRecord pasted = move ? task : Clone(task);
                        pasted.Name = result.Name = item.Name = UniqueTaskName(destinationID, task.Name, pasted.ID);
                        pasted.ParentID = destinationID;
                        m_Tasks[pasted.ID] = pasted;
                        result.Text = pasted.ID;
                        LogEvent(TaskServiceEventLogType_t.Audit, string.Format("Task \"{0}\" {1} as \"{2}\".", task.Name, move ? "moved" : "copied", pasted.Name), pasted.ID, null);
                    }
                }
                objects.Add(item);
                results.Add(result);
            }
            return TaskServiceOperationResult_t.Success;
        }

        private static TaskRecord Clone(TaskRecord task)
        {
            return new TaskRecord { ID = NewID(), Name = task.Name, Password = task.Password, PasswordProtectedWrite = task.PasswordProtectedWrite, Enabled = task.Enabled, Encrypted = task.Encrypted, AML = task.AML, CreatedOn = DateTime.UtcNow };
        }

        /// <summary>
        /// The folder ID as the store keeps it: null, empty and RootParentID are the root.
        /// </summary>
        private static string IncomingFolderID(string folderID)
        {
            return string.IsNullOrEmpty(folderID) || folderID == RootParentID ? string.Empty : folderID;
        }

        private bool FolderExists(string folderID)
        {
            return folderID.Length == 0 || m_Folders.ContainsKey(folderID);
        }

        /// <summary>
        /// The IDs of the folders below a folder at any depth, parents before their children.
        /// </summary>
        private List<string> FoldersBelow(string folderID)
        {
            List<string> below = new List<string>();
            for (int next = -1; next < below.Count; next++)
            {
                string parentID = next < 0 ? folderID : below[next];
                below.AddRange(m_Folders.Values.Where(f => f.ParentID == parentID).OrderBy(f => f.Name, StringComparer.Ordinal).Select(f => f.ID).ToList());
            }
            return below;
        }

        /// <summary>
        /// The path of a folder below rootID, e.g. "\\A\\B"; empty for rootID itself.
        /// </summary>
        private string FolderPath(string folderID, string rootID)
        {
            string path = string.Empty;
            for (string id = folderID; id.Length > 0 && id != rootID; id = m_Folders[id].ParentID)
                path = "\\" + m_Folders[id].Name + path;
            return path;
        }

        private IEnumerable<TaskRecord> TasksIn(string folderID)
        {
            return m_Tasks.Values.Where(t => t.ParentID == folderID);
        }

        /// <summary>
        /// The number of tasks in a folder and below it.
        /// </summary>
        private int CountTasks(string folderID)
        {
            HashSet<string> folderIDs = new HashSet<string>(FoldersBelow(folderID)) { folderID };
            return m_Tasks.Values.Count(t => folderIDs.Contains(t.ParentID));
        }

        private TaskRecord FindTask(string taskID)
        {
            TaskRecord task = null;
            if (taskID != null)
                m_Tasks.TryGetValue(taskID, out task);
            return task;
        }

        private bool FolderNameUsed(string parentID, string name, string exceptFolderID)
        {
            return m_Folders.Values.Any(f => f.ParentID == parentID && f.Name == name && f.ID != exceptFolderID);
        }

        private bool TaskNameUsed(string folderID, string name, string exceptTaskID)
        {
            return TasksIn(folderID).Any(t => t.Name == name && t.ID != exceptTaskID);
        }

        /// <summary>
        /// The name, or the first of "name (2)", "name (3)", ... that no other task in the folder uses.
        /// </summary>
        private string UniqueTaskName(string folderID, string name, string taskID)
        {
            string unique = name;
            for (int n = 2; TaskNameUsed(folderID, unique, taskID); n++)
                unique = string.Format("{0} ({1})", name, n);
            return unique;
        }

        private static bool WriteAllowed(TaskRecord task, string password)
        {
            return !task.PasswordProtectedWrite || password == task.Password;
        }

        /// <summary>
        /// Does a write to a task that the password opens (see WriteAllowed) and answers the result.
        /// </summary>
        private TaskServiceOperationResult_t Write(string taskID, string password, Action<TaskRecord> write)
        {
            TaskRecord task = FindTask(taskID);
            if (task == null)
                return TaskServiceOperationResult_t.ObjectNotFound;
            if (!WriteAllowed(task, password))
                return TaskServiceOperationResult_t.InvalidPassword;
            write(task);
            return TaskServiceOperationResult_t.Success;
        }

        /// <summary>
        /// Does a write to each task of a list (ManagedObjectAccessRequestConstruct) on its own; each
        /// result is named by the task's name, or else by the ID asked for.
        /// </summary>
        private ArrayList WriteEach(ArrayList identifiers, Action<TaskRecord> write)
        {
            ArrayList results = new ArrayList();
            foreach (ManagedObjectAccessRequestConstruct identifier in identifiers ?? new ArrayList())
            {
                TaskRecord task = FindTask(identifier.ID);
                results.Add(new TaskServiceOperationResultConstruct { Name = task == null ? identifier.ID : task.Name, Result = Write(identifier.ID, identifier.Password, write) });
            }
            return results;
        }

        private static string Entry(ArrayList list, int index)
        {
            string entry = list != null && index < list.Count ? list[index] as string : null;
            return string.IsNullOrEmpty(entry) ? null : entry;
        }

        private static readonly Regex m_TaskFile = new Regex("^\\s*<AMTASK NAME=\"([^\"]*)\" ID=\"([^\"]*)\">\\r?\\n?(.*?)\\r?\\n?(?:(<SCHEDULETRIGGER [^>]*/>)\\r?\\n?)*</AMTASK>\\s*$", RegexOptions.Singleline);

        /// <summary>
        /// A task file: the steps, then the task's triggers (SCHEDULETRIGGER elements) a line each,
        /// wrapped in an AMTASK element that carries the task's name and ID.
        /// </summary>
        internal static string TaskFile(TaskRecord task)
        {
            return string.Format("<AMTASK NAME=\"{0}\" ID=\"{1}\">\r\n{2}\r\n{3}</AMTASK>", SecurityElement.Escape(task.Name), task.ID, task.AML, string.Concat(task.Triggers.Select(t => t.ToAml() + "\r\n")));
        }

        /// <summary>
        /// Reads a task file back; a text without the AMTASK element is bare steps, with no name, ID
        /// or triggers.
        /// </summary>
        private static void ReadTaskFile(string text, out string name, out string id, out string steps, out List<ScheduleTriggerConstruct> triggers)
        {
            Match match = m_TaskFile.Match(text);
            name = match.Success ? new SecurityElement("n", match.Groups[1].Value).Text : null;
            id = match.Success ? match.Groups[2].Value : null;
            steps = match.Success ? match.Groups[3].Value : text;
            triggers = match.Groups[4].Captures.Cast<Capture>().Select(c => ScheduleTriggerConstruct.FromAml(c.Value)).ToList();
        }
        #endregion
    }
}
