/*
 * Sends client requests to remote task services, each through the proxy of a connection in
 * Connections. Most request methods first check that the connection is known and appears in
 * AuthenticatedHosts (token to connection ID), record the message with RecordSentMessage, then
 * call an async proxy method; a synchronous exception goes to ExceptionManager and is shown
 * against the host name. Event-log queries are split into fixed-length periods walked backward
 * from the end date, one request per step, sharing state in m_EventLogRequestInfo and
 * m_StopEventsRecordsFetch. Scheduled run dates are worked out locally on a background task from
 * the service's active schedule triggers. Periodic polls fan out over authenticated hosts in
 * parallel, limited per connection by last-sent timestamps.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Linq;
using System.Text;
using BelveNex.Communications.Client.AMTS;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Constructs.v10;
using BelveNex.Constructs.v10.Licensing;
using BelveNex.Triggers.Stock.Runtime;
using BelveNex.Utilities.v10;
using BelveNex.Resources.AMTA.Managers;

namespace BelveNex.AMTA.Managers
{
    public partial class OperationManager : IAMTSClient
    {
        #region Public Methods
        /// <summary>
        /// The request's token must be a key in AuthenticatedHosts, whose value is the connection
        /// ID used to index Connections. The message is recorded before the connection check, so a
        /// token whose connection has gone is recorded but nothing is sent. The proxy call's result
        /// isn't used here.
        /// </summary>
        internal void RequestCopyTasks(CopyTasksRequestMessage request)
        {
            if (AuthenticatedHosts.ContainsKey(request.Token))
            {
                RecordSentMessage(request);
                if (Connections.ContainsKey(AuthenticatedHosts[request.Token]))
                {
                    // Read before the try so the catch block can name the host even when the proxy
                    // call throws.
                    var hostName = Connections[AuthenticatedHosts[request.Token]].HostName;
                    try
                    {
                        Connections[AuthenticatedHosts[request.Token]].Proxy.CopyTasksAsync(request);
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions thrown while starting the async call land here; the host
                        // sees a formatted message naming the proxy operation.
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "CopyTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as RequestCopyTasks: token lookup, record, connection check, then the async
        /// proxy call, with the operation name used in the error text.
        /// </summary>
        internal void RequestMoveTasks(MoveTasksRequestMessage request)
        {
            if (AuthenticatedHosts.ContainsKey(request.Token))
            {
                RecordSentMessage(request);
                if (Connections.ContainsKey(AuthenticatedHosts[request.Token]))
                {
                    var hostName = Connections[AuthenticatedHosts[request.Token]].HostName;
                    try
                    {
                        Connections[AuthenticatedHosts[request.Token]].Proxy.MoveTasksAsync(request);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "MoveTasksAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the task or folder was found and its rename request was issued.
        /// It returns false for an unknown or unauthenticated connection, a construct type other
        /// than Task or Folder, or a lookup that finds nothing. The connection must be both a key
        /// in Connections and a value in AuthenticatedHosts.
        /// </summary>
        public bool RenameConstructAsync(String computerID, ConstructType constructType, String constructID, String newName, bool isListView, string taskPassword)
        {
            var renameRequested = false;
            if (Connections.ContainsKey(computerID) && AuthenticatedHosts.ContainsValue(computerID))
            {
                // Cleared on every call that passes the connection check, even if no construct is
                // then found or renamed.
                m_NewFolderID = String.Empty;
                var connection = Connections[computerID];
                if (constructType == ConstructType.Task)
                {
                    // The task password is passed to the lookup; a null result skips the rename
                    // and leaves the return value false.
                    var taskToRename = GetTask(connection, constructID, taskPassword);
                    if (taskToRename != null)
                    {
                        // The new name is written onto the fetched task, and that whole object is
                        // what RenameTaskAsync sends.
                        taskToRename.Name = newName;
                        RenameTaskAsync(connection, taskToRename, taskPassword);
                        renameRequested = true;
                    }
                }
                else if (constructType == ConstructType.Folder)
                {
                    // Folders are fetched without a password, unlike tasks.
                    var folderToRename = GetFolder(connection, constructID);
                    if (folderToRename != null)
                    {
                        folderToRename.Name = newName;
                        // Every folder rename sets the remembered ID: the folder's ID for a rename
                        // started from the list view, empty for one started from the tree.
                        m_RenamedListFolderID = isListView ? constructID : string.Empty;
                        RenameFolderAsync(connection, folderToRename);
                        renameRequested = true;
                    }
                }
            }
            return renameRequested;
        }

        /// <summary>
        /// Prepares and starts a period-by-period event-log fetch. The caller's object is stored as
        /// the shared state and is mutated from here on: MaxRecords and NoDaysPerQuery are
        /// overwritten, and EndDate moves backward as each period is sent. If m_DebugFile is set, a
        /// line describing the request is appended to that file first.
        /// </summary>
        public void StartRequestLogRecordsAsync(EventLogInfo eventLogRequestInfo)
        {
            if (!String.IsNullOrEmpty(m_DebugFile))
            {
                using (StreamWriter outfile = File.AppendText(m_DebugFile))
                {
                    outfile.WriteLine(string.Format("{0} events request @ {1}: Start Period - {2}, End Period - {3}", eventLogRequestInfo.LogType.ToString(), DateTime.UtcNow, eventLogRequestInfo.BeginDate, eventLogRequestInfo.EndDate));
                }
            }

            eventLogRequestInfo.MaxRecords = (int)DesktopUserPreferences.ReportMaxRecordsPerQuery;
            // Period length in days. For example ReportQueriesPerDay = 4 gives 0.25, so each
            // request covers six hours.
            eventLogRequestInfo.NoDaysPerQuery = 1.0d / DesktopUserPreferences.ReportQueriesPerDay;

            m_EventLogRequestInfo = eventLogRequestInfo;
            // Clearing the stop flag lets the period walk run; setting it elsewhere halts further
            // periods.
            m_StopEventsRecordsFetch = false;

            // Only the latest period is requested here; each further call of
            // HandleSendingLogRecordMessageByPeriod sends the next earlier one.
            HandleSendingLogRecordMessageByPeriod();
            
        }

        /// <summary>
        /// Sends one period from the end of the remaining range and shrinks the range. Requires
        /// m_EventLogRequestInfo to be set; it becomes null once the final period is sent. Nothing
        /// is sent when BeginDate is not before EndDate or the stop flag is set. Trace with Begin
        /// 00:00, End 24:00, 0.25 days: the first request covers 18:00:00.001 to 24:00 and End
        /// becomes 18:00. After three more requests End reaches 00:00, and the last request covers
        /// 00:00 to 06:00.
        /// </summary>
        private void HandleSendingLogRecordMessageByPeriod()
        {
            if ((m_EventLogRequestInfo.BeginDate < m_EventLogRequestInfo.EndDate) && !m_StopEventsRecordsFetch)
            {
                // A copy is sent, so the request keeps its own dates while the shared state moves
                // on.
                var info = EventLogInfo.Duplicate(m_EventLogRequestInfo);
                // The extra millisecond keeps neighbouring periods from overlapping. One period
                // ends at End − length and the next begins a millisecond after it.
                if (info.BeginDate < m_EventLogRequestInfo.EndDate.AddDays(-1.0d * m_EventLogRequestInfo.NoDaysPerQuery).AddMilliseconds(+1))
                {
                    info.BeginDate = m_EventLogRequestInfo.EndDate.AddDays(-1.0d * m_EventLogRequestInfo.NoDaysPerQuery).AddMilliseconds(+1);
                }

                // The shared end moves back one full period, becoming the end of the next request.
                m_EventLogRequestInfo.EndDate = m_EventLogRequestInfo.EndDate.AddDays(-1.0d * m_EventLogRequestInfo.NoDaysPerQuery);

                // When the remaining range is used up, the final request starts at the original
                // BeginDate. The shared state is then nulled to mark the walk finished.
                if (m_EventLogRequestInfo.BeginDate >= m_EventLogRequestInfo.EndDate)
                {
                    info.BeginDate = m_EventLogRequestInfo.BeginDate;
                    m_EventLogRequestInfo = null;
                }

                RequestLogRecordsAsync(info);
            }
        }

        /// <summary>
        /// Builds a GetEventsRequestMessage from the period info and sends it on the info's
        /// connection. It does nothing if the connection is unknown, unauthenticated or has an
        /// empty token. The status filter is always set to all messages, whatever the info holds.
        /// </summary>
        private void RequestLogRecordsAsync(EventLogInfo eventLogRequestInfo)
        {
            if (Connections.ContainsKey(eventLogRequestInfo.ComputerID) && AuthenticatedHosts.ContainsValue(eventLogRequestInfo.ComputerID))
            {
                var connection = Connections[eventLogRequestInfo.ComputerID];
                if (!String.IsNullOrEmpty(connection.Token))
                {
                    var request = new GetEventsRequestMessage { Token = connection.Token };
                    request.BeginDate = eventLogRequestInfo.BeginDate;
                    request.EndDate = eventLogRequestInfo.EndDate;
                    request.LogType = eventLogRequestInfo.LogType;
                    request.MaxRecords = eventLogRequestInfo.MaxRecords;
                    request.SortAscending = eventLogRequestInfo.SortAscending;
                    request.SortingField = eventLogRequestInfo.SortingField;
                    request.StatusCodeFilter = TaskServiceEventStatusCodeFilter_t.useAllMessages;
                    // The three filter collections are copied into new ArrayLists, so they must be
                    // non-null; later changes to the info's lists don't reach the sent request.
                    request.TaskIDsFilter = new ArrayList(eventLogRequestInfo.TaskIDsFilter);
                    request.TaskInstanceIDsFilter = new ArrayList(eventLogRequestInfo.TaskInstanceIDsFilter);
                    request.TaskNamesFilter = new ArrayList(eventLogRequestInfo.TaskNamesFilter);

                    RecordSentMessage(request);

                    if (!String.IsNullOrEmpty(m_DebugFile))
                    {
                        using (StreamWriter outfile = File.AppendText(m_DebugFile))
                        {
                            // Indented under the start line written by
                            // StartRequestLogRecordsAsync, one line per period with the request's
                            // message ID.
                            outfile.WriteLine(string.Format("     {0}- Start Period - {1}, End Period - {2}", request.MessageID, eventLogRequestInfo.BeginDate, eventLogRequestInfo.EndDate));
                        }
                    }

                    var hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.GetEventsAsync(request);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetEventsAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once and does the work on a thread-pool task; results and completion come
        /// back through the raised events. It resets the same stop flag used by the event-log walk,
        /// so stopping either fetch stops both.
        /// </summary>
        public void StartRequestScheduledRunDatesAsync(ScheduledRunDatesInfo scheduledRunDatesRequestInfo)
        {
            m_StopEventsRecordsFetch = false;

            Task.Factory.StartNew(() => { HandleForecastingRunDates(scheduledRunDatesRequestInfo); });
        }

        /// <summary>
        /// Forecasts run dates without a service round-trip per date. It fetches the active
        /// schedule triggers for the given tasks, loads their AML into a schedule chain, and asks
        /// the chain for launch dates in the requested range. The dates are then flattened into
        /// operation results and raised. ComputerID must be a key in Connections, since the lookup
        /// sits outside the try block. The finished event follows both success and a caught
        /// exception.
        /// </summary>
        private void HandleForecastingRunDates(ScheduledRunDatesInfo scheduledRunDatesRequestInfo)
        {
            var connection = Connections[scheduledRunDatesRequestInfo.ComputerID];
            var hostName = connection.HostName;

            try
            {
                var sb =new StringBuilder();
                // Task IDs are joined with commas and no spaces, e.g. ["a", "b", "c"] gives
                // "a,b,c"; an empty list gives an empty string.
                foreach (var item in scheduledRunDatesRequestInfo.TaskIDs)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(','); 
                    }

                    sb.Append(item);
                }

                var request = new GetTriggersForTaskServiceRequestMessage 
                { 
                    Token = connection.Token, 
                    OfTriggerType = TriggerType.ScheduleTrigger, 
                    OnlyActiveTriggers = true,
                    TaskIDs = sb.ToString()
                };

                // A synchronous call, run on the background task so the caller isn't blocked.
                var response = connection.Proxy.GetTriggersForTaskService(request);
                
                if (IsValidSyncResponse(response))
                {
                    if (response.Result == TaskServiceOperationResult_t.success)
                    {
                        // No trigger or a stop request skips the chain work entirely, and no
                        // results event is raised, only the finished one.
                        if ((response.Triggers.Count > 0) && !m_StopEventsRecordsFetch)
                        {
                            // Each trigger entry is cast to string, so every entry must be a
                            // string AML definition.
                            var triggerAmlList = response.Triggers.Cast<string>().ToList();

                            var triggerRuntimeLibray = new StockRuntimeLibrary();
                            triggerRuntimeLibray.Initialize();

                            // License IDs are applied before the chain is created and filled.
                            triggerRuntimeLibray.SetActiveTriggerLicenseIds(scheduledRunDatesRequestInfo.ScheduleTriggerLicenseID);

                            ScheduleInstanceChain scheduleChain = (ScheduleInstanceChain)triggerRuntimeLibray.InstantiateChain("AMSCHEDULETRIGGER");
                            scheduleChain.Initialize();
                                
                            // The chain is enabled before any AML is added.
                            scheduleChain.IsEnabled = true;

                            foreach (var triggerAml in triggerAmlList)
                            {
                                scheduleChain.AddAml(triggerAml);
                            }

                            // Checked again after the chain is loaded, so a stop during that work
                            // still suppresses the results.
                            if (!m_StopEventsRecordsFetch)
                            {
                                // Maps trigger ID to construct for the date loop; if two
                                // constructs share an ID, the first one kept wins.
                                var tempScheduleTriggerDictionary = new Dictionary<string, ScheduleTriggerConstruct>();

                                foreach (ScheduleTriggerConstruct tempScheduleTriggerAC in scheduleChain.GetAllConstructs())
                                {
                                    if (!tempScheduleTriggerDictionary.ContainsKey(tempScheduleTriggerAC.ID))
                                    {
                                        tempScheduleTriggerDictionary.Add(tempScheduleTriggerAC.ID, tempScheduleTriggerAC);
                                    }
                                }

                                // The result is a flat list that alternates a trigger ID and an
                                // ArrayList of its dates. For example [id1, [d1, d2], id2, [d3]]
                                // yields three results: (task of id1, d1), (task of id1, d2),
                                // (task of id2, d3).
                                var futureLaunchDatesAL = scheduleChain.GetAllFutureLaunchDates(scheduledRunDatesRequestInfo.BeginDate, scheduledRunDatesRequestInfo.EndDate, DateTime.UtcNow.AddSeconds(50), false);

                                var operationResultsList = new ArrayList();
                                string tempScheduleTriggerID = null;
                                for (int i = 0; i < futureLaunchDatesAL.Count; i++)
                                {
                                    // Even positions hold trigger IDs and odd positions hold the
                                    // date lists for the ID just before them.
                                    if (i % 2 == 0)
                                    {
                                        tempScheduleTriggerID = futureLaunchDatesAL[i].ToString();
                                    }
                                    else
                                    {
                                        var tempDatesList = ((ArrayList)futureLaunchDatesAL[i]).Cast<DateTime>().ToList();
                                        foreach (var tempDate in tempDatesList)
                                        {
                                            var operationResult = new BelveNex.Constructs.v10.TaskServiceOperationResultConstruct();
                                            // Each result carries the trigger's associated task ID
                                            // as its Name. An ID missing from the dictionary
                                            // throws, which is caught below, and no results are
                                            // raised.
                                            operationResult.Name = tempScheduleTriggerDictionary[tempScheduleTriggerID].AssociatedTaskID;
                                            // Dates are converted to UTC and formatted with
                                            // hyphens in the time part as well, so HH-mm-ss rather
                                            // than HH:mm:ss.
                                            operationResult.Text = string.Format("{0:yyyy-MM-dd HH-mm-ss}", tempDate.ToUniversalTime());
                                            operationResultsList.Add(operationResult);
                                        }

                                        // Cleared after each ID/date-list pair is consumed.
                                        tempScheduleTriggerID = null;
                                    }
                                }

                                // All dates for all triggers are raised in one event, keyed by
                                // connection ID.
                                RaiseScheduledRunDatesReceived(connection.ID, operationResultsList);
                            }

                            triggerRuntimeLibray.Dispose();
                            scheduleChain.Dispose();
                        }
                    }
                }  
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "StartRequestScheduledRunDatesAsync"), true);
            }

            // Raised after the success path, an empty or invalid response, a stop, or a caught
            // exception.
            RaiseScheduledRunDatesReceivedFinished(connection.ID);
        }

        /// <summary>
        /// Polls every authenticated host for service information in parallel. A host is skipped if
        /// its last information request was sent within the past 60 seconds: one sent 45 seconds
        /// ago is skipped, one sent 61 seconds ago is polled. Exceptions from any iteration reach
        /// the catch as one AggregateException.
        /// </summary>
        private void RequestTaskServiceInformationAsync()
        {
            try
            {
                var connectionIDs = AuthenticatedHosts.Values;
                System.Threading.Tasks.Parallel.ForEach(connectionIDs, (connectionID) =>
                {
                    // Uses local DateTime.Now, matching how InfoMessagesLastSent is stamped in the
                    // single-connection overload.
                    if (Connections[connectionID].InfoMessagesLastSent.AddSeconds(60) < DateTime.Now)
                    {
                        RequestTaskServiceInformationAsync(connectionID);
                    }
                }); 
            }
            catch (AggregateException ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Sends the information request for one connection. The connection must still exist, its
        /// token must still be authenticated, and it must be licensed.
        /// </summary>
        private void RequestTaskServiceInformationAsync(string connectionID)
        {
            if (Connections.ContainsKey(connectionID))
            {
                var connection = Connections[connectionID];

                if (AuthenticatedHosts.ContainsKey(connection.Token) && connection.LicenseType != BelveNexLicenseType.NotLicensed)
                {
                    var request = new GetTaskServiceInformationRequestMessage { Token = connection.Token };

                    RecordSentMessage(request);

                    var hostName = connection.HostName;
                    try
                    {
                        // Stamped before the call, so a send that throws still counts toward the
                        // 60-second gap.
                        connection.InfoMessagesLastSent = DateTime.Now;
                        connection.Proxy.GetTaskServiceInformationAsync(request);
                    }
                    catch (ObjectDisposedException)
                    {
                        // A disposed proxy is treated as a dropped channel and passed to
                        // HandleChannelDisconnection instead of showing an error.
                        HandleChannelDisconnection(connectionID);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskServiceInformationAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Same parallel, 60-second-throttled fan-out as the information poll, driven by
        /// GeneralMessagesLastSent.
        /// </summary>
        private void RequestTaskServiceMessagesAsync()
        {
            try
            {
                var connectionIDs = AuthenticatedHosts.Values;
                System.Threading.Tasks.Parallel.ForEach(connectionIDs, (connectionID) =>
                {
                    if (Connections[connectionID].GeneralMessagesLastSent.AddSeconds(60) < DateTime.Now)
                    {
                        RequestTaskServiceMessagesAsync(connectionID);
                    }
                }); 
            }
            catch (AggregateException ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Requests general messages for one connection under the same existence, authentication
        /// and licence checks as the information request.
        /// </summary>
        private void RequestTaskServiceMessagesAsync(string connectionID)
        {
            if (Connections.ContainsKey(connectionID))
            {
                var connection = Connections[connectionID];

                if (AuthenticatedHosts.ContainsKey(connection.Token) && connection.LicenseType != BelveNexLicenseType.NotLicensed)
                {
                    var request = new GetMessagesRequestMessage { Token = connection.Token };
                    // The request starts reading from the connection's current MessagingIndex.
                    request.StartingIndex = connection.MessagingIndex;

                    RecordSentMessage(request);

                    var hostName = connection.HostName;
                    try
                    {
                        // Stamped before sending, so failed attempts also wait out the 60-second
                        // gap.
                        connection.GeneralMessagesLastSent = DateTime.Now;
                        connection.Proxy.GetMessagesAsync(request);
                    }
                    catch (ObjectDisposedException)
                    {
                        HandleChannelDisconnection(connectionID);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetMessagesAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Same parallel, 60-second-throttled fan-out, driven by StatisticMessagesLastSent.
        /// </summary>
        private void RequestTaskProcessingStatisticsAsync()
        {
            try
            {
                var connectionIDs = AuthenticatedHosts.Values;
                System.Threading.Tasks.Parallel.ForEach(connectionIDs, (connectionID) =>
                {
                    if (Connections[connectionID].StatisticMessagesLastSent.AddSeconds(60) < DateTime.Now)
                    {
                        RequestTaskProcessingStatisticsAsync(connectionID);
                    }
                }); 
            }
            catch (AggregateException ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Requests processing statistics for one connection, with the same checks and the same
        /// disconnection handling as the other polls.
        /// </summary>
        private void RequestTaskProcessingStatisticsAsync(string connectionID)
        {
            if (Connections.ContainsKey(connectionID))
            {
                var connection = Connections[connectionID];

                if (AuthenticatedHosts.ContainsKey(connection.Token) && connection.LicenseType != BelveNexLicenseType.NotLicensed)
                {
                    var request = new GetTaskProcessingStatisticsRequestMessage { Token = connection.Token };

                    RecordSentMessage(request);

                    var hostName = connection.HostName;
                    try
                    {
                        connection.StatisticMessagesLastSent = DateTime.Now;
                        connection.Proxy.GetTaskProcessingStatisticsAsync(request);
                    }
                    catch (ObjectDisposedException)
                    {
                        HandleChannelDisconnection(connectionID);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetTaskProcessingStatisticsAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to the overload for the current connection.
        /// </summary>
        public void RequestSetTaskServicePreferencesAsync(TaskServicePreferencesConstruct taskServicePreferencesConstruct)
        {
            RequestSetTaskServicePreferencesAsync(CurrentConnectionID, taskServicePreferencesConstruct);
        }

        /// <summary>
        /// Needs the connection to be known, authenticated and holding a non-empty token; otherwise
        /// the preferences are silently not sent.
        /// </summary>
        public void RequestSetTaskServicePreferencesAsync(string connectionID, TaskServicePreferencesConstruct taskServicePreferencesConstruct)
        {
            if (Connections.ContainsKey(connectionID) && AuthenticatedHosts.ContainsValue(connectionID))
            {
                var connection = Connections[connectionID];
                if (!String.IsNullOrEmpty(connection.Token))
                {
                    var request = new SetTaskServicePreferencesRequestMessage { Token = connection.Token };
                    request.Preferences = taskServicePreferencesConstruct;

                    RecordSentMessage(request);

                    var hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.SetTaskServicePreferencesAsync(request);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "SetTaskServicePreferencesAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Turns system triggering on or off for the current connection only, under the same
        /// connection and token checks.
        /// </summary>
        public void RequestTaskTriggeringStateChangedAsync(bool enable)
        {
            if (Connections.ContainsKey(CurrentConnectionID) && AuthenticatedHosts.ContainsValue(CurrentConnectionID))
            {
                var connection = Connections[CurrentConnectionID];
                if (!String.IsNullOrEmpty(connection.Token))
                {
                    var request = new SetSystemTriggeringStateRequestMessage { Token = connection.Token };
                    request.Enable = enable;

                    RecordSentMessage(request);

                    var hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.SetSystemTriggeringStateAsync(request);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "SetSystemTriggeringStateAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the current connection for a backup. The destination path is stored in
        /// m_BackupBase64String until the response arrives, while the restore path stores file
        /// contents in that same field.
        /// </summary>
        public void RequestDataBackupAsync(bool includeDatabaseAndTasks, bool includeSystemSettings, String filePathAndName)
        {
            if (Connections.ContainsKey(CurrentConnectionID) && AuthenticatedHosts.ContainsValue(CurrentConnectionID))
            {
                var connection = Connections[CurrentConnectionID];
                if (!String.IsNullOrEmpty(connection.Token))
                {
                    var request = new BackupRequestMessage { Token = connection.Token };
                    request.IncludeDatabaseAndTasks = includeDatabaseAndTasks;
                    request.IncludeSystemSettings = includeSystemSettings;

                    RecordSentMessage(request);

                    m_BackupBase64String = filePathAndName;

                    var hostName = connection.HostName;
                    try
                    {
                        // The progress circle is shown before sending and hidden here only if the
                        // call throws; on success it stays shown after this method returns.
                        RaiseShowWindowProgressCircle(true);
                        connection.Proxy.BackupAsync(request);
                    }
                    catch (Exception ex)
                    {
                        RaiseShowWindowProgressCircle(false);
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "BackupAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the backup file as Base64, then sends two requests in order: disable system
        /// triggering, then restore. A file read error or any other exception outside the inner try
        /// reaches only ExceptionManager, with no output message. The finally block clears
        /// m_BackupBase64String after every path, but the string is already on the restore request.
        /// </summary>
        public void RequestDataRestoreAsync(bool includeDatabaseAndTasks, bool includeSystemSettings, String filePathAndName)
        {
            try
            {
                // The file is read before the connection checks, so a missing file fails even when
                // no connection is usable.
                m_BackupBase64String = BinaryFileToBase64String(filePathAndName);
                if (Connections.ContainsKey(CurrentConnectionID) && AuthenticatedHosts.ContainsValue(CurrentConnectionID))
                {
                    var connection = Connections[CurrentConnectionID];
                    if (!String.IsNullOrEmpty(connection.Token))
                    {
                        var requestMsg = new RestoreRequestMessage { Token = connection.Token };
                        requestMsg.IncludeDatabaseAndTasks = includeDatabaseAndTasks;
                        requestMsg.IncludeSystemSettings = includeSystemSettings;
                        requestMsg.BackupBase64 = m_BackupBase64String;

                        var setTriggeringStateMsg = new SetSystemTriggeringStateRequestMessage { Token = connection.Token };
                        setTriggeringStateMsg.Enable = false;

                        RecordSentMessage(requestMsg);
                        RecordSentMessage(setTriggeringStateMsg);

                        var hostName = connection.HostName;
                        // Tracks which call failed. If SetSystemTriggeringStateAsync throws, the
                        // message names it and RestoreAsync is never attempted; once it succeeds
                        // the name switches to RestoreAsync.
                        var tempCallingMethodName = "SetSystemTriggeringStateAsync";
                        try
                        {
                            RaiseShowWindowProgressCircle(true);
                            connection.Proxy.SetSystemTriggeringStateAsync(setTriggeringStateMsg);
                            tempCallingMethodName = "RestoreAsync";
                            connection.Proxy.RestoreAsync(requestMsg);
                        }
                        catch (Exception ex)
                        {
                            RaiseShowWindowProgressCircle(false);
                            ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                            RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, tempCallingMethodName), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
            }
            finally
            {
                m_BackupBase64String = string.Empty;
            }
        }

        /// <summary>
        /// Requests the holiday file from the current connection under the usual connection and
        /// token checks.
        /// </summary>
        public void RequestHolidayFileAsync()
        {
            if (Connections.ContainsKey(CurrentConnectionID) && AuthenticatedHosts.ContainsValue(CurrentConnectionID))
            {
                var connection = Connections[CurrentConnectionID];
                if (!String.IsNullOrEmpty(connection.Token))
                {
                    var request = new GetHolidayFileRequestMessage { Token = connection.Token };

                    RecordSentMessage(request);

                    var hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.GetHolidayFileAsync(request);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "GetHolidayFileAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the given holiday file text as-is to the current connection.
        /// </summary>
        public void RequestHolidayFileSaveAsync(string holidayFileContent)
        {
            if (Connections.ContainsKey(CurrentConnectionID) && AuthenticatedHosts.ContainsValue(CurrentConnectionID))
            {
                var connection = Connections[CurrentConnectionID];
                if (!String.IsNullOrEmpty(connection.Token))
                {
                    var request = new SetHolidayFileRequestMessage { Token = connection.Token, HolidayFile = holidayFileContent };

                    RecordSentMessage(request);

                    var hostName = connection.HostName;
                    try
                    {
                        connection.Proxy.SetHolidayFileAsync(request);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
                        RaiseShowOutputMessage(hostName, string.Format(R.ExceptionStringFormat, "SetHolidayFileAsync"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current connection's licence type, or NotLicensed when there is no current
        /// connection ID or it isn't in Connections.
        /// </summary>
        public BelveNexLicenseType GetLicenseType()
        {
            var returnLicenseType = BelveNexLicenseType.NotLicensed;

            if (!String.IsNullOrEmpty(CurrentConnectionID) && Connections.ContainsKey(CurrentConnectionID))
            {
                returnLicenseType = Connections[CurrentConnectionID].LicenseType;
            }

            return returnLicenseType;
        }


        public LicenseKeyInfo GetCurrentConnectionLicenseKeyInfo()
        {
            return GetConnectionLicenseKeyInfo(CurrentConnectionID);
        }

        /// <summary>
        /// The argument is used as a Connections key. An empty or unknown key gives a new
        /// LicenseKeyInfo rather than null.
        /// </summary>
        public LicenseKeyInfo GetConnectionLicenseKeyInfo(string connectionString)
        {
            LicenseKeyInfo returnLicenseKeyInfo;
            if (!String.IsNullOrEmpty(connectionString) && Connections.ContainsKey(connectionString))
            {
                returnLicenseKeyInfo = Connections[connectionString].LicenseKeyInfo;
            }
            else
            {
                returnLicenseKeyInfo = new LicenseKeyInfo();
            }

            return returnLicenseKeyInfo;
        }

        /// <summary>
        /// Forwards to the overload taking a connection ID, using the current connection.
        /// </summary>
        public void RequestLicenses()
        {
            RequestLicenses(CurrentConnectionID);
        }
        #endregion
    }
}
