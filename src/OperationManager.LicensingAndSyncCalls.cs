namespace BelveNex.AMTA.Managers
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using Constructs.v10;
    using Communications.Client.AMTS;
    using Managers.Dialog;
    using Messages.WCF.AMTS;
    using Utilities.v10;
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    /// AMTA managers
    /// </summary>
    public partial class OperationManager : IAMTSClient
    {
        #region Licensing
        /// <summary>
        /// REquests licenses for a given connection
        /// </summary>
        /// <param name="connectionID"></param>
        public void RequestLicenses(string connectionID)
        {
            // The indexer throws if connectionID is unknown, and this happens before the try
            // block, so the caller sees the exception instead of an output message.
            AMConnection connection = this.Connections[connectionID];

            //Check for token
            if (String.IsNullOrEmpty(connection.Token))
                return;

            //Create the message
            GetLicenseKeyInfoRequestMessage containerMessage = new GetLicenseKeyInfoRequestMessage()
            {
                Token = connection.Token
            };

            //Record it for our debugger's sake
            RecordSentMessage(containerMessage);

            //Save host name
            String connectionHostName = connection.HostName;

            //Make the call
            try
            {
                //Set...
                RaiseSetAppCursor(true);

                //Run
                connection.Proxy.GetLicenseKeyInfoAsync(containerMessage);
            }
            catch (Exception ee)
            {
                // Only an exception thrown while starting the async call lands here. In that case
                // no completion callback will come to clear the busy cursor, so it is reset here.
                // On success the cursor stays set until the callback clears it.
                RaiseSetAppCursor(false);
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "RequestLicenses"), true);
            }
        }

        /// <summary>
        /// Requests license modificaiton for a given connection
        /// </summary>
        /// <param name="newKey"></param>
        public void RequestLicenseModification(String newKey)
        {
            //Check our current connection id
            if (this.Connections.ContainsKey(this.CurrentConnectionID) == false)
                return;

            //Check for mapping token to current ID
            if (this.AuthenticatedHosts.ContainsValue(this.CurrentConnectionID) == false)
                return;

            //Get connection from current
            AMConnection connection = this.Connections[this.CurrentConnectionID];

            //Save connection hostname
            String connectionHostName = connection.HostName;

            //Check for token
            if (String.IsNullOrEmpty(connection.Token))
                return;

            //Create the message
            GetLicenseKeyInfoRequestMessage getLicenseRequestMessage = new GetLicenseKeyInfoRequestMessage()
            {
                Token = connection.Token,
                LicenseKey = newKey
            };

            //Ask first...
            GetLicenseKeyInfoResponseMessage response = connection.Proxy.GetLicenseKeyInfo(getLicenseRequestMessage);

            //Is it good?
            if (!this.IsValidSyncResponse(response))
                return;

            //Check result...
            if (response.ResponseResult == false)
            {
                // A false ResponseResult is reported through the licensing failure event rather
                // than an output message, so license-specific UI can react to it.
                RaiseLicensingCallFailed(connection.ID, connectionHostName, response.ResponseErrorText);
                return;
            }

            //Check the first result...
            if (response.LicenseKeyInfos.Count > 0)
            {
                //Get license key information
                Constructs.v10.Licensing.LicenseKeyInfo licenseKeyInfo = (Constructs.v10.Licensing.LicenseKeyInfo)response.LicenseKeyInfos[0];

                // The key is rejected locally before the EULA is shown, so the user is never asked
                // to accept terms for a key the server already marked unusable. Only the first
                // LicenseKeyInfos entry is inspected, and an empty list skips the apply silently.
                if (licenseKeyInfo.StatusFlag == Constructs.v10.Licensing.LicenseKeyStatusFlag.Invalid || licenseKeyInfo.StatusFlag == Constructs.v10.Licensing.LicenseKeyStatusFlag.InsufficientRights)
                {
                    RaiseLicensingCallFailed(connection.ID, connectionHostName, "Invalid License");
                    return;
                }

                //Check EULA
                bool? acceptedEULA = this.EulaLicenseCheck(licenseKeyInfo);
                // Only an explicit true from the dialog continues. Closing the window returns
                // null, and null is treated the same as declining, so the key is never applied.
                if (acceptedEULA == null || acceptedEULA.Value == false)
                    return;

                //Make the call...
                this.RequestLicenseModification(connection, newKey);
            }
        }
        /// <summary>
        /// Encapsulates the task of displaying the license for acceptance, if applicable and prompting the user to proceed with license application
        /// </summary>
        /// <param name="licenseKeyInfo"></param>
        /// <returns></returns>
        private bool? EulaLicenseCheck(Constructs.v10.Licensing.LicenseKeyInfo licenseKeyInfo)
        {
            // The EULA edition is picked by precedence Premium, Professional, Runtime, then OEM.
            // The first count above zero wins, so a key carrying both Premium and Runtime shows
            // the Premium text. If no count is positive, NotSet is passed to the window.
            EULA myeula = EULA.NotSet;
            if (licenseKeyInfo.AM_Premium > 0)
                myeula = EULA.Premium;
            else if (licenseKeyInfo.AM_Professional > 0)
                myeula = EULA.Professional;
            else if (licenseKeyInfo.AM_RunTime > 0)
                myeula = EULA.Runtime;
            else if (licenseKeyInfo.OEM > 0)
                myeula = EULA.OEM;

            EulaPresentationWindow eulaWindow = new EulaPresentationWindow(myeula)
            {
                Title = Resources.AMTA.Managers.R.DialogsEULAWindowTitle,
                Owner = Application.Current.MainWindow
            };
            // The window is sized to the owner minus 200 on each axis. For a 1024x768 main window
            // that gives 824x568. An owner smaller than 200 in either dimension would produce a
            // negative size.
            eulaWindow.Height = eulaWindow.Owner.Height - 200;
            eulaWindow.Width = eulaWindow.Owner.Width - 200;

            //Display
            return eulaWindow.ShowDialog();
        }
        /// <summary>
        /// Request license modification
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="newKey"></param>
        private void RequestLicenseModification(AMConnection connection, String newKey)
        {
            //Create the message
            ApplyLicenseKeyRequestMessage containerMessage = new ApplyLicenseKeyRequestMessage()
            {
                Token = connection.Token,
                LicenseKey = newKey
            };

            //Record it for our debugger's sake
            RecordSentMessage(containerMessage);

            //Save connection hostname
            String connectionHostName = connection.HostName;

            //Make the call
            try
            {
                //Set...
                RaiseSetAppCursor(true);

                //Run
                connection.Proxy.ApplyLicenseKeyAsync(containerMessage);
            }
            catch (Exception ee)
            {
                // The busy cursor is cleared only when starting the async call throws. Otherwise
                // the ApplyLicenseKey completion is expected to clear it.
                RaiseSetAppCursor(false);
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "RequestLicenseModification"), true);
            }
        }
        /// <summary>
        /// Requests the trial license for your connection
        /// </summary>
        public void RequestTrialLicense()
        {
            //Check our current connection id
            if (this.Connections.ContainsKey(this.CurrentConnectionID) == false)
                return;

            //Check for mapping token to current ID
            if (this.AuthenticatedHosts.ContainsValue(this.CurrentConnectionID) == false)
                return;

            //Get connection
            AMConnection connection = this.Connections[this.CurrentConnectionID];

            //Check for token
            if (String.IsNullOrEmpty(connection.Token))
                return;

            //Create text...
            GetLicenseKeyInfoRequestMessage licenseKeyInfoRequestMessage = new GetLicenseKeyInfoRequestMessage()
            {
                Token = connection.Token
            };

            //Get response...
            GetLicenseKeyInfoResponseMessage licenseKeyInfoResponse = connection.Proxy.GetLicenseKeyInfo(licenseKeyInfoRequestMessage);

            //Present message
            MessageBoxResult result = MessageBox.Show(licenseKeyInfoResponse.TrialRequestNotice, "Get FREE trial", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // The notice text is shown exactly as the server returned it, and the synchronous
            // response is not checked with IsValidSyncResponse first. Any answer other than Yes
            // ends without a request.
            if (result == MessageBoxResult.Yes)
            {
                //Create the message
                GetTrialLicenseKeyRequestMessage containerMessage = new GetTrialLicenseKeyRequestMessage()
                {
                    Token = connection.Token
                };

                //Record it for our debugger's sake
                RecordSentMessage(containerMessage);

                //Save connection hostname
                String connectionHostName = connection.HostName;

                //Make the call
                try
                {
                    //Set...
                    RaiseSetAppCursor(true);

                    //Run
                    connection.Proxy.GetTrialLicenseKeyAsync(containerMessage);
                }
                catch (Exception ee)
                {
                    // The busy cursor is cleared only when starting the trial request throws,
                    // because no completion callback will follow in that case.
                    RaiseSetAppCursor(false);
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                    RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "RequestTrialLicense"), true);
                }
            }
        }
        #endregion

        /// <summary>
        /// This method has no authentication check and no try block. An unknown computerID or a
        /// proxy fault propagates to the caller. maxRecords and the date range are passed through
        /// unchecked.
        /// </summary>
        public GetTaskHistoryEventsResponseMessage GetTaskExecutionHistory(String computerID, String taskID, DateTime beginDate, DateTime endDate, long maxRecords, bool sortDateAscending)
        {
            //Set connection to parent
            AMConnection connection = this.Connections[computerID];

            GetTaskHistoryEventsRequestMessage containerMessage = new GetTaskHistoryEventsRequestMessage();
            containerMessage.Token = connection.Token;
            containerMessage.TaskID = taskID;
            containerMessage.BeginDate = beginDate;
            containerMessage.EndDate = endDate;
            containerMessage.MaxRecords = maxRecords;
            containerMessage.SortDateAscending = sortDateAscending;

            return connection.Proxy.GetTaskHistoryEvents(containerMessage);

        }

        /// <summary>
        /// Gets a task construct for a given ID out of our connections
        /// </summary>
        /// <param name="computerID">Computer ID of owning connection</param>
        /// <param name="taskID">Task ID to retrieve</param>
        /// <returns></returns>
        public ManagedTaskConstruct GetTaskConstruct(string computerID, string taskID, String taskPassword)
        {
            //Check list
            if (this.AuthenticatedHosts.ContainsValue(computerID) == false)
                return null;

            //Check command queue
            return this.GetTask(this.Connections[computerID], taskID, taskPassword);
        }
        /// <summary>
        /// Gets a task from a connection
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="taskID"></param>
        /// <returns></returns>
        private ManagedTaskConstruct GetTask(AMConnection connection, String taskID, String taskPassword)
        {
            //Build into a construct
            ManagedTaskConstruct task = new ManagedTaskConstruct()
            {
                ID = taskID
            };
            // The request carries only the ID in a fresh construct. The server fills the full
            // task, and the password lets it check protected tasks.
            TaskRequestMessage taskRequest = new TaskRequestMessage()
            {
                Task = task,
                Password = taskPassword,
                Token = connection.Token
            };

            String connectionHostName = connection.HostName;

            //Get response
            try
            {
                TaskResponseMessage responseMessage = connection.Proxy.GetTask(taskRequest);

                //If good...
                if (IsValidSyncResponse(responseMessage))
                {
                    // A non-OK result shows an error dialog and falls through to return null. An
                    // invalid sync response returns null with no dialog.
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        return responseMessage.Task;
                    }
                    else
                    {
                        //Show error
                        HandleTaskServiceOperationResult(Resources.AMTA.Managers.R.TaskServiceOperationWindowTitleTaskGet, responseMessage.Result);
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "GetTask"), true);
            }
            // Null covers an unauthenticated host, an invalid response, a non-OK result and an
            // exception, so callers cannot tell these cases apart.
            return null;
        }
        /// <summary>
        /// Sends a new task back to a client for modification processing
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskPassword"></param>
        /// <returns></returns>
        public void RequestTaskModification(ManagedTaskConstruct task, String taskPassword)
        {
            //Check list
            if (this.AuthenticatedHosts.ContainsValue(this.CurrentConnectionID) == false)
                return;

            //Check command queue
            AMConnection connection = this.Connections[this.CurrentConnectionID];
            // The bool from ModifyTask is discarded here, so a failed modify is signalled only by
            // the dialog or output message it raised.
            this.ModifyTask(connection, task, taskPassword);
        }
        /// <summary>
        /// Modifies a task
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="task"></param>
        /// <param name="taskPassword"></param>
        /// <returns></returns>
        private bool ModifyTask(AMConnection connection, ManagedTaskConstruct task, String taskPassword)
        {
            String connectionHostName = connection.HostName;

            try
            {
                //Build a container
                TaskRequestMessage taskRequestMessage = new TaskRequestMessage()
                {
                    Token = connection.Token,
                    Task = task,
                    Password = taskPassword
                };

                //Process response
                TaskResponseMessage responseMessage = connection.Proxy.ModifyTask(taskRequestMessage);

                //If good...
                if (IsValidSyncResponse(responseMessage))
                {
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        //Loop through list to find updated content and reset it
                        bool updated = false;
                        // The cached ListContent is replaced in place under its lock, so other
                        // threads reading the list never see a partially updated entry. Only the
                        // first entry with a matching ID is replaced.
                        lock (this.ListContent)
                        {
                            for (int i = 0; i < this.ListContent.Count; i++)
                            {
                                if (this.ListContent[i].ID == responseMessage.Information.ID)
                                {
                                    this.ListContent[i] = responseMessage.Information;
                                    updated = true;
                                    break;
                                }
                            }
                        }

                        //If we updated...
                        if (updated)
                        {
                            //Notify app of changed content
                            this.RaiseListRefreshed(responseMessage.Information.ID, false);
                        }

                        //Ok...
                        return true;
                    }
                    else
                    {
                        //Show error
                        HandleTaskServiceOperationResult(Resources.AMTA.Managers.R.TaskServiceOperationWindowTitleTaskModify, responseMessage.Result);
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "ModifyTask"), true);
            }
            return false;
        }
        /// <summary>
        /// Adds a new task to a client
        /// </summary>
        /// <param name="managedTaskConstruct"></param>
        public ManagedTaskConstruct AddTask(string computerID, ManagedTaskConstruct managedTaskConstruct, String taskPassword, bool refreshList)
        {
            //Check list
            if (this.AuthenticatedHosts.ContainsValue(computerID) == false)
                return null;

            //Check command queue
            AMConnection connection = this.Connections[computerID];

            //Save connection hostname
            String connectionHostName = connection.HostName;

            try
            {
                //Build a container
                TaskRequestMessage taskRequestMessage = new TaskRequestMessage()
                {
                    Task = managedTaskConstruct,
                    Password = taskPassword,
                    Token = connection.Token
                };

                //Set it back to nothing since tasks can NEVER be at root level
                if (managedTaskConstruct.ParentID == computerID)
                    managedTaskConstruct.ParentID = String.Empty;

                //Process response
                TaskResponseMessage responseMessage = connection.Proxy.AddTask(taskRequestMessage);

                //If good...
                if (IsValidSyncResponse(responseMessage))
                {
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        //Add task
                        TaskServiceObjectInformationConstruct newTask = responseMessage.Information;
                        // The parent fix-up and the Add happen together under the list lock, so
                        // readers never see the new entry with the server's root parent.
                        lock (ListContent)
                        {
                            //Ensure it gets parented to the actual machine, not just root leve
                            if (newTask.ParentID == "{00000000-0000-0000-0000-000000000000}")
                                newTask.ParentID = this.AuthenticatedHosts[responseMessage.Token];

                            //Add
                            this.ListContent.Add(newTask);
                        }

                        //Notify refresh
                        if (refreshList)
                        {
                            // With refreshList false the task is still cached but no event is
                            // raised. This lets a caller adding several tasks refresh once at the
                            // end.
                            this.RaiseListRefreshed(newTask.ID, false);
                        }

                        //OK...
                        return responseMessage.Task;
                    }
                    else
                    {
                        //Show error
                        HandleTaskServiceOperationResult(Resources.AMTA.Managers.R.TaskServiceOperationWindowTitleTaskAdd, responseMessage.Result);
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "AddTask"), true);
            }
            return null;
        }
        /// <summary>
        /// Validates a task password
        /// </summary>
        /// <param name="taskPassword">Password</param>
        /// <returns>true if authorized, otherwise false</returns>
        public bool IsValidTaskPassword(string computerID, String taskID, String taskPassword)
        {
            //Check list
            if (this.AuthenticatedHosts.ContainsValue(computerID) == false)
                return false;

            //Check command queue
            AMConnection connection = this.Connections[computerID];

            //Save connection hostname
            String connectionHostName = connection.HostName;

            try
            {
                //Build a container
                ValidateTaskPasswordRequestMessage taskPasswordRequestMessage = new ValidateTaskPasswordRequestMessage()
                {
                    Token = connection.Token,
                    ID = taskID,
                    Password = taskPassword
                };

                //Process response
                ValidateTaskPasswordResponseMessage responseMessage = connection.Proxy.ValidateTaskPassword(taskPasswordRequestMessage);

                //If valid...
                if (IsValidSyncResponse(responseMessage))
                {
                    //If success...
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        // Only an OK result counts as valid. A wrong password, an invalid response
                        // or an exception all return false, so false does not by itself mean the
                        // password was wrong.
                        return true;
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "IsValidTaskPassword"), true);
            }
            return false;
        }
        /// <summary>
        /// Validates a task password
        /// </summary>
        /// <param name="taskPassword">Password</param>
        /// <returns>true if authorized, otherwise false</returns>
        public bool IsValidTaskPassword(String taskID, String taskPassword)
        {
            // This overload targets whichever connection is current, through the same
            // authentication check.
            return IsValidTaskPassword(this.CurrentConnectionID, taskID, taskPassword);
        }
        /// <summary>
        /// Edits the steps of a task
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="jumpToArg"></param>
        /// <returns></returns>
        public void EditTaskSteps(String computerID, String taskID, String jumpToArg)
        {
            //Check list
            if (this.AuthenticatedHosts.ContainsValue(computerID) == false)
                return;

            //Check command queue
            AMConnection connection = this.Connections[computerID];

            //Save connection hostname
            String connectionHostName = connection.HostName;

            try
            {
                //Build a container
                GetTaskStepsRequestMessage taskStepsRequestMessage = new GetTaskStepsRequestMessage()
                {
                    Token = connection.Token,
                    TaskID = taskID
                };

                //Process response
                GetTaskStepsResponseMessage responseMessage = connection.Proxy.GetTaskSteps(taskStepsRequestMessage);

                //If valid...
                if (IsValidSyncResponse(responseMessage))
                {
                    //If success...
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        // The connection is looked up again through the response token rather than
                        // reusing the local one. If the token in the response is not a key of
                        // AuthenticatedHosts, the lookup throws and the catch reports an
                        // EditTaskSteps failure.
                        this.LaunchTaskBuilder(responseMessage.AML, responseMessage.TaskID, responseMessage.TaskName, responseMessage.TaskFileName, this.Connections[this.AuthenticatedHosts[responseMessage.Token]], jumpToArg);
                    }
                    else
                    {
                        HandleTaskServiceOperationResult(Resources.AMTA.Managers.R.TaskServiceOperationWindowTitleTaskEditStep, responseMessage.Result);
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "EditTaskSteps"), true);
            }
        }
        /// <summary>
        /// Deletes a task
        /// </summary>
        /// <param name="tasks"></param>
        /// <returns></returns>
        internal void DeleteTasks(string computerID, List<ManagedObjectAccessRequestConstruct> tasks, bool deleteTaskFiles)
        {
            //Check list
            if (this.AuthenticatedHosts.ContainsValue(computerID) == false)
                return;

            //Check command queue
            AMConnection connection = this.Connections[computerID];

            //Save connection hostname
            String connectionHostName = connection.HostName;

            try
            {
                //Build a container
                DeleteTasksRequestMessage deleteTasksRequestMessage = new DeleteTasksRequestMessage()
                {
                    Token = connection.Token,
                    TaskIdentifiers = new ArrayList(tasks),
                    DeleteAssociatedTaskFile = deleteTaskFiles
                };

                //Process response
                DeleteTasksResponseMessage responseMessage = connection.Proxy.DeleteTasks(deleteTasksRequestMessage);

                //If valid...
                if (IsValidSyncResponse(responseMessage))
                {
                    //If success...
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        //Loop through each and make sure it worked (exception may be thrown in remote task, indicating at least one problem with deleted)
                        //These can't be directly bubbled up into the gui from a remote location, so we display an exception message 
                        List<TaskServiceOperationResultConstruct> exceptions = new List<TaskServiceOperationResultConstruct>();
                        // An overall OK result can still contain per-task failures. Remote errors
                        // cannot be raised into the GUI directly, so the failed entries are
                        // collected and shown together in one dialog.
                        foreach (TaskServiceOperationResultConstruct result in responseMessage.PerTaskResults)
                        {
                            if (result.Result != TaskServiceOperationResult_t.OK)
                            {
                                exceptions.Add(result);
                            }
                        }

                        //See what we got
                        if (exceptions.Count > 0)
                        {
                            //Display
                            this.HandleTaskServiceOperationResult(Resources.AMTA.Managers.R.TaskServiceOperationWindowTitleTaskDelete, exceptions);
                        }
                    }
                    else
                    {
                        //Handle error
                        this.HandleTaskServiceOperationResult(Resources.AMTA.Managers.R.TaskServiceOperationWindowTitleTaskDelete, responseMessage.Result);
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "DeleteTasks"), true);
            }
        }
        /// <summary>
        /// Gets execution exception for a task
        /// </summary>
        /// <param name="computerID"></param>
        /// <param name="taskServiceMessageConstruct">Service message that indicates something was put into the error database for us</param>
        /// <returns></returns>
        private String GetTaskErrorRecords(String computerID, TaskServiceMessageConstruct taskServiceMessageConstruct)
        {
            //Container for return
            String exceptionReturn = String.Empty;

            //Grab
            AMConnection connection = this.Connections[computerID];

            //Save connection hostname
            String connectionHostName = connection.HostName;

            try
            {
                //Build a container
                GetTaskErrorRecordsRequestMessage getErrorsRequestMessage = new GetTaskErrorRecordsRequestMessage()
                {
                    Token = connection.Token,
                    InstanceIDs = new ArrayList()
                };
                // The request asks for the errors of exactly one task instance.
                getErrorsRequestMessage.InstanceIDs.Add(taskServiceMessageConstruct.InstanceID);

                //Process response
                GetTaskErrorRecordsResponseMessage getErrorsResponseMessage = connection.Proxy.GetTaskErrorRecords(getErrorsRequestMessage);

                //If valid...
                if (IsValidSyncResponse(getErrorsResponseMessage))
                {
                    //If success...
                    if (getErrorsResponseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        //If we got records...
                        if (getErrorsResponseMessage.ErrorRecords.Count > 0)
                        {
                            //Loop through each...
                            foreach (ManagedTaskErrorRecordConstruct exceptionRecord in getErrorsResponseMessage.ErrorRecords)
                            {
                                //If it's an unhandled exception as the last step of whilever
                                if (exceptionRecord.Result == RunTaskResult_t.UnhandledException)
                                {
                                    //Show window...
                                    if (this.DesktopUserPreferences.ShowErrorWindow)
                                    {
                                        // Each UnhandledException record can open a window and
                                        // play the sound. If several records match, the user gets
                                        // several notifications, and the method returns the last
                                        // record's text.
                                        RaiseShowTaskExecutionErrorWindow(connection, exceptionRecord);
                                    }

                                    //Play sound...
                                    if (!String.IsNullOrEmpty(this.DesktopUserPreferences.FailureSound))
                                    {
                                        // A missing or unplayable sound file is ignored, so a bad
                                        // preference never stops the error text from being
                                        // returned.
                                        try
                                        {
                                            System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer(this.DesktopUserPreferences.FailureSound);
                                            soundPlayer.Play();
                                        }
                                        catch { }
                                    }

                                    //Set
                                    exceptionReturn = exceptionRecord.ErrorText;
                                }
                            }
                        }
                    }
                    else
                    {
                        //Handle error
                        this.HandleTaskServiceOperationResult(Resources.AMTA.Managers.R.TaskServiceOperationWindowTitleTaskError, getErrorsResponseMessage.Result);
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "GetTaskErrorRecords"), true);
            }
            // An empty string means no unhandled-exception record was found or the call failed.
            // Callers should not read it as error text.
            return exceptionReturn;
        }
        /// <summary>
        /// Gets a list of task trigger descriptions for a task
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public ArrayList GetTaskTriggerDescriptions(String computerID, String taskID)
        {
            //Check our list
            if (this.AuthenticatedHosts.ContainsValue(computerID))
            {
                return this.GetTriggerDescriptionConstructs(this.Connections[computerID], taskID);
            }
            // Null means the host is not authenticated. A failed call instead returns an empty
            // list from GetTriggerDescriptionConstructs.
            return null;
        }
        /// <summary>
        /// Gets trigger description constructs for given parent
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="taskID"></param>
        /// <returns></returns>
        private ArrayList GetTriggerDescriptionConstructs(AMConnection connection, String taskID)
        {
            //Save connection hostname
            String connectionHostName = connection.HostName;

            //Get response
            try
            {
                GetTriggerDescriptionsForTaskRequestMessage containerMessage = new GetTriggerDescriptionsForTaskRequestMessage()
                {
                    Token = connection.Token,
                    ID = taskID
                };
                GetTriggerDescriptionsForTaskResponseMessage responseMessage = connection.Proxy.GetTriggerDescriptionsForTask(containerMessage);

                //If good...
                if (IsValidSyncResponse(responseMessage))
                {
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        //Return
                        return responseMessage.Descriptions;
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "GetTriggerDescriptionConstructs"), true);
            }
            // An empty list is returned on any failure, so callers can enumerate the result
            // without checking for null.
            return new ArrayList();
        }
        /// <summary>
        /// Gets trigger descriptions
        /// </summary>
        /// <param name="trigger"></param>
        /// <returns></returns>
        public String GetTriggerDescription(TriggerConstruct trigger)
        {
            // Unlike the other lookups, this one does no authentication check and sits outside the
            // try block, so an unknown current connection throws to the caller.
            AMConnection connection = this.Connections[CurrentConnectionID];

            //Save connection hostname
            String connectionHostName = connection.HostName;

            //Get response
            try
            {
                GetTriggerDescriptionRequestMessage containerMessage = new GetTriggerDescriptionRequestMessage()
                {
                    Token = connection.Token,
                    TriggerToDescribe = trigger
                };
                GetTriggerDescriptionResponseMessage responseMessage = connection.Proxy.GetTriggerDescription(containerMessage);

                //If good...
                if (IsValidSyncResponse(responseMessage))
                {
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        //Return
                        return responseMessage.Description.Description;
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "GetTriggerDescription"), true);
            }
            // Any failure yields an empty description instead of null.
            return String.Empty;
        }
        /// <summary>
        /// Gets a folder construct for a given ID out of our connections
        /// </summary>
        /// <param name="connection">Owning connection</param>
        /// <param name="folderID">Folder ID</param>
        /// <returns></returns>
        internal FolderConstruct GetFolder(AMConnection connection, string folderID)
        {
            //Build into a construct
            FolderConstruct folder = new FolderConstruct()
            {
                ID = folderID
            };
            FolderRequestMessage folderRequest = new FolderRequestMessage()
            {
                Folder = folder,
                Token = connection.Token
            };

            //Save hostname
            String connectionHostName = connection.HostName;

            //Get response
            try
            {
                FolderResponseMessage responseMessage = connection.Proxy.GetFolder(folderRequest);

                //If good...
                if (IsValidSyncResponse(responseMessage))
                {
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        return responseMessage.Folder;
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "GetFolder"), true);
            }
            // GetFolder shows no error dialog for a non-OK result. Failures return null silently
            // unless an exception occurred.
            return null;
        }
        /// <summary>
        /// Gets folder properties for a given folder
        /// </summary>
        /// <param name="computerID"></param>
        /// <param name="folderID"></param>
        /// <returns></returns>
        public List<String> GetFolderProperties(String computerID, String folderID)
        {
            //Check our list
            if (this.AuthenticatedHosts.ContainsValue(computerID))
            {
                return this.GetFolderProperties(this.Connections[computerID], folderID);
            }
            // Null is returned both for an unauthenticated host and for a failed call.
            return null;
        }
        /// <summary>
        /// Gets folder properties for a given folder from a given conneciton
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="folderID"></param>
        /// <returns></returns>
        private List<String> GetFolderProperties(AMConnection connection, String folderID)
        {
            //Save connection hostname
            String connectionHostName = connection.HostName;

            try
            {
                GetFolderPropertiesRequestMessage containerMessage = new GetFolderPropertiesRequestMessage()
                {
                    FolderID = folderID,
                    Token = connection.Token
                };

                //Get properties...
                GetFolderPropertiesResponseMessage responseMessage = connection.Proxy.GetFolderProperties(containerMessage);

                //If good...
                if (IsValidSyncResponse(responseMessage))
                {
                    if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                    {
                        // The order of the list is fixed: folder count, task count, then path.
                        // Callers read the values by index.
                        return new List<string>() { responseMessage.FolderCount.ToString(), responseMessage.TaskCount.ToString(), responseMessage.FolderPath };
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                RaiseShowOutputMessage(connectionHostName, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "GetFolderProperties"), true);
            }

            //Default...
            return null;
        }
        /// <summary>
        /// Adds a new folder 
        /// </summary>
        /// <param name="computerID"></param>
        /// <param name="folderConstruct"></param>
        /// <returns></returns>
        public FolderConstruct AddFolder(String computerID, FolderConstruct folderConstruct)
        {
            //Verify
            if (this.AuthenticatedHosts.ContainsValue(computerID))
            {
                //Connectiuon
                AMConnection connection = this.Connections[computerID];

                //Save connection hostname
                String connectionHostname = connection.HostName;

                try
                {
                    //Build a container
                    FolderRequestMessage folderRequestMessage = new FolderRequestMessage()
                    {
                        Folder = folderConstruct,
                        Token = connection.Token
                    };

                    //Set it back to nothing since folder can NEVER be at root level
                    if (folderConstruct.ParentID == computerID)
                        folderConstruct.ParentID = String.Empty;

                    //Process response
                    FolderResponseMessage responseMessage = connection.Proxy.AddFolder(folderRequestMessage);

                    //If good...
                    if (IsValidSyncResponse(responseMessage))
                    {
                        if (responseMessage.Result == TaskServiceOperationResult_t.OK)
                        {
                            return responseMessage.Folder;
                        }
                    }
                }
                catch (Exception ee)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ee);
                    RaiseShowOutputMessage(connectionHostname, String.Format(Resources.AMTA.Managers.R.ExceptionStringFormat, "AddFolder"), true);
                }
            }
            // Null covers an unauthenticated host, a non-OK result and an exception. Unlike
            // AddTask, the new folder is not added to ListContent here.
            return null;
        }
    }
}
