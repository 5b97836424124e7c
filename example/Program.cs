// The caller's part, as the Task Administrator application plays it: start a stand-in task
// service, create the operation manager, connect, add a folder and a task, list the folder, export
// the task to a file, close. Run with mono; see README.md.
using System;
using System.IO;
using System.Threading;
using BelveNex.AMTA.Managers;
using BelveNex.Constructs.v10;
using BelveNex.TaskService;

namespace AMTAExample
{
    internal static class Program
    {
        /// <summary>
        /// Runs the whole sequence once and turns its outcome into the exit code; the connection
        /// must use the same host, port and password that were given to StandInTaskService.Start.
        /// </summary>
        private static int Main()
        {
            // Preferences (remembered hosts) go to a folder of this run, not to the user's own.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "amta-example-" + Guid.NewGuid().ToString("N"))).FullName;
            // Set before the service and the manager are created, so anything that reads this
            // variable later in the run sees the temporary folder, which is deleted again at the
            // end.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            StandInTaskService service = StandInTaskService.Start("127.0.0.1", 10011, "secret");

            OperationManager manager = new OperationManager();
            // Signalled by the ListRefreshed handler; Main blocks on it after the asynchronous
            // folder request, and its state decides the exit code.
            ManualResetEventSlim listed = new ManualResetEventSlim();
            manager.ShowOutputMessage += (host, message, isError) => Console.WriteLine("ShowOutputMessage: {0}: {1}", host, message);
            manager.ConnectionAuthenticated += id => Console.WriteLine("ConnectionAuthenticated: {0}", id);
            manager.ConnectionFailed += (host, message) => Console.WriteLine("ConnectionFailed: {0}: {1}", host, message);
            manager.ShowErrorMessage += (title, message) => Console.WriteLine("ShowErrorMessage: {0}: {1}", title, message);
            // All handlers are attached before OpenConnection, so events raised while connecting
            // or adding are printed too.
            manager.ListRefreshed += (selectedID, isRename) =>
            {
                Console.WriteLine("ListRefreshed, selected {0}:", selectedID);
                foreach (TaskServiceObjectInformationConstruct item in manager.ListContent)
                    Console.WriteLine("  {0} \"{1}\" {2}", item.AutomationObjectType, item.Name, item.ID);
                listed.Set();
            };

            AMConnection connection = new AMConnection { HostName = "127.0.0.1", Port = 10011, Password = "secret" };
            manager.OpenConnection(connection);
            manager.CurrentConnectionID = connection.ID;

            // Using the connection ID as the parent puts the folder at the connection's top level;
            // the returned construct carries the ID that the task below needs.
            FolderConstruct folder = manager.AddFolder(connection.ID, new FolderConstruct { ParentID = connection.ID, Name = "Reports" });
            ManagedTaskConstruct task = manager.AddTask(connection.ID, new ManagedTaskConstruct { ParentID = folder.ID, Name = "Nightly report" }, string.Empty, false);
            Console.WriteLine("Added folder \"{0}\" and task \"{1}\".", folder.Name, task.Name);

            // The task ID is passed as the item to select, so the handler prints it as the
            // selected ID.
            manager.RequestFolderContentAsync(connection.ID, folder.ID, task.ID);
            // On timeout the run still exports, but the exit code becomes 1.
            if (!listed.Wait(TimeSpan.FromSeconds(10)))
                Console.WriteLine("The folder list did not come.");

            string file = Path.Combine(home, task.Name + ".aml");
            manager.RequestTaskExportAsync(file, new ManagedObjectAccessRequestConstruct { ID = task.ID });
            Console.WriteLine("Exported to {0}:", file);
            Console.WriteLine(File.ReadAllText(file));

            // The manager is closed before the service stops, and the folder holding the
            // preferences and the exported file is deleted last.
            manager.CleanupForClosing();
            service.Stop();
            Directory.Delete(home, true);
            return listed.IsSet ? 0 : 1;
        }
    }
}
