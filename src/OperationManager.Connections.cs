/*
 * Manages the client side of connections to a remote task service: it resolves a host, checks it
 * against license limits, opens and authenticates a proxy, and tracks it in Connections (keyed by
 * connection ID) and AuthenticatedHosts (token to connection ID, filled by Authenticate). After
 * authentication, the connection's token goes on every request for folder contents, service
 * preferences and license info. Synchronous replies are checked only against AuthenticatedHosts.
 * Asynchronous replies must also match a pending message recorded by RecordSentMessage. The file
 * also saves remembered hosts to desktop preferences with retries, launches the task builder as a
 * separate process, and turns operation results into UI events.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows;
using AMServiceCommunications = BelveNex.Communications.Client.AMTS;
using AMServiceConstructs = BelveNex.Constructs.v10;
using AMServiceLicenseConstructs = BelveNex.Constructs.v10.Licensing;
using AMServiceMessages = BelveNex.Messages.WCF.AMTS;
using AMSUtilities = BelveNex.Utilities.v10;
using AMTAResources = BelveNex.Resources.AMTA;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelveNex.AMTA.Managers
{
    public partial class OperationManager : AMServiceCommunications.IAMTSClient
    {
        #region Internal Instance Methods

        /// <summary>
        /// Returns the folders and tasks directly inside one folder of an authenticated host. The
        /// list is empty if the host is not authenticated, the connection has no token, or the call
        /// throws. Errors are reported through the exception manager and an output message rather
        /// than rethrown.
        /// </summary>
        internal List<AMServiceConstructs.TaskServiceObjectInformationConstruct> GetFolderContents(string computerID, string folderID)
        {
            var content = new List<AMServiceConstructs.TaskServiceObjectInformationConstruct>();

            if (AuthenticatedHosts.ContainsValue(computerID))
            {
                var connection = Connections[computerID];

                var host = connection.HostName;

                try
                {
                    // Passing the computer ID as the folder ID means the root folder. For example,
                    // GetFolderContents("PC1", "PC1") sends FolderID = "" to the service.
                    if (computerID == folderID)
                    {
                        // clear out the folder id because this is the root folder
                        // which we support an empty string for CDATA references
                        folderID = string.Empty;
                    }

                    var request = new AMServiceMessages.GetFolderContentsRequestMessage
                    {
                        Token = connection.Token,
                        FolderID = folderID
                    };

                    // Without a token no request is sent and the empty list is returned.
                    if (!string.IsNullOrEmpty(connection.Token))
                    {
                        var response = connection.Proxy.GetFolderContents(request);

                        // The list is filled from parallel loops, so the lock on content is
                        // required. All folders are added before any tasks, but the order within
                        // each group is not preserved.
                        System.Threading.Tasks.Parallel.ForEach(response.Folders.Cast<AMServiceConstructs.TaskServiceObjectInformationConstruct>(), item => { lock (content) { content.Add(item); } });
                        System.Threading.Tasks.Parallel.ForEach(response.Tasks.Cast<AMServiceConstructs.TaskServiceObjectInformationConstruct>(), item => { lock (content) { content.Add(item); } });
                    }
                }
                catch (Exception exception)
                {
                    AMSUtilities.ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                    RaiseShowOutputMessage(host, string.Format(AMTAResources.Managers.R.ExceptionStringFormat, "GetFolderContents"), true);
                }
            }

            return content;
        }


        /// <summary>
        /// Collects the tasks of a folder, and of all its subfolders when includeSubfolders is set,
        /// by recursing depth-first with one service request per folder. Subfolders are never added
        /// to the result, only their tasks. Each recursive call catches its own exceptions, so a
        /// failure in one subfolder drops only that branch. Tasks already gathered from other
        /// folders are still returned.
        /// </summary>
        public List<AMServiceConstructs.TaskServiceObjectInformationConstruct> GetFolderTasks(string computerID, string folderID, bool includeSubfolders)
        {
            var content = new List<AMServiceConstructs.TaskServiceObjectInformationConstruct>();

            if (AuthenticatedHosts.ContainsValue(computerID))
            {
                var connection = Connections[computerID];

                var host = connection.HostName;

                try
                {
                    if (computerID == folderID)
                    {
                        // clear out the folder id because this is the root folder
                        // which we support an empty string for CDATA references
                        folderID = string.Empty;
                    }

                    var request = new AMServiceMessages.GetFolderContentsRequestMessage
                    {
                        Token = connection.Token,
                        FolderID = folderID
                    };

                    if (!string.IsNullOrEmpty(connection.Token))
                    {
                        var response = connection.Proxy.GetFolderContents(request);

                        foreach (AMServiceConstructs.TaskServiceObjectInformationConstruct task in response.Tasks)
                        {
                            // A task whose ParentID equals this literal is given the connection ID
                            // mapped to the response token instead. This is the same ID the caller
                            // uses as the root folder ID.
                            if (task.ParentID == "{00000000-0000-0000-0000-000000000000}")
                            {
                                task.ParentID = AuthenticatedHosts[response.Token];
                            }
                            content.Add(task);
                        }


                        // The recursive call passes computerID again, so only the top-level call
                        // can hit the root-folder mapping above.
                        if (includeSubfolders)
                        {
                            foreach (AMServiceConstructs.TaskServiceObjectInformationConstruct folder in response.Folders)
                            {
                                content.AddRange(GetFolderTasks(computerID, folder.ID, true));
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    AMSUtilities.ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                    RaiseShowOutputMessage(host, string.Format(AMTAResources.Managers.R.ExceptionStringFormat, "GetFolderTasks"), true);
                }
            }

            return content;
        }

        #endregion Internal Instance Methods

        #region Private Instance Methods

        /// <summary>
        /// Sends the stored password, already a hash, to the service and records the result code on
        /// the connection. Precondition: the connection must already be in Connections, because the
        /// result is written through Connections[connection.ID]. OpenConnection adds it there
        /// before calling this method. On Allowed, the token is registered, an empty read-password
        /// table is created for the connection, and the connect time is stamped. Both Add calls
        /// throw if the token or ID is already present.
        /// </summary>
        private void Authenticate(AMConnection connection)
        {
            var request = new AMServiceMessages.AuthenticationRequestMessage
            {
                Password = connection.Password,
                VersionNumber = "10000"
            };
            var response = connection.Proxy.Authenticate(request);

            Connections[connection.ID].AuthenticationResult = response.ResultCode;

            if (response.ResultCode == AMServiceMessages.AuthenticationResultCodes_t.Allowed)
            {
                AuthenticatedHosts.Add(response.Token, connection.ID);
                m_ReadPasswordDictionary.Add(connection.ID, new Dictionary<string, string>());
                Connections[connection.ID].Token = response.Token;
                Connections[connection.ID].ConnectionTime = DateTime.Now;

                // Only connections the user chose to remember are written back to preferences, and
                // this runs only after a successful authentication.
                if (connection.IsRemembered)
                {
                    var found = false;
                    // The loop matches on host name and port together. When SetAsDefault is set,
                    // the matching entry is renamed "default" and every non-matching entry has its
                    // name cleared, so the new default replaces any earlier one.
                    foreach (AMServiceConstructs.MachineConnConstruct machineConn in DesktopUserPreferences.RememberedHosts)
                    {
                        if (connection.HostName == machineConn.Hostname && connection.Port == machineConn.Port)
                        {
                            machineConn.PasswordHash = connection.HashedPassword;
                            found = true;
                            if (connection.SetAsDefault)
                            {
                                machineConn.Name = "default";
                            }
                        }
                        else if (connection.SetAsDefault)
                        {
                            machineConn.Name = null;
                        }
                    }

                    // No stored entry matched, so a new one is appended with the hash just used.
                    // It is named "default" only if requested.
                    if (!found)
                    {
                        string name = null;
                        if (connection.SetAsDefault)
                        {
                            name = "default";
                        }
                        var machineConn = new AMServiceConstructs.MachineConnConstruct { Name = name, Hostname = connection.HostName, Port = connection.Port, PasswordHash = connection.HashedPassword };

                        DesktopUserPreferences.RememberedHosts.Add(machineConn);
                    }

                    // Saves inline, with up to ten one-second retries, so a failed save can stall
                    // this connect path for about ten seconds.
                    SaveDesktopUserPreferencesInternal();
                }
            }
        }


        /// <summary>
        /// Uses the current connection. The result is null if that connection is not authenticated
        /// or the request fails.
        /// </summary>
        public AMServiceConstructs.TaskServicePreferencesConstruct GetTaskServicePreferences()
        {
            return GetTaskServicePreferences(CurrentConnectionID);
        }


        /// <summary>
        /// Only authenticated connection IDs are queried. Any other ID returns null without
        /// contacting the service.
        /// </summary>
        public AMServiceConstructs.TaskServicePreferencesConstruct GetTaskServicePreferences(string connectionID)
        {
            if (AuthenticatedHosts.ContainsValue(connectionID))
            {
                return GetTaskServicePreferences(Connections[connectionID]);
            }
            return null;
        }


        /// <summary>
        /// The result is null for an invalid response (null, or a token no longer in
        /// AuthenticatedHosts), for any result other than Success, or when an exception is caught
        /// and reported.
        /// </summary>
        private AMServiceConstructs.TaskServicePreferencesConstruct GetTaskServicePreferences(AMConnection connection)
        {
            var host = connection.HostName;

            try
            {
                var request = new AMServiceMessages.GetTaskServicePreferencesRequestMessage
                {
                    Token = connection.Token
                };

                var response = connection.Proxy.GetTaskServicePreferences(request);

                if (IsValidSyncResponse(response))
                {
                    if (response.Result == AMServiceConstructs.TaskServiceOperationResult_t.Success)
                    {
                        return response.Preferences;
                    }
                }
            }
            catch (Exception exception)
            {
                AMSUtilities.ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                RaiseShowOutputMessage(host, string.Format(AMTAResources.Managers.R.ExceptionStringFormat, "GetTaskServicePreferences"), true);
            }

            return null;
        }

        /// <summary>
        /// Fetches the license key info from the service and stores it on the connection. It raises
        /// LicenseReceived on success or LicensingCallFailed with the service's error text. Nothing
        /// is raised when the response fails validation.
        /// </summary>
        public void RefreshLicenses(string connectionID)
        {
            if (AuthenticatedHosts.ContainsValue(connectionID))
            {
                var connection = Connections[connectionID];

                var host = connection.HostName;

                try
                {
                    if (!string.IsNullOrEmpty(connection.Token))
                    {
                        var request = new AMServiceMessages.GetLicenseKeyInfoRequestMessage
                        {
                            Token = connection.Token
                        };

                        var response = connection.Proxy.GetLicenseKeyInfo(request);

                        if (IsValidSyncResponse(response))
                        {
                            if (response.ResponseResult)
                            {
                                bool keyChanged = false;
                                // Only the first key in the list is used. If the list is empty,
                                // the old key info is kept and LicenseReceived still fires with
                                // keyChanged false.
                                if (response.LicenseKeyInfos.Count > 0)
                                {
                                    var licKeyInfo = (AMServiceLicenseConstructs.LicenseKeyInfo)response.LicenseKeyInfos[0];
                                    // keyChanged compares only the key strings. For example, a
                                    // stored key "A" and a received key "B" give true, while a
                                    // reissue of "A" gives false.
                                    keyChanged = connection.LicenseKeyInfo.LicenseKey != licKeyInfo.LicenseKey;
                                    connection.LicenseKeyInfo = licKeyInfo;
                                }

                                RaiseLicenseReceived(connection.ID, keyChanged, host);
                            }
                            else
                            {
                                RaiseLicensingCallFailed(connection.ID, host, response.ResponseErrorText);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    AMSUtilities.ExceptionManager.HandleServerException("BelveNex Task Administrator 10", exception);
                    RaiseShowOutputMessage(host, string.Format(AMTAResources.Managers.R.ExceptionStringFormat, "RefreshLicenses"), true);
                }
            }
        }

        /// <summary>
        /// Creates at most one timer while the field stays non-null. The first tick fires
        /// immediately and later ticks fire every 1000 ms on thread-pool threads, each calling
        /// RequestMessagingTimerInformation.
        /// </summary>
        private void StartTaskServiceTimer()
        {
            if (m_TaskServiceMessagingTimer == null)
            {
                m_TaskServiceMessagingTimer = new System.Threading.Timer(RequestMessagingTimerInformation, null, 0, 1000);
            }
        }

        /// <summary>
        /// Connects and authenticates a connection, reporting every outcome through events rather
        /// than a return value. An ID that is already authenticated is ignored. The steps run in
        /// this order: resolve the host and load any remembered password, reject duplicate hosts,
        /// check license limits, open the proxy, then authenticate.
        /// </summary>
        public void OpenConnection(AMConnection connection)
        {
            if (!AuthenticatedHosts.ContainsValue(connection.ID))
            {
                var host = connection.HostName;
                SetConnectionProperties(connection);
                // SetConnectionProperties leaves HostIP unset when the host name does not resolve.
                if (string.IsNullOrEmpty(connection.HostIP))
                {
                    RaiseConnectionFailed(host, string.Format(AMTAResources.Managers.R.ErrorDNSFailureStringFormat, host));
                }
                else
                {
                    // Rejects a second authenticated connection to the same IP address, whatever
                    // the port, and raises ConnectionFailed.
                    foreach (string connID in AuthenticatedHosts.Values)
                    {
                        if (Connections[connID].HostIP == connection.HostIP)
                        {
                            RaiseConnectionFailed(connection.HostName, AMTAResources.Managers.R.ErrorConnectionExists);
                            return;
                        }
                    }

                    // check for an existing connection for the computer
                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(Connections, ref lockTaken);

                        // A connection with the same IP and port, even one that is not yet
                        // authenticated, ends the call silently with no event.
                        foreach (var conn in Connections.Values)
                        {
                            if (conn.HostIP == connection.HostIP && conn.Port == connection.Port)
                            { // there is an existing connection
                                return;
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(Connections);
                    }

                    // The proxy needs the callback target, the resolved IP and the port before
                    // Open. HostIP is used rather than the name so both duplicate checks compare
                    // the same form.
                    connection.Proxy.ClientImplementor = this;
                    connection.Proxy.Host = connection.HostIP;
                    connection.Proxy.Port = connection.Port;

                    if (CanConnectToService(connection))
                    {
                        RaiseShowOutputMessage(connection.HostName, AMTAResources.Managers.R.ConnectionConnecting, false);
                        try
                        {
                            // The connection must be in Connections before Authenticate, which
                            // writes its result through the dictionary.
                            Connections.Add(connection.ID, connection);
                            connection.Proxy.Open();

                            Authenticate(connection);
                            // InvalidHashedPassword and PasswordAlreadySet raise the same
                            // authenticated event as Allowed. However, only Allowed adds the token
                            // to AuthenticatedHosts, so for those two codes the finally block
                            // below removes the connection again.
                            if (connection.AuthenticationResult == AMServiceMessages.AuthenticationResultCodes_t.Allowed)
                            {
                                RaiseConnectionAuthenticated(connection.ID);
                            }
                            else if (connection.AuthenticationResult == AMServiceMessages.AuthenticationResultCodes_t.InvalidHashedPassword
                                || connection.AuthenticationResult == AMServiceMessages.AuthenticationResultCodes_t.PasswordAlreadySet)
                            {
                                RaiseConnectionAuthenticated(connection.ID);
                            }
                            else if (connection.AuthenticationResult == AMServiceMessages.AuthenticationResultCodes_t.PasswordNotSet)
                            {
                                Connections.Remove(connection.ID);
                                RaiseRemoteConnectionNotSet(connection.HostName);
                            }
                            else
                            {
                                Connections.Remove(connection.ID);
                                RaiseConnectionNotAuthenticated(connection.HostName, connection.Port);
                            }
                        }
                        catch (SocketException)
                        {
                            RaiseConnectionFailed(connection.HostName, string.Format(AMTAResources.Managers.R.ErrorMessageConnectionSocketStringFormat, connection.HostName));
                        }
                        catch (InvalidOperationException)
                        {
                            RaiseConnectionFailed(connection.HostName, string.Format(AMTAResources.Managers.R.ErrorMessageConnectionInvalidOperationStringFormat, connection.HostName));
                        }
                        catch (TimeoutException)
                        {
                            RaiseConnectionFailed(connection.HostName, string.Format(AMTAResources.Managers.R.ErrorMessageConnectionTimeoutStringFormat, connection.HostName));
                        }
                        catch (EndpointNotFoundException)
                        {
                            RaiseConnectionFailed(connection.HostName, string.Format(AMTAResources.Managers.R.ErrorMessageConnectionNoEndPointStringFormat, connection.HostName));
                        }
                        catch (Exception)
                        {
                            RaiseConnectionFailed(connection.HostName, string.Format(AMTAResources.Managers.R.ErrorMessageConnectionGeneralStringFormat, connection.HostName));
                        }
                        finally
                        {
                            // This cleanup runs on every exit path. Any connection that did not
                            // end up in AuthenticatedHosts is removed from Connections, so a
                            // failed attempt can be retried with the same ID.
                            if (!AuthenticatedHosts.Values.Contains(connection.ID))
                            {
                                Connections.Remove(connection.ID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills in the remembered password, the resolved IP, the default port and the IsLocal
        /// flag. It returns early with HostIP set to null when DNS yields no address or throws a
        /// SocketException. In that case the port default and IsLocal are not set.
        /// </summary>
        private void SetConnectionProperties(AMConnection connection)
        {
            // The remembered-host match runs before the -1 port default below, so it compares the
            // port exactly as the caller gave it.
            foreach (AMServiceConstructs.MachineConnConstruct machineConn in DesktopUserPreferences.RememberedHosts)
            {
                if (machineConn.Hostname == connection.HostName && machineConn.Port == connection.Port)
                {
                    connection.IsRemembered = true;
                    connection.Password = machineConn.PasswordHash;
                    break;
                }
            }

            IPAddress ipAddress;
            // Resolution order: the name "localhost" in any letter case maps to the IPv4 loopback,
            // an IP literal is used as is, and anything else goes through DNS.
            if (connection.HostName.ToLower() == "localhost")
            {
                connection.HostIP = @"127.0.0.1";
            }
            else if (IPAddress.TryParse(connection.HostName, out ipAddress))
            {
                connection.HostIP = connection.HostName;
            }
            else
            {
                try
                {
                    var entry = Dns.GetHostEntry(connection.HostName);

                    if (entry.AddressList.Length > 0)
                    {
                        // Only the first address DNS returns is used. If it is IPv6, HostIP holds
                        // IPv6 text, which the duplicate checks compare as a plain string.
                        connection.HostIP = entry.AddressList[0].ToString();
                    }
                    else
                    {
                        // No address: HostIP is cleared, which OpenConnection reports as a DNS failure.
                        connection.HostIP = null;
                        return;
                    }
                }
                catch (SocketException)
                {
                    connection.HostIP = null;
                    return;
                }
            }

            // A port of -1 means none was given. It is replaced with 10011 only after the name has
            // resolved.
            if (connection.Port == -1)
            {
                connection.Port = 10011;
            }

            // A host counts as local if it is either loopback literal or matches this machine's
            // address as reported by InfoManager. The Professional license branch of
            // CanConnectToService relies on this flag.
            connection.IsLocal = connection.HostIP == @"127.0.0.1" || connection.HostIP == @"::1" || connection.HostIP == AMSUtilities.InfoManager.GetLocalIPAddress();
        }

        /// <summary>
        /// Tears down each listed connection. It drops the token mapping and the read-password
        /// table, closes the proxy while ignoring any error, removes the connection and its tree
        /// content, and raises ConnectionBroken unless the UI is closing. IDs not in Connections
        /// are skipped. At most one tree refresh is raised, at the end.
        /// </summary>
        public void CloseConnections(List<string> connectionIDs)
        {
            var needToRefreshTree = false;

            foreach (string connectionID in connectionIDs)
            {
                if (Connections.ContainsKey(connectionID))
                {
                    // The token is read before the connection is removed, because the connection
                    // is the only place this method finds it.
                    AuthenticatedHosts.Remove(Connections[connectionID].Token);
                    m_ReadPasswordDictionary.Remove(connectionID);

                    var hostName = Connections[connectionID].HostName;

                    try
                    {
                        Connections[connectionID].Proxy.Close();
                    }
                    catch
                    {
                    }
                    Connections.Remove(connectionID);

                    var lockTaken = false;
                    try
                    {
                        // TreeContent is shared with other code, so it is changed only while
                        // holding its monitor. Monitor.Enter with lockTaken makes sure Exit runs
                        // only if the lock was actually acquired.
                        Monitor.Enter(TreeContent, ref lockTaken);
                        if (TreeContent.ContainsKey(connectionID))
                        {
                            TreeContent.Remove(connectionID);
                            needToRefreshTree = true;
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(TreeContent);
                    }

                    if (!m_UIClosing)
                    {
                        RaiseConnectionBroken(connectionID, hostName);
                    }
                }
            }

            if (needToRefreshTree && !m_UIClosing)
            {
                RaiseTreeRefreshed(string.Empty, false);
            }
        }

        /// <summary>
        /// Builds a temporary connection only to resolve the host and run the license check, and
        /// never opens it. A refusal still raises ConnectionFailed as a side effect.
        /// </summary>
        public bool CanShowAuthenticationWindow(string host, int port)
        {
            var connection = new AMConnection
            {
                HostName = host,
                Port = port,
            };

            SetConnectionProperties(connection);

            return CanConnectToService(connection);
        }


        /// <summary>
        /// Decides from the local license whether one more connection is allowed. The connection
        /// count is the number of remembered hosts plus every connection in Connections that is not
        /// remembered.
        /// </summary>
        private bool CanConnectToService(AMConnection connection)
        {
            var licensingCOM = new BelveNex.Licensing.LicensingManagerCOMWrapper();

            // determine the license restrictions for the computer
            AMServiceLicenseConstructs.LicenseKeyInfo theKeyInfo;
            licensingCOM.GetLicenseKeyInfo(out theKeyInfo);

            // count the connections allowed
            var connections = DesktopUserPreferences.RememberedHosts.Count;

            var lockTaken = false;
            try
            {
                Monitor.Enter(Connections, ref lockTaken);

                foreach (var conn in Connections.Values)
                {
                    if (!conn.IsRemembered)
                    {
                        connections++;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(Connections);
            }

            bool canConnect = false;

            // Premium uses MaxNumberOfConnections. For example, with a maximum of 3, two
            // remembered hosts and one open unremembered connection give a count of 3. At that
            // limit only a remembered host is allowed, since it is already counted. Above the
            // limit nothing is allowed.
            if (theKeyInfo.AM_Premium > 0)
            {
                // does the connection being added exceed the max number of connections allowed?
                if (connections < MaxNumberOfConnections)
                {
                    canConnect = true;
                }
                else
                {
                    if (connections == MaxNumberOfConnections)
                    {
                        canConnect = connection.IsRemembered;
                    }
                }

                if (!canConnect)
                {
                    RaiseConnectionFailed(connection.HostName, AMTAResources.Managers.R.ErrorMessageConnectionLimitReached);
                }
            }
            else if (theKeyInfo.AM_Professional > 0)
            {
                if (connection.IsLocal)
                {
                    canConnect = true;
                }
                else
                {
                    RaiseConnectionFailed(connection.HostName, AMTAResources.Managers.R.ErrorMessageConnectionRemotePro);
                }
            }
            else
            {
                // Without either license, the count must be under 2. A remembered host is also
                // allowed when fewer than two connections exist. For example, two remembered hosts
                // and no open connections give a count of 2, but a remembered host still passes
                // because Connections.Count is 0.
                if ((connections < 2) || (connection.IsRemembered && (Connections.Count < 2)))
                {
                    canConnect = true;
                }
                else
                {
                    RaiseConnectionFailed(connection.HostName, AMTAResources.Managers.R.ErrorMessageConnectionLimitReached);
                }
            }

            return canConnect;
        }

        private bool IsValidAsyncResponse(AMServiceMessages.ResponseMessageBase responseMessage)
        {
            if (responseMessage == null)
            {
                return false;
            }
            // A response is accepted only once: its token must belong to a live host and its
            // message ID must still be pending. The ID is checked and removed under the lock, so a
            // duplicate response is rejected.
            if (!AuthenticatedHosts.ContainsKey(responseMessage.Token))
            {
                return false;
            }

            var lockTaken = false;
            try
            {
                Monitor.Enter(m_AsyncSentMessages, ref lockTaken);
                if (!m_AsyncSentMessages.Remove(responseMessage.ResponseToMessageID))
                {
                    return false;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(m_AsyncSentMessages);
            }

            return true;
        }

        /// <summary>
        /// Unlike the async check, this only confirms that the response exists and carries a token
        /// of a still-authenticated host. Message IDs are not tracked.
        /// </summary>
        private bool IsValidSyncResponse(AMServiceMessages.ResponseMessageBase responseMessage)
        {
            if (responseMessage == null || !AuthenticatedHosts.ContainsKey(responseMessage.Token))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards to the public overload with the parent window handle, a null connection, and
        /// the connection's ID in the RemoteHostName position.
        /// </summary>
        private void LaunchTaskBuilder(string aml, string taskID, string taskName, string taskFileName, AMConnection connection, string jumpToArg)
        {
            var amtaHandle = ParentWindowHandle;
            var connectionID = connection.ID;

            LaunchTaskBuilder(aml, taskID, taskName, taskFileName, null, jumpToArg, amtaHandle, connectionID);
        }

        /// <summary>
        /// Writes the task AML to a fresh temp folder when a task name is given, writes the
        /// command-line parameters to params.txt, and starts the task builder with only a pointer
        /// to that file. It blocks until the new process is idle and returns the process ID. The
        /// lock on this serializes launches and updates to the process-ID list.
        /// </summary>
        public int LaunchTaskBuilder(string aml, string taskID, string taskName, string taskFileName, AMConnection connection, string jumpToArg, IntPtr amtaHandle, string RemoteHostName)
        {
            int processID = 0;

            lock (this)
            {
                var taskFilePath = string.Empty;
                var tempPath = string.Empty;
                var paramsFileName = string.Empty;
                var instanceGUID = string.Empty;

                if (!string.IsNullOrWhiteSpace(taskName))
                { // create the folder and file
                    // The folder name is the tick count since a fixed epoch. For example, a
                    // difference of 123456789 ticks gives folder "123456789", and that string is
                    // also passed as the instance ID.
                    var epochTicks = new DateTime(2010, 1, 1).Ticks;

                    tempPath = AMSUtilities.InfoManager.GetUsersTempPath();

                    var taskSubPath = string.Format("{0}", DateTime.Now.Ticks - epochTicks);

                    // make sure there is no collision in the temp folder names
                    while (System.IO.Directory.Exists(System.IO.Path.Combine(tempPath, taskSubPath)))
                        taskSubPath = string.Format("{0}", DateTime.Now.Ticks - epochTicks);

                    tempPath = System.IO.Path.Combine(tempPath, taskSubPath);
                    System.IO.Directory.CreateDirectory(tempPath);
                    instanceGUID = taskSubPath;

                    // The file is named taskFileName if one was given, otherwise the task ID plus
                    // ".aml".
                    if (!string.IsNullOrEmpty(taskFileName))
                        taskFilePath = System.IO.Path.Combine(tempPath, taskFileName);
                    else
                        taskFilePath = System.IO.Path.Combine(tempPath, taskID + ".aml");

                    // remove an existing file of the same name
                    if (System.IO.File.Exists(taskFilePath))
                        System.IO.File.Delete(taskFilePath);

                    System.IO.File.WriteAllText(taskFilePath, aml);
                }
                else
                {
                    // Without a task name, taskFileName is treated as an existing file path and
                    // tempPath stays empty. Path.Combine then leaves params.txt as a bare relative
                    // name.
                    taskFilePath = taskFileName;
                }

                // Each flag and its value go on separate lines of the params file. Options are
                // included only when their value is non-empty, or non-zero for the window handle.
                var arguments = new StringBuilder();
                arguments.AppendLine(taskFilePath);
                arguments.AppendLine("/cm");

                if (!string.IsNullOrEmpty(taskName))
                {
                    arguments.AppendLine("/cmtaskname");
                    arguments.AppendLine(taskName);
                }

                if (amtaHandle != IntPtr.Zero)
                {
                    arguments.AppendLine("/amtahandle");
                    arguments.AppendLine(amtaHandle.ToString());
                }

                if (!string.IsNullOrEmpty(RemoteHostName))
                {
                    arguments.AppendLine("/remotehostname");
                    arguments.AppendLine(RemoteHostName);
                }

                if (!string.IsNullOrEmpty(taskID))
                {
                    arguments.AppendLine("/remotetaskguid");
                    arguments.AppendLine(taskID);
                }

                if (!string.IsNullOrEmpty(jumpToArg))
                {
                    arguments.AppendLine("/jumpto");
                    arguments.AppendLine(jumpToArg);
                }

                if (!string.IsNullOrEmpty(instanceGUID))
                {
                    arguments.AppendLine("/instanceguid");
                    arguments.AppendLine(instanceGUID);
                }

                // now write parameters to a file and build arguments that point to the file
                paramsFileName = System.IO.Path.Combine(tempPath, "params.txt");
                System.IO.File.WriteAllText(paramsFileName, arguments.ToString());
                arguments.Clear();
                // The quotes around the path keep paths with spaces intact as a single argument.
                arguments.AppendFormat("/paramsfilename \"{0}\"", paramsFileName);

                #region Find the App Path for launching the Task Builder
                var exePath = AMSUtilities.InfoManager.GetExePath();
                var fullTaskBuilderEXE = System.IO.Path.Combine(exePath, "AMTB.exe");
                #endregion

                var processInfo = new ProcessStartInfo()
                {
                    FileName = fullTaskBuilderEXE,
                    Arguments = arguments.ToString(),
                    UseShellExecute = true,
                };

                var taskBuilderProcess = new System.Diagnostics.Process()
                {
                    StartInfo = processInfo,
                };
                // EnableRaisingEvents must be set for Exited to fire. The handler then removes the
                // ID that is added below.
                taskBuilderProcess.EnableRaisingEvents = true;
                taskBuilderProcess.Exited += TaskBuilderProcess_Exited;
                taskBuilderProcess.Start();
                // WaitForInputIdle blocks, while still holding the lock, until the new process's
                // GUI is waiting for input.
                taskBuilderProcess.WaitForInputIdle();

                processID = taskBuilderProcess.Id;
                m_TaskBuilderProcessIDs.Add(taskBuilderProcess.Id);
            }
            return processID;
        }

        /// <summary>
        /// Runs when a launched task builder exits and drops its process ID from the tracked list.
        /// Senders that are not a Process are ignored.
        /// </summary>
        private void TaskBuilderProcess_Exited(object sender, EventArgs e)
        {
            var process = sender as System.Diagnostics.Process;
            if (null != process)
            {
                if (m_TaskBuilderProcessIDs.Contains(process.Id))
                {
                    m_TaskBuilderProcessIDs.Remove(process.Id);
                }
            }
        }

        /// <summary>
        /// Returns true and brings the first still-running tracked task builder to the foreground.
        /// Otherwise it returns false.
        /// </summary>
        public bool AreTaskBuildersStillOpen()
        {
            // ToArray iterates over a snapshot, so the Exited handler removing IDs meanwhile
            // cannot break the loop. GetProcessById throws when the process is gone, and that
            // exception is swallowed so the next ID is tried.
            foreach (var item in m_TaskBuilderProcessIDs.ToArray())
            {
                try
                {
                    var proc = System.Diagnostics.Process.GetProcessById(item);
                    if (null != proc)
                    {
                        SetForegroundWindow(proc.MainWindowHandle);
                        return true;
                    }
                }
                catch (Exception)
                {

                }
            }
            return false;
        }

        public bool DoesProcessHaveElevatedRights()
        {
            return AMSUtilities.PInvokeMethods.IsUserAnAdmin();
        }

        /// <summary>
        /// Timer callback that asks for service information, messages and processing statistics on
        /// each tick. It does nothing once CleanupForClosing has set m_UIClosing.
        /// </summary>
        private void RequestMessagingTimerInformation(object stateInfo)
        {
            if (!m_UIClosing)
            {
                RequestTaskServiceInformationAsync();
                RequestTaskServiceMessagesAsync();
                RequestTaskProcessingStatisticsAsync();
            }
        }

        /// <summary>
        /// Saves only when preferences are loaded. The saved event is raised even if every retry
        /// failed, after the failure message.
        /// </summary>
        public void SaveDesktopUserPreferences()
        {
            if (DesktopUserPreferences != null)
            {
                SaveDesktopUserPreferencesInternal();
                RaiseDesktopPreferencesSaved();
            }
        }

        /// <summary>
        /// Tries up to 10 times to save the preferences file.  This handles the situation when two
        /// copies of AMTA are started resulting conflicts due to wanting to save at the same time.  It
        /// also handles the rare case when synchronization software is trying to synch the file so
        /// there is a file lock exception.
        /// </summary>
        private void SaveDesktopUserPreferencesInternal()
        {
            var successfulWrite = false;
            for (var i = 0; i < 10; i++)
            {
                try
                {
                    DesktopUserPreferences.Save(AMSUtilities.InfoManager.GetDefaultAMTADesktopUserPrefsPathAndName());
                    successfulWrite = true;
                    break;
                }
                catch (Exception)
                {
                    // Each failed attempt waits one second, so ten failures block the caller for
                    // about ten seconds before the error message.
                    System.Threading.Thread.Sleep(1000);
                }
            }

            if (!successfulWrite)
            {
                RaiseShowOutputMessage(string.Empty, AMTAResources.Managers.R.ErrorMessagePreferencesFileWriteErrorMessage, true);
            }
        }

        /// <summary>
        /// Turns one operation result into UI feedback. Success is silent. A name clash or a
        /// missing elevation shows the localized error and refreshes the list. Every other value
        /// shows the error only.
        /// </summary>
        internal void HandleTaskServiceOperationResult(string title, AMServiceConstructs.TaskServiceOperationResult_t taskServiceOperationResult)
        {
            switch (taskServiceOperationResult)
            {
                case AMServiceConstructs.TaskServiceOperationResult_t.Success:
                    break;

                case AMServiceConstructs.TaskServiceOperationResult_t.TaskNameAlreadyExistsInTargetFolder:
                case AMServiceConstructs.TaskServiceOperationResult_t.MustBeElevatedToComplete:
                    RaiseShowErrorMessage(title, AMTAResources.LocalizedEnumConverter.GetLocalizedFieldName(taskServiceOperationResult));
                    RaiseListRefreshed(string.Empty, false);
                    break;

                default: // all other are failures
                    RaiseShowErrorMessage(title, AMTAResources.LocalizedEnumConverter.GetLocalizedFieldName(taskServiceOperationResult));
                    break;
            }
        }

        /// <summary>
        /// Collects a localized message, including the item name, for each non-successful item and
        /// shows them together. The list is refreshed once if any item was a name clash or needed
        /// elevation. RaiseShowErrorMessages is called even when every item succeeded, with an
        /// empty list.
        /// </summary>
        internal void HandleTaskServiceOperationResult(string title, List<AMServiceConstructs.TaskServiceOperationResultConstruct> perItemResults)
        {
            var needRefresh = false;
            var list = new List<string>();
            foreach (var item in perItemResults)
            {
                switch (item.Result)
                {
                    case AMServiceConstructs.TaskServiceOperationResult_t.Success:
                        // This continue moves to the next item, so successes never reach the
                        // list.Add below.
                        continue;

                    case AMServiceConstructs.TaskServiceOperationResult_t.TaskNameAlreadyExistsInTargetFolder:
                    case AMServiceConstructs.TaskServiceOperationResult_t.MustBeElevatedToComplete:
                        needRefresh = true;
                        break;

                    default: // all other are failures
                        break;
                }
                list.Add(AMTAResources.LocalizedEnumConverter.GetLocalizedFieldName(item.Result, item.Name));
            }
            RaiseShowErrorMessages(title, list);
            if (needRefresh)
            {
                RaiseListRefreshed(string.Empty, false);
            }
        }

        /// <summary>
        /// Only sets the stop flag. Whatever reads it must check it, since this method does not
        /// wait for the fetch to stop.
        /// </summary>
        public void StopEventsRecordsFetch()
        {
            m_StopEventsRecordsFetch = true;
        }

        /// <summary>
        /// Stores an outgoing async message by its ID so IsValidAsyncResponse can accept the single
        /// matching reply. It must run before that reply is checked, otherwise the reply is
        /// rejected. A duplicate MessageID makes Add throw, and the exception is reported rather
        /// than propagated.
        /// </summary>
        private void RecordSentMessage(AMServiceMessages.MessageBase theMessage)
        {
            try
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(m_AsyncSentMessages, ref lockTaken);
                    m_AsyncSentMessages.Add(theMessage.MessageID, theMessage);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(m_AsyncSentMessages);
                }
            }
            catch (Exception ex)
            {
                AMSUtilities.ExceptionManager.HandleServerException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Sets m_UIClosing first, so the timer callback stops sending requests and
        /// CloseConnections raises no events. Then it saves preferences and closes every
        /// connection.
        /// </summary>
        public void CleanupForClosing()
        {
            m_UIClosing = true;
            SaveDesktopUserPreferencesInternal();

            // The keys are copied because CloseConnections removes entries from Connections, which
            // would break an enumeration still running over Connections.Keys.
            var connectionIDs = new List<string>();
            foreach (var connectionID in Connections.Keys)
            {
                connectionIDs.Add(connectionID);
            }

            CloseConnections(connectionIDs);
        }

        /// <summary>
        /// Updates the port of the first remembered host whose name matches the current connection,
        /// matching on name only, then saves and reports the change. If no remembered entry
        /// matches, nothing is changed or reported.
        /// </summary>
        public void UpdateCurrentConnectionPort(int port)
        {
            var host = Connections[CurrentConnectionID].HostName;

            foreach (AMServiceConstructs.MachineConnConstruct machineConn in DesktopUserPreferences.RememberedHosts)
            {
                if (host == machineConn.Hostname)
                {
                    machineConn.Port = port;
                    SaveDesktopUserPreferencesInternal();
                    RaiseShowOutputMessage(host, string.Format(AMTAResources.Managers.R.MessagePortChangedStringFormat, port), false);
                    break;
                }
            }
        }
        #endregion Private Instance Methods

    }
}
