/*
 * Provides the OperationManager's custom event accessors with their Raise helpers, and the
 * callbacks that handle asynchronous task-service replies for folder, task, backup and dequeue
 * operations. Each accessor replaces its private handler field through a compare-and-exchange
 * retry loop, so concurrent subscribe and unsubscribe calls do not overwrite each other. Each
 * response callback first resolves a host name from the reply's token for error output, then lets
 * IsValidAsyncResponse decide whether the reply is acted on at all. Successful replies update the
 * shared TreeContent or ListContent collections under a lock, or trigger a refresh or reload,
 * while failed results go to HandleTaskServiceOperationResult. Exceptions thrown inside a
 * callback's try block are passed to ExceptionManager and echoed through RaiseShowOutputMessage
 * rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using BelveNex.Messages.WCF.AMTS;
using BelveNex.Constructs.v10;
using BelveNex.Triggers.Stock.Runtime;
using BelveNex.Resources.AMTA.Managers;
using BelveNex.Utilities.v10;
using BelveNex.Communications.Client.AMTS;

namespace BelveNex.AMTA.Managers
{
    public partial class OperationManager : IAMTSClient
    {
        #region Events

        /// <summary>
        /// Passes the title and message list to every ShowErrorMessages subscriber; with no
        /// subscribers the call does nothing.
        /// </summary>
        protected void RaiseShowErrorMessages(string title, List<string> messages)
        {
            if (ShowErrorMessages != null) ShowErrorMessages(title, messages);
        }


        /// <summary>
        /// Subscriptions are kept in m_SetAppCursorHandler instead of a compiler-generated field,
        /// which is why RaiseSetAppCursor reads that field directly.
        /// </summary>
        public event SetAppCursorDelegate SetAppCursor
        {
            // Lock-free add: snapshot the field, build a combined delegate from the snapshot, and
            // publish it only if the field still holds that snapshot. CompareExchange returns
            // whatever value it found, so a mismatch means another thread changed the field first
            // and the loop retries from that newer value.
            add
            {
                SetAppCursorDelegate current;
                SetAppCursorDelegate snapshot;
                current = m_SetAppCursorHandler;
                // Example: thread A snapshots H while thread B publishes H+X. A's exchange then
                // returns H+X, which differs from H, so A recombines from H+X and ends with H+X+A
                // instead of discarding B's subscription.
                do
                {
                    snapshot = current;
                    // Delegate.Combine builds a new delegate and leaves snapshot untouched, so a
                    // failed exchange can simply be retried. When snapshot is null, the result is
                    // just value.
                    SetAppCursorDelegate updated = (SetAppCursorDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<SetAppCursorDelegate>(ref m_SetAppCursorHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            // Removal uses the same retry loop. Delegate.Remove drops the last occurrence of value
            // from the invocation list and returns the list unchanged if value was never added. It
            // returns null once the final handler is gone.
            remove
            {
                SetAppCursorDelegate current;
                SetAppCursorDelegate snapshot;
                current = m_SetAppCursorHandler;
                do
                {
                    snapshot = current;
                    SetAppCursorDelegate updated = (SetAppCursorDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<SetAppCursorDelegate>(ref m_SetAppCursorHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Invokes every SetAppCursor subscriber with the busy flag, or does nothing when none are
        /// attached. Handlers run synchronously on the calling thread, so an exception in one skips
        /// the remaining handlers and reaches the caller.
        /// </summary>
        protected void RaiseSetAppCursor(bool isBusyCursor)
        {
            if (m_SetAppCursorHandler != null) m_SetAppCursorHandler(isBusyCursor);
            
        }


        /// <summary>
        /// Uses the same compare-and-exchange subscription scheme as SetAppCursor, backed by
        /// m_HolidayFileReceivedHandler.
        /// </summary>
        public event HolidayFileReceivedDelegate HolidayFileReceived
        {
            add
            {
                HolidayFileReceivedDelegate current;
                HolidayFileReceivedDelegate snapshot;
                current = m_HolidayFileReceivedHandler;
                do
                {
                    snapshot = current;
                    HolidayFileReceivedDelegate updated = (HolidayFileReceivedDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<HolidayFileReceivedDelegate>(ref m_HolidayFileReceivedHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                HolidayFileReceivedDelegate current;
                HolidayFileReceivedDelegate snapshot;
                current = m_HolidayFileReceivedHandler;
                do
                {
                    snapshot = current;
                    HolidayFileReceivedDelegate updated = (HolidayFileReceivedDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<HolidayFileReceivedDelegate>(ref m_HolidayFileReceivedHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Hands the holiday file content string to subscribers as received, without parsing or
        /// checking it.
        /// </summary>
        protected void RaiseHolidayFileReceived(string holidayFileContent)
        {
            if (m_HolidayFileReceivedHandler != null) m_HolidayFileReceivedHandler(holidayFileContent);
            
        }


        /// <summary>
        /// Subscribers registered here are stored in m_ChangeExecutedTaskPropertiesHandler through
        /// the same retry loop.
        /// </summary>
        public event ChangeExecutedTaskPropertiesDelegate ChangeExecutedTaskProperties
        {
            add
            {
                ChangeExecutedTaskPropertiesDelegate current;
                ChangeExecutedTaskPropertiesDelegate snapshot;
                current = m_ChangeExecutedTaskPropertiesHandler;
                do
                {
                    snapshot = current;
                    ChangeExecutedTaskPropertiesDelegate updated = (ChangeExecutedTaskPropertiesDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<ChangeExecutedTaskPropertiesDelegate>(ref m_ChangeExecutedTaskPropertiesHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                ChangeExecutedTaskPropertiesDelegate current;
                ChangeExecutedTaskPropertiesDelegate snapshot;
                current = m_ChangeExecutedTaskPropertiesHandler;
                do
                {
                    snapshot = current;
                    ChangeExecutedTaskPropertiesDelegate updated = (ChangeExecutedTaskPropertiesDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<ChangeExecutedTaskPropertiesDelegate>(ref m_ChangeExecutedTaskPropertiesHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Forwards a single TaskServiceObjectInformationConstruct to subscribers. Any change a
        /// handler makes to it is made on the object the caller passed in.
        /// </summary>
        protected void RaiseChangeExecutedTaskProperties(TaskServiceObjectInformationConstruct taskInfo)
        {
            if (m_ChangeExecutedTaskPropertiesHandler != null) m_ChangeExecutedTaskPropertiesHandler(taskInfo);
            
        }


        /// <summary>
        /// Subscriptions for this parameterless notification are kept in
        /// m_SetSystemTriggeringStateFinishedHandler.
        /// </summary>
        public event SetSystemTriggeringStateFinishedDelegate SetSystemTriggeringStateFinished
        {
            add
            {
                SetSystemTriggeringStateFinishedDelegate current;
                SetSystemTriggeringStateFinishedDelegate snapshot;
                current = m_SetSystemTriggeringStateFinishedHandler;
                do
                {
                    snapshot = current;
                    SetSystemTriggeringStateFinishedDelegate updated = (SetSystemTriggeringStateFinishedDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<SetSystemTriggeringStateFinishedDelegate>(ref m_SetSystemTriggeringStateFinishedHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                SetSystemTriggeringStateFinishedDelegate current;
                SetSystemTriggeringStateFinishedDelegate snapshot;
                current = m_SetSystemTriggeringStateFinishedHandler;
                do
                {
                    snapshot = current;
                    SetSystemTriggeringStateFinishedDelegate updated = (SetSystemTriggeringStateFinishedDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<SetSystemTriggeringStateFinishedDelegate>(ref m_SetSystemTriggeringStateFinishedHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Carries no data; subscribers learn only that the call happened.
        /// </summary>
        protected void RaiseSetSystemTriggeringStateFinished()
        {
            if (m_SetSystemTriggeringStateFinishedHandler != null) m_SetSystemTriggeringStateFinishedHandler();
            
        }


        /// <summary>
        /// Subscriptions are kept in m_ShowWindowProgressCircleHandler through the same exchange
        /// loop.
        /// </summary>
        public event ShowWindowProgressCircleDelegate ShowWindowProgressCircle
        {
            add
            {
                ShowWindowProgressCircleDelegate current;
                ShowWindowProgressCircleDelegate snapshot;
                current = m_ShowWindowProgressCircleHandler;
                do
                {
                    snapshot = current;
                    ShowWindowProgressCircleDelegate updated = (ShowWindowProgressCircleDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<ShowWindowProgressCircleDelegate>(ref m_ShowWindowProgressCircleHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                ShowWindowProgressCircleDelegate current;
                ShowWindowProgressCircleDelegate snapshot;
                current = m_ShowWindowProgressCircleHandler;
                do
                {
                    snapshot = current;
                    ShowWindowProgressCircleDelegate updated = (ShowWindowProgressCircleDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<ShowWindowProgressCircleDelegate>(ref m_ShowWindowProgressCircleHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// BackupResponseAsync and CancelBackupRestoreResponseAsync call this with false from their
        /// finally blocks. Subscribers are therefore told to hide the indicator whether those
        /// replies succeed, fail, are rejected or throw.
        /// </summary>
        protected void RaiseShowWindowProgressCircle(bool show)
        {
            if (m_ShowWindowProgressCircleHandler != null) m_ShowWindowProgressCircleHandler(show);
            
        }


        /// <summary>
        /// Subscriptions for this parameterless notification are kept in
        /// m_SetTaskServicePreferencesFinishedHandler.
        /// </summary>
        public event SetTaskServicePreferencesFinishedDelegate SetTaskServicePreferencesFinished
        {
            add
            {
                SetTaskServicePreferencesFinishedDelegate current;
                SetTaskServicePreferencesFinishedDelegate snapshot;
                current = m_SetTaskServicePreferencesFinishedHandler;
                do
                {
                    snapshot = current;
                    SetTaskServicePreferencesFinishedDelegate updated = (SetTaskServicePreferencesFinishedDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<SetTaskServicePreferencesFinishedDelegate>(ref m_SetTaskServicePreferencesFinishedHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                SetTaskServicePreferencesFinishedDelegate current;
                SetTaskServicePreferencesFinishedDelegate snapshot;
                current = m_SetTaskServicePreferencesFinishedHandler;
                do
                {
                    snapshot = current;
                    SetTaskServicePreferencesFinishedDelegate updated = (SetTaskServicePreferencesFinishedDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<SetTaskServicePreferencesFinishedDelegate>(ref m_SetTaskServicePreferencesFinishedHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Only notifies subscribers and passes no result value, so handlers cannot tell success
        /// from failure through this call.
        /// </summary>
        protected void RaiseSetTaskServicePreferencesFinished()
        {
            if (m_SetTaskServicePreferencesFinishedHandler != null) m_SetTaskServicePreferencesFinishedHandler();
            
        }

        
        /// <summary>
        /// Subscriptions are kept in m_LicenseReceivedHandler through the same compare-and-exchange
        /// loop.
        /// </summary>
        public event LicenseReceivedDelegate LicenseReceived
        {
            add
            {
                LicenseReceivedDelegate current;
                LicenseReceivedDelegate snapshot;
                current = m_LicenseReceivedHandler;
                do
                {
                    snapshot = current;
                    LicenseReceivedDelegate updated = (LicenseReceivedDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<LicenseReceivedDelegate>(ref m_LicenseReceivedHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                LicenseReceivedDelegate current;
                LicenseReceivedDelegate snapshot;
                current = m_LicenseReceivedHandler;
                do
                {
                    snapshot = current;
                    LicenseReceivedDelegate updated = (LicenseReceivedDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<LicenseReceivedDelegate>(ref m_LicenseReceivedHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
        }

        /// <summary>
        /// Forwards the connection ID, the changed flag and the computer name unchanged, in that
        /// order.
        /// </summary>
        protected void RaiseLicenseReceived(string connectionID, bool isChanged, string computerName)
        {
            if (m_LicenseReceivedHandler != null) m_LicenseReceivedHandler(connectionID, isChanged, computerName);
            
        }



        /// <summary>
        /// Subscriptions are kept in m_LicensingCallFailedHandler through the same
        /// compare-and-exchange loop.
        /// </summary>
        public event LicensingCallFailedDelegate LicensingCallFailed
        {
            add
            {
                LicensingCallFailedDelegate current;
                LicensingCallFailedDelegate snapshot;
                current = m_LicensingCallFailedHandler;
                do
                {
                    snapshot = current;
                    LicensingCallFailedDelegate updated = (LicensingCallFailedDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<LicensingCallFailedDelegate>(ref m_LicensingCallFailedHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                LicensingCallFailedDelegate current;
                LicensingCallFailedDelegate snapshot;
                current = m_LicensingCallFailedHandler;
                do
                {
                    snapshot = current;
                    LicensingCallFailedDelegate updated = (LicensingCallFailedDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<LicensingCallFailedDelegate>(ref m_LicensingCallFailedHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Passes the connection ID, computer name and message in that order. Two of the three
        /// parameters are strings of the same kind, so callers must keep the order straight.
        /// </summary>
        protected void RaiseLicensingCallFailed(string connectionID, string computerName, string message)
        {
            if (m_LicensingCallFailedHandler != null) m_LicensingCallFailedHandler(connectionID, computerName, message);
            
        }


        /// <summary>
        /// Subscriptions are kept in m_TrialLicenseKeyReceivedHandler through the same
        /// compare-and-exchange loop.
        /// </summary>
        public event TrialLicenseKeyReceivedDelegate TrialLicenseKeyReceived
        {
            add
            {
                TrialLicenseKeyReceivedDelegate current;
                TrialLicenseKeyReceivedDelegate snapshot;
                current = m_TrialLicenseKeyReceivedHandler;
                do
                {
                    snapshot = current;
                    TrialLicenseKeyReceivedDelegate updated = (TrialLicenseKeyReceivedDelegate)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<TrialLicenseKeyReceivedDelegate>(ref m_TrialLicenseKeyReceivedHandler, updated, snapshot);
                }
                while(current != snapshot);
            }
            remove
            {
                TrialLicenseKeyReceivedDelegate current;
                TrialLicenseKeyReceivedDelegate snapshot;
                current = m_TrialLicenseKeyReceivedHandler;
                do
                {
                    snapshot = current;
                    TrialLicenseKeyReceivedDelegate updated = (TrialLicenseKeyReceivedDelegate)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<TrialLicenseKeyReceivedDelegate>(ref m_TrialLicenseKeyReceivedHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Passes the trial keys as one string, exactly as the caller supplied it.
        /// </summary>
        protected void RaiseTrialLicenseKeyReceived(string connectionID, string trialKeys)
        {
            if (m_TrialLicenseKeyReceivedHandler != null) m_TrialLicenseKeyReceivedHandler(connectionID, trialKeys);
            
        }

        #endregion

        /// <summary>
        /// Handles the reply to an add-folder request by attaching the returned folder to its
        /// host's branch of TreeContent and raising a tree refresh.
        /// </summary>
        public void AddFolderResponseAsync(FolderResponseMessage response)
        {
            // Starts empty so the catch block has a host name to print even if the lookup below is
            // skipped or throws.
            string hostName = string.Empty;

            try
            {
                // The host name is resolved before validation so that error output can name the
                // host. A token that is not in AuthenticatedHosts leaves the name empty.
                if (AuthenticatedHosts.ContainsKey(response.Token)){
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                // Replies rejected by IsValidAsyncResponse are dropped without any message or
                // state change.
                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        FolderConstruct returnedFolder;
                        returnedFolder = response.Folder;

                        // A ParentID equal to this fixed literal is rewritten to the host's key
                        // from AuthenticatedHosts. That same key indexes TreeContent and
                        // Connections, so the folder is placed directly under its host's entry.
                        if (returnedFolder.ParentID == "{00000000-0000-0000-0000-000000000000}")
                        {
                            returnedFolder.ParentID = AuthenticatedHosts[response.Token];
                        }

                        // TreeContent is locked because this callback can run while other code
                        // reads or changes the tree. Only the list stored under this token's host
                        // key is modified.
                        lock (TreeContent)
                        {
                            TreeContent[AuthenticatedHosts[response.Token]].Add(returnedFolder);
                        }

                        // The new folder's ID is kept in m_NewFolderID, while the refresh below is
                        // raised with an empty ID and false.
                        m_NewFolderID = returnedFolder.ID;

                        RaiseTreeRefreshed(string.Empty, false);
                    }
                    else
                    {
                        // A failed top-level result is reported under the folder-add title, and
                        // nothing is added to the tree.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleFolderAdd, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes to ExceptionManager, then a message built from
                // R.ExceptionStringFormat and this method's name is shown against hostName.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "AddFolderResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles the reply to an add-task request by appending the returned task information to
        /// ListContent and raising a list refresh that names the new task.
        /// </summary>
        public void AddTaskResponseAsync(TaskResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                // Runs before validation for the same reason as in AddFolderResponseAsync, so
                // exception output can name the host.
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        TaskServiceObjectInformationConstruct returnedInformation;
                        returnedInformation = response.Information;

                        // Unlike the folder path, the ParentID rewrite happens inside the lock.
                        // The task goes into the single flat ListContent rather than a per-host
                        // list.
                        lock (ListContent)
                        {
                            if (returnedInformation.ParentID == "{00000000-0000-0000-0000-000000000000}")
                            {
                                returnedInformation.ParentID = AuthenticatedHosts[response.Token];
                            }

                            ListContent.Add(returnedInformation);
                        }

                        // The refresh carries the new task's ID and true, whereas the folder path
                        // passes an empty ID and false.
                        RaiseListRefreshed(returnedInformation.ID, true);
                    }
                    else
                    {
                        // On failure ListContent is left untouched and only the task-add error is
                        // reported.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskAdd, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "AddTaskResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles a backup reply by writing the returned Base64 payload through
        /// Base64StringToBinaryFile, then always hides the progress circle and clears
        /// m_BackupBase64String.
        /// </summary>
        public void BackupResponseAsync(BackupResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // m_BackupBase64String is passed as the second argument here and is also
                        // the value reported by the IOException message below, so it must be set
                        // before this reply arrives.
                        Base64StringToBinaryFile(response.BackupFileBase64, m_BackupBase64String);
                    }
                    else
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleBackup, response.Result);
                    }
                }
            }
            catch (System.IO.IOException ioException)
            {
                // IOException is caught before the general Exception clause. C# rejects a specific
                // catch placed after one that already covers it, so this order is required. This
                // path formats R.BackupBadPath with m_BackupBase64String instead of the method
                // name.
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ioException);
                RaiseShowOutputMessage(hostName, string.Format(R.BackupBadPath, m_BackupBase64String), true);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                // Any other exception gets the generic per-method message, just as in the other
                // callbacks.
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "BackupResponseAsync"), true);
            }
            finally
            {
                // The finally block runs on success, failure, rejection and exception alike, so
                // the progress circle is always hidden and the field always returns to empty after
                // this reply.
                RaiseShowWindowProgressCircle(false);
                m_BackupBase64String = string.Empty;
            }
        }

        /// <summary>
        /// Handles the reply to a backup or restore cancellation; a successful cancel needs no
        /// action beyond resetting state.
        /// </summary>
        public void CancelBackupRestoreResponseAsync(CancelBackupRestoreResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // Only a failed result is reported; failures use the restore title even when a
                    // backup was being cancelled.
                    if (response.Result != TaskServiceOperationResult_t.Success)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleRestore, response.Result);
                    }

                    // Cleared for every accepted reply, successful or not. A rejected reply or an
                    // earlier exception leaves the field as it was, unlike BackupResponseAsync,
                    // which clears it in finally.
                    m_BackupBase64String = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "CancelBackupRestoreResponseAsync"), true);
            }
            finally
            {
                // Hiding the progress circle sits in finally, so it happens even when the field
                // above is not cleared.
                RaiseShowWindowProgressCircle(false);
            }
        }

        /// <summary>
        /// Handles a copy-tasks reply, reporting failures either for the whole request or for
        /// individual tasks.
        /// </summary>
        public void CopyTasksResponseAsync(CopyTasksResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {

                    // Results come at two levels: a failed top-level Result is reported once,
                    // while a successful one can still carry per-task failures in PerTaskResults.
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        // Example: with a top-level Success and three PerTaskResults entries of
                        // which one failed, errorResults ends with that one entry, which is
                        // reported as a list. If all three succeed, the list stays empty and
                        // nothing is shown.
                        List<TaskServiceOperationResultConstruct> errorResults = new List<TaskServiceOperationResultConstruct>();

                        foreach (TaskServiceOperationResultConstruct currentResult in response.PerTaskResults)
                        {
                            if (currentResult.Result != TaskServiceOperationResult_t.Success)
                            {
                                errorResults.Add(currentResult);
                            }
                        }

                        // No tree or list refresh is raised after a copy in this callback,
                        // whatever the outcome.
                        if (errorResults.Count > 0)
                        {
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskCopy, errorResults);
                        }
                    }
                    else
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskCopy, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "CopyTasksResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles a delete-folders reply by reloading the host's folder structure and then
        /// reporting any folders that could not be deleted.
        /// </summary>
        public void DeleteFoldersResponseAsync(DeleteFoldersResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        List<TaskServiceOperationResultConstruct> errorResults = new List<TaskServiceOperationResultConstruct>();

                        // Per-folder results use the same TaskServiceOperationResultConstruct type
                        // as per-task ones, so the same reporting overload serves both.
                        foreach (TaskServiceOperationResultConstruct currentResult in response.PerFolderResults)
                        {
                            if (currentResult.Result != TaskServiceOperationResult_t.Success)
                            {
                                errorResults.Add(currentResult);
                            }
                        }

                        // The structure is requested again before errors are shown, so the tree
                        // reloads even when only some folders were deleted. The call passes the
                        // Connections entry for this token and an empty string.
                        RequestFolderStructureAsync(Connections[AuthenticatedHosts[response.Token]],string.Empty);

                        if (errorResults.Count > 0)
                        {
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleFolderDelete, errorResults);
                        }
                    }
                    else
                    {
                        // When the whole request failed, no reload is requested, so the tree keeps
                        // its current content.
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleFolderDelete, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DeleteFoldersResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles a delete-tasks reply; unlike folder deletion, it raises a local tree refresh
        /// instead of requesting the structure from the service again.
        /// </summary>
        public void DeleteTasksResponseAsync(DeleteTasksResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        List<TaskServiceOperationResultConstruct> errorResults = new List<TaskServiceOperationResultConstruct>();

                        foreach (TaskServiceOperationResultConstruct currentResult in response.PerTaskResults)
                        {
                            if (currentResult.Result != TaskServiceOperationResult_t.Success)
                            {
                                errorResults.Add(currentResult);
                            }
                        }

                        // The refresh is raised before any per-task errors are reported, with an
                        // empty ID and false, matching the folder-add path.
                        RaiseTreeRefreshed(string.Empty, false);

                        if (errorResults.Count > 0)
                        {
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskDelete, errorResults);
                        }
                    }
                    else
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskDelete, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DeleteTasksResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles the reply to dequeuing every task. It carries only a top-level Result, so there
        /// are no per-task entries to collect.
        /// </summary>
        public void DequeueAllTasksResponseAsync(DequeueAllTasksResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    // Success needs no action here; failures are reported under the task-stop
                    // title, which all four dequeue callbacks share.
                    if (response.Result != TaskServiceOperationResult_t.Success)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DequeueAllTasksResponseAsync"), true);
            }
        }

        /// <summary>
        /// Matches DequeueAllTasksResponseAsync except for the message type and the method name
        /// used in exception output.
        /// </summary>
        public void DequeueAndRunAllTasksResponseAsync(DequeueAndRunAllTasksResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result != TaskServiceOperationResult_t.Success)
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DequeueAndRunAllTasksResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles a dequeue-and-run reply for selected tasks, collecting per-task failures as
        /// CopyTasksResponseAsync does.
        /// </summary>
        public void DequeueAndRunTasksResponseAsync(DequeueAndRunTasksResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        List<TaskServiceOperationResultConstruct> errorResults = new List<TaskServiceOperationResultConstruct>();

                        foreach (TaskServiceOperationResultConstruct currentResult in response.PerTaskResults)
                        {
                            if (currentResult.Result != TaskServiceOperationResult_t.Success)
                            {
                                errorResults.Add(currentResult);
                            }
                        }

                        // Only failed entries are reported; when every task succeeded, no message
                        // is shown and no refresh is raised.
                        if (errorResults.Count > 0)
                        {
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, errorResults);
                        }
                    }
                    else
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DequeueAndRunTasksResponseAsync"), true);
            }
        }

        /// <summary>
        /// Handles a dequeue reply for selected tasks. Its structure matches
        /// DequeueAndRunTasksResponseAsync, and both report under the task-stop title.
        /// </summary>
        public void DequeueTasksResponseAsync(DequeueTasksResponseMessage response)
        {
            string hostName = string.Empty;

            try
            {
                if (AuthenticatedHosts.ContainsKey(response.Token))
                {
                    hostName = Connections[AuthenticatedHosts[response.Token]].HostName;
                }

                if (IsValidAsyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.Success)
                    {
                        List<TaskServiceOperationResultConstruct> errorResults = new List<TaskServiceOperationResultConstruct>();

                        foreach (TaskServiceOperationResultConstruct currentResult in response.PerTaskResults)
                        {
                            if (currentResult.Result != TaskServiceOperationResult_t.Success)
                            {
                                errorResults.Add(currentResult);
                            }
                        }

                        // Failed per-task entries are reported together in one call rather than
                        // one message per task.
                        if (errorResults.Count > 0)
                        {
                            HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, errorResults);
                        }
                    }
                    else
                    {
                        HandleTaskServiceOperationResult(R.TaskServiceOperationWindowTitleTaskStop, response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DequeueTasksResponseAsync"), true);
            }
        }
    }
}
