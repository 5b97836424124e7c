using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using BelveNex.Constructs.v10;
using BelveNex.TaskService;

namespace BelveNex.AMTA.Managers.Tests
{
    /// <summary>
    /// A manager of its own connected to a stand-in service of its own, with the manager's events
    /// recorded; disposing closes both.
    /// </summary>
    internal sealed class TestSession : IDisposable
    {
        public const string RootParentID = "{00000000-0000-0000-0000-000000000000}";

        public readonly OperationManager Manager = TestHost.NewManager();
        public readonly StandInTaskService Service;
        public readonly AMConnection Connection;
        public readonly EventLog Log;

        public TestSession(bool licensed = false)
        {
            Log = new EventLog(Manager);
            Service = TestHost.StartService();
            Connection = TestHost.Connect(Manager, Service);
            if (licensed)
                TestHost.License(Connection);
        }

        public string ID
        {
            get { return Connection.ID; }
        }

        public FolderConstruct AddFolder(string parentID, string name)
        {
            return Manager.AddFolder(ID, new FolderConstruct { ParentID = parentID, Name = name });
        }

        public ManagedTaskConstruct AddTask(string parentID, string name, string password = "")
        {
            return Manager.AddTask(ID, new ManagedTaskConstruct { ParentID = parentID, Name = name }, password, false);
        }

        /// <summary>
        /// Lists a folder and waits for the list; every reply to an earlier request has come by then.
        /// </summary>
        public List<string> List(string folderID)
        {
            string marker = Guid.NewGuid().ToString();
            Manager.RequestFolderContentAsync(ID, folderID, marker);
            Xunit.Assert.True(Log.WaitFor("ListRefreshed|" + marker));
            return Manager.ListContent.Select(c => c.Name).ToList();
        }

        /// <summary>
        /// The task's history of the last and next hour, oldest first, as "instance ID: text".
        /// </summary>
        public string[] History(string taskID)
        {
            return Manager.GetTaskExecutionHistory(ID, taskID, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), 100, true)
                .Events.Cast<TaskServiceEventConstruct>().Select(e => e.InstanceID + ": " + e.Text).ToArray();
        }

        /// <summary>
        /// Access requests from pairs of ID and password.
        /// </summary>
        public static List<ManagedObjectAccessRequestConstruct> Access(params string[] idsAndPasswords)
        {
            List<ManagedObjectAccessRequestConstruct> access = new List<ManagedObjectAccessRequestConstruct>();
            for (int i = 0; i < idsAndPasswords.Length; i += 2)
                access.Add(new ManagedObjectAccessRequestConstruct { ID = idsAndPasswords[i], Password = idsAndPasswords[i + 1] });
            return access;
        }

        /// <summary>
        /// A string of the library's resources.
        /// </summary>
        public static string Text(string name)
        {
            return new ResourceManager("BelveNex.Resources.AMTA.Managers.R", typeof(OperationManager).Assembly).GetString(name);
        }

        public void Dispose()
        {
            Manager.CleanupForClosing();
            Service.Stop();
        }
    }

    /// <summary>
    /// The events a manager raised, one line each: the event's name and its arguments, joined by '|'.
    /// </summary>
    internal sealed class EventLog
    {
        private readonly List<string> m_Lines = new List<string>();

        public EventLog(OperationManager manager)
        {
            manager.ConnectionAuthenticated += id => Add("ConnectionAuthenticated", id);
            manager.ConnectionNotAuthenticated += (host, port) => Add("ConnectionNotAuthenticated", host, port);
            manager.RemoteConnectionNotSet += host => Add("RemoteConnectionNotSet", host);
            manager.ConnectionFailed += (host, message) => Add("ConnectionFailed", host, message);
            manager.ConnectionBroken += (id, host) => Add("ConnectionBroken", id, host);
            manager.TreeRefreshed += (id, isRename) => Add("TreeRefreshed", id, isRename);
            manager.ListRefreshed += (id, isRename) => Add("ListRefreshed", id, isRename);
            manager.ShowOutputMessage += (host, message, isError) => Add("ShowOutputMessage", host, message, isError);
            manager.ShowErrorMessage += (title, message) => Add("ShowErrorMessage", title, message);
            manager.ShowErrorMessages += (title, messages) => Add("ShowErrorMessages", title, string.Join(",", messages));
            manager.DesktopPreferencesSaved += () => Add("DesktopPreferencesSaved");
            manager.SetSystemTriggeringStateFinished += () => Add("SetSystemTriggeringStateFinished");
            manager.LicensingCallFailed += (id, host, message) => Add("LicensingCallFailed", id, host, message);
        }

        private void Add(params object[] parts)
        {
            lock (m_Lines)
                m_Lines.Add(string.Join("|", parts));
        }

        public string[] Lines
        {
            get { lock (m_Lines) return m_Lines.ToArray(); }
        }

        /// <summary>
        /// True when a line starts with the text.
        /// </summary>
        public bool Has(string start)
        {
            return Lines.Any(line => line.StartsWith(start, StringComparison.Ordinal));
        }

        public bool WaitFor(string start)
        {
            return TestHost.WaitFor(() => Has(start));
        }

        public void Clear()
        {
            lock (m_Lines)
                m_Lines.Clear();
        }
    }
}
