// Stand-in for the BelveNex Task Service (not available here): a plain in-process service that a
// caller starts at a host IP and port of this machine, with a password or none, and stops. The
// stand-in AMTSProxy finds it by host and port. This file holds its core: the registry of running
// services, sessions, the store of folders and tasks, and the event and message logs; the
// operations are in the other StandInTaskService.*.cs files.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using BelveNex.Communications.Client.AMTS;
using BelveNex.Constructs.v10;
using BelveNex.Messages.WCF.AMTS;
using BelveNex.Triggers.Stock.Runtime;

namespace BelveNex.TaskService
{
    /// <summary>
    /// The stand-in task service.
    /// </summary>
    public partial class StandInTaskService
    {
        #region Records
        /// <summary>
        /// A folder as the service keeps it; the root is the empty parent ID.
        /// </summary>
        [Serializable]
        internal class FolderRecord
        {
            public string ID;
            public string Name;
            public string ParentID;
            public DateTime CreatedOn;
        }

        /// <summary>
        /// A task as the service keeps it.
        /// </summary>
        [Serializable]
        internal class TaskRecord
        {
            public string ID;
            public string Name;
            public string ParentID;
            public string Password;
            public bool PasswordProtectedWrite;
            public bool Enabled = true;
            public bool Encrypted;
            public string AML = string.Empty;
            public DateTime CreatedOn;
            public List<ScheduleTriggerConstruct> Triggers = new List<ScheduleTriggerConstruct>();
        }
        #endregion

        /// <summary>
        /// The parent ID the service reports for objects at its root.
        /// </summary>
        internal const string RootParentID = "{00000000-0000-0000-0000-000000000000}";

        private static readonly Dictionary<string, StandInTaskService> m_Running = new Dictionary<string, StandInTaskService>();

        private readonly object m_Lock = new object();
        private readonly List<AMTSProxy> m_Proxies = new List<AMTSProxy>();
        private readonly HashSet<string> m_Sessions = new HashSet<string>();
        private readonly string m_Password;

        internal Dictionary<string, FolderRecord> m_Folders = new Dictionary<string, FolderRecord>();
        internal Dictionary<string, TaskRecord> m_Tasks = new Dictionary<string, TaskRecord>();
        internal readonly List<TaskServiceEventConstruct> m_Events = new List<TaskServiceEventConstruct>();
        internal readonly List<TaskServiceMessageConstruct> m_Messages = new List<TaskServiceMessageConstruct>();

        public string Host { get; private set; }
        public int Port { get; private set; }

        private StandInTaskService(string host, int port, string password)
        {
            Host = host;
            Port = port;
            m_Password = password;
        }

        #region Start and stop
        /// <summary>
        /// Starts a service at host and port; a null or empty password leaves the service's password unset.
        /// </summary>
        public static StandInTaskService Start(string host, int port, string password)
        {
            StandInTaskService service = new StandInTaskService(host, port, password);
            lock (m_Running)
            {
                if (m_Running.ContainsKey(Key(host, port)))
                    throw new InvalidOperationException(string.Format("A task service already runs at {0}:{1}.", host, port));
                m_Running.Add(Key(host, port), service);
            }
            service.LogEvent(TaskServiceEventLogType_t.System, "Task service started.", null, null);
            return service;
        }

        /// <summary>
        /// Stops the service; every open proxy is told that its channel is gone.
        /// </summary>
        public void Stop()
        {
            lock (m_Running)
            {
                m_Running.Remove(Key(Host, Port));
            }
            List<AMTSProxy> proxies;
            lock (m_Proxies)
            {
                proxies = new List<AMTSProxy>(m_Proxies);
            }
            foreach (AMTSProxy proxy in proxies)
            {
                proxy.ServiceStopped();
            }
        }

        internal static StandInTaskService Find(string host, int port)
        {
            lock (m_Running)
            {
                StandInTaskService service;
                m_Running.TryGetValue(Key(host, port), out service);
                return service;
            }
        }

        private static string Key(string host, int port)
        {
            return host + ":" + port;
        }

        internal void Attach(AMTSProxy proxy)
        {
            lock (m_Proxies)
            {
                m_Proxies.Add(proxy);
            }
        }

        internal void Detach(AMTSProxy proxy)
        {
            lock (m_Proxies)
            {
                m_Proxies.Remove(proxy);
            }
        }
        #endregion

        /// <summary>
        /// Runs one operation under the service's lock; every call but Authenticate must carry a session token.
        /// </summary>
        internal TResponse Execute<TRequest, TResponse>(TRequest request, Func<TRequest, TResponse> operation)
            where TRequest : MessageBase
        {
            lock (m_Lock)
            {
                if (!(request is AuthenticationRequestMessage) && (request.Token == null || !m_Sessions.Contains(request.Token)))
                    throw new FaultException("The session token is not valid.");
                return operation(request);
            }
        }

        internal AuthenticationResponseMessage Authenticate(AuthenticationRequestMessage request)
        {
            AuthenticationResponseMessage response = new AuthenticationResponseMessage();
            if (string.IsNullOrEmpty(m_Password))
            {
                response.ResultCode = AuthenticationResultCodes_t.PasswordNotSet;
            }
            else if (request.Password != m_Password)
            {
                response.ResultCode = AuthenticationResultCodes_t.InvalidPassword;
            }
            else
            {
                response.ResultCode = AuthenticationResultCodes_t.Allowed;
                response.Token = Guid.NewGuid().ToString();
                m_Sessions.Add(response.Token);
            }
            return response;
        }

        #region Conversions
        /// <summary>
        /// The steps of a new task.
        /// </summary>
        internal const string EmptySteps = "<STEPS>\r\n</STEPS>";

        internal static string NewID()
        {
            return "{" + Guid.NewGuid() + "}";
        }

        /// <summary>
        /// The parent ID as the service reports it: the root is RootParentID.
        /// </summary>
        internal static string OutgoingParentID(string parentID)
        {
            return string.IsNullOrEmpty(parentID) ? RootParentID : parentID;
        }

        internal static FolderConstruct ToFolderConstruct(FolderRecord folder)
        {
            return new FolderConstruct { ID = folder.ID, Name = folder.Name, ParentID = OutgoingParentID(folder.ParentID), CreatedOn = folder.CreatedOn };
        }

        internal static ManagedTaskConstruct ToManagedTaskConstruct(TaskRecord task)
        {
            return new ManagedTaskConstruct { ID = task.ID, Name = task.Name, ParentID = OutgoingParentID(task.ParentID), PasswordProtectedWrite = task.PasswordProtectedWrite, Enabled = task.Enabled, Encrypted = task.Encrypted };
        }

        internal static TaskServiceObjectInformationConstruct ToInformationConstruct(TaskRecord task)
        {
            return new TaskServiceObjectInformationConstruct { ID = task.ID, Name = task.Name, ParentID = OutgoingParentID(task.ParentID), AutomationObjectType = ConstructType.Task, PasswordProtectedWrite = task.PasswordProtectedWrite, CreatedOn = task.CreatedOn };
        }

        internal static TaskServiceObjectInformationConstruct ToInformationConstruct(FolderRecord folder)
        {
            return new TaskServiceObjectInformationConstruct { ID = folder.ID, Name = folder.Name, ParentID = OutgoingParentID(folder.ParentID), AutomationObjectType = ConstructType.Folder, CreatedOn = folder.CreatedOn };
        }
        #endregion

        #region Logs
        /// <summary>
        /// Records an event in the service's event log, at the current UTC time kept to the
        /// millisecond, as a database would keep it.
        /// </summary>
        internal void LogEvent(TaskServiceEventLogType_t type, string text, string taskID, string instanceID)
        {
            DateTime now = DateTime.UtcNow;
            lock (m_Events)
            {
                m_Events.Add(new TaskServiceEventConstruct { Type = type, EventTime = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond)), Text = text, TaskID = taskID, InstanceID = instanceID });
            }
        }

        /// <summary>
        /// Queues a message for the clients, at the current UTC time.
        /// </summary>
        internal void PostMessage(TaskServiceMessageType_t type, TaskServiceMessageSubType_t subType, string taskID, string instanceID, string text)
        {
            lock (m_Messages)
            {
                m_Messages.Add(new TaskServiceMessageConstruct { QueueItemIndex = m_Messages.Count, TimeStamp = DateTime.UtcNow, MessageType = type, MessageSubType = subType, ID = taskID, InstanceID = instanceID, Text = text });
            }
        }
        #endregion
    }
}
