using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows;

using BelveNex.AMTA.Managers.Dialog;
using BelveNex.Communications.Client.AMTS;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Utilities.v10;

namespace BelveNex.AMTA.Managers
{
    using AMTA = BelveNex.Resources.AMTA;

    /// <summary>
    /// Encapsulates operation commands from the
    /// BelveNex Task Administrator user interface.
    /// </summary>
    public partial class OperationManager : IAMTSClient
    {
        #region Public Methods
        /// <summary>
        /// Requests that a task step update be made.
        /// </summary>
        /// <param name="computerID">The ID of the computer on which the step update is to be made.</param>
        /// <param name="taskID">The id of the task being updated.</param>
        /// <param name="taskPassword">The task's password.</param>
        /// <param name="aml">The AML containing the updated steps.</param>
        public void RequestTaskStepsUpdateAsync(string computerID, string taskID, string taskPassword, string aml)
        {
            // A request is sent only when the ID is a known connection and also appears among the
            // authenticated hosts' values. Otherwise the call does nothing and shows no message.
            // This method, unlike most here, does not also check for a non-empty token.
            if (Connections.ContainsKey(computerID) && AuthenticatedHosts.ContainsValue(computerID))
            {
                AMConnection connection = Connections[computerID];

                SetTaskStepsRequestMessage setStepsRequestMessage = new SetTaskStepsRequestMessage()
                {
                    Token = connection.Token,
                    TaskID = taskID,
                    Password = taskPassword,
                    AML = aml
                };

                // The message is recorded before sending, so it is logged even if starting the
                // call throws.
                RecordSentMessage(setStepsRequestMessage);

                string hostName = connection.HostName;
                // Only exceptions thrown while starting the asynchronous call are caught here. The
                // server's reply arrives later through the client callbacks.
                try
                {
                    connection.Proxy.SetTaskStepsAsync(setStepsRequestMessage);
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                    // The operation name is put into the shared format string so the output line
                    // shows which call failed.
                    RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "SetTaskStepsAsync"), true);
                }
            }
        }

        /// <summary>
        /// Requests that the changes made to the task(s) be saved.
        /// </summary>
        /// <param name="connection">The connection to the BelveNex service(s) hosting the item(s) being saved.</param>
        /// <param name="taskConstruct">The item(s) being saved.</param>
        /// <param name="password">If any item being saved is password protected, this is the password for that item.</param>
        private void RenameTaskAsync(AMConnection connection, ManagedTaskConstruct taskConstruct, string password = "")
        {
            // Without a session token nothing is sent and nothing is reported.
            if (!String.IsNullOrEmpty(connection.Token))
            {
                TaskRequestMessage request = new TaskRequestMessage() {
                    Token = connection.Token,
                    Task = taskConstruct
                };
                // The password is set only when it has visible characters, so a blank or
                // whitespace-only password leaves the request's default in place.
                if (!String.IsNullOrWhiteSpace(password))
                {
                    request.Password = password;
                }
                RecordSentMessage(request);
                string computerName = connection.HostName;
                try
                {
                    connection.Proxy.ModifyTaskAsync(request);
                }
                catch (Exception exc)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exc);
                    RaiseShowOutputMessage(computerName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "ModifyTaskAsync"), true);
                }
            }
        }

        /// <summary>
        /// Requests a task construct the BelveNex service running on the given connection ID.
        /// </summary>
        /// <param name="computerID">The id of the BelveNex service responsible for the task being requested.</param>
        /// <param name="taskID">The id of the task to request.</param>
        /// <param name="taskPassword">The password for the given task.</param>
        public void GetTaskConstructAsync(string computerID, string taskID, string taskPassword)
        {
            // Both the connection and its authentication are needed, and below that a non-empty
            // token. If any of these is missing the request is dropped silently.
            if (Connections.ContainsKey(computerID) && AuthenticatedHosts.ContainsValue(computerID))
            {
                AMConnection connection = Connections[computerID];

                if (!String.IsNullOrEmpty(connection.Token))
                {
                    // Only the ID is filled in because the construct just names which task to
                    // fetch.
                    ManagedTaskConstruct taskToFetch = new ManagedTaskConstruct {ID = taskID};
                    TaskRequestMessage getTaskRequestMessage = new TaskRequestMessage()
                    {
                        Token = connection.Token,
                        Task = taskToFetch,
                        Password = taskPassword
                    };

                    RecordSentMessage(getTaskRequestMessage);
                    string hostName = connection.HostName;
                    try {
                        connection.Proxy.GetTaskAsync(getTaskRequestMessage);
                    }
                    catch(Exception ex) {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "GetTaskAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Request that the given task should be run.
        /// </summary>
        /// <param name="taskID">The id of the task being run.</param>
        /// <param name="taskPassword">The password for the given task.</param>
        public void RequestTaskRunAsync(string taskID, string taskPassword)
        {
            // This overload always targets whatever connection is current when it is called.
            this.RequestTaskRunAsync(this.CurrentConnectionID, taskID, taskPassword);
        }

        /// <summary>
        /// Request that the given task should be run.
        /// </summary>
        /// <param name="computerID">The id of the computer on which the task is running.</param>
        /// <param name="taskID">The id of the task being run.</param>
        /// <param name="taskPassword">The password for the given task.</param>
        public void RequestTaskRunAsync(string computerID, string taskID, string taskPassword)
        {
            if (Connections.ContainsKey(computerID) && AuthenticatedHosts.ContainsValue(computerID))
            {
                AMConnection connection = Connections[computerID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    RunTaskRequestMessage runTaskRequestMessage = new RunTaskRequestMessage()
                    {
                        Token = connection.Token,
                        TaskID = taskID,
                        Password = taskPassword
                    };

                    RecordSentMessage(runTaskRequestMessage);

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.RunTaskAsync(runTaskRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "RunTaskAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Requests that running tasks with the given instance IDs be stopped.
        /// </summary>
        /// <param name="connectionID">The ID of the BelveNex service that has the tasks running.</param>
        /// <param name="instanceIDsToStop">A list containing the BelveNex instance IDs of the tasks
        /// to stop.</param>
        public void RequestStopRunningTasksAsync(string connectionID, List<string> instanceIDsToStop)
        {
            if(Connections.ContainsKey(connectionID) && AuthenticatedHosts.ContainsValue(connectionID))
            {
                AMConnection connection = Connections[connectionID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    StopRunningTasksRequestMessage stopRunningRequestMessage = new StopRunningTasksRequestMessage()
                    {
                        Token = connection.Token,
                        InstanceIDsToStop = new ArrayList(instanceIDsToStop)
                    };

                    RecordSentMessage(stopRunningRequestMessage);

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.StopRunningTasksAsync(stopRunningRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "StopRunningTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Requests that all running tasks be stopped.
        /// </summary>
        /// <param name="connectionID">The ID of the BelveNex service that has the tasks running.</param>
        public void RequestStopAllRunningTasksAsync(string connectionID)
        {
            if(Connections.ContainsKey(connectionID) && AuthenticatedHosts.ContainsValue(connectionID))
            {
                AMConnection connection = Connections[connectionID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    StopAllRunningTasksRequestMessage stopAllRunningRequestMessage =
                        new StopAllRunningTasksRequestMessage()
                        {
                            Token = connection.Token
                        };

                    RecordSentMessage(stopAllRunningRequestMessage);

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.StopAllRunningTasksAsync(stopAllRunningRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "StopAllRunningTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Requests that the currently selected queued tasks be dequeued.
        /// </summary>
        /// <param name="connectionID">The ID of the BelveNex service that has the tasks queued.</param>
        /// <param name="instanceIDsToDequeue">A list containing the BelveNex instance IDs of the tasks
        /// to dequeue.</param>
        public void RequestDequeueTasksAsync(string connectionID, List<string> instanceIDsToDequeue)
        {
            if (Connections.ContainsKey(connectionID) && AuthenticatedHosts.ContainsValue(connectionID))
            {
                AMConnection connection = Connections[connectionID];

                if (!String.IsNullOrEmpty(connection.Token))
                {
                    DequeueTasksRequestMessage dequeueTasksRequestMessage = new DequeueTasksRequestMessage()
                    {
                        Token = connection.Token,
                        InstanceIDsToDequeue = new ArrayList(instanceIDsToDequeue)
                    };

                    RecordSentMessage(dequeueTasksRequestMessage);

                    string hostName = connection.HostName;

                    try
                    {
                        connection.Proxy.DequeueTasksAsync(dequeueTasksRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "DequeueTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Requests that all queued tasks be dequeued.
        /// </summary>
        /// <param name="connectionID">The ID of the BelveNex service that has the tasks queued.</param>
        public void RequestDequeueAllTasksAsync(string connectionID)
        {
            if (Connections.ContainsKey(connectionID) && AuthenticatedHosts.ContainsValue(connectionID))
            {
                AMConnection connection = Connections[connectionID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    DequeueAllTasksRequestMessage dequeueAllTasksRequestMessage = new DequeueAllTasksRequestMessage()
                    {
                        Token = connection.Token
                    };

                    RecordSentMessage(dequeueAllTasksRequestMessage);

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.DequeueAllTasksAsync(dequeueAllTasksRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "DequeueAllTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Requests that the currently selected queued tasks be run.
        /// </summary>
        /// <param name="connectionID">The ID of the BelveNex service that has the tasks queued.</param>
        /// <param name="instanceIDsToRun">A list containing the BelveNex instance IDs of the tasks
        /// to run.</param>
        public void RequestRunQueuedTasksAsync(string connectionID, List<string> instanceIDsToRun)
        {
            if (Connections.ContainsKey(connectionID) && AuthenticatedHosts.ContainsValue(connectionID))
            {
                AMConnection connection = Connections[connectionID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    DequeueAndRunTasksRequestMessage dequeueAndRunTasksRequestMessage =
                        new DequeueAndRunTasksRequestMessage()
                        {
                            Token = connection.Token,
                            InstanceIDsToDequeue = new ArrayList(instanceIDsToRun)
                        };

                    RecordSentMessage(dequeueAndRunTasksRequestMessage);

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.DequeueAndRunTasksAsync(dequeueAndRunTasksRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "DequeueAndRunTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Requests that all queued tasks be run.
        /// </summary>
        /// <param name="connectionID">The ID of the BelveNex service that has the tasks queued.</param>
        public void RequestRunAllQueuedTasksAsync(string connectionID)
        {
            if (Connections.ContainsKey(connectionID) && AuthenticatedHosts.ContainsValue(connectionID))
            {
                AMConnection connection = Connections[connectionID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    DequeueAndRunAllTasksRequestMessage dequeueAndRunAllTasksRequestMessage =
                        new DequeueAndRunAllTasksRequestMessage()
                        {
                            Token = connection.Token
                        };

                    RecordSentMessage(dequeueAndRunAllTasksRequestMessage);

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.DequeueAndRunAllTasksAsync(dequeueAndRunAllTasksRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "DequeueAndRunAllTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Changes whether the given task(s) is(are) enabled on the BelveNex's current service.
        /// </summary>
        /// <param name="managedObjectAccessRequestConstructList">The tasks to enable/disable.</param>
        /// <param name="setEnabled">Whether to enable or disable the given tasks.</param>
        public void RequestTaskEnabledChangedAsync(List<ManagedObjectAccessRequestConstruct> managedObjectAccessRequestConstructList, bool setEnabled)
        {
            // This overload always targets the current connection.
            this.RequestTaskEnabledChangedAsync(this.CurrentConnectionID, managedObjectAccessRequestConstructList, setEnabled);
        }

        /// <summary>
        /// Changes whether the given task(s) is(are) enabled on the BelveNex connection with the given
        /// ID.
        /// </summary>
        /// <param name="computerID">The ID of the BelveNex service for which to enable/disable the given
        /// tasks.</param>
        /// <param name="managedObjectAccessRequestConstructList">The tasks to enable/disable.</param>
        /// <param name="setEnabled">Whether to enable or disable the given tasks.</param>
        public void RequestTaskEnabledChangedAsync(string computerID, List<ManagedObjectAccessRequestConstruct> managedObjectAccessRequestConstructList, bool setEnabled)
        {
            if (Connections.ContainsKey(computerID) && AuthenticatedHosts.ContainsValue(computerID))
            {
                AMConnection connection = Connections[computerID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    SetEnabledStateOfTasksRequestMessage setEnabledRequestMessage =
                        new SetEnabledStateOfTasksRequestMessage()
                        {
                            Token = connection.Token,
                            TaskIdentifiers = new ArrayList(managedObjectAccessRequestConstructList),
                            Enabled = setEnabled
                        };

                    RecordSentMessage(setEnabledRequestMessage);

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.SetEnabledStateOfTasksAsync(setEnabledRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "SetEnabledStateOfTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// This method encodes a file to a base64 string
        /// </summary> 
        /// <param name="Filename">The complete filename to encode
        /// example: "c:\\temp\\file.zip"
        /// </param><returns>string - a long string in base64 format representing the file content</returns>
        ///  
        private string BinaryFileToBase64String(string Filename)
        {
            // The whole file is read into memory before encoding.
            return Convert.ToBase64String(File.ReadAllBytes(Filename));
        }

        /// <summary>
        /// Takes a base64 encoded string and converts it to a binary file
        /// </summary>
        /// <param name="Base64String">the base64 encoded string to convert to a file</param>
        /// <param name="Filename">The filename to create</param>
        /// 
        private void Base64StringToBinaryFile(string Base64String,string Filename)
        {

            byte[] bytes = Convert.FromBase64String(Base64String);
            File.WriteAllBytes(Filename, bytes);
        }


        /// <summary>
        /// Initiates the task import process.
        /// </summary>
        /// <param name="computerID">The ID of the computer for which to import the task.</param>
        /// <param name="parentFolderID">The ID of either the folder of task on the computer to 
        /// initiate the import process for, or (if a folder is selected) the parent of that folder,
        /// or the computer (if the computer is selected).</param>
        /// <param name="filePaths">The paths to the files containing the tasks to import.</param>
        /// <param name="selectedFolderID">The folder into which the tasks are to be imported. If 
        /// this is null or empty the target folder has not been determined yet.</param>
        public void InitiateTaskImportAsync(string computerID, string parentFolderID, string[] filePaths, string selectedFolderID)
        {
            // Keys are task names taken from the file names. Values are the file contents as
            // base64 of UTF-16 text.
            Dictionary<string, string> taskContentsBase64Strings = new Dictionary<string, string>();

            for (int index = 0; index < filePaths.Length; index++)
            {
                try {
                    // The file is first read as UTF-8. If it contains both "<STEPS>" and
                    // "</STEPS>", it is read again with the system default code page, and that
                    // second reading replaces the first.
                    string fileText = File.ReadAllText(filePaths[index], Encoding.UTF8);
                    if (fileText.IndexOf("<STEPS>")>-1 && fileText.IndexOf("</STEPS>")>-1) fileText = File.ReadAllText(filePaths[index], Encoding.Default);
                    // UnicodeEncoding gives UTF-16 little-endian bytes. IsEncrypted and the export
                    // path decode with Encoding.Unicode, so they expect this same encoding.
                    UnicodeEncoding encoding = new UnicodeEncoding();
                    string base64String = Convert.ToBase64String(encoding.GetBytes(fileText));
                    FileInfo fi = new FileInfo(filePaths[index]);
                    // The task name is the file name without its last extension. For example,
                    // "Backup.v2.aml" becomes "Backup.v2", and "Backup" (no period) stays
                    // "Backup".
                    int lastPeriod = fi.Name.LastIndexOf(".");
                    if (lastPeriod < 0) {
                        lastPeriod = fi.Name.Length;
                    }
                    // Two files with the same base name make Add throw. The catch below skips the
                    // later file and goes on with the rest.
                    taskContentsBase64Strings.Add(fi.Name.Substring(0, lastPeriod), base64String);
                }
                catch (Exception exc) {
                    // A file that cannot be read or added is reported, and the other files are
                    // still imported.
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exc);
                }
            }
            // If every file failed, or none were given, no import request is sent.
            if (taskContentsBase64Strings.Count > 0)
            {
                // Files dropped here are imported with unique names on conflict, with new IDs
                // rather than overwriting, and without being run.
                this.RequestTaskImportAsync(computerID, parentFolderID, selectedFolderID, taskContentsBase64Strings, true, false, false);
            }
        }

        private bool IsEncrypted(string base64AML)
        {
            // The input must be valid base64, or FromBase64String throws to the caller.
            byte[] decodedAML = Convert.FromBase64String(base64AML);

            // Content shorter than three bytes is never treated as encrypted.
            if(decodedAML.Length >= 3)
            {
                //A leading byte of 3, or text starting with "AM" followed by an integer version number,
                //marks the file or set of steps as encrypted
                if (decodedAML[0] == 3)
                {
                    return true;
                }

                // The check reads the bytes as UTF-16, matching how the import content is encoded.
                // The "AM" prefix is tested only at the very start of the text.
                string decodedAMLToString = Encoding.Unicode.GetString(decodedAML);
                if (Regex.IsMatch(decodedAMLToString, @"^AM[0-9]"))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Requests that the task that is the provided task content be imported
        /// to the given computer or folder.
        /// </summary>
        /// <param name="computerID">The ID of the computer to target for import.</param>
        /// <param name="parentFolderID">The containing folder of the selectedFolderID.
        /// If the selected folder is not a computer, this value must be explicated else the import will
        /// occur on the computer root.  </param>
        /// <param name="selectedFolderID">The ID of the folder in which to import the tasks.</param>
        /// <param name="taskContentsBase64Strings">The base64 strings containing the contents
        /// of the tasks to import.</param>
        /// <param name="generateUniqueNames">Whether to generate new unique names for the tasks
        /// being imported if the original names conflict with existing tasks.</param>
        /// <param name="overwriteIDs">Whether to overwrite the existing tasks whose IDs conflict
        /// with those of the tasks being imported.</param>
        /// <param name="runTasks">Whether to also run the tasks being imported after they are
        /// imported.</param>
        private void RequestTaskImportAsync(string computerID, string parentFolderID, string selectedFolderID, Dictionary<string, string> taskContentsBase64Strings, bool generateUniqueNames, bool overwriteIDs, bool runTasks)
        {
            if (Connections.ContainsKey(computerID) && AuthenticatedHosts.ContainsValue(computerID))
            {
                AMConnection connection = Connections[computerID];

                if(!String.IsNullOrEmpty(connection.Token))
                {
                    ImportTasksRequestMessage importRequestMessage = new ImportTasksRequestMessage()
                    {
                        Token = connection.Token,
                        DefaultRunElevated = this.DesktopUserPreferences.DefaultElevated,
                        FolderID = (computerID == parentFolderID) ? String.Empty : parentFolderID,
                        GenerateUniqueIDs = !overwriteIDs,
                        GenerateUniqueNames = generateUniqueNames,
                        ImportTriggers = true,
                        OverwriteExistingIDs = overwriteIDs,
                        RunOnImport = runTasks,
                        TaskNames = new ArrayList(taskContentsBase64Strings.Keys),
                        TaskContentsBase64Strings = new ArrayList(taskContentsBase64Strings.Values)
                    };

                    // Retrieve Passwords... should be same number as TaskContentsBase64Strings
                    ArrayList passwords = new ArrayList();
                    // The index keeps each password lined up with its task name and content.
                    // Passwords must end up with the same count and order as
                    // TaskContentsBase64Strings.
                    int index = 0;
                    foreach (string s in importRequestMessage.TaskContentsBase64Strings)
                    {
                        if(this.IsEncrypted(s))
                        {
                            // One modal password prompt is shown per encrypted entry, in order,
                            // before anything is sent.
                            Window win = new Window() { SizeToContent = SizeToContent.WidthAndHeight };
                            ProtectedOperationPanel panel = new ProtectedOperationPanel((string)importRequestMessage.TaskNames[index], 0);
                            panel.ParentWindow = win;
                            win.Content = panel;
                            bool? res = win.ShowDialog();
                            // A closed or cancelled prompt adds an empty password rather than
                            // skipping the entry, so the positions stay aligned.
                            if (res.HasValue && res.Value)
                            {
                                passwords.Add(panel.TaskPassword);
                            }
                            else
                            {
                                passwords.Add(String.Empty);
                            }
                        }
                        else
                        {
                            passwords.Add(String.Empty);
                        }
                        index++;
                    }
                    importRequestMessage.Passwords = passwords;

                    RecordSentMessage(importRequestMessage);

                    // The target folder is remembered before sending, so the import reply can use
                    // it. With no selected folder, the parent folder is used.
                    if (String.IsNullOrEmpty(selectedFolderID))
                    {
                        this.m_SelectedFolderID = parentFolderID;
                    }
                    else
                    {
                        this.m_SelectedFolderID = selectedFolderID;
                    }

                    string hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.ImportTasksAsync(importRequestMessage);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "ImportTasksAsync"), true);
                    }
                }
            }
        }

        internal void RequestTaskImportAsync(ImportTasksRequestMessage request)
        {
            // Here AuthenticatedHosts is keyed by token, and its value is the connection ID. The
            // request's token must already belong to an authenticated host, or nothing is recorded
            // or sent.
            if(this.AuthenticatedHosts.ContainsKey(request.Token))
            {
                RecordSentMessage(request);

                // The request is recorded even if the connection for that token is no longer
                // present, in which case it is not sent.
                if (Connections.ContainsKey(AuthenticatedHosts[request.Token]))
                {
                    string hostName = Connections[AuthenticatedHosts[request.Token]].HostName;
                    try
                    {
                        this.Connections[AuthenticatedHosts[request.Token]].Proxy.ImportTasksAsync(request);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "ImportTasksAsync"), true);
                    }
                }
            }
        }
        
            
        
        /// <summary>
        /// Requests that the given task(s) be exported from the BelveNex service run on the current
        /// BelveNex connection.
        /// </summary>
        /// <param name="directoryPath">The path to the directory into which to export the given tasks.</param>
        /// <param name="tasks">The list of tasks to export.</param>
        public void RequestTasksExportAsync(string directoryPath, List<ManagedObjectAccessRequestConstruct> tasks)
        {
            // The export always uses the current connection. Unlike the other requests here, it
            // does not check for a non-empty token.
            if (Connections.ContainsKey(CurrentConnectionID) && AuthenticatedHosts.ContainsValue(CurrentConnectionID))
            {
                AMConnection connection = Connections[CurrentConnectionID];

                ExportTasksRequestMessage exportRequest = new ExportTasksRequestMessage()
                {
                    Token = connection.Token,
                    TaskIdentifiers = new ArrayList(tasks)
                };

                string hostName = connection.HostName;

                try
                {
                    // This is a synchronous call, so it blocks the caller until the server
                    // replies.
                    ExportTasksResponseMessage exportResponse = connection.Proxy.ExportTasks(exportRequest);

                    if(IsValidSyncResponse(exportResponse))
                    {
                        if(exportResponse.Result == TaskServiceOperationResult_t.Success)
                        {
                            // The resolution and the apply-to-remaining flag carry over between
                            // tasks, but a resolution applies only to a task whose file exists.
                            ConflictResolutionType resolutionType = default(ConflictResolutionType);
                            bool applyToRemaining = false;

                            List<TaskServiceOperationResultConstruct> errorItems =
                                new List<TaskServiceOperationResultConstruct>();

                            foreach (TaskServiceOperationResultConstruct perTaskResult in exportResponse.PerTaskResults)
                            {
                                //Replace all illegal characters with '_'.
                                perTaskResult.Name = perTaskResult.Name
                                    .Replace('\\', '_').Replace('/', '_')
                                    .Replace(':', '_').Replace('*', '_')
                                    .Replace('?', '_').Replace('"', '_')
                                    .Replace('<', '_').Replace('>', '_')
                                    .Replace('|', '_');
                                    
                                
                                if (perTaskResult.Result == TaskServiceOperationResult_t.Success)
                                {
                                    string fullPath = String.Format("{0}\\{1}.aml", directoryPath, 
                                        perTaskResult.Name);
                                    bool fileExists = File.Exists(fullPath);

                                    // The user is asked only when the target file exists and no
                                    // earlier answer was set to apply to the remaining tasks.
                                    if(fileExists && !applyToRemaining)
                                    {
                                        TaskConflictPanel panel = new TaskConflictPanel(
                                            String.Format("{0}.aml", perTaskResult.Name), 
                                            File.GetLastWriteTime(fullPath));

                                        ManagerPresentationWindow window = new ManagerPresentationWindow(panel)
                                        {
                                            Title = AMTA.Managers.R.TaskConflictPanelTitle,
                                            Owner = Application.Current.MainWindow,
                                        };
                                        window.ShowDialog();

                                        // Closing or cancelling the dialog ends the whole export.
                                        // Files already written stay on disk, and errors collected
                                        // so far are not shown.
                                        if (!window.DialogResult.HasValue || !window.DialogResult.Value)
                                        {
                                            return; //The standard return value for a cancelled operation.
                                        }

                                        applyToRemaining = panel.ApplyToRemaining;
                                        resolutionType = panel.ResolutionType;
                                    }

                                    switch (fileExists ? resolutionType : default(ConflictResolutionType))
                                    {
                                        case ConflictResolutionType.Cancel:
                                            return; //Don't do anything when the Cancel button is pressed.
                                        case ConflictResolutionType.Overwrite:
                                            break; //Let the file be overwritten when the file is written.
                                        case ConflictResolutionType.Duplicate:
                                            //Generate a new name for the duplicate item.
                                            int duplicateNumber = 0;
                                            // The numbering starts at 1 and takes the first free
                                            // name. If "Task(1).aml" already exists, the file is
                                            // written as "Task(2).aml".
                                            do
                                            {
                                                ++duplicateNumber;
                                                fullPath = String.Format("{0}\\{1}({2}).aml", directoryPath,
                                                    perTaskResult.Name, duplicateNumber);

                                            } while (File.Exists(fullPath));

                                            break;
                                        case ConflictResolutionType.Skip:
                                            // Skip leaves the existing file alone and goes on to
                                            // the next task.
                                            continue; //Skip the current task on this iteration.
                                    }

                                    // The server sends the task text as base64 of UTF-16.
                                    // File.WriteAllText writes it out as UTF-8 and replaces any
                                    // existing file.
                                    byte[] data = Convert.FromBase64String(perTaskResult.Text);
                                    string taskContents = Encoding.Unicode.GetString(data);
                                    File.WriteAllText(fullPath, taskContents);
                                }
                                else
                                {
                                    errorItems.Add(perTaskResult);
                                }
                            }

                            // Per-task failures are reported together in one window after all the
                            // successful tasks have been written.
                            if (errorItems.Count > 0)
                            {
                                HandleTaskServiceOperationResult(AMTA.Managers.R.TaskServiceOperationWindowTitleTaskExport, errorItems);
                            }
                        }
                        else
                        {
                            // When the overall result fails, no per-task results are processed.
                            HandleTaskServiceOperationResult(AMTA.Managers.R.TaskServiceOperationWindowTitleTaskExport, exportResponse.Result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                    RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "ExportTasks"), true);
                }
            }
        }

        /// <summary>
        /// Requests that the given tasks be exported from the BelveNex service.
        /// </summary>
        /// <param name="fileNameAndPath">The path including the filename to export the task to.</param>
        /// <param name="task">The task to export.</param>
        public void RequestTaskExportAsync(string fileNameAndPath, ManagedObjectAccessRequestConstruct task)
        {
            if (Connections.ContainsKey(CurrentConnectionID) && AuthenticatedHosts.ContainsValue(CurrentConnectionID))
            {
                AMConnection connection = Connections[CurrentConnectionID];

                ExportTasksRequestMessage exportRequest = new ExportTasksRequestMessage()
                {
                    Token = connection.Token,
                    TaskIdentifiers = new ArrayList()
                };
                // A single task is sent in a one-item list, so the reply is read from index 0.
                exportRequest.TaskIdentifiers.Add(task);

                string hostName = connection.HostName;

                try
                {
                    ExportTasksResponseMessage exportResponse = connection.Proxy.ExportTasks(exportRequest);

                    if (IsValidSyncResponse(exportResponse))
                    {
                        if(exportResponse.Result == TaskServiceOperationResult_t.Success)
                        {
                            // This expects at least one per-task result when the overall result is
                            // Success.
                            TaskServiceOperationResultConstruct perTaskResult =
                                (TaskServiceOperationResultConstruct) exportResponse.PerTaskResults[0];

                            if (perTaskResult.Result == TaskServiceOperationResult_t.Success)
                            {
                                byte[] data = Convert.FromBase64String(perTaskResult.Text);
                                string taskContents = Encoding.Unicode.GetString(data);
                                // Any existing file at this path is overwritten without a prompt.
                                File.WriteAllText(fileNameAndPath, taskContents);
                            }
                            else
                            {
                                HandleTaskServiceOperationResult(AMTA.Managers.R.TaskServiceOperationWindowTitleTaskExport, perTaskResult.Result);
                            }
                        }
                        else
                        {
                            HandleTaskServiceOperationResult(AMTA.Managers.R.TaskServiceOperationWindowTitleTaskExport, exportResponse.Result);
                        }  
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                    RaiseShowOutputMessage(hostName, String.Format(AMTA.Managers.R.ExceptionStringFormat, "ExportTasks"), true);
                }
            }
        }
        #endregion
        #region CutCopy
        /// <summary>
        /// Initiates the cut operation for items in the same BelveNex service.
        /// </summary>
        /// <param name="computerID">The root computer (BelveNex service) of the cut operation.</param>
        /// <param name="cutList">A list of the items to be cut.</param>
        /// <param name="destinationFolderID">The destination folder.</param>
        public void InitiateMoveSameService(string computerID, List<TaskServiceObjectInformationConstruct> cutList, string destinationFolderID)
        {
            // Only the connection's presence is checked here, not authentication.
            if (Connections.ContainsKey(computerID))
            {
                // Pasting onto the computer node means the root, which the controller receives as
                // an empty folder ID.
                if (destinationFolderID == computerID)
                {
                    destinationFolderID = String.Empty;
                }
           
                // A new controller is created for each operation, and it holds a reference back to
                // this manager.
                CutCopyPasteController cutCopyPasteController = new CutCopyPasteController(this);
                cutCopyPasteController.InitiateMoveSameConnection(Connections[computerID], cutList, destinationFolderID);
            }
        }
        /// <summary>
        /// Initiates the copy operation for items in the same BelveNex service.
        /// </summary>
        /// <param name="computerID">The root computer (BelveNex service) of the copy operation.</param>
        /// <param name="copyList">A list of the items to be copied.</param>
        /// <param name="destinationFolderID">The destination folder.</param>
        /// <param name="isSameFolder">When true indicates the source and destination parent folder are the same, therefore
        /// guarantees duplication of tasks and triggers.</param>
        public void InitiateCopySameService(string computerID, List<TaskServiceObjectInformationConstruct> copyList, string destinationFolderID, bool isSameFolder)
        {
            if (Connections.ContainsKey(computerID))
            {
                if (destinationFolderID == computerID)
                {
                    destinationFolderID = String.Empty;
                }
                
                CutCopyPasteController cutCopyPasteController = new CutCopyPasteController(this);
                cutCopyPasteController.InitiateCopySameConnections(Connections[computerID], copyList, destinationFolderID, isSameFolder);
            }
        }
        /// <summary>
        /// Initiates the move operation for items across BelveNex services.
        /// </summary>
        /// <param name="originComputerID">The root computer (BelveNex service) of the move operation.  This is
        /// the computer where the items to be moved live.</param>
        /// <param name="destinationComputerID">The destination computer (BelveNex service) this is
        /// where the items will be moved to.</param>
        /// <param name="cutList">A list of the items to be moved.</param>
        /// <param name="destinationFolderID">The destination folder.</param>
        /// <param name="originFolderID">The folder the items are moved from.</param>
        public void InitiateMoveAcrossServices(string originComputerID, string destinationComputerID,List<TaskServiceObjectInformationConstruct> cutList, string destinationFolderID, string originFolderID)
        {
            // Both services must be connected. Unlike the same-service paths, the destination
            // folder is passed on unchanged.
            if (Connections.ContainsKey(originComputerID)  &&  Connections.ContainsKey(destinationComputerID) )
            {

                CutCopyPasteController cutCopyPasteController = new CutCopyPasteController(this);
                cutCopyPasteController.InitiateMoveAcrossConnections(Connections[originComputerID], Connections[destinationComputerID], cutList,  originFolderID, destinationFolderID);
            }
        }
        /// <summary>
        /// Initiates the copy operation for items across BelveNex services.
        /// </summary>
        /// <param name="originComputerID">The root computer (BelveNex service) of the copy operation.  This is
        /// the computer where the items to be copied live.</param>
        /// <param name="destinationComputerID">The destination computer (BelveNex service) this is
        /// where the items will be copied to.</param>
        /// <param name="copyList">A list of the items to be copied.</param>
        /// <param name="destinationFolderID">The destination folder.</param>
        /// <param name="runtasks">Whether to run the copied tasks.</param>
        /// <param name="isDeploy">Whether the copy is part of a deploy.</param>
        public void InitiateCopyAcrossServices(string originComputerID, string destinationComputerID, List<TaskServiceObjectInformationConstruct> copyList, string destinationFolderID, bool runtasks, bool isDeploy)
        {
            if (Connections.ContainsKey(originComputerID) && Connections.ContainsKey(destinationComputerID))
            {
                // The deploy flag is stored before the copy starts, so later handling of this copy
                // can read it.
                m_IsDeployCopyAcrossService = isDeploy;
                CutCopyPasteController cutCopyPasteController = new CutCopyPasteController(this);
                cutCopyPasteController.InitiateCopyAcrossConnections(
                    Connections[originComputerID], 
                    Connections[destinationComputerID], 
                    copyList,
                    destinationFolderID,
                    runtasks);
            }
        }

        /// <summary>
        /// Initiates a prepare of the folder structure for the deploy process.
        /// </summary>
        /// <param name="destinationComputerID">The destination computer (BelveNex service) this is
        /// where the items will be copied to.</param>
        /// <param name="folderStructure">The list of folders that will identify the deploy structure.</param>
        public string PrepareFolderStructureForDeploy(string destinationComputerID, List<String> folderStructure)
        {
            if (Connections.ContainsKey(destinationComputerID))
            {
                CutCopyPasteController cutCopyPasteController = new CutCopyPasteController(this);
                // The controller's result is returned directly.
                return cutCopyPasteController.InitiateFolderPrepForDeploy(
                    Connections[destinationComputerID],
                    folderStructure);
            }
            // An empty string means the destination computer is not connected.
            return String.Empty;
        }
        #endregion
    }
}
