/*
 * Cuts, copies and pastes tasks and folders, either between folders of one task service connection
 * or from one connection to another, and asks the user through modal dialogs for passwords and
 * about name clashes. The four copy and move Initiate methods reset the shared per-operation state
 * (conflict choice, common password, connections, cleanup bound) and pass the item list to a
 * Handle method, which splits it into folders and tasks and handles folders first. Each folder is
 * recreated or merged at the destination, and its contents go back through the same Handle method,
 * so nested folders are handled recursively with the same shared state. Tasks are moved or copied
 * on one service by MoveTasks or CopyTasks requests, or exported from the origin and imported into
 * the destination across services. After a move, emptied origin folders are deleted upward until
 * the cleanup bound is reached, and then the folder structure is refreshed.
 */
namespace BelveNex.AMTA.Managers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Threading;
    using BelveNex.AMTA.Managers.Dialog;
    using BelveNex.Constructs.v10;
    using BelveNex.Messages.WCF.AMTS;
    using BelveNex.Utilities.v10;
    using BelveNex.Resources.AMTA.Managers;
    using BelveNex.AMTA.Managers.RequestInfos;
    
    // ReSharper disable CheckNamespace
    // ReSharper disable InconsistentNaming
    internal class CutCopyPasteController
    {
        
        /// <summary>
        /// Supplies folder lookups, folder creation, asynchronous requests, and result and error
        /// reporting; everything else used by one operation is held in the fields below.
        /// </summary>
        private readonly OperationManager m_OperationManager;
        
        /// <summary>
        /// Connection the items come from; its Token and Proxy carry every export, move, copy and
        /// delete request, and the same-connection operations also use it as the destination.
        /// </summary>
        private AMConnection m_OriginConnection;
        
        /// <summary>
        /// Connection the items go to in the across-connection and deploy paths; imports and
        /// destination folder lookups use its ID and Token.
        /// </summary>
        private AMConnection m_DestinationConnection;
        
        /// <summary>
        /// Conflict choice shared by every recursive call of one operation. AskEachTime means each
        /// task clash is prompted. Once the user ticks apply-to-remaining, it holds that resolution
        /// for the rest of the operation. Cancelling a task conflict dialog sets Skip, after which
        /// CopyImportTasks and MoveImportTasks return without importing anything for later folders.
        /// </summary>
        private ConflictResolutionType m_GlobalTaskConflictResolutionType = ConflictResolutionType.AskEachTime;
        
        /// <summary>
        /// Password reused for every later protected task once the user ticks UseSamePassword;
        /// while it is empty, each protected task is prompted for separately.
        /// </summary>
        private string m_TaskCommonPassword = string.Empty;
        
        /// <summary>
        /// Upper bound for removing emptied origin folders: HandleFolderDeletion never deletes the
        /// folder with this ID and stops climbing when it reaches it. Only the move initiators set
        /// it.
        /// </summary>
        private string m_OriginFolderParentID;
        
        /// <summary>
        /// Sent as RunOnImport by CopyImportTasks; MoveImportTasks always sends false instead.
        /// </summary>
        private bool m_RunTasks;
        
        public CutCopyPasteController(OperationManager operationManager)
        {
            m_OperationManager = operationManager;
        }

        /// <summary>
        /// Resets the per-operation state and copies within one connection. isSameFolder marks a
        /// paste into the folder the items already sit in, which makes tasks unique up front and
        /// rebuilds folders by hand. Merging starts off, so the first folder clash is prompted.
        /// </summary>
        internal void InitiateCopySameConnections(AMConnection connection, List<TaskServiceObjectInformationConstruct> copyList, string destinationFolderID, bool isSameFolder)
        {
            m_GlobalTaskConflictResolutionType = ConflictResolutionType.AskEachTime;
            m_TaskCommonPassword = string.Empty;
            m_OriginConnection = connection;
            HandleCopySameConnection(copyList, destinationFolderID, isSameFolder, false);
        }


        /// <summary>
        /// cutList must hold at least one item. Its first item's ParentID becomes the cleanup
        /// bound, so the cut items are taken to share one parent, and emptied folders are removed
        /// up to, but not including, that parent.
        /// </summary>
        internal void InitiateMoveSameConnection(AMConnection connection, List<TaskServiceObjectInformationConstruct> cutList, string destinationFolderID)
        {
            m_GlobalTaskConflictResolutionType = ConflictResolutionType.AskEachTime;
            m_TaskCommonPassword = string.Empty;
            m_OriginConnection = connection;
            m_OriginFolderParentID = cutList[0].ParentID;
            HandleMoveSameConnection(cutList, destinationFolderID, false);
        }


        /// <summary>
        /// Resets the shared state and keeps runtasks for CopyImportTasks, then hands the list to
        /// the export and import path with merging off.
        /// </summary>
        internal void InitiateCopyAcrossConnections(AMConnection originConnection, AMConnection destinationConnection, List<TaskServiceObjectInformationConstruct> copyList, string destinationFolderID, bool runtasks)
        {
            m_GlobalTaskConflictResolutionType = ConflictResolutionType.AskEachTime;
            m_TaskCommonPassword = string.Empty;
            m_OriginConnection = originConnection;
            m_DestinationConnection = destinationConnection;
            m_RunTasks = runtasks;
            HandleCutCopyAcrossConnections(copyList, destinationFolderID, false, false);
        }


        internal void InitiateMoveAcrossConnections(AMConnection originConnection, AMConnection destinationConnection, List<TaskServiceObjectInformationConstruct> cutList, string originFolderID, string destinationFolderID)
        {
            m_GlobalTaskConflictResolutionType = ConflictResolutionType.AskEachTime;
            m_TaskCommonPassword = string.Empty;
            m_OriginConnection = originConnection;
            m_DestinationConnection = destinationConnection;
            // The bound is the folder the items are cut from, so cleanup can remove emptied
            // folders below it but not that folder itself. When that folder is the connection's
            // top level, whose ID equals the connection ID, a fixed constant is stored instead.
            if (originFolderID == originConnection.ID)
            {
                m_OriginFolderParentID = "{00000000-0000-0000-0000-000000000000}";
            }
            else
            {
                m_OriginFolderParentID = originFolderID;
            }

            HandleCutCopyAcrossConnections(cutList, destinationFolderID, false, true);
        }


        /// <summary>
        /// Leaves the conflict and password state alone and starts the folder search at the
        /// connection's top level, whose ID is the connection ID. folderStructure is consumed by
        /// the call.
        /// </summary>
        internal string InitiateFolderPrepForDeploy(AMConnection destinationConnection, List<string> folderStructure)
        {
            m_DestinationConnection = destinationConnection;
            return PrepareFolderStructure(m_DestinationConnection.ID, folderStructure);
        }

        /// <summary>
        /// Collects tasks with their passwords into one export batch and folders into a list, then
        /// hands on the folders before the tasks. A skipped task is left out of the batch, but the
        /// rest still go.
        /// </summary>
        private void HandleCutCopyAcrossConnections(List<TaskServiceObjectInformationConstruct> copyList, string destinationFolderID, bool mergeFolder, bool isMove)
        {
            Dictionary<string, CutCopyInfo> taskInfoMap = new Dictionary<string, CutCopyInfo>();
            List<TaskServiceObjectInformationConstruct> folders = new List<TaskServiceObjectInformationConstruct>();
            // Counts protected items up front so each prompt can show how many remain. Example:
            // three protected tasks prompt with 2, then 1, then 0. If a shared password is chosen,
            // later tasks take it without a prompt and the count stops falling.
            int remainingProtectedCount = 0;
            foreach (TaskServiceObjectInformationConstruct copyItem in copyList)
            {
                if (copyItem.PasswordProtectedWrite)
                {
                    remainingProtectedCount++;
                }
            }

            foreach (TaskServiceObjectInformationConstruct copyItem in copyList)
            {
                if (copyItem.AutomationObjectType == ConstructType.Task)
                {
                    bool? dialogResult = true;
                    string taskPassword = string.Empty;
                    if (copyItem.PasswordProtectedWrite)
                    {
                        if (string.IsNullOrEmpty(m_TaskCommonPassword))
                        {
                            remainingProtectedCount--;
                            ProtectedOperationPanel protectedOperationEnterPasswordView = new ProtectedOperationPanel(copyItem.Name, remainingProtectedCount);
                            ManagerPresentationWindow protectedOperationWindow = new ManagerPresentationWindow(protectedOperationEnterPasswordView) {Title = R.DialogsProtectedOperationPanelWindowTitle, Owner = Application.Current.MainWindow};
                            dialogResult = protectedOperationWindow.ShowDialog();
                            // A cancelled prompt ends this level before any of its folders or
                            // tasks are handed on; items already handled by earlier recursive
                            // levels stay where they went.
                            if (!dialogResult.Value)
                            {
                                // The prompt was cancelled, so nothing more is done.
                                return;
                            }
                            
                            if (protectedOperationEnterPasswordView.IsSkip)
                            {
                                //Move to next task in loop...
                                continue;
                            }
                            
                            taskPassword = protectedOperationEnterPasswordView.TaskPassword;
                            // With UseSamePassword, later protected tasks in this operation,
                            // including those in nested folders, reuse this password without a
                            // prompt, because the field is not reset by the recursion.
                            if (protectedOperationEnterPasswordView.UseSamePassword)
                            {
                                m_TaskCommonPassword = protectedOperationEnterPasswordView.TaskPassword;
                            }
                        }
                        else
                        {
                            taskPassword = m_TaskCommonPassword;
                        }
                    }

                    // The task ID is the key, so the same task listed twice makes Add throw.
                    taskInfoMap.Add(copyItem.ID, new CutCopyInfo(copyItem.ID, copyItem.Name, taskPassword));
                }
                else
                {
                    folders.Add(copyItem);
                }
            }

            if (folders.Count > 0)
            {
                // Folders go first; the recursion inside handles their contents with the same
                // shared conflict and password state.
                CutCopyFoldersAcrossServices(folders, destinationFolderID, mergeFolder, isMove);
            }

            if (taskInfoMap.Count > 0)
            {
                // The first item's parent stands for the origin folder of every task;
                // MoveImportTasks uses it to remove that folder once it is empty.
                CutCopyTasksAcrossServices(taskInfoMap, copyList[0].ParentID, destinationFolderID, isMove);
            }
        }

        private void CutCopyFoldersAcrossServices(List<TaskServiceObjectInformationConstruct> folders, string destinationFolderID, bool mergeFolder, bool isMove)
        {
            // Maps the names of folders already in the destination folder so that each origin
            // folder can be matched by name; tasks in the destination are ignored here.
            Dictionary<string, TaskServiceObjectInformationConstruct> destinationFolderList = new Dictionary<string, TaskServiceObjectInformationConstruct>();
            List<TaskServiceObjectInformationConstruct> destinationFolders = m_OperationManager.GetFolderContents(m_DestinationConnection.ID, destinationFolderID);
            foreach (TaskServiceObjectInformationConstruct taskServiceObjectInformationConstruct in destinationFolders)
            {
                if (taskServiceObjectInformationConstruct.AutomationObjectType == ConstructType.Folder)
                {
                    destinationFolderList.Add(taskServiceObjectInformationConstruct.Name, taskServiceObjectInformationConstruct);
                }
            }

            foreach (TaskServiceObjectInformationConstruct originFolder in folders)
            {
                // mergeThisFolder covers this folder and its contents. mergeFolder, once set by
                // apply-to-remaining, makes later folders in this loop merge without a prompt.
                bool mergeThisFolder = mergeFolder;
                string newDestFolderID = string.Empty;
                // There are three cases: merge silently into a same-named destination folder, ask
                // about the name clash, or create a new folder under the destination.
                if (mergeThisFolder && destinationFolderList.ContainsKey(originFolder.Name))
                {
                    newDestFolderID = destinationFolderList[originFolder.Name].ID;
                }
                else if (destinationFolderList.ContainsKey(originFolder.Name))
                {
                    FolderConflictPanel folderConflictView = new FolderConflictPanel(originFolder.Name, m_OriginConnection.HostName, m_DestinationConnection.HostName);
                    ManagerPresentationWindow folderConflictWindow = new ManagerPresentationWindow(folderConflictView) {Title = R.FolderConflictPanelTitle, Owner = Application.Current.MainWindow};
                    folderConflictWindow.ShowDialog();
                    // Closing or declining the dialog skips this folder and leaves it at the
                    // origin; with apply-to-remaining ticked, it also abandons every later folder
                    // in this list.
                    if (!folderConflictWindow.DialogResult.HasValue || !folderConflictWindow.DialogResult.Value)
                    {
                        //The User clicked the BUTTON ON THE TOP RIGHT OF THE WINDOW, keep looping through folders.
                        if (folderConflictView.ApplyToRemaining)
                        {
                            return;
                        }

                        continue;
                    }

                    // Accepting means merge: the contents go into the existing destination folder,
                    // and nested folder clashes inside it are merged too, since mergeThisFolder is
                    // passed down.
                    mergeThisFolder = true;

                    if (folderConflictView.ApplyToRemaining)
                    {
                        mergeFolder = true;
                    }

                    newDestFolderID = destinationFolderList[originFolder.Name].ID;
                }
                else
                {
                    FolderConstruct folder = new FolderConstruct {ParentID = destinationFolderID, Name = originFolder.Name};
                    // A null result from AddFolder leaves newDestFolderID null. Then neither the
                    // recursion nor the deletion below runs, so the origin folder stays untouched.
                    FolderConstruct addedFolder = m_OperationManager.AddFolder(m_DestinationConnection.ID, folder);
                    
                    if(addedFolder != null)
                    {
                        newDestFolderID = addedFolder.ID;
                    }
                    else
                    {
                        newDestFolderID = null;
                    }                                                           
                }

                List<TaskServiceObjectInformationConstruct> childFolders = m_OperationManager.GetFolderContents(m_OriginConnection.ID, originFolder.ID);
                // Contents are fed back through HandleCutCopyAcrossConnections, which splits them
                // again into folders and tasks. When moving, an origin folder with no contents is
                // deleted here directly; otherwise the cleanup that follows moving its contents
                // removes it once it is empty.
                if ((newDestFolderID != null) && (childFolders.Count > 0))
                {
                    HandleCutCopyAcrossConnections(childFolders, newDestFolderID, mergeThisFolder, isMove);
                }
                else if (isMove && (newDestFolderID != null))
                {
                    HandleFolderDeletion(originFolder.ID);
                }
            }
        }

        private void CutCopyTasksAcrossServices(Dictionary<string, CutCopyInfo> tasks, string originParentFolderID, string destinationFolderID, bool isMove)
        {
            // One export request carries every task of the batch under the origin token, each as
            // the access request built by its CutCopyInfo.
            ExportTasksRequestMessage exportTasksRequestMessage = new ExportTasksRequestMessage {Token = m_OriginConnection.Token, TaskIdentifiers = new ArrayList()};
            foreach (CutCopyInfo taskInfo in tasks.Values)
            {
                exportTasksRequestMessage.TaskIdentifiers.Add(taskInfo.ManagedObjectAccessRequestConstruct);
            }

            //Prepare for possible exception!
            string currentHostName = m_OriginConnection.HostName;

            try
            {
                ExportTasksResponseMessage responseMessage = m_OriginConnection.Proxy.ExportTasks(exportTasksRequestMessage);
                Dictionary<string, string> taskContentsBase64Strings = new Dictionary<string, string>();
                // Only an overall Success goes on. Tasks whose own export result failed are
                // dropped from the import. The content map is keyed by task name, so two
                // successful results with one Name would make Add throw into the catch below.
                if (responseMessage.Result == TaskServiceOperationResult_t.Success)
                {
                    foreach (TaskServiceOperationResultConstruct perTaskResult in responseMessage.PerTaskResults)
                    {
                        if (perTaskResult.Result == TaskServiceOperationResult_t.Success)
                        {
                            taskContentsBase64Strings.Add(perTaskResult.Name, perTaskResult.Text);
                        }
                    }

                    // Both import paths run inside this try, so an exception from their
                    // synchronous calls or dialogs is reported here under this method's label.
                    if (isMove)
                    {
                        MoveImportTasks(originParentFolderID, destinationFolderID, taskContentsBase64Strings, tasks, m_GlobalTaskConflictResolutionType);
                    }
                    else
                    {
                        CopyImportTasks(destinationFolderID, taskContentsBase64Strings, m_GlobalTaskConflictResolutionType);
                    }
                }
                else
                {
                    // An overall failure is reported with the paste title, and nothing is
                    // imported.
                    m_OperationManager.HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskPaste, responseMessage.Result);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC CutCopyTasksAcrossServices"), true);
            }
        }

        private void CopyImportTasks(string destinationFolderID, Dictionary<string, string> taskContentsBase64Strings, ConflictResolutionType conflictResolutionType)
        {
            // A resolution chosen with apply-to-remaining overrides the one passed in; the
            // parameter matters only while the shared choice is still AskEachTime, as in the
            // single-task call below.
            if (m_GlobalTaskConflictResolutionType != ConflictResolutionType.AskEachTime)
            {
                conflictResolutionType = m_GlobalTaskConflictResolutionType;
            }
            
            ImportTasksRequestMessage importTasksRequest  = new ImportTasksRequestMessage{ Token = m_DestinationConnection.Token };
            // A paste at the connection's top level, whose ID is the connection ID, is sent as an
            // empty FolderID.
            if (m_DestinationConnection.ID == destinationFolderID)
            {
                importTasksRequest.FolderID = string.Empty;
            }
            else
            {
                importTasksRequest.FolderID  = destinationFolderID;
            }

            importTasksRequest.ImportTriggers = true;
            importTasksRequest.RunOnImport  = m_RunTasks;
            switch (conflictResolutionType)
            {
                // Skip returns before any request, so none of the batch is imported, including
                // names that would not clash.
                case ConflictResolutionType.BelveNexDefaults:
                case ConflictResolutionType.Skip:
                    //This means that we're going to use whatever the settings are on the client.
                    //Thus, we're done...  Just return out of this method.
                    return;
                // All three make-unique choices import with new names and new IDs and never
                // overwrite.
                case ConflictResolutionType.MakeUnique:
                case ConflictResolutionType.MakeUniqueAndReset:
                case ConflictResolutionType.MakeUniqueAndDeploy:
                    
                    importTasksRequest.GenerateUniqueNames = true;
                    importTasksRequest.GenerateUniqueIDs = true;
                    importTasksRequest.OverwriteExistingIDs  = false;
                    break;
                // Overwrite keeps the names but still asks for new IDs, and lets existing IDs be
                // overwritten.
                case ConflictResolutionType.Overwrite:

                    importTasksRequest.GenerateUniqueNames = false;
                    importTasksRequest.GenerateUniqueIDs = true;
                    importTasksRequest.OverwriteExistingIDs  = true;
                    break;
                // Finds which exported names already exist as tasks in the destination folder and
                // resolves each clash in turn.
                case ConflictResolutionType.AskEachTime:
                default:
                
                    //Get contents of the destination folder...
                    List<TaskServiceObjectInformationConstruct> destinationChildren = m_OperationManager.GetFolderContents(m_DestinationConnection.ID, destinationFolderID);
                    List<TaskServiceObjectInformationConstruct> conflictingNames = new List<TaskServiceObjectInformationConstruct>();
                    // The names are copied first so that entries can be removed from
                    // taskContentsBase64Strings while this loop runs.
                    List<string> taskNames = new List<string>(taskContentsBase64Strings.Keys);
                    foreach (string name in taskNames)
                    {
                        foreach (TaskServiceObjectInformationConstruct construct in destinationChildren)
                        {
                            if ((construct.AutomationObjectType == ConstructType.Task) && (name == construct.Name))
                            {
                                conflictingNames.Add(construct);
                                // Once apply-to-remaining has been chosen, later clashes are only
                                // recorded, not prompted, and the re-call after the loop handles
                                // them.
                                if (m_GlobalTaskConflictResolutionType == ConflictResolutionType.AskEachTime)
                                {
                                    TaskConflictPanel taskConflictView = new TaskConflictPanel(construct.Name, DateTime.MinValue);
                                    ManagerPresentationWindow taskConflictWindow = new ManagerPresentationWindow(taskConflictView) { Title = R.TaskServiceOperationWindowTitleTaskPaste, Owner = Application.Current.MainWindow };
                                    taskConflictWindow.ShowDialog();
                                    if (taskConflictWindow.DialogResult.HasValue && taskConflictWindow.DialogResult.Value)
                                    {
                                        if (taskConflictView.ApplyToRemaining)
                                        {
                                            m_GlobalTaskConflictResolutionType = taskConflictView.ResolutionType;
                                        }
                                        else
                                        {
                                            // A one-off choice imports only this task, at once,
                                            // through a recursive call with that resolution, and
                                            // removes it from the batch. Example: exports A, B and
                                            // C, with A and C clashing. Overwrite for A imports A
                                            // alone. MakeUnique with apply-to-remaining for C then
                                            // imports B and C together with unique names.
                                            conflictingNames = new List<TaskServiceObjectInformationConstruct>();
                                            Dictionary<string, string> singleTaskContents = new Dictionary<string, string>();
                                            singleTaskContents.Add(construct.Name, taskContentsBase64Strings[construct.Name]);
                                            taskContentsBase64Strings.Remove(construct.Name);
                                            this.CopyImportTasks(destinationFolderID, singleTaskContents, taskConflictView.ResolutionType);
                                        }
                                    }
                                    else
                                    {
                                        // Cancelling stops the batch. Tasks already imported one
                                        // by one stay, the rest are not imported, and the Skip
                                        // choice carries over to later calls in this operation.
                                        m_GlobalTaskConflictResolutionType = ConflictResolutionType.Skip;
                                        return;
                                    }
                                }

                                // For each name, only the first destination task with that name
                                // counts.
                                break;
                            }
                        }
                    }
                    
                    // With a shared choice now set, the remaining tasks, clashing or not, are
                    // imported in one call under that choice.
                    if (m_GlobalTaskConflictResolutionType != ConflictResolutionType.AskEachTime)
                    {
                        CopyImportTasks(destinationFolderID, taskContentsBase64Strings, m_GlobalTaskConflictResolutionType);
                        return;
                    }
                    else
                    {
                        // Still being AskEachTime here means every clash was split off, so the
                        // batch goes in without renaming or overwriting.
                        importTasksRequest.GenerateUniqueNames = false;
                        importTasksRequest.OverwriteExistingIDs  = false;
                        importTasksRequest.GenerateUniqueNames = false;
                    }
                    
                    break;
            }
            
            // The request is skipped when every task was split off into its own import; otherwise
            // it is sent asynchronously and not awaited here.
            if (taskContentsBase64Strings.Count > 0)
            {
                importTasksRequest.TaskContentsBase64Strings = new ArrayList(taskContentsBase64Strings.Values);
                m_OperationManager.RequestTaskImportAsync(importTasksRequest);
            }
        }
        
        private void MoveImportTasks(string originParentFolderID, string destinationFolderID, Dictionary<string, string> taskContentsBase64Strings, Dictionary<string, CutCopyInfo> tasks, ConflictResolutionType conflictResolutionType)
        {
            // Uses the same resolution rules as CopyImportTasks, but deletes the origin tasks
            // after a successful import, so tasks is trimmed in step with the content map.
            if (m_GlobalTaskConflictResolutionType != ConflictResolutionType.AskEachTime)
            {
                conflictResolutionType = m_GlobalTaskConflictResolutionType;
            }
            
            ImportTasksRequestMessage importTasksRequest  = new ImportTasksRequestMessage{ Token = m_DestinationConnection.Token };
            if (m_DestinationConnection.ID == destinationFolderID)
            {
                importTasksRequest.FolderID = string.Empty;
            }
            else
            {
                importTasksRequest.FolderID  = destinationFolderID;
            }

            importTasksRequest.ImportTriggers = true;
            // Moved tasks are never run on import, whatever the copy flag says.
            importTasksRequest.RunOnImport  = false;
            switch (conflictResolutionType)
            {
                case ConflictResolutionType.BelveNexDefaults:
                // Skip leaves every task of the batch at the origin, since the deletion below is
                // never reached.
                case ConflictResolutionType.Skip:
                    //This means that we're going to use whatever the settings are on the client.
                    //Thus, we're done...  Just return out of this method.
                    return;
                case ConflictResolutionType.MakeUnique:
                case ConflictResolutionType.MakeUniqueAndReset:
                case ConflictResolutionType.MakeUniqueAndDeploy:
                    
                    importTasksRequest.GenerateUniqueNames = true;
                    importTasksRequest.GenerateUniqueIDs = true;
                    importTasksRequest.OverwriteExistingIDs  = false;
                    break;
                case ConflictResolutionType.Overwrite:

                    importTasksRequest.GenerateUniqueNames = false;
                    importTasksRequest.GenerateUniqueIDs = true;
                    importTasksRequest.OverwriteExistingIDs  = true;
                    break;
                case ConflictResolutionType.AskEachTime:
                default:
                
                    //Get contents of the destination folder...
                    List<TaskServiceObjectInformationConstruct> destinationChildren = m_OperationManager.GetFolderContents(m_DestinationConnection.ID, destinationFolderID);
                    List<TaskServiceObjectInformationConstruct> conflictingNames = new List<TaskServiceObjectInformationConstruct>();
                    List<string> taskNames = new List<string>(taskContentsBase64Strings.Keys);
                    foreach (string name in taskNames)
                    {
                        foreach (TaskServiceObjectInformationConstruct construct in destinationChildren)
                        {
                            if ((construct.AutomationObjectType == ConstructType.Task) && (name == construct.Name))
                            {
                                conflictingNames.Add(construct);
                                if (m_GlobalTaskConflictResolutionType == ConflictResolutionType.AskEachTime)
                                {
                                    TaskConflictPanel taskConflictView = new TaskConflictPanel(construct.Name, DateTime.MinValue);
                                    ManagerPresentationWindow taskConflictWindow = new ManagerPresentationWindow(taskConflictView) { Title = R.TaskServiceOperationWindowTitleTaskPaste, Owner = Application.Current.MainWindow };
                                    taskConflictWindow.ShowDialog();
                                    if (taskConflictWindow.DialogResult.HasValue && taskConflictWindow.DialogResult.Value)
                                    {
                                        if (taskConflictView.ApplyToRemaining)
                                        {
                                            m_GlobalTaskConflictResolutionType = taskConflictView.ResolutionType;
                                        }
                                        else
                                        {
                                            // The content map is keyed by name and tasks by ID, so
                                            // the clashing task's ID is found by name to split off
                                            // its entry as well. When no name matches, the task
                                            // stays in the batch and is imported at the end.
                                            string key = string.Empty;
                                            foreach (CutCopyInfo taskInfo in tasks.Values)
                                            {
                                                if (taskInfo.TaskName == construct.Name)
                                                {
                                                    key = taskInfo.TaskID;
                                                    break;
                                                }
                                            }

                                            if (tasks.ContainsKey(key))
                                            {
                                                conflictingNames = new List<TaskServiceObjectInformationConstruct>();
                                                Dictionary<string, string> singleTaskContents = new Dictionary<string, string>();
                                                singleTaskContents.Add(construct.Name, taskContentsBase64Strings[construct.Name]);
                                                Dictionary<string, CutCopyInfo> taskInfoMap = new Dictionary<string, CutCopyInfo>();
                                                taskInfoMap.Add(key, tasks[key]);
                                                taskContentsBase64Strings.Remove(construct.Name);
                                                tasks.Remove(key);
                                                // The single task is imported and, on success,
                                                // deleted from the origin by its own call before
                                                // this batch goes on.
                                                this.MoveImportTasks(originParentFolderID, destinationFolderID, singleTaskContents, taskInfoMap, taskConflictView.ResolutionType);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        m_GlobalTaskConflictResolutionType = ConflictResolutionType.Skip;
                                        return;
                                    }
                                }

                                break;
                            }
                        }
                    }
                    
                    if (m_GlobalTaskConflictResolutionType != ConflictResolutionType.AskEachTime)
                    {
                        // The re-call under the shared choice does the import, the deletion and
                        // the cleanup for what remains, so this call returns.
                        MoveImportTasks(originParentFolderID, destinationFolderID, taskContentsBase64Strings, tasks, m_GlobalTaskConflictResolutionType);
                        return;
                    }
                    else
                    {
                        importTasksRequest.GenerateUniqueNames = false;
                        importTasksRequest.OverwriteExistingIDs  = false;
                        importTasksRequest.GenerateUniqueNames = false;
                    }
                    
                    break;
            }
            
            importTasksRequest.TaskContentsBase64Strings = new ArrayList(taskContentsBase64Strings.Values);
            //The import is waited for, since the tasks are removed from the old location only when all of them are imported...
            ImportTasksResponseMessage importTasksResponse = m_DestinationConnection.Proxy.ImportTasks(importTasksRequest);
            // An overall failure is reported, and the origin is left as it was.
            if (importTasksResponse.Result != TaskServiceOperationResult_t.Success)
            {
                m_OperationManager.HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskImport, importTasksResponse.Result);
                return;
            }

            List<TaskServiceOperationResultConstruct> failedImports = new List<TaskServiceOperationResultConstruct>();
            foreach (TaskServiceOperationResultConstruct perTaskResult in importTasksResponse.PerTaskResults)
            {
                if (perTaskResult.Result != TaskServiceOperationResult_t.Success)
                {
                    failedImports.Add(perTaskResult);
                }
            }

            // If any task fails to import, the failures are reported and none of the batch is
            // deleted from the origin, including tasks that did import.
            if (failedImports.Count > 0)
            {
                m_OperationManager.HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskImport, failedImports);
                return;
            }

            // The refresh is requested as soon as the import has succeeded, before the origin
            // deletion starts.
            m_OperationManager.RequestFolderStructureAsync();
            
            //Once the task is imported in the new location remove the task from the old location...
            DeleteTasksRequestMessage deleteTasksRequestMessage = new DeleteTasksRequestMessage {Token = m_OriginConnection.Token};
            // The origin task files are deleted along with the tasks.
            deleteTasksRequestMessage.DeleteAssociatedTaskFile = true;
            deleteTasksRequestMessage.TaskIdentifiers = new ArrayList();
            foreach (KeyValuePair<string,CutCopyInfo> kvp in tasks)
            {
                deleteTasksRequestMessage.TaskIdentifiers.Add(kvp.Value.ManagedObjectAccessRequestConstruct);
            }

            //Prepare for possible exception!
            string currentHostName = m_OriginConnection.HostName;

            try
            {
                // A failure here is only reported; the folder cleanup still runs next.
                DeleteTasksResponseMessage deleteTasksResponse = m_OriginConnection.Proxy.DeleteTasks(deleteTasksRequestMessage);
            }
            catch (Exception exception)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC MoveImportTasks"), true);
            }

            // Removes the origin folder if the move left it empty, and climbs upward from there.
            HandleFolderCleanup(originParentFolderID);
        }
       
        private void DeleteTasks(List<TaskServiceObjectInformationConstruct> tasksNeedDeleted)
        {
            List<ManagedObjectAccessRequestConstruct> managedObjectAccessRequestConstructs = new List<ManagedObjectAccessRequestConstruct>();

            int remainingProtectedCount = 0;
            foreach (TaskServiceObjectInformationConstruct taskInfo in tasksNeedDeleted)
            {
                if (taskInfo.PasswordProtectedWrite)
                {
                    remainingProtectedCount++;
                }
            }
            
            //We've got to iterate through this list a couple of times.
            //First, we'll ask for a password if it's required.  However, if they hit cancel then we'll just abort this whole process...
            string commonPassword = string.Empty;
            foreach (TaskServiceObjectInformationConstruct taskInfo in tasksNeedDeleted)
            {
                bool? dialogResult = true;
                string password = string.Empty;
                if (taskInfo.PasswordProtectedWrite)
                {
                    if (string.IsNullOrEmpty(commonPassword))
                    {
                        remainingProtectedCount--;
                        ProtectedOperationPanel protectedOperationEnterPasswordView = new ProtectedOperationPanel(taskInfo.Name, remainingProtectedCount);
                        ManagerPresentationWindow protectedOperationWindow = new ManagerPresentationWindow(protectedOperationEnterPasswordView) {Title = R.TaskServiceOperationWindowTitleTaskPaste, Owner = Application.Current.MainWindow};
                        dialogResult = protectedOperationWindow.ShowDialog();
                        if (!dialogResult.Value)
                        {
                            // The prompt was cancelled, so nothing more is done.
                            return;
                        }
                        
                        if (protectedOperationEnterPasswordView.IsSkip)
                        {
                            //Move to next task in loop...
                            continue;
                        }
                        
                        password = protectedOperationEnterPasswordView.TaskPassword;

                        if (protectedOperationEnterPasswordView.UseSamePassword)
                        {
                            commonPassword = protectedOperationEnterPasswordView.TaskPassword;
                        }
                    }
                    else
                    {
                        password = commonPassword;
                    }
                }
            
                ManagedObjectAccessRequestConstruct deleteRequest = new ManagedObjectAccessRequestConstruct {ID = taskInfo.ID, Password = password };

                managedObjectAccessRequestConstructs.Add(deleteRequest);
            } 

            if (managedObjectAccessRequestConstructs.Count > 0)
            {
                m_OperationManager.DeleteTasks(m_DestinationConnection.ID, managedObjectAccessRequestConstructs, true);
            }
        }

        /// <summary>
        /// Splits a cut list within one connection into folders and tasks and moves the folders
        /// first. originalFolderID ends as the parent of the last item, which is the folder that
        /// the task move empties.
        /// </summary>
        private void HandleMoveSameConnection(List<TaskServiceObjectInformationConstruct> cutList, string destinationFolderID, bool mergeFolder)
        {
            List<TaskServiceObjectInformationConstruct> folders = new List<TaskServiceObjectInformationConstruct>();
            List<TaskServiceObjectInformationConstruct> tasks = new List<TaskServiceObjectInformationConstruct>();
            string originalFolderID = string.Empty;
            foreach (TaskServiceObjectInformationConstruct cutItem in cutList)
            {
                originalFolderID = cutItem.ParentID;
                if (cutItem.AutomationObjectType == ConstructType.Task)
                {
                    tasks.Add(cutItem);
                }
                else
                {
                    folders.Add(cutItem);
                }
            }

            if (folders.Count > 0)
            {
                MoveFoldersSameService(folders, destinationFolderID, mergeFolder);
            }

            if (tasks.Count > 0)
            {
                MoveTasksSameService(tasks, originalFolderID, destinationFolderID);
            }
        }

        /// <summary>
        /// Sends every task once as NoConflict, then works through the states the service returns.
        /// Clashes are prompted while the choice is AskEachTime, and everything else is queued for
        /// one final request under the shared choice.
        /// </summary>
        private void MoveTasksSameService(List<TaskServiceObjectInformationConstruct> tasks, string originalFolderID, string destinationFolderID)
        {
            MoveTasksRequestMessage rootTasksRequestMsg  = new MoveTasksRequestMessage{ Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID };
            rootTasksRequestMsg.CutCopyObjects = new ArrayList();
            foreach (TaskServiceObjectInformationConstruct task in tasks)
            {
                CutCopyPasteConstruct cutCopyPasteConstructItem = new CutCopyPasteConstruct{ ID = task.ID};
                cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.NoConflict;
                rootTasksRequestMsg.CutCopyObjects.Add(cutCopyPasteConstructItem);
            }

            //Prepare for possible exception!
            string currentHostName = m_OriginConnection.HostName;

            try
            {
                MoveTasksResponseMessage rootTasksResponseMessage = m_OriginConnection.Proxy.MoveTasks(rootTasksRequestMsg);
                if (rootTasksResponseMessage.Result == TaskServiceOperationResult_t.Success)
                {
                    List<CutCopyPasteConstruct> cutCopyPasteConstructList = new List<CutCopyPasteConstruct>();
                    foreach (CutCopyPasteConstruct cutCopyPasteConstructItem in rootTasksResponseMessage.CutCopyObjects)
                    {
                        // Once a shared choice exists, clashes are queued without a prompt, like
                        // any other item.
                        if ((cutCopyPasteConstructItem.ConflictState == PasteConflictState_t.SoftConflict) && (m_GlobalTaskConflictResolutionType == ConflictResolutionType.AskEachTime))
                        {
                            TaskConflictPanel taskConflictView = new TaskConflictPanel(cutCopyPasteConstructItem.Name, DateTime.MinValue);
                            ManagerPresentationWindow taskConflictWindow = new ManagerPresentationWindow(taskConflictView) { Title = R.TaskServiceOperationWindowTitleTaskPaste, Owner = Application.Current.MainWindow };
                            taskConflictWindow.ShowDialog();
                            if (taskConflictWindow.DialogResult.HasValue && taskConflictWindow.DialogResult.Value)
                            {
                                if (taskConflictView.ApplyToRemaining)
                                {
                                    m_GlobalTaskConflictResolutionType = taskConflictView.ResolutionType;

                                    //Add it to the queue to be processed below!
                                    cutCopyPasteConstructList.Add(cutCopyPasteConstructItem);
                                }
                                else
                                {
                                    // A one-off choice sends a separate MoveTasks request for just
                                    // this task, with the matching conflict state.
                                    MoveTasksRequestMessage moveTasksRequestMsg = new MoveTasksRequestMessage {Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID};
                                    moveTasksRequestMsg.CutCopyObjects = new ArrayList();

                                    switch (taskConflictView.ResolutionType) {
                                        case ConflictResolutionType.MakeUnique:
                                        case ConflictResolutionType.MakeUniqueAndReset:
                                        case ConflictResolutionType.MakeUniqueAndDeploy:
                                            cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictMakeUnique;
                                            break;
                                        case ConflictResolutionType.Overwrite:
                                            cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictOverwrite;
                                            break;
                                        case ConflictResolutionType.Skip:
                                            // Skip leaves this task at the origin and goes on with
                                            // the next one.
                                            continue;
                                        default:
                                            //User clicked Cancel button of window, get out of the dagger now!
                                            return;
                                    }

                                    moveTasksRequestMsg.CutCopyObjects.Add(cutCopyPasteConstructItem);
                                    MoveTasksResponseMessage moveTasksResponseMsg = m_OriginConnection.Proxy.MoveTasks(moveTasksRequestMsg);
                                }
                            }
                            else
                            {
                                // Closing or declining the dialog stops the move: queued items are
                                // not sent, and no cleanup runs.
                                m_GlobalTaskConflictResolutionType = ConflictResolutionType.Skip;
                                return;
                            }
                        }
                        else
                        {
                            cutCopyPasteConstructList.Add(cutCopyPasteConstructItem);
                        }
                    }

                    if (cutCopyPasteConstructList.Count > 0)
                    {
                        //Take the remaining folders and Apply this Action to Everything now...
                        MoveTaskApplyAllSameService(cutCopyPasteConstructList, originalFolderID, destinationFolderID);
                    }
                    else
                    {
                        // With nothing queued, every request has already been made, so only the
                        // cleanup of the origin folder is left.
                        HandleFolderCleanup(originalFolderID);
                    }
                }
                else
                {
                    m_OperationManager.HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskMove, rootTasksResponseMessage.Result);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC MoveTasksSameService"), true);
            }
        }

        /// <summary>
        /// Moves folders within one connection. It asks the service in one request which folders
        /// clash, then recreates or merges each folder at the destination and moves its contents
        /// through HandleMoveSameConnection.
        /// </summary>
        private void MoveFoldersSameService(List<TaskServiceObjectInformationConstruct> folders, string destinationFolderID, bool mergeFolder)
        {
            MoveTasksRequestMessage rootTasksRequestMsg  = new MoveTasksRequestMessage{ Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID };
            rootTasksRequestMsg.CutCopyObjects = new ArrayList();
            foreach (TaskServiceObjectInformationConstruct folderInfo in folders)
            {
                CutCopyPasteConstruct cutCopyPasteConstructItem = new CutCopyPasteConstruct{ ID = folderInfo.ID, ConflictState = PasteConflictState_t.NoConflict};
                rootTasksRequestMsg.CutCopyObjects.Add(cutCopyPasteConstructItem);
            }

            //Prepare for possible exception!
            string currentHostName = m_OriginConnection.HostName;

            try
            {
                MoveTasksResponseMessage rootTasksResponseMessage = m_OriginConnection.Proxy.MoveTasks(rootTasksRequestMsg);
                if (rootTasksResponseMessage.Result == TaskServiceOperationResult_t.Success)
                {
                    foreach (CutCopyPasteConstruct cutCopyPasteConstructItem in rootTasksResponseMessage.CutCopyObjects)
                    {
                        List<TaskServiceObjectInformationConstruct> folderInfos = new List<TaskServiceObjectInformationConstruct>();
                        
                        bool mergeThisFolder = mergeFolder;
                        string newDestFolderID = string.Empty;

                        // On SoftConflict the user chooses between merging and skipping, unless
                        // merging was already chosen for the remaining folders.
                        if (cutCopyPasteConstructItem.ConflictState == PasteConflictState_t.SoftConflict)
                        {
                            if (!mergeThisFolder)
                            {
                                //Show Folder Conflict screen...
                                string folderCreationDateStamp = string.Empty;
                                foreach (TaskServiceObjectInformationConstruct folderInfo in folders)
                                {
                                    if (folderInfo.ID == cutCopyPasteConstructItem.ID)
                                    {
                                        // The source date comes from the matching input folder.
                                        // The date shown for the destination comes from the folder
                                        // with destinationFolderID, or is the current time when
                                        // GetFolder returns null.
                                        folderCreationDateStamp = string.Format(R.FolderConflictPanelCreationDateFormat, folderInfo.CreatedOn.ToLocalTime());
                                        break;
                                    }
                                }

                                DateTime destCreatedOn = DateTime.Now;
                                FolderConstruct destinationFolder = m_OperationManager.GetFolder(m_OriginConnection, destinationFolderID);
                                if (destinationFolder != null)
                                {
                                    destCreatedOn = destinationFolder.CreatedOn;
                                }

                                string destinationCreationDateStamp = string.Format(R.FolderConflictPanelCreationDateFormat, destCreatedOn.ToLocalTime());
                                FolderConflictPanel folderConflictView = new FolderConflictPanel(cutCopyPasteConstructItem.Name, folderCreationDateStamp, destinationCreationDateStamp);
                                ManagerPresentationWindow folderConflictWindow = new ManagerPresentationWindow(folderConflictView) {Title = R.FolderConflictPanelTitle, Owner = Application.Current.MainWindow};
                                folderConflictWindow.ShowDialog();
                                // Declining skips this folder and leaves it at the origin; with
                                // apply-to-remaining ticked, it stops the remaining folders as
                                // well.
                                if (!folderConflictWindow.DialogResult.HasValue || !folderConflictWindow.DialogResult.Value)
                                {
                                    //The User clicked the BUTTON ON THE TOP RIGHT OF THE WINDOW, bounce out of here, and do not kep looping through...
                                    if (folderConflictView.ApplyToRemaining)
                                    {
                                        return;
                                    }
                                    continue;
                                }
                                
                                mergeThisFolder = true;
                                
                                if (folderConflictView.ApplyToRemaining)
                                {
                                    mergeFolder = true;
                                }
                            }

                            if (mergeThisFolder)
                            {
                                // Merging targets the first destination item whose name matches
                                // the returned name.
                                folderInfos = m_OperationManager.GetFolderContents(m_OriginConnection.ID, destinationFolderID);
                                foreach (TaskServiceObjectInformationConstruct folderInfo in folderInfos)
                                {
                                    if (cutCopyPasteConstructItem.Name == folderInfo.Name)
                                    {
                                        newDestFolderID = folderInfo.ID;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a clash, a new folder of the same name is created under the
                            // destination, and the contents then move into it.
                            FolderConstruct folder = new FolderConstruct {ParentID = destinationFolderID, Name = cutCopyPasteConstructItem.Name};
                            FolderConstruct addedFolder = m_OperationManager.AddFolder(m_OriginConnection.ID, folder);

                            if(addedFolder != null)
                            {
                                newDestFolderID = addedFolder.ID;
                            }
                            else
                            {
                                newDestFolderID = null;
                            }                                                           
                        }

                        folderInfos = m_OperationManager.GetFolderContents(m_OriginConnection.ID, cutCopyPasteConstructItem.ID);
                        // A folder with contents is emptied by the recursive move, and the cleanup
                        // that follows deletes it. A folder without contents is deleted at once. A
                        // null ID from a failed AddFolder leaves the origin folder in place.
                        if ((newDestFolderID != null) && (folderInfos.Count > 0))
                        {
                            HandleMoveSameConnection(folderInfos, newDestFolderID, mergeThisFolder);
                        }
                        else if (newDestFolderID != null)
                        {
                            HandleFolderDeletion(cutCopyPasteConstructItem.ID);
                        }
                    }
                }
                else
                {
                    m_OperationManager.HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleFolderMove, rootTasksResponseMessage.Result);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC MoveFoldersSameService"), true);
            }
        }

        /// <summary>
        /// Re-sends the queued tasks with one conflict state taken from the shared choice. The
        /// make-unique choices and Overwrite map to their own states, and anything else, including
        /// Skip and AskEachTime, maps to SoftConflictSkip.
        /// </summary>
        private void MoveTaskApplyAllSameService(List<CutCopyPasteConstruct> tasks, string originalFolderID, string destinationFolderID)
        {
            MoveTasksRequestMessage moveTasksRequestMessage = new MoveTasksRequestMessage { Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID };
            moveTasksRequestMessage.CutCopyObjects = new ArrayList();
            foreach (CutCopyPasteConstruct cutCopyPasteConstructItem in tasks)
            {
                switch (m_GlobalTaskConflictResolutionType)
                {
                    case ConflictResolutionType.MakeUnique:
                    case ConflictResolutionType.MakeUniqueAndReset:
                    case ConflictResolutionType.MakeUniqueAndDeploy:
                        cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictMakeUnique;
                        break;
                    case ConflictResolutionType.Overwrite:
                        cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictOverwrite;
                        break;
                    default:
                        cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictSkip;
                        break;
                }

                moveTasksRequestMessage.CutCopyObjects.Add(cutCopyPasteConstructItem);
            }

            //Prepare for possible exception!
            string currentHostName = m_OriginConnection.HostName;

            try
            {
                MoveTasksResponseMessage moveTasksResponseMsg = m_OriginConnection.Proxy.MoveTasks(moveTasksRequestMessage);
                
                // At the cleanup bound only a refresh is needed, since HandleFolderDeletion never
                // deletes that folder. Otherwise the origin folder is removed if it is empty, and
                // a refresh is requested when the climb reaches the bound.
                if (originalFolderID == m_OriginFolderParentID)
                {
                    m_OperationManager.RequestFolderStructureAsync();
                }
                else
                {
                    HandleFolderCleanup(originalFolderID);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC MoveTaskApplyAllSameService"), true);
            }
        }

        /// <summary>
        /// Same split as the move: folders first, then tasks, both with the same isSameFolder flag.
        /// </summary>
        private void HandleCopySameConnection(List<TaskServiceObjectInformationConstruct> copyList, string destinationFolderID, bool isSameFolder, bool mergeFolder)
        {
            List<TaskServiceObjectInformationConstruct> folders = new List<TaskServiceObjectInformationConstruct>();
            List<TaskServiceObjectInformationConstruct> tasks = new List<TaskServiceObjectInformationConstruct>();
            
            foreach (TaskServiceObjectInformationConstruct copyPasteInfo in copyList)
            {
                if (copyPasteInfo.AutomationObjectType == ConstructType.Task)
                {
                    tasks.Add(copyPasteInfo);
                }
                else
                {
                    folders.Add(copyPasteInfo);
                }
            }

            if (folders.Count > 0)
            {
                CopyFoldersSameService(folders, destinationFolderID, mergeFolder, isSameFolder);
            }

            if (tasks.Count > 0)
            {
                CopyTasksSameService(tasks, destinationFolderID, isSameFolder);
            }
        }
        
        /// <summary>
        /// Copies tasks within one connection. The flow is the same as MoveTasksSameService, but
        /// without folder cleanup, since the originals stay where they are.
        /// </summary>
        private void CopyTasksSameService(List<TaskServiceObjectInformationConstruct> tasks, string destinationFolderID, bool isSameFolder)
        {
            CopyTasksRequestMessage rootTasksRequestMsg  = new CopyTasksRequestMessage{ Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID };
            rootTasksRequestMsg.CutCopyObjects = new ArrayList();
            foreach (TaskServiceObjectInformationConstruct task in tasks)
            {
                CutCopyPasteConstruct cutCopyPasteConstructItem = new CutCopyPasteConstruct{ ID = task.ID};
                // A paste into the folder the tasks came from sends each one already marked
                // SoftConflictMakeUnique, and the method returns as soon as that request succeeds,
                // without prompts.
                if (isSameFolder)
                {
                    cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictMakeUnique;
                }
                else
                {
                    cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.NoConflict;
                }

                rootTasksRequestMsg.CutCopyObjects.Add(cutCopyPasteConstructItem);
            }

            //Prepare for possible exception!
            string currentHostName = m_OriginConnection.HostName;

            try
            {
                CopyTasksResponseMessage rootTasksResponseMessage = m_OriginConnection.Proxy.CopyTasks(rootTasksRequestMsg);
                if (rootTasksResponseMessage.Result == TaskServiceOperationResult_t.Success)
                {
                    if (isSameFolder)
                    {
                        return;
                    }
                    
                    List<CutCopyPasteConstruct> cutCopyPasteConstructList = new List<CutCopyPasteConstruct>();
                    foreach (CutCopyPasteConstruct cutCopyPasteConstructItem in rootTasksResponseMessage.CutCopyObjects)
                    {
                        // Prompts as MoveTasksSameService does, but one-off and apply-to-all
                        // requests go through RequestCopyTasks.
                        if ((cutCopyPasteConstructItem.ConflictState == PasteConflictState_t.SoftConflict) && (m_GlobalTaskConflictResolutionType == ConflictResolutionType.AskEachTime))
                        {
                            TaskConflictPanel taskConflictView = new TaskConflictPanel(cutCopyPasteConstructItem.Name, DateTime.MinValue);
                            ManagerPresentationWindow taskConflictWindow = new ManagerPresentationWindow(taskConflictView) { Title = R.TaskServiceOperationWindowTitleTaskPaste, Owner = Application.Current.MainWindow };
                            taskConflictWindow.ShowDialog();
                            if (taskConflictWindow.DialogResult.HasValue && taskConflictWindow.DialogResult.Value)
                            {
                                if (taskConflictView.ApplyToRemaining)
                                {
                                    m_GlobalTaskConflictResolutionType = taskConflictView.ResolutionType;

                                    //Add it to the queue to be processed below!
                                    cutCopyPasteConstructList.Add(cutCopyPasteConstructItem);
                                }
                                else
                                {
                                    CopyTasksRequestMessage copyTasksRequestMessage = new CopyTasksRequestMessage {Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID};
                                    copyTasksRequestMessage.CutCopyObjects = new ArrayList();

                                    switch (taskConflictView.ResolutionType) {
                                        case ConflictResolutionType.MakeUnique:
                                        case ConflictResolutionType.MakeUniqueAndReset:
                                        case ConflictResolutionType.MakeUniqueAndDeploy:
                                            cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictMakeUnique;
                                            break;
                                        case ConflictResolutionType.Overwrite:
                                            cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictOverwrite;
                                            break;
                                        case ConflictResolutionType.Skip:
                                            continue;
                                        default:
                                            //User clicked Cancel button of window, get out of the dagger now!
                                            return;
                                    }

                                    copyTasksRequestMessage.CutCopyObjects.Add(cutCopyPasteConstructItem);
                                    // Each one-off choice is sent at once as its own copy request.
                                    m_OperationManager.RequestCopyTasks(copyTasksRequestMessage);
                                }
                            }
                            else
                            {
                                m_GlobalTaskConflictResolutionType = ConflictResolutionType.Skip;
                                return;
                            }
                        }
                        else
                        {
                            cutCopyPasteConstructList.Add(cutCopyPasteConstructItem);
                        }
                    }

                    if (cutCopyPasteConstructList.Count > 0)
                    {
                        //Take the remaining folders and Apply this Action to Everything now...
                        CopyTaskApplyAllSameService(cutCopyPasteConstructList, destinationFolderID);
                    }
                }
                else
                {
                    m_OperationManager.HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskCopy, rootTasksResponseMessage.Result);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC CopyTasksSameService"), true);
            }
        }

        /// <summary>
        /// Copies folders within one connection, either by rebuilding them beside themselves or by
        /// asking the service which folders clash and then creating or merging each one.
        /// </summary>
        private void CopyFoldersSameService(List<TaskServiceObjectInformationConstruct> folders, string destinationFolderID, bool mergeFolder, bool isSameFolder)
        {
            if (isSameFolder)
            {
                /*It's going to be real weird from a UI perspective to have identical folders pasted into the same folder.
                  The UI would look like this...
                  Folder1
                  Folder1
                  Task1
                  Task1
                                
                  We don't want that...  So lets iterate over the selected folders grabbing their contents
                  then replicate a copy onto the selected folder */
                
                lock (destinationFolderID)
                {
                    List<TaskServiceObjectInformationConstruct> destinationFolders = m_OperationManager.GetFolderContents(m_OriginConnection.ID, destinationFolderID);

                    List<string> destinationFolderList = new List<string>();
                    foreach (TaskServiceObjectInformationConstruct taskServiceObjectInformationConstruct in destinationFolders)
                    {
                        if (taskServiceObjectInformationConstruct.AutomationObjectType == ConstructType.Folder)
                        {
                            destinationFolderList.Add(taskServiceObjectInformationConstruct.Name);
                        }
                    }

                    foreach (TaskServiceObjectInformationConstruct cutCopyPasteInfo in folders)
                    {
                        
                        FolderConstruct folderConstruct = new FolderConstruct();
                        folderConstruct.ParentID = destinationFolderID;
                        folderConstruct.Name = cutCopyPasteInfo.Name;
                        // Each selected folder gets a new sibling of the same name, and the
                        // original's contents are copied into it with isSameFolder false, because
                        // the new folder is a different destination.
                        FolderConstruct addedFolder = m_OperationManager.AddFolder(m_OriginConnection.ID, folderConstruct);

                        if (addedFolder != null)
                        {
                            List<TaskServiceObjectInformationConstruct> children = m_OperationManager.GetFolderContents(m_OriginConnection.ID, cutCopyPasteInfo.ID);
                            HandleCopySameConnection(children, addedFolder.ID, false, false);
                        }
                    }
                }
            }
            else
            {
                // Otherwise the folders are sent once as NoConflict, and the returned states
                // decide, as in MoveFoldersSameService, whether each is merged, skipped or created
                // anew.
                CopyTasksRequestMessage copyRequest  = new CopyTasksRequestMessage{ Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID };
                copyRequest.CutCopyObjects = new ArrayList();
                foreach (TaskServiceObjectInformationConstruct folderInfo in folders)
                {
                    CutCopyPasteConstruct cutCopyPasteConstructItem = new CutCopyPasteConstruct{ ID = folderInfo.ID, ConflictState = PasteConflictState_t.NoConflict};
                    copyRequest.CutCopyObjects.Add(cutCopyPasteConstructItem);
                }

                //Prepare for possible exception!
                string currentHostName = m_OriginConnection.HostName;

                try
                {
                    CopyTasksResponseMessage rootTasksResponseMessage = m_OriginConnection.Proxy.CopyTasks(copyRequest);
                    if (rootTasksResponseMessage.Result == TaskServiceOperationResult_t.Success)
                    {
                        foreach (CutCopyPasteConstruct cutCopyPasteConstructItem in rootTasksResponseMessage.CutCopyObjects)
                        {
                            bool mergeThisFolder = mergeFolder;
                            List<TaskServiceObjectInformationConstruct> folderInfos = new List<TaskServiceObjectInformationConstruct>();
                            string newDestFolderID = string.Empty;
                            
                            if (cutCopyPasteConstructItem.ConflictState == PasteConflictState_t.SoftConflict)
                            {
                                if (!mergeThisFolder)
                                {
                                    //Show Folder Conflict screen...
                                    string folderCreationDateStamp = string.Empty;
                                    foreach (TaskServiceObjectInformationConstruct folderInfo in folders)
                                    {
                                        if (folderInfo.ID == cutCopyPasteConstructItem.ID)
                                        {
                                            folderCreationDateStamp = string.Format(R.FolderConflictPanelCreationDateFormat, folderInfo.CreatedOn.ToLocalTime());
                                            break;
                                        }
                                    }

                                    DateTime destCreatedOn = DateTime.Now;
                                    FolderConstruct destinationFolder = m_OperationManager.GetFolder(m_OriginConnection, destinationFolderID);
                                    if (destinationFolder != null)
                                    {
                                        destCreatedOn = destinationFolder.CreatedOn;
                                    }

                                    string destinationCreationDateStamp = string.Format(R.FolderConflictPanelCreationDateFormat, destCreatedOn.ToLocalTime());
                                    FolderConflictPanel folderConflictView = new FolderConflictPanel(cutCopyPasteConstructItem.Name, folderCreationDateStamp, destinationCreationDateStamp);
                                    ManagerPresentationWindow folderConflictWindow = new ManagerPresentationWindow(folderConflictView) {Title = R.FolderConflictPanelTitle, Owner = Application.Current.MainWindow};
                                    folderConflictWindow.ShowDialog();
                                    if (!folderConflictWindow.DialogResult.HasValue || !folderConflictWindow.DialogResult.Value)
                                    {
                                        //The User clicked the BUTTON ON THE TOP RIGHT OF THE WINDOW, bounce out of here, and do not kep looping through...
                                        if (folderConflictView.ApplyToRemaining)
                                        {
                                            return;
                                        }

                                        continue;
                                    }

                                    mergeThisFolder = true;

                                    if (folderConflictView.ApplyToRemaining)
                                    {
                                        mergeFolder = true;
                                    }
                                }

                                if (mergeThisFolder)
                                {
                                    folderInfos = m_OperationManager.GetFolderContents(m_OriginConnection.ID, destinationFolderID);
                                    foreach (TaskServiceObjectInformationConstruct folderInfo in folderInfos)
                                    {
                                        if (cutCopyPasteConstructItem.Name == folderInfo.Name)
                                        {
                                            newDestFolderID = folderInfo.ID;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                FolderConstruct folderConstruct = new FolderConstruct();
                                folderConstruct.ParentID = destinationFolderID;
                                folderConstruct.Name = cutCopyPasteConstructItem.Name;
                                FolderConstruct addedFolder = m_OperationManager.AddFolder(m_OriginConnection.ID, folderConstruct);

                                if (addedFolder !=  null)
                                {
                                    newDestFolderID = addedFolder.ID;
                                }
                                else
                                {
                                    newDestFolderID = null;
                                }
                            }

                            // Contents are handed on even when empty, and the merge choice goes
                            // with them, so nested folder clashes merge without a prompt.
                            if (newDestFolderID != null)
                            {
                                folderInfos = m_OperationManager.GetFolderContents(m_OriginConnection.ID, cutCopyPasteConstructItem.ID);
                                HandleCopySameConnection(folderInfos, newDestFolderID, false, mergeThisFolder);
                            }
                        }
                    }
                    else
                    {
                        m_OperationManager.HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskCopy, rootTasksResponseMessage.Result);
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                    m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC CopyFoldersSameService"), true);
                }
            }
        }

        /// <summary>
        /// Applies the shared choice to every queued task in the same way as
        /// MoveTaskApplyAllSameService and sends them all in one copy request through the operation
        /// manager.
        /// </summary>
        private void CopyTaskApplyAllSameService(List<CutCopyPasteConstruct> tasks, string destinationFolderID)
        {
            CopyTasksRequestMessage copyTasksRequestMessage = new CopyTasksRequestMessage { Token = m_OriginConnection.Token, DestinationFolderID = destinationFolderID };
            copyTasksRequestMessage.CutCopyObjects = new ArrayList();
            foreach (CutCopyPasteConstruct cutCopyPasteConstructItem in tasks)
            {
                switch (m_GlobalTaskConflictResolutionType)
                {
                    case ConflictResolutionType.MakeUnique:
                    case ConflictResolutionType.MakeUniqueAndReset:
                    case ConflictResolutionType.MakeUniqueAndDeploy:
                        cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictMakeUnique;
                        break;
                    case ConflictResolutionType.Overwrite:
                        cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictOverwrite;
                        break;
                    default:
                        cutCopyPasteConstructItem.ConflictState = PasteConflictState_t.SoftConflictSkip;
                        break;
                }
                copyTasksRequestMessage.CutCopyObjects.Add(cutCopyPasteConstructItem);
            }

            m_OperationManager.RequestCopyTasks(copyTasksRequestMessage);
        }
        
        /// <summary>
        /// Deletes the folder only if the origin connection reports no contents for it. Null or
        /// empty IDs are ignored, and a folder that is not empty ends the upward climb.
        /// </summary>
        private void HandleFolderCleanup(string folderID)
        {
            if (!string.IsNullOrEmpty(folderID))
            {
                List<TaskServiceObjectInformationConstruct> folderContents = m_OperationManager.GetFolderContents(m_OriginConnection.ID, folderID);
                if (folderContents.Count == 0)
                {
                    HandleFolderDeletion(folderID);
                }
            }
        }

        /// <summary>
        /// Deletes one origin folder and then checks its parent, so together with
        /// HandleFolderCleanup it removes a chain of emptied folders upward. Example: with bound R
        /// and path R/A/B where B was emptied, B is deleted, A is checked and deleted if empty, and
        /// reaching R requests a refresh. If A still holds items, the climb stops there without a
        /// refresh.
        /// </summary>
        private void HandleFolderDeletion(string folderID)
        {
            //Do NOT let us delete the computer, i.e. "{00000000-0000-0000-0000-000000000000}"
            if (folderID != m_OriginFolderParentID)
            {
                List<ManagedObjectAccessRequestConstruct> managedObjectAccessRequestConstructs = new List<ManagedObjectAccessRequestConstruct>();
                ManagedObjectAccessRequestConstruct managedObjectAccessRequestConstruct = new ManagedObjectAccessRequestConstruct {ID = folderID, Password = string.Empty};
                managedObjectAccessRequestConstructs.Add(managedObjectAccessRequestConstruct);

                // The folder is read before deletion to learn its parent; if it cannot be read,
                // nothing is deleted and the climb ends.
                FolderConstruct folder = m_OperationManager.GetFolder(m_OriginConnection, folderID);
                if (folder == null) return;

                DeleteFoldersRequestMessage deleteRequestMessage = new DeleteFoldersRequestMessage {Token = m_OriginConnection.Token, FolderIdentifiers = new ArrayList()};
                deleteRequestMessage.DeleteAssociatedTaskFile = true;

                deleteRequestMessage.StopOnFirstError = true;
                deleteRequestMessage.FolderIdentifiers.Add(managedObjectAccessRequestConstruct);

                //Prepare for possible exception!
                string currentHostName = m_OriginConnection.HostName;

                try 
                {
                    // A failed delete is only reported; the parent is still checked afterwards.
                    DeleteFoldersResponseMessage deleteResponse = m_OriginConnection.Proxy.DeleteFolders(deleteRequestMessage);
                }
                catch (Exception exception)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                    m_OperationManager.RaiseShowOutputMessage(currentHostName, string.Format(R.ExceptionStringFormat, "CCPC HandleFolderDeletion"), true);
                }

                if (folder.ParentID != m_OriginFolderParentID)
                {
                    //This is the actual recursive call!
                    HandleFolderCleanup(folder.ParentID);
                }
                else
                {
                    m_OperationManager.RequestFolderStructureAsync();
                }
            }
        }

        /// <summary>
        /// Walks folderStructure from its last entry to its first, finding or creating each named
        /// folder under the one before. Example: starting at the top level with ["Daily",
        /// "Reports"], it finds or creates Reports, removes it from the list, then finds or creates
        /// Daily inside it and returns Daily's ID. The list must not be empty on entry, and it is
        /// empty afterwards when every level succeeded.
        /// </summary>
        private string PrepareFolderStructure(string folderID, List<string> folderStructure)
        {
            // A null folderID comes from a failed AddFolder one level up, and the walk then ends
            // with an empty string. A failure at the last level returns null instead.
            if (folderID != null)
            {
                List<TaskServiceObjectInformationConstruct> destinationFolders = m_OperationManager.GetFolderContents(m_DestinationConnection.ID, folderID);
                string folderToSearchFor = folderStructure[folderStructure.Count - 1];

                string folderIDFound = string.Empty;
                
                foreach (TaskServiceObjectInformationConstruct copyPasteInfo in destinationFolders)
                {
                    // Only folders match; a task with the wanted name is ignored, and a folder is
                    // created beside it.
                    if (copyPasteInfo.AutomationObjectType == ConstructType.Folder && copyPasteInfo.Name == folderToSearchFor)
                    {
                        folderIDFound = copyPasteInfo.ID;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(folderIDFound))
                {
                    FolderConstruct folder = new FolderConstruct {ParentID = folderID, Name = folderToSearchFor};
                    FolderConstruct addedFolder = m_OperationManager.AddFolder(m_DestinationConnection.ID, folder);

                    if (addedFolder != null)
                    {
                        folderIDFound = addedFolder.ID;
                    }
                    else
                    {
                        folderIDFound = null;
                    }                    
                }

                // Removing the entry just handled moves the walk one level deeper.
                folderStructure.RemoveAt(folderStructure.Count - 1);
                if (folderStructure.Count > 0)
                {
                    //This is the recursive call...
                    return PrepareFolderStructure(folderIDFound, folderStructure);
                }
                else
                {
                    return folderIDFound;
                }
            }
                
            return string.Empty;
        }
    }
    // ReSharper restore InconsistentNaming
    // ReSharper restore CheckNamespace
}
