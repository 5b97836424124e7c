/*
 * Sends task-service requests to remote hosts over per-host connections and holds the client-side
 * state those requests need. Connections maps a computer ID to its AMConnection, and
 * AuthenticatedHosts is checked by value for computer IDs and by key for tokens. Each request
 * method follows the same path: it resolves the connection, checks that the host is authenticated
 * (some methods also check the token or licence), and builds a request message that carries the
 * token. It then records the request with RecordSentMessage and starts the proxy's async call. An
 * exception raised while starting the call goes to ExceptionManager and is shown as an output
 * message for that host. Overloads without a computer ID use CurrentConnectionID, and the
 * constructor loads desktop preferences before it starts the task-service timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BelveNex.AMTA.Managers.Dialog;
using BelveNex.Communications.Client.AMTS;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Utilities.v10;
using R = BelveNex.Resources.AMTA.Managers.R;

namespace BelveNex.AMTA.Managers
{
    public partial class OperationManager : IAMTSClient
    {
        private bool m_UIClosing;
        private readonly Dictionary<string, MessageBase> m_AsyncSentMessages;
        private Timer m_TaskServiceMessagingTimer;
        private EventLogInfo m_EventLogRequestInfo;
        private bool m_StopEventsRecordsFetch;
        private bool m_IsDeployCopyAcrossService;

        private ConnectionFailedDelegate m_ConnectionFailedHandler;
        private ConnectionBrokenDelegate m_ConnectionBrokenHandler;
        private ConnectionAuthenticatedDelegate m_ConnectionAuthenticatedHandler;
        private ConnectionNotAuthenticatedDelegate m_ConnectionNotAuthenticatedHandler;
        private RemoteConnectionNotSetDelegate m_RemoteConnectionNotSetHandler;
        private TreeRefreshedDelegate m_TreeRefreshedHandler;
        private ListRefreshedDelegate m_ListRefreshedHandler;
        private RecursiveFolderContentRefreshedDelegate m_RecursiveFolderContentRefreshedHandler;
        private ValidationInfoReceivedDelegate m_ValidationInfoReceivedHandler;
        private AMTSMessageReceivedDelegate m_AMTSMessageReceivedHandler;
        private ShowOutputMessageDelegate m_ShowOutputMessageHandler;
        private TaskServiceInformationRefreshedDelegate m_TaskServiceInformationRefreshedHandler;
        private DesktopPreferencesSavedDelegate m_DesktopPreferencesSavedHandler;
        private SystemEventsReceivedDelegate m_SystemEventsReceivedHandler;
        private AuditEventsReceivedDelegate m_AuditEventsReceivedHandler;
        private TaskEventsReceivedDelegate m_TaskEventsReceivedHandler;
        private LogEventsReceivedFinishedDelegate m_LogEventsReceivedFinishedHandler;
        private ScheduledRunDatesReceivedDelegate m_ScheduledRunDatesReceivedHandler;
        private ScheduledRunDatesReceivedFinishedDelegate m_ScheduledRunDatesReceivedFinishedHandler;
        private RunningTasksReceivedDelegate m_RunningTasksReceivedHandler;
        private ShowTaskExecutionErrorWindowDelegate m_ShowTaskExecutionErrorWindowHandler;
        private ShowErrorMessageDelegate m_ShowErrorMessageHandler;
        private ShowErrorMessagesDelegate m_ShowErrorMessagesHandler;
        private SetAppCursorDelegate m_SetAppCursorHandler;
        private HolidayFileReceivedDelegate m_HolidayFileReceivedHandler;
        private ChangeExecutedTaskPropertiesDelegate m_ChangeExecutedTaskPropertiesHandler;
        private SetSystemTriggeringStateFinishedDelegate m_SetSystemTriggeringStateFinishedHandler;
        private ShowWindowProgressCircleDelegate m_ShowWindowProgressCircleHandler;
        private SetTaskServicePreferencesFinishedDelegate m_SetTaskServicePreferencesFinishedHandler;
        private LicenseReceivedDelegate m_LicenseReceivedHandler;
        private LicensingCallFailedDelegate m_LicensingCallFailedHandler;
        private TrialLicenseKeyReceivedDelegate m_TrialLicenseKeyReceivedHandler;

        /// <summary>
        /// Stays empty unless AMTA_Debug.txt exists in the preferences folder when the object is
        /// constructed. In that case it holds that file's full path.
        /// </summary>
        private string m_DebugFile = string.Empty;
        private readonly List<int> m_TaskBuilderProcessIDs = new List<int>();
        private string m_NewFolderID = string.Empty;
        private string m_SelectedFolderID = string.Empty;
        private string m_RenamedListFolderID = string.Empty;
        private string m_BackupBase64String = string.Empty;
        /// <summary>
        /// Maps computer ID to a map of task ID to password. RequestTaskStepsEditAsync fills it and
        /// RequestTaskStepsUpdateFromFileAsync reads it, so a later task-steps update can reuse the
        /// password given when the steps were read.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> m_ReadPasswordDictionary = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Win32 call that brings the window with the given handle to the foreground. It returns
        /// false when the system does not switch to that window.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Keyed by computer ID, and every lookup in the request methods indexes it with the
        /// computer ID the caller passes.
        /// </summary>
        public Dictionary<string, AMConnection> Connections { get; private set; }

        public Dictionary<string, List<FolderConstruct>> TreeContent { get; private set; }

        public List<TaskServiceObjectInformationConstruct> ListContent { get; private set; }

        /// <summary>
        /// Tokens are used as keys and computer IDs as values. ContainsKey(connection.Token) and
        /// ContainsValue(computerID) both serve as the test for an authenticated host.
        /// </summary>
        public Dictionary<string, string> AuthenticatedHosts { get; private set; }

        public TaskServiceObjectInformationConstruct CurrentInfoConstruct { get; set; }

        public string CurrentTaskPassword { get; set; }

        public TriggerConstruct CurrentTriggerConstruct { get; set; }

        public string CurrentConnectionID { get; set; }

        /// <summary>
        /// Callers can only set this handle, because the getter is private.
        /// </summary>
        public IntPtr ParentWindowHandle { private get; set; }

        public AMTADesktopUserPrefsConstruct DesktopUserPreferences { get; set; }

        public bool IsDefaultThemeWindowsClassic { get; private set; }

        /// <summary>
        /// Fixed at 10. The request methods never compare Connections.Count against it.
        /// </summary>
        public int MaxNumberOfConnections
        {
            get { return 10; }
        }

        public OperationManager()
        {
            // Unless a connection is keyed by this text, the overloads that fall back to
            // CurrentConnectionID find no match and return without sending anything until a real
            // ID is assigned.
            CurrentConnectionID = "Not Connected State";
            Connections = new Dictionary<string, AMConnection>();
            TreeContent = new Dictionary<string, List<FolderConstruct>>();
            ListContent = new List<TaskServiceObjectInformationConstruct>();
            AuthenticatedHosts = new Dictionary<string, string>();
            m_AsyncSentMessages = new Dictionary<string, MessageBase>();
            DesktopUserPreferences = new AMTADesktopUserPrefsConstruct();

            // If the OS query or the file check throws, the error is swallowed. The theme flag
            // then keeps its default of false and debugging stays off.
            try
            {
                // XP, Vista and 7 report a non-classic default theme. Every other OS value,
                // including any newer one, sets the flag to true.
                switch (InfoManager.GetOSVersion())
                {
                    case OSType.WindowsXP:
                    case OSType.WindowsVista:
                    case OSType.Windows7:
                        IsDefaultThemeWindowsClassic = false;
                        break;
                    default:
                        IsDefaultThemeWindowsClassic = true;
                        break;
                }

                if (File.Exists(InfoManager.GetDefaultAMTADesktopUserPrefsPath() + "AMTA_Debug.txt"))
                {
                    m_DebugFile = InfoManager.GetDefaultAMTADesktopUserPrefsPath() + "AMTA_Debug.txt";
                }
            }
            catch
            {
            }

            bool preferencesLoaded = false;
            // Tries to load the preferences up to 10 times and sleeps one second after each
            // failure. If all 10 attempts fail, the constructor blocks its thread for about ten
            // seconds before falling back.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    DesktopUserPreferences.Load(InfoManager.GetDefaultAMTADesktopUserPrefsPath(), InfoManager.GetDefaultAMTADesktopUserPrefsName());
                    preferencesLoaded = true;
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                }
            }

            if (!preferencesLoaded)
            {
                // Replaces the object with a fresh one, so nothing a failed Load partly wrote is
                // kept. The user is then told that the preferences file could not be read.
                DesktopUserPreferences = new AMTADesktopUserPrefsConstruct();
                ExceptionManager.HandleException("BelveNex Task Administrator 10", new Exception(R.ErrorMessagePreferencesFileReadErrorMessage), true);
            }

            // Runs last, so the timer starts only after DesktopUserPreferences holds either the
            // loaded or the default values.
            StartTaskServiceTimer();
        }

        /// <summary>
        /// Returns silently if the computer is not among the authenticated hosts or its connection
        /// has no token. Otherwise it asks the host to add a folder named folderName.
        /// </summary>
        public void RequestFolderCreationAsync(string computerID, string parentFolderID, string folderName)
        {
            if (!AuthenticatedHosts.ContainsValue(computerID))
                return;

            AMConnection connection = Connections[computerID];
            if (string.IsNullOrEmpty(connection.Token))
                return;

            FolderRequestMessage request = new FolderRequestMessage
            {
                Token = connection.Token,
                Folder = new FolderConstruct()
            };
            // The host's own node carries the computer ID, so choosing it as the parent means the
            // top level. For example, with computerID "A" and parentFolderID "A" the request is
            // sent with ParentID "". Any other parent ID is passed through unchanged.
            request.Folder.ParentID = computerID == parentFolderID ? string.Empty : parentFolderID;
            request.Folder.Name = folderName;
            // The request is recorded before the async call starts, and the catch below does not
            // undo the recording if starting the call fails.
            RecordSentMessage(request);

            // The host name is read before the try block so that the catch can label its output
            // message with it.
            string hostName = connection.HostName;
            try
            {
                connection.Proxy.AddFolderAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "AddFolderAsync"), true);
            }
        }

        public void RequestFolderCreationAsync(string parentFolderID, string folderName)
        {
            RequestFolderCreationAsync(CurrentConnectionID, parentFolderID, folderName);
        }

        /// <summary>
        /// Iterates over the authenticated computer IDs on pool threads. Each iteration only starts
        /// an async call, so this returns once every call has been started, not when the replies
        /// arrive.
        /// </summary>
        public void RequestFolderStructureAsync()
        {
            Parallel.ForEach(AuthenticatedHosts.Values, computerID => RequestFolderStructureAsync(Connections[computerID], string.Empty));
        }

        public void RequestFolderStructureAsync(string computerID)
        {
            if (AuthenticatedHosts.ContainsValue(computerID))
            {
                RequestFolderStructureAsync(Connections[computerID], string.Empty);
            }
        }

        public void RequestFolderStructureAsync(string computerID, string rootFolderID)
        {
            if (AuthenticatedHosts.ContainsValue(computerID))
            {
                RequestFolderStructureAsync(Connections[computerID], rootFolderID);
            }
        }

        /// <summary>
        /// Rechecks authentication because every public overload ends here, and skips hosts whose
        /// licence type is NotLicensed. The overloads without a root pass string.Empty as
        /// RootFolderID.
        /// </summary>
        private void RequestFolderStructureAsync(AMConnection connection, string rootFolderID)
        {
            if (!AuthenticatedHosts.ContainsValue(connection.ID) || connection.LicenseType == BelveNexLicenseType.NotLicensed)
                return;

            GetFolderStructureRequestMessage request = new GetFolderStructureRequestMessage
            {
                Token = connection.Token,
                RootFolderID = rootFolderID
            };
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.GetFolderStructureAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetFolderStructureAsync"), true);
            }
        }

        /// <summary>
        /// Handles three cases. An empty computer ID clears the list. The fixed all-nines ID, given
        /// as either the computer or the folder, lists one folder entry per connection. Any other
        /// authenticated computer gets a real folder-contents request, and an unknown,
        /// unauthenticated ID does nothing.
        /// </summary>
        public void RequestFolderContentAsync(string computerID, string folderID, string listSelectedID)
        {
            if (string.IsNullOrEmpty(computerID))
            {
                lock (ListContent)
                {
                    ListContent.Clear();
                }
                // Clears the list and raises the refresh, passing false, without contacting any
                // host.
                RaiseListRefreshed(listSelectedID, false);
            }
            else if (computerID == "{99999999-9999-9999-9999-999999999999}" || folderID == "{99999999-9999-9999-9999-999999999999}")
            {
                // Builds the list locally from Connections, with one Folder-typed entry per
                // connection whose ID is the computer ID and whose name is the host name. Entries
                // are added as the parallel iterations finish, so their order can differ from the
                // dictionary's order.
                lock (ListContent)
                {
                    ListContent.Clear();
                    // ListContent is a plain List and the outer lock does not serialize the
                    // parallel loop's own threads, so each Add takes the list's SyncRoot.
                    Parallel.ForEach(Connections.Values, connection =>
                    {
                        // A connection without a token is left out of the list.
                        if (string.IsNullOrEmpty(connection.Token))
                            return;

                        TaskServiceObjectInformationConstruct item = new TaskServiceObjectInformationConstruct
                        {
                            ParentID = "{99999999-9999-9999-9999-999999999999}",
                            ID = connection.ID,
                            Name = connection.HostName,
                            AutomationObjectType = ConstructType.Folder
                        };
                        lock (((ICollection)ListContent).SyncRoot)
                        {
                            ListContent.Add(item);
                        }
                    });
                }
                RaiseListRefreshed(listSelectedID, false);
            }
            else if (AuthenticatedHosts.ContainsValue(computerID))
            {
                // As with folder creation, asking for the host node's own ID means its top level,
                // which the request expresses as an empty FolderID.
                if (computerID == folderID)
                {
                    folderID = string.Empty;
                }
                RequestFolderContentAsync(Connections[computerID], folderID, listSelectedID);
            }
        }

        /// <summary>
        /// Performs no authentication check of its own. The public overload has already confirmed
        /// that the computer ID is among AuthenticatedHosts' values.
        /// </summary>
        private void RequestFolderContentAsync(AMConnection connection, string folderID, string listSelectedID)
        {
            GetFolderContentsRequestMessage request = new GetFolderContentsRequestMessage
            {
                Token = connection.Token,
                FolderID = folderID
            };
            // A single shared field, so a second folder-contents request started before the first
            // reply arrives overwrites the selection that was saved for the first.
            m_SelectedFolderID = listSelectedID;
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.GetFolderContentsAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "RequestFolderContentAsync"), true);
            }
        }

        public void RequestRecursiveFolderContentAsync(string folderID, bool namesAsPaths, bool includeEmptyFolders)
        {
            RequestRecursiveFolderContentAsync(CurrentConnectionID, folderID, namesAsPaths, includeEmptyFolders);
        }

        public void RequestRecursiveFolderContentAsync(string computerID, string folderID, bool namesAsPaths, bool includeEmptyFolders)
        {
            // Tests the key first so that an unknown computer ID returns quietly, because the
            // indexer below would throw otherwise.
            if (!Connections.ContainsKey(computerID))
                return;

            AMConnection connection = Connections[computerID];
            // Authentication here is tested through the connection's token as a key, and
            // unlicensed hosts are skipped as for folder structure requests.
            if (!AuthenticatedHosts.ContainsKey(connection.Token) || connection.LicenseType == BelveNexLicenseType.NotLicensed)
                return;

            GetTaskAndFolderNamesRequestMessage request = new GetTaskAndFolderNamesRequestMessage
            {
                Token = connection.Token,
                RootFolderID = folderID,
                NamesAsPaths = namesAsPaths,
                IncludeEmptyFolders = includeEmptyFolders
            };
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.GetTaskAndFolderNamesAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskAndFolderNamesAsync"), true);
            }
        }

        /// <summary>
        /// Copies the caller's list into a new ArrayList for the message, so changing the list
        /// afterwards does not alter the request. StopOnFirstError is set to false.
        /// </summary>
        public void RequestFoldersRemovalAsync(string computerID, List<ManagedObjectAccessRequestConstruct> folders, bool deleteTaskFiles)
        {
            if (!AuthenticatedHosts.ContainsValue(computerID))
                return;

            AMConnection connection = Connections[computerID];
            DeleteFoldersRequestMessage request = new DeleteFoldersRequestMessage
            {
                Token = connection.Token,
                FolderIdentifiers = new ArrayList(folders),
                DeleteAssociatedTaskFile = deleteTaskFiles,
                StopOnFirstError = false
            };
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.DeleteFoldersAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DeleteFoldersAsync"), true);
            }
        }

        /// <summary>
        /// Requires both a non-empty token and that token to be a key in AuthenticatedHosts. It
        /// sends the whole folderConstruct as the modification.
        /// </summary>
        private void RenameFolderAsync(AMConnection connection, FolderConstruct folderConstruct)
        {
            if (!AuthenticatedHosts.ContainsKey(connection.Token) || string.IsNullOrEmpty(connection.Token))
                return;

            FolderRequestMessage request = new FolderRequestMessage
            {
                Token = connection.Token,
                Folder = folderConstruct
            };
            RecordSentMessage(request);
            // Stores the renamed folder's own ID as the selected folder. This is set after
            // recording the request and before the call starts.
            m_SelectedFolderID = folderConstruct.ID;

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.ModifyFolderAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "ModifyFolderAsync"), true);
            }
        }

        /// <summary>
        /// Builds a task with only ParentID and Name set, then goes through the general creation
        /// path.
        /// </summary>
        public void RequestTaskCreationAsync(string computerID, string parentFolderID, string taskName, string taskPassword)
        {
            ManagedTaskConstruct task = new ManagedTaskConstruct
            {
                ParentID = parentFolderID,
                Name = taskName
            };
            RequestTaskCreationAsync(computerID, task, taskPassword);
        }

        public void RequestTaskCreationAsync(string computerID, ManagedTaskConstruct task, string taskPassword)
        {
            if (!Connections.ContainsKey(computerID) || !AuthenticatedHosts.ContainsValue(computerID))
                return;

            AMConnection connection = Connections[computerID];
            if (string.IsNullOrEmpty(connection.Token))
                return;

            // Rewrites ParentID on the caller's own task object, so the caller sees the empty
            // value afterwards. For example, a task created under host "A" with ParentID "A" is
            // sent with ParentID "".
            if (task.ParentID == computerID)
            {
                task.ParentID = string.Empty;
            }

            TaskRequestMessage request = new TaskRequestMessage
            {
                Token = connection.Token,
                Task = task,
                Password = taskPassword
            };
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.AddTaskAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "AddTaskAsync"), true);
            }
        }

        public void RequestTaskCreationAsync(string parentFolderID, string taskName, string taskPassword)
        {
            RequestTaskCreationAsync(CurrentConnectionID, parentFolderID, taskName, taskPassword);
        }

        public void RequestTaskCreationAsync(ManagedTaskConstruct task, string taskPassword)
        {
            RequestTaskCreationAsync(CurrentConnectionID, task, taskPassword);
        }

        /// <summary>
        /// Unlike creation, this leaves ParentID unchanged and sends the task exactly as given,
        /// together with the password.
        /// </summary>
        public void RequestTaskModificationAsync(string computerID, ManagedTaskConstruct task, string taskPassword)
        {
            if (!Connections.ContainsKey(computerID) || !AuthenticatedHosts.ContainsValue(computerID))
                return;

            AMConnection connection = Connections[computerID];
            if (string.IsNullOrEmpty(connection.Token))
                return;

            TaskRequestMessage request = new TaskRequestMessage
            {
                Token = connection.Token,
                Task = task,
                Password = taskPassword
            };
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.ModifyTaskAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "ModifyTaskAsync"), true);
            }
        }

        public void RequestTaskModificationAsync(ManagedTaskConstruct task, string taskPassword)
        {
            RequestTaskModificationAsync(CurrentConnectionID, task, taskPassword);
        }

        /// <summary>
        /// Always targets CurrentConnectionID and asks the service to set the task's encrypted
        /// state as given by encrypt, sending the password with the request.
        /// </summary>
        public void RequestTaskFileEncyptionChangedAsync(string taskID, string password, bool encrypt)
        {
            if (!Connections.ContainsKey(CurrentConnectionID) || !AuthenticatedHosts.ContainsValue(CurrentConnectionID))
                return;

            AMConnection connection = Connections[CurrentConnectionID];
            if (string.IsNullOrEmpty(connection.Token))
                return;

            SetEncryptedStateOfTaskRequestMessage request = new SetEncryptedStateOfTaskRequestMessage
            {
                Token = connection.Token,
                ID = taskID,
                Password = password,
                Encrypt = encrypt
            };
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.SetEncryptedStateOfTaskAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "SetEncryptedStateOfTaskAsync"), true);
            }
        }

        /// <summary>
        /// Checks that the connection exists and is authenticated, but sends the token as it is,
        /// without testing it for emptiness.
        /// </summary>
        public void RequestTasksRemovalAsync(string computerID, List<ManagedObjectAccessRequestConstruct> tasks, bool deleteTaskFiles)
        {
            if (!Connections.ContainsKey(computerID) || !AuthenticatedHosts.ContainsValue(computerID))
                return;

            AMConnection connection = Connections[computerID];
            DeleteTasksRequestMessage request = new DeleteTasksRequestMessage
            {
                Token = connection.Token,
                TaskIdentifiers = new ArrayList(tasks),
                DeleteAssociatedTaskFile = deleteTaskFiles
            };
            RecordSentMessage(request);

            string hostName = connection.HostName;
            try
            {
                connection.Proxy.DeleteTasksAsync(request);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "DeleteTasksAsync"), true);
            }
        }

        /// <summary>
        /// Replaces any earlier password map stored for this computer, then sends one steps request
        /// per task, each carrying that task's password. The 100 ms pause runs before every
        /// request, so four tasks block the caller for at least 400 ms. A request that fails to
        /// start is reported, and the loop continues with the next task.
        /// </summary>
        public void RequestTaskStepsEditAsync(string computerID, Dictionary<string, string> tasks)
        {
            if (!Connections.ContainsKey(computerID) || !AuthenticatedHosts.ContainsValue(computerID))
                return;

            AMConnection connection = Connections[computerID];
            m_ReadPasswordDictionary[computerID] = tasks;

            foreach (string taskID in tasks.Keys)
            {
                GetTaskStepsRequestMessage request = new GetTaskStepsRequestMessage
                {
                    Token = connection.Token,
                    TaskID = taskID,
                    Password = tasks[taskID]
                };
                Thread.Sleep(100);
                RecordSentMessage(request);

                string hostName = connection.HostName;
                try
                {
                    connection.Proxy.GetTaskStepsAsync(request);
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                    RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskStepsAsync"), true);
                }
            }
        }

        /// <summary>
        /// Sends new task steps read from a text file. The password comes from the stored map, or
        /// from a dialog when the task is write-protected and no password was stored.
        /// </summary>
        public void RequestTaskStepsUpdateFromFileAsync(string computerID, string taskID, string fullFileName)
        {
            if (!Connections.ContainsKey(computerID) || !AuthenticatedHosts.ContainsValue(computerID))
                return;

            string password = string.Empty;
            // Expects RequestTaskStepsEditAsync to have stored a map for computerID first, because
            // the dictionary indexer throws for a missing key. A task ID missing from that map
            // leaves the password empty.
            if (m_ReadPasswordDictionary[computerID].ContainsKey(taskID))
            {
                password = m_ReadPasswordDictionary[computerID][taskID];
            }

            // If the task construct cannot be obtained for this computer and password, nothing
            // further happens.
            ManagedTaskConstruct task = GetTaskConstruct(computerID, taskID, password);
            if (task == null)
                return;

            // Prompts only when no password is known and the task is write-protected. A task
            // without write protection is updated with an empty password.
            if (string.IsNullOrEmpty(password) && task.PasswordProtectedWrite)
            {
                ProtectedOperationPanel panel = new ProtectedOperationPanel(task.Name, 0);
                ManagerPresentationWindow window = new ManagerPresentationWindow(panel)
                {
                    Title = R.DialogsProtectedOperationPanelWindowTitle,
                    Owner = Application.Current.MainWindow
                };
                // Closing or cancelling the dialog returns before any file is read or any request
                // is sent.
                bool? result = window.ShowDialog();
                if (!result.Value)
                {
                    return;
                }
                password = panel.TaskPassword;
            }

            string fileText = string.Empty;
            // A bare file name is looked for in the user's temp folder, while a path keeps its own
            // directory. For example, "steps.txt" is read from the temp folder, and
            // "C:\work\steps.txt" is read from C:\work.
            string directory = InfoManager.GetUsersTempPath();
            string fileName = Path.GetFileName(fullFileName);
            if (fileName != fullFileName)
            {
                directory = Path.GetDirectoryName(fullFileName);
            }
            string combinedPath = Path.Combine(directory, fileName);

            // A file that cannot be read is reported and no update is sent, so the task keeps its
            // steps.
            try
            {
                fileText = File.ReadAllText(combinedPath);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
                return;
            }

            // Hands the whole file text to the steps update request, together with the stored or
            // prompted password.
            RequestTaskStepsUpdateAsync(computerID, taskID, password, fileText);
        }
    }
}
