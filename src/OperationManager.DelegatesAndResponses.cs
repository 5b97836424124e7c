using System;
using System.IO;
using System.Windows;
using BelveNex.Resources.AMTA;
using System.ServiceModel;
using BelveNex.Utilities.v10;
using System.Collections.Generic;
using System.Collections;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Constructs.v10.Licensing;
using BelveNex.Communications.Client.AMTS;
using System.Windows.Forms;
using System.Net.Sockets;
using R = BelveNex.Resources.AMTA.Managers.R;

namespace BelveNex.AMTA.Managers
{
    public partial class OperationManager : IAMTSClient
    {
        #region Delegates

        /// <summary>
        /// Signatures for the notifications raised toward the UI; in the handlers below,
        /// connectionID arguments come from connection.ID or AuthenticatedHosts, while hostName and
        /// computerName carry the connection's HostName for display.
        /// </summary>
        public delegate void AMTSMessageReceivedDelegate(string computerName, TaskServiceMessageConstruct message, string errorMessage);
        public delegate void AuditEventsReceivedDelegate(string connectionID, ArrayList events);
        public delegate void ChangeExecutedTaskPropertiesDelegate(TaskServiceObjectInformationConstruct taskInfo);
        public delegate void ConnectionAuthenticatedDelegate(string connectionID);
        public delegate void ConnectionBrokenDelegate(string connectionID, string hostName);
        public delegate void ConnectionFailedDelegate(string hostName, string message);
        public delegate void ConnectionNotAuthenticatedDelegate(string hostName, int hostPort);
        public delegate void DesktopPreferencesSavedDelegate();
        public delegate void HolidayFileReceivedDelegate(string holidayFileContent);
        /// <summary>
        /// isChanged is computed by the license handlers as "the stored license key differs from
        /// the one just received", so a re-applied identical key arrives as false.
        /// </summary>
        public delegate void LicenseReceivedDelegate(string connectionID, bool isChanged, string computerName);
        public delegate void LicensingCallFailedDelegate(string connectionID, string computerName, string message);
        /// <summary>
        /// The handlers below pass isRename true only after a Name_Exists result, to put the item
        /// back into rename mode, and false for a plain refresh after a successful change.
        /// </summary>
        public delegate void ListRefreshedDelegate(string selectedID, bool isRename);
        public delegate void LogEventsReceivedFinishedDelegate(string connectionID);
        public delegate void RecursiveFolderContentRefreshedDelegate(string connectionID, List<TaskServiceObjectInformationBriefConstruct> content);
        public delegate void RemoteConnectionNotSetDelegate(string hostName);
        public delegate void RunningTasksReceivedDelegate(AMConnection connection, ArrayList tasks);
        public delegate void ScheduledRunDatesReceivedDelegate(string connectionID, ArrayList events);
        public delegate void ScheduledRunDatesReceivedFinishedDelegate(string connectionID);
        public delegate void SetAppCursorDelegate(bool isBusyCursor);
        public delegate void SetSystemTriggeringStateFinishedDelegate();
        public delegate void SetTaskServicePreferencesFinishedDelegate();
        public delegate void ShowErrorMessageDelegate(string title, string message);
        public delegate void ShowErrorMessagesDelegate(string title, List<string> messages);
        public delegate void ShowOutputMessageDelegate(string computerName, string message, bool isError);
        public delegate void ShowTaskExecutionErrorWindowDelegate(AMConnection connection, ManagedTaskErrorRecordConstruct managedTaskErrorRecordConstruct);
        public delegate void ShowWindowProgressCircleDelegate(bool show);
        public delegate void SystemEventsReceivedDelegate(string connectionID, ArrayList events);
        public delegate void TaskEventsReceivedDelegate(string connectionID, ArrayList events);
        public delegate void TaskServiceInformationRefreshedDelegate(string connectionID, TaskServiceInformationConstruct taskServiceInformation);
        /// <summary>
        /// selectedID is passed as an empty string by every tree refresh raised in this file; only
        /// the list refresh receives a concrete ID.
        /// </summary>
        public delegate void TreeRefreshedDelegate(string selectedID, bool isRename);
        public delegate void TrialLicenseKeyReceivedDelegate(string connectionID, string trialKeys);
        public delegate void ValidationInfoReceivedDelegate(LicenseValidationResult licenseResult, ProductSKU product);

        #endregion Delegates

        #region Response

        #region Modify Folder
        /// <summary>
        /// method delegate
        /// </summary>
        /// <param name="response"></param>
        public void ModifyFolderResponseAsync(FolderResponseMessage response)
        {
            // initial
            string hostName = string.Empty;
            // Declared outside the try so it stays in scope for the success branch; it only
            // receives a value when the response token is a known authenticated host.
            AMConnection connection;

            try
            {
                // Explicit null assignment keeps the variable definitely assigned for the
                // connection.ID read in the success branch.
                connection = null;

                // AuthenticatedHosts maps the response token to a key of Connections; the host
                // name found here is used only to label output messages, including the one in the
                // catch block.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    connection = Connections[AuthenticatedHosts[response.Token]];
                    hostName = connection.HostName;
                }

                // Responses that fail IsValidAsyncResponse are dropped here without any message
                // from this method.
                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Operation_Successful)
                    {
                        var connectionId = connection.ID;

                        // update TreeContent
                        if (TreeContent.ContainsKey(connectionId))
                        {
                            var found = false;
                            // The ContainsKey test runs before the lock, while the search and
                            // replacement run under the lock on TreeContent so the per-connection
                            // list is not changed by another thread holding the same lock
                            // mid-scan.
                            lock (TreeContent)
                            {
                                // Linear scan over the connection's cached folders; only the first
                                // entry whose ID matches the returned folder is replaced.
                                for (var i = 0; i < TreeContent[connectionId].Count; i++)
                                {
                                    if (TreeContent[connectionId][i].ID != response.Folder.ID)
                                    {
                                        continue;
                                    }

                                    // A ParentID equal to the all-zero GUID is rewritten to the
                                    // connection ID before caching, so the cached folder points at
                                    // its connection instead of the empty GUID; this changes the
                                    // response object itself.
                                    if (response.Folder.ParentID == "{00000000-0000-0000-0000-000000000000}")
                                    {
                                        response.Folder.ParentID = connectionId;
                                    }

                                    // The server's folder object replaces the cached one
                                    // wholesale, so every changed property, including a new name,
                                    // is taken from the response.
                                    TreeContent[connectionId][i] = response.Folder;

                                    found = true;
                                    break;
                                }
                            }

                            // A folder not found in the cache changes nothing and triggers no tree
                            // refresh.
                            if (found)
                            {
                                // send to TreeView.Refresh
                                RaiseTreeRefreshed(string.Empty, false);
                            }
                        }
                    }
                    else if (response.Result == TaskServiceOperationResult_t.Name_Exists)
                    {
                        // error window
                        RaiseShowErrorMessage(R.TaskServiceOperationWindowTitleFolderModify,
                            R.TaskServiceOperationResultNameExistsFolder);

                        // m_RenamedListFolderID is set by every folder rename: empty when it
                        // started from the tree, so the tree is sent back into rename mode, and
                        // the folder's ID when it started from the list view, which is then sent
                        // back into rename mode on that folder.
                        if (string.IsNullOrEmpty(m_RenamedListFolderID))
                        {
                            RaiseTreeRefreshed(string.Empty, true); // try again
                        }
                        else
                        {
                            // send to ListView.Refresh
                            RaiseListRefreshed(m_RenamedListFolderID, true); // try again
                            // Cleared after use so a later rename that starts from the tree is not
                            // sent back into list rename mode with a stale folder ID.
                            m_RenamedListFolderID = string.Empty;
                        }
                    }
                    else
                    {
                        // Any result other than success or a name clash goes to the generic result
                        // handler.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleFolderModify,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                // hostName is still empty here if the exception happened before the token lookup
                // finished or the token was unknown.
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "ModifyFolderResponseAsync"), true);
            }
        }

        #endregion Modify Folder

        #region Modify Task

        /// <summary>
        /// Same pattern as the folder handler, but works on the flat ListContent list and recovers
        /// the original request to learn which task to put back into rename mode.
        /// </summary>
        public void ModifyTaskResponseAsync(TaskResponseMessage response)
        {
            // initial
            var hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    // Only the host name is kept; the connection key is looked up again from
                    // AuthenticatedHosts when a parent ID needs rewriting.
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }
                // Holds the ID of the task carried by the original request, so a name clash can
                // reopen rename on that task even though the response carries no usable task data.
                var listId = string.Empty;

                // m_AsyncSentMessages is keyed by outgoing message ID and ResponseToMessageID
                // links this reply to its request; the entry is cast to TaskRequestMessage, and
                // when no entry exists listId stays empty.
                if (response != null && m_AsyncSentMessages.ContainsKey(response.ResponseToMessageID))
                {
                    listId = ((TaskRequestMessage)m_AsyncSentMessages[response.ResponseToMessageID]).Task.ID;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Operation_Successful)
                    {
                        // update ListContent
                        var found = false;
                        // ListContent is one list for the current view rather than a
                        // per-connection dictionary, and it is locked for the search and
                        // replacement.
                        lock (ListContent)
                        {
                            for (var i = 0; i < ListContent.Count; i++)
                            {
                                if (ListContent[i].ID != response.Information.ID)
                                {
                                    continue;
                                }

                                // The all-zero GUID parent is rewritten to the connection key
                                // taken from AuthenticatedHosts, mirroring the folder handler's
                                // use of the connection ID.
                                if (response.Information.ParentID == "{00000000-0000-0000-0000-000000000000}")
                                {
                                    response.Information.ParentID = AuthenticatedHosts[response.Token];
                                }

                                // The returned task information replaces the cached entry as a
                                // whole.
                                ListContent[i] = response.Information;

                                found = true;
                                break;
                            }
                        }

                        // The refresh is raised only when the task was in the cached list, and
                        // passes the task's ID as the selected ID.
                        if (found)
                        {
                            // send to ListView.Refresh
                            RaiseListRefreshed(response.Information.ID, false);
                        }
                    }
                    else if (response.Result == TaskServiceOperationResult_t.Name_Exists)
                    {
                        // error window
                        RaiseShowErrorMessage(R.TaskServiceOperationWindowTitleTaskModify,
                            R.TaskServiceOperationResultNameExistsTask);

                        // listId comes from the tracked request; if the request was not found, the
                        // list is refreshed in rename mode with an empty ID.
                        RaiseListRefreshed(listId, true); // try again
                    }
                    else
                    {
                        // Every result other than success or a name clash goes to the generic
                        // result handler under the task-modify title.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskModify,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "ModifyTaskResponseAsync"), true);
            }
        }

        #endregion Modify Task

        #region Move Task

        /// <summary>
        /// A move request covers several tasks, so an overall success can still contain per-task
        /// failures that must be shown separately.
        /// </summary>
        public void MoveTasksResponseAsync(MoveTasksResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Invalid responses produce no message and no refresh here.
                if (IsValidAsyncResponse(response))
                {
                    // The switch separates the overall outcome: success leads to inspecting
                    // per-task results, anything else is reported as a single result.
                    switch (response.Result)
                    {
                        case TaskServiceOperationResult_t.Operation_Successful:
                        {
                            // Collects only the entries whose result is not Operation_Successful;
                            // for example, three moved tasks with one Name_Exists entry yield a
                            // one-item list.
                            List<TaskServiceOperationResultConstruct> errors = new List<TaskServiceOperationResultConstruct>();

                            foreach (TaskServiceOperationResultConstruct taskResult in response.PerTaskResults)
                            {
                                if (taskResult.Result != TaskServiceOperationResult_t.Operation_Successful)
                                {
                                    errors.Add(taskResult);
                                }
                            }

                            // The list overload of the result handler is called only when at least
                            // one task failed, so a fully successful move shows nothing.
                            if(errors.Count > 0)
                            {
                                HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskMove, errors);
                            }

                            break;
                        }
                        // Every overall result other than Operation_Successful is reported as one
                        // result under the move title, and per-task results are not examined.
                        default:
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskMove, response.Result);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "MoveTasksResponseAsync"), true);
            }
        }

        #endregion Move Task

        #region Restore

        /// <summary>
        /// Only failures are reported; a successful restore raises no refresh from this method.
        /// </summary>
        public void RestoreResponseAsync(RestoreResponseMessage response)
        {
            // initial
            var hostName = string.Empty;

            // The finally block hides the progress circle on every path, including invalid
            // responses and caught exceptions.
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // Success is silent; any other result is shown by the generic handler under
                    // the restore title.
                    if (response.Result != TaskServiceOperationResult_t.Operation_Successful)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleRestore,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "RestoreResponseAsync"), true);
            }
            finally
            {
                // Wait Indicator
                RaiseShowWindowProgressCircle(false);
            }
        }

        #endregion Restore

        #region Run

        /// <summary>
        /// Run results use their own enum, and failures go to the output messages rather than the
        /// result handler's window.
        /// </summary>
        public void RunTaskResponseAsync(RunTaskResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // Both Task_Launched and Message_Sent_To_Local_User count as success; every
                    // other run result is shown as its localized enum field name, flagged as an
                    // error, for this host.
                    if (response.Result != TaskRunRequestResult_t.Task_Launched &&
                        response.Result != TaskRunRequestResult_t.Message_Sent_To_Local_User)
                    {
                        // send to Messages.xaml
                        RaiseShowOutputMessage(hostName,
                            LocalizedEnumConverter.GetLocalizedFieldName(response.Result), true);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "RunTaskResponseAsync"), true);
            }
        }

        #endregion Run

        #region Set Enabled

        /// <summary>
        /// Like the move and stop handlers, an overall success may carry per-task failures, but
        /// this handler also refreshes the tree after success.
        /// </summary>
        public void SetEnabledStateOfTasksResponseAsync(SetEnabledStateOfTasksResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // On overall success the per-task results are split out so the refresh happens
                    // even if some tasks could not change state.
                    if (response.Result == TaskServiceOperationResult_t.Operation_Successful)
                    {
                        List<TaskServiceOperationResultConstruct> errors = new List<TaskServiceOperationResultConstruct>();

                        foreach (TaskServiceOperationResultConstruct taskResult in response.PerTaskResults)
                        {
                            if (taskResult.Result != TaskServiceOperationResult_t.Operation_Successful)
                            {
                                errors.Add(taskResult);
                            }
                        }
                        // refresh
                        RaiseTreeRefreshed(string.Empty, false);

                        if(errors.Count > 0)
                        {
                            // Per-task failures are reported under the task-modify title, the same
                            // title used for overall failures below.
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskModify, errors);
                        }
                    }
                    else
                    {
                        // An overall failure is reported once and no tree refresh is raised.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskModify,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "SetEnabledStateOfTasksResponseAsync"), true);
            }
        }

        #endregion Set Enabled

        #region Set Encrypted

        /// <summary>
        /// Success is silent; only a failing result is shown, under the task-modify title.
        /// </summary>
        public void SetEncryptedStateOfTaskResponseAsync(SetEncryptedStateOfTaskResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result != TaskServiceOperationResult_t.Operation_Successful)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskModify,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "SetEncryptedStateOfTaskResponseAsync"), true);
            }
        }

        #endregion Set Encrypted

        #region Set Holiday File

        /// <summary>
        /// The holiday response carries a plain bool instead of an operation result.
        /// </summary>
        public void SetHolidayFileResponseAsync(SetHolidayFileResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // A false result is translated into Invalid_Holiday_File so the generic
                    // handler can show its usual text for that case.
                    if (!response.Result)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleHolidaySet,
                            TaskServiceOperationResult_t.Invalid_Holiday_File);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "SetHolidayFileResponseAsync"), true);
            }
        }

        #endregion Set Holiday File

        #region Set Triggering State

        /// <summary>
        /// The finished notification in the finally block lets waiting UI continue on every path,
        /// including invalid responses and exceptions.
        /// </summary>
        public void SetSystemTriggeringStateResponseAsync(SetSystemTriggeringStateResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // Only a failing result produces a message; success is reported solely through
                    // the finished notification.
                    if (response.Result != TaskServiceOperationResult_t.Operation_Successful)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTriggeringState,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "SetSystemTriggeringStateResponseAsync"), true);
            }
            finally
            {
                // Wait Indicator
                RaiseSetSystemTriggeringStateFinished();
            }
        }

        #endregion Set Triggering State

        #region Preferences

        /// <summary>
        /// Unlike the triggering handler, the finished notification here sits inside the validity
        /// check rather than in a finally block.
        /// </summary>
        public void SetTaskServicePreferencesResponseAsync(SetTaskServicePreferencesResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // Any error window is requested before the finished notification is raised.
                    if (response.Result != TaskServiceOperationResult_t.Operation_Successful)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitlePreferencesSet,
                            response.Result);
                    }

                    // Raised for every valid response, success or failure, but not for an invalid
                    // response or after an exception.
                    RaiseSetTaskServicePreferencesFinished();
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "SetTaskServicePreferencesResponseAsync"), true);
            }
        }

        #endregion Preferences

        #region Set Steps

        /// <summary>
        /// Saving steps reports only failures, under the save-step title; success needs no further
        /// action here.
        /// </summary>
        public void SetTaskStepsResponseAsync(SetTaskStepsResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result != TaskServiceOperationResult_t.Operation_Successful)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskSaveStep,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "SetTaskStepsResponseAsync"), true);
            }
        }

        #endregion Set Steps

        #region Stop All Running Tasks

        /// <summary>
        /// The stop-all response has no per-task results, so only the overall result is checked.
        /// </summary>
        public void StopAllRunningTasksResponseAsync(StopAllRunningTasksResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result != TaskServiceOperationResult_t.Operation_Successful)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop,
                            response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "StopAllRunningTasksResponseAsync"), true);
            }
        }

        #endregion Stop All Running Tasks

        #region Stop Running Tasks

        /// <summary>
        /// Same per-task error collection as the move handler, with the stop title.
        /// </summary>
        public void StopRunningTasksResponseAsync(StopRunningTasksResponseMessage response)
        {
            // initial
            var hostName = string.Empty;
            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    switch (response.Result)
                    {
                        case TaskServiceOperationResult_t.Operation_Successful:
                            {
                                // Gathers only the per-task entries that did not succeed; the list
                                // stays empty when every task stopped.
                                List<TaskServiceOperationResultConstruct> errors = new List<TaskServiceOperationResultConstruct>();

                                foreach (TaskServiceOperationResultConstruct taskResult in response.PerTaskResults)
                                {
                                    if (taskResult.Result != TaskServiceOperationResult_t.Operation_Successful)
                                    {
                                        errors.Add(taskResult);
                                    }
                                }

                                // With no failed entries, nothing is shown for a successful stop.
                                if (errors.Count > 0)
                                {
                                    HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, errors);
                                }

                                break;
                            }
                        default:
                            // Any overall failure is reported as a single result and per-task
                            // results are ignored.
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, response.Result);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "StopRunningTasksResponseAsync"), true);
            }
        }

        #endregion Stop Running Tasks

        #region Task Password

        public void ValidateTaskPasswordResponseAsync(ValidateTaskPasswordResponseMessage response)
        {
        }

        #endregion Task Password

        #region Apply License Key

        /// <summary>
        /// License handlers differ from the task handlers: the validity check is nested inside the
        /// token check, so an unknown token leads straight to the cursor reset.
        /// </summary>
        public void ApplyLicenseKeyResponseAsync(ApplyLicenseKeyResponseMessage response)
        {
            // initial
            string hostName = string.Empty;

            try
            {
                AMConnection connection = null;

                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    // The connection object is kept because its stored license information is
                    // compared and then replaced.
                    connection = Connections[AuthenticatedHosts[response.Token]];
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;

                    if (IsValidAsyncResponse(response))
                    {
                        // ResponseResult is the success flag for licensing calls; true means
                        // response.LicenseKeyInfo holds the applied key.
                        if (response.ResponseResult)
                        {
                            // changed is true only when the stored key string differs from the
                            // returned one; applying the key already stored gives false.
                            bool changed = connection.LicenseKeyInfo.LicenseKey != response.LicenseKeyInfo.LicenseKey;

                            // The stored license information is replaced after the comparison, so
                            // the comparison sees the old value.
                            connection.LicenseKeyInfo = response.LicenseKeyInfo;

                            RaiseLicenseReceived(connection.ID, changed, hostName);
                        }
                        else
                        {
                            // A failed apply reports a fixed resource text rather than any text
                            // from the server.
                            RaiseLicensingCallFailed(connection.ID, hostName, BelveNex.Resources.AMTA.R.LicensesAppliedKeyFailure);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "ApplyLicenseKeyResponseAsync"), true);
            }

            // Placed after the try/catch so the busy cursor is cleared after success, failure, an
            // unknown token or a caught exception.
            RaiseSetAppCursor(false);
        }

        #endregion Apply License Key

        #region Get License Key Info

        /// <summary>
        /// Reads the license information the server returns and stores the first entry on the
        /// connection.
        /// </summary>
        public void GetLicenseKeyInfoResponseAsync(GetLicenseKeyInfoResponseMessage response)
        {
            // initial
            string hostName = string.Empty;

            try
            {
                AMConnection connection = null;

                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    connection = Connections[AuthenticatedHosts[response.Token]];
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;

                    // Besides the validity check, a null connection is skipped, so no event is
                    // raised for it.
                    if (IsValidAsyncResponse(response) && connection != null)
                    {
                        if (response.ResponseResult)
                        {
                            bool changed = false;

                            // When the server returns no entries, the stored license stays as it
                            // was and LicenseReceived is still raised with changed false.
                            if (response.LicenseKeyInfos.Count > 0)
                            {
                                // Only the first entry is used; further entries in LicenseKeyInfos
                                // are ignored.
                                LicenseKeyInfo licenseKeyInfo = (LicenseKeyInfo)response.LicenseKeyInfos[0];

                                // The comparison is done before the stored value is replaced, so a
                                // key that did not change yields false.
                                changed = connection.LicenseKeyInfo.LicenseKey != licenseKeyInfo.LicenseKey;

                                connection.LicenseKeyInfo = licenseKeyInfo;
                            }

                            RaiseLicenseReceived(connection.ID, changed, hostName);
                        }
                        else
                        {
                            // On failure the server's own error text is passed on, unlike the
                            // apply handler's fixed resource text.
                            RaiseLicensingCallFailed(connection.ID, hostName, response.ResponseErrorText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "GetLicenseKeyInfoResponseAsync"), true);
            }

            // Clears the busy cursor after the try/catch, whatever the outcome.
            RaiseSetAppCursor(false);
        }

        #endregion Get License Key Info

        #region Get Trial License Key

        /// <summary>
        /// Passes a trial key from the server to the UI; the connection's stored license
        /// information is not touched here.
        /// </summary>
        public void GetTrialLicenseKeyResponseAsync(GetTrialLicenseKeyResponseMessage response)
        {
            // initial
            string hostName = string.Empty;

            try
            {
                AMConnection connection = null;

                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    connection = Connections[AuthenticatedHosts[response.Token]];
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;

                    // An unknown token, invalid response or null connection results only in the
                    // cursor reset below.
                    if (IsValidAsyncResponse(response) && connection != null)
                    {
                        if (response.ResponseResult)
                        {
                            // The trial key string is forwarded unchanged with the connection ID.
                            RaiseTrialLicenseKeyReceived(connection.ID, response.TrialLicenseKey);
                        }
                        else
                        {
                            // A failed trial request reports the server's error text for this
                            // host.
                            RaiseLicensingCallFailed(connection.ID, hostName, response.ResponseErrorText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // exception
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);

                // send to Messages.xaml
                RaiseShowOutputMessage(hostName,
                    string.Format(R.ExceptionStringFormat, "GetTrialLicenseKeyResponseAsync"), true);
            }

            // Runs after the try/catch, so the busy cursor is cleared on every path that reaches
            // the end of the method.
            RaiseSetAppCursor(false);
        }

        #endregion Get Trial License Key

        #region Get Triggers For Task Service

        public void GetTriggersForTaskServiceResponseAsync(GetTriggersForTaskServiceResponseMessage response)
        {
        }

        #endregion Get Triggers For Task Service

        #endregion Response
    }
}
