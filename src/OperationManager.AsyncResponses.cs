using System;
using System.Collections.Generic;
using System.Collections;
using BelveNex.Licensing;
using System.IO;
using BelveNex.Resources.AMTA.Managers;
using BelveNex.Communications.Client.AMTS;
using BelveNex.Utilities.v10;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Constructs.v10;

namespace BelveNex.AMTA.Managers
{
    public partial class OperationManager : IAMTSClient
    {
        #region Async Communications Methods
        /// <summary>
        /// Receives the response asynchronously from a call to "ExportTasksAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void ExportTasksResponseAsync(ExportTasksResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "ExportTasksAsync".
            try
            {
                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Checks the result of the operation.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Only report/display exceptions
                        List<TaskServiceOperationResultConstruct> exceptions = new List<TaskServiceOperationResultConstruct>();

                        // Adds results with exceptions
                        foreach (TaskServiceOperationResultConstruct result in response.PerTaskResults)
                        {
                            // A successful batch can still contain tasks that failed on their own.
                            // Only those failures are shown, and nothing is shown when every task
                            // succeeded.
                            if (result.Result != TaskServiceOperationResult_t.Success)
                            {
                                exceptions.Add(result);
                            }
                        }

                        // Checks the count of the results
                        if (exceptions.Count > 0)
                        {
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskExport, exceptions);
                        }
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskExport, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "ExportTasksResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetLogRecordsAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetEventsResponseAsync(GetEventsResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "GetLogRecordsAsync".
            try
            {
                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Checks the result of the operation.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Debug tracing is written only when a debug file path is set. The file is
                        // opened and closed again for every reply.
                        if (!String.IsNullOrEmpty(m_DebugFile))
                        {
                            using (StreamWriter sw = File.AppendText(m_DebugFile))
                                sw.WriteLine(String.Format("     {0}- Number of records returned: {1}", response.ResponseToMessageID, response.Events.Count));
                        }

                        if (response.Events.Count > 0)
                        {
                            // this is a sanity check - the assumption is that the query data will not contain multiple log types - but rather single types such as Audit or System - etc...
                            TaskServiceEventConstruct firstEvent = (TaskServiceEventConstruct)response.Events[0];
                            // Only the first event's type decides which UI event receives the
                            // whole batch. A mixed batch would be sent entirely to that type's
                            // handler. Queue events are dropped.
                            switch (firstEvent.Type)
                            {
                                case TaskServiceEventLogType_t.Audit:
                                        RaiseAuditEventsReceived(AuthenticatedHosts[response.Token], response.Events);
                                        break;
                                case TaskServiceEventLogType_t.System:
                                        RaiseSystemEventsReceived(AuthenticatedHosts[response.Token], response.Events);
                                        break;
                                case TaskServiceEventLogType_t.Task:
                                        RaiseTaskEventsReceived(AuthenticatedHosts[response.Token], response.Events);
                                        break;
                                case TaskServiceEventLogType_t.Queue:
                                        //not supported.
                                        break;
                            }
                        }
                        // A null request-info field means no further time periods remain.
                        // Otherwise the next period's request is sent, and the logs arrive in
                        // several chained replies.
                        if (m_EventLogRequestInfo == null)
                        {
                            //we must be finished
                            RaiseLogEventsReceivedFinished(AuthenticatedHosts[response.Token]);
                        }
                        else
                        {
                            HandleSendingLogRecordMessageByPeriod();
                        }
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleEventsGet, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetEventsResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetFolderContentsAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetFolderContentsResponseAsync(GetFolderContentsResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "GetFolderContentsAsync".
            try
            {
                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    string connectionID = AuthenticatedHosts[response.Token];

                    // Checks the result of the operation.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Caches the folder list and task list.
                        ArrayList folderList = response.Folders;
                        ArrayList taskList = response.Tasks;

                        // The cache is rebuilt inside the lock so that readers elsewhere never see
                        // a half-filled list. The list holds one folder at a time, so the contents
                        // of any earlier folder are thrown away.
                        lock (ListContent)
                        {
                            ListContent.Clear();

                            foreach (TaskServiceObjectInformationConstruct folder in folderList)
                            {
                                // A parent of the all-zero GUID marks a root-level item. It is
                                // re-parented to the connection ID so that each server's items
                                // hang under that connection's own node.
                                if (folder.ParentID == "{00000000-0000-0000-0000-000000000000}")
                                {
                                    folder.ParentID = connectionID;
                                }
                                ListContent.Add(folder);
                            }
                            foreach (TaskServiceObjectInformationConstruct task in taskList)
                            {
                                if (task.ParentID == "{00000000-0000-0000-0000-000000000000}")
                                {
                                    task.ParentID = connectionID;
                                }
                                ListContent.Add(task);
                            }
                        }

                        string selectedObjectID = string.Empty;
                        bool isNew = false;

                        // A folder that was just created takes priority over the remembered
                        // selection. It is flagged as new so the UI can treat it differently.
                        if (!string.IsNullOrEmpty(m_NewFolderID))
                        {
                            selectedObjectID = m_NewFolderID;
                            isNew = true;
                        }
                        else if (!string.IsNullOrEmpty(m_SelectedFolderID))
                        {
                            selectedObjectID = m_SelectedFolderID;
                        }

                        //Tells the GUI to refresh the list.
                        RaiseListRefreshed(selectedObjectID, isNew);

                        // Both one-shot selection hints are cleared after use. If they were kept,
                        // a later refresh would jump back to the same folder.
                        m_NewFolderID = string.Empty;
                        m_SelectedFolderID = string.Empty;
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleFolderContent, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetFolderContentsResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetFolderStructureAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetFolderStructureResponseAsync(GetFolderStructureResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "GetFolderStructureAsync".
            try
            {
                AMConnection connection = null;

                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    connection = Connections[AuthenticatedHosts[response.Token]];
                    hostName = connection.HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Checks the result of the operation.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Caches the folder list.
                        ArrayList folderList = response.Folders;
                        // This assumes the token is authenticated whenever the response is valid.
                        // Otherwise connection is still null here and the line throws into the
                        // catch below.
                        string connectionID = connection.ID;

                        // The tree for each connection starts with a synthetic root node for the
                        // connection itself. Its parent is the all-nines GUID, and its name is the
                        // local-tasks header or the host name. Server folders at root level are
                        // then attached under this node.
                        List<FolderConstruct> folderArray = new List<FolderConstruct>(
                                            new FolderConstruct[] { new FolderConstruct() {
                                                ID = connectionID,
                                                Name = connection.IsLocal ? R.LocalTasksHeader : hostName,
                                                ParentID = "{99999999-9999-9999-9999-999999999999}"
                                            }});

                        foreach (FolderConstruct folder in folderList)
                        {
                            if (folder.ParentID == "{00000000-0000-0000-0000-000000000000}")
                            {
                                folder.ParentID = connectionID;
                            }
                            folderArray.Add(folder);
                        }

                        string nodeID = string.Empty;
                        lock (TreeContent)
                        {
                            if (TreeContent.ContainsKey(connectionID))
                            {
                                TreeContent[connectionID] = folderArray;
                            }
                            else
                            {
                                TreeContent.Add(connectionID, folderArray);
                                // nodeID is set only when a connection's tree is first added. On a
                                // later refresh an empty ID is passed, so the UI is not asked to
                                // select or expand anything.
                                nodeID = connectionID;
                            }
                        }

                        //Tells the GUI to refresh the tree.
                        RaiseTreeRefreshed(nodeID, false);
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleFolderStructure, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetFolderStructureResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetHolidayFileAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetHolidayFileResponseAsync(GetHolidayFileResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "GetHolidayFileAsync".
            try
            {
                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Determines the result of the operation.
                    if (response.Result)
                    {
                        RaiseHolidayFileReceived(response.HolidayFile);
                    }
                    else
                    {
                        // A false result is always reported as a missing holiday file, whatever
                        // the server's actual reason was.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleHolidayGet, TaskServiceOperationResult_t.HolidayFileNotExist);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetHolidayFileResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetMessagesAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetMessagesResponseAsync(GetMessagesResponseMessage response)
        {
            string hostName = string.Empty;
            AMConnection connection = null;

            if (AuthenticatedHosts.ContainsKey(response.Token))
            {
                connection = Connections[AuthenticatedHosts[response.Token]];
                hostName = connection.HostName;
            }
            else //case: user closes connection before this message returns
            {
                // The connection was closed before the reply arrived, so there is nothing to
                // update. Returning before the try is needed because the finally block
                // dereferences connection and would throw on null.
                return;
            }

            try
            {
                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Determines if the result of the operation is successful.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Protects information for most recent message only.
                        if (connection.MessagingIndex >= 0)
                        {
                            List<string> finishedTaskIDs = new List<string>();
                            foreach (object obj in response.Messages)
                            {
                                TaskServiceMessageConstruct taskMessage = (TaskServiceMessageConstruct)obj;

                                // Only issues UI events for messages post host connection - yes, this means that PAST messages are discarded.
                                if (taskMessage.MessageType != TaskServiceMessageType_t.Stock && taskMessage.TimeStamp.ToLocalTime() > connection.ConnectionTime)
                                {
                                    string errorDetail = string.Empty;

                                    // Error messages are collected and expanded with error records
                                    // only for the connection currently shown. The task list
                                    // refresh below looks only at CurrentConnectionID.
                                    if (connection.ID == CurrentConnectionID && taskMessage.MessageSubType == TaskServiceMessageSubType_t.Error)
                                    {
                                        finishedTaskIDs.Add(taskMessage.ID);
                                        errorDetail = GetTaskErrorRecords(connection.ID, taskMessage);
                                    }

                                    if (taskMessage.MessageSubType == TaskServiceMessageSubType_t.License)
                                    {
                                        RequestLicenses(connection.ID);
                                    }

                                    //Specifies the Task Message to the GUI.
                                    if (Connections.ContainsKey(connection.ID))
                                        RaiseAMTSMessageReceived(connection.HostName, taskMessage, errorDetail);
                                }
                            }

                            // Updates info of tasks which just finished execution on the task list.
                            if (finishedTaskIDs.Count > 0)
                            {
                                lock (ListContent)
                                {
                                    // The folder being shown is taken from the parent of the first
                                    // cached list entry, so ListContent is checked to be non-empty
                                    // and read under the lock.
                                    List<TaskServiceObjectInformationConstruct> taskList = ListContent.Count == 0 ? new List<TaskServiceObjectInformationConstruct>() : GetFolderTasks(CurrentConnectionID, ListContent[0].ParentID, false);
                                    foreach (string finishedTaskID in finishedTaskIDs)
                                    {
                                        foreach (TaskServiceObjectInformationConstruct task in taskList)
                                        {
                                            if (task != null && task.ID == finishedTaskID)
                                            {
                                                RaiseChangeExecutedTaskProperties(task);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (response.Result == TaskServiceOperationResult_t.MessageQueueUnavailable)
                    {
                        // Once the queue has been reported unavailable, the index is raised to at
                        // least 1. A value that is already 1 or more is left unchanged.
                        if (connection.MessagingIndex < 1)
                        {
                            connection.MessagingIndex = 1;
                        }
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleMessagesGet, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetMessagesResponseAsync"), true);
            }
            finally
            {
                // A successful reply with no new messages leaves the index where it is.
                if (response.Result == TaskServiceOperationResult_t.Success && response.Messages.Count > 0)
                {
                    if (Connections.ContainsKey(connection.ID))
                    {
                        TaskServiceMessageConstruct lastMessage = (TaskServiceMessageConstruct)response.Messages[response.Messages.Count - 1];
                        if (connection.MessagingIndex <= lastMessage.QueueItemIndex)
                        {
                            // The index is moved one past the last queue item received, so that
                            // item is not fetched again. Example: MessagingIndex 10 and a last
                            // QueueItemIndex of 14 give 15. A reply whose last index is below the
                            // current value leaves the index where it is, so the index never moves
                            // backwards.
                            connection.MessagingIndex = lastMessage.QueueItemIndex + 1;
                        }
                    }
                }

                // Resetting the sent time to MinValue clears the in-flight marker for this
                // connection. It runs on every path that reaches the try block, including
                // failures, so a later poll is never held back by an unanswered request.
                connection.GeneralMessagesLastSent = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetTaskAndFolderNamesAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetTaskAndFolderNamesResponseAsync(GetTaskAndFolderNamesResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "GetTaskAndFolderNamesAsync".
            try
            {
                AMConnection connection = null;

                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    connection = Connections[AuthenticatedHosts[response.Token]];
                    hostName = connection.HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Determines the status of the operation.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Caches the folder and task names.
                        ArrayList names = response.Names;
                        string connectionID = connection.ID;

                        List<TaskServiceObjectInformationBriefConstruct> treeNodes = new List<TaskServiceObjectInformationBriefConstruct>();
                        foreach (TaskServiceObjectInformationBriefConstruct node in names)
                        {
                            if (node.ParentID == "{00000000-0000-0000-0000-000000000000}")
                            {
                                node.ParentID = connectionID;
                            }
                            treeNodes.Add(node);
                        }

                        // Adds the rest folders brief info into the list
                        foreach (FolderConstruct folder in TreeContent[connectionID])
                        {
                            TaskServiceObjectInformationBriefConstruct tempFolder = new TaskServiceObjectInformationBriefConstruct();

                            tempFolder.ID = folder.ID;
                            tempFolder.Name = folder.Name;
                            tempFolder.ParentID = folder.ParentID;
                            // Cached folders are turned into brief entries marked as managed
                            // folders, so the UI gets one flat list of tasks and folders for the
                            // whole connection.
                            tempFolder.AutomationObjectType = ConstructType.ManagedFolder;

                            treeNodes.Add(tempFolder);
                        }

                        RaiseRecursiveFolderContentRefreshed(connection.ID, treeNodes);
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskName, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskAndFolderNamesResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetTaskProcessingStatisticsAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetTaskProcessingStatisticsResponseAsync(GetTaskProcessingStatisticsResponseMessage response)
        {
            string hostName = string.Empty;

            AMConnection connection = null;

            // This returns before the try block for the same reason as above: the finally block
            // uses connection.
            if (AuthenticatedHosts.ContainsKey(response.Token))
            {
                connection = Connections[AuthenticatedHosts[response.Token]];
                hostName = connection.HostName;
            }
            else //case: user closes connection before this message returns
            {
                return;
            }

            try
            {
                // Receives the response asynchronously from a call to "GetTaskProcessingStatisticsAsync".
                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Determines if the result of the operation is successful.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        RaiseRunningTasksReceived(connection, response.RunningTasks);
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskProcessingStatistics, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskProcessingStatisticsResponseAsync"), true);
            }
            finally
            {
                // This clears the in-flight marker for the statistics request, so polling can
                // resume even after a failure.
                connection.StatisticMessagesLastSent = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetTaskAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetTaskResponseAsync(TaskResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "GetTaskAsync".
            try
            {
                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Determines the status of the operation.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        ManagedTaskConstruct managedTaskObject = response.Task;
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskGet, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetTaskServiceInformationAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetTaskServiceInformationResponseAsync(GetTaskServiceInformationResponseMessage response)
        {
            string hostName = string.Empty;

            AMConnection connection = null;

            if (AuthenticatedHosts.ContainsKey(response.Token))
            {
                connection = Connections[AuthenticatedHosts[response.Token]];
                hostName = connection.HostName;
            }
            else //case: user closes connection before this message returns
            {
                return;
            }

            try
            {
                // Receives the response asynchronously from a call to "GetTaskServiceInformationAsync".
                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Determines if the result of the operation is successful.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        //Verifies whether the connection exists.
                        if (AuthenticatedHosts.ContainsKey(response.Token))
                        {
                            //Specifies the task service information to the GUI.
                            RaiseTaskServiceInformationRefreshed(connection.ID, response.Information);
                        }
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleInformationGet, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskServiceInformationResponseAsync"), true);
            }
            finally
            {
                // This clears the in-flight marker for the information request, so polling can
                // resume.
                connection.InfoMessagesLastSent = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "GetTaskStepsAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void GetTaskStepsResponseAsync(GetTaskStepsResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "GetTaskStepsAsync".
            try
            {
                AMConnection connection = null;

                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    connection = Connections[AuthenticatedHosts[response.Token]];
                    hostName = connection.HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Determines if the result of the operation is successful.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // The editor is opened with the steps returned by the server and an empty
                        // final argument. This assumes the sender is still connected. If it is
                        // not, connection is null here.
                        LaunchTaskBuilder(response.AML, response.TaskID, response.TaskName, response.TaskFileName, connection, string.Empty);
                    }
                    else
                    {
                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskEditStep, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskStepsResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles channel disconnection to notify UI to close connection to Task Server.
        /// </summary>
        public void HandleChannelDisconnection(string proxyConnectionID)
        {
            string hostName = string.Empty;
            try
            {
                // The lock on Connections keeps this check and the close as one step. Without it,
                // an explicit close running at the same time could close the same connection
                // twice.
                lock (Connections)
                {
                    //the connections could have been explicitly removed, in which we will avoid redundant operations
                    if (Connections.ContainsKey(proxyConnectionID))
                    {
                        List<string> proxyConnectionIDs = new List<string>();
                        proxyConnectionIDs.Add(proxyConnectionID);

                        //protect against conflits with ProcessMessageResponses.
                        CloseConnections(proxyConnectionIDs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "HandleChannelDisconnection"), true);
            }
        }

        /// <summary>
        /// Handles proxy exceptions asynchronously by determining the actions to take when a proxy exception occurs.
        /// </summary>
        /// <param name="exception">The exception that was raised.</param>
        /// <param name="proxyConnectionID">The ID of the proxy that is affected by the exception.</param>
        public void HandleProxyException(string proxyConnectionID, Exception exception)
        {
            string hostName = string.Empty;

            if (Connections.ContainsKey(proxyConnectionID))
            {
                hostName = Connections[proxyConnectionID].HostName;
            }
            
            // A proxy fault on the connection currently shown ends any pending change of the
            // system triggering state, so the UI does not wait for a reply that will never come.
            if (CurrentConnectionID == proxyConnectionID)
            {
                RaiseSetSystemTriggeringStateFinished();
            }

            // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
            ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);

            // Timeouts get their own message, and every other exception gets the generic one.
            if (exception is TimeoutException)
            {
                RaiseShowOutputMessage(hostName, R.ProxyExceptionTimeout, true);
            }
            else
            {
                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "HandleProxyException"), true);
            }
        }
        
        /// <summary>
        /// Receives the response asynchronously from a call to "ImportTasksAsync".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void ImportTasksResponseAsync(ImportTasksResponseMessage response)
        {
            string hostName = string.Empty;

            // Receives the response asynchronously from a call to "ImportTasksAsync".
            try
            {
                // Gets the host name of the sender.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Determines if the response is valid.
                if (IsValidAsyncResponse(response))
                {
                    // Checks the result of the operation.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Only report/display exceptions
                        List<TaskServiceOperationResultConstruct> exceptions = new List<TaskServiceOperationResultConstruct>();

                        // Adds results with exceptions
                        foreach (TaskServiceOperationResultConstruct result in response.PerTaskResults)
                        {
                            if (result.Result != TaskServiceOperationResult_t.Success)
                            {
                                exceptions.Add(result);
                            }
                        }

                        //Checks if the connection still exists, in case of closing connection before getting import task result
                        if (!m_IsDeployCopyAcrossService && AuthenticatedHosts.ContainsKey(response.Token))
                        {
                            //Requests folder content
                            RequestFolderStructureAsync();
                        }
                        else
                        {
                            m_IsDeployCopyAcrossService = true;
                        }
                        
                        // Checks the count of the results
                        if (exceptions.Count > 0)
                        {
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskImport, exceptions);
                        }
                    }
                    else
                    {
                        // After a failed import the remembered selection is cleared, so a later
                        // folder refresh does not try to select a target that was never filled.
                        m_SelectedFolderID = string.Empty;

                        // Handles a singular TaskServiceOperation.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskImport, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to the server and shows a non-modal message box if the exception policy requires notification.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // Asks the GUI to output an error message.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "ImportTasksResponseAsync"), true);
            }
        }

        /// <summary>
        /// Receives the response asynchronously from a call to "LicenseRequestMessage".
        /// </summary>
        /// <param name="response">The response object containing the response from the server.</param>
        public void LicenseResponseAsync(LicenseResponseMessage response)
        {
        }
        #endregion
    }
}
