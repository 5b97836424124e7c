using System;
using System.Linq;
using BelveNex.Constructs.v10;

namespace BelveNex.AMTA.Managers.Tests
{
    /// <summary>
    /// Small steps that several tests of runs, logs and triggers share.
    /// </summary>
    internal static class TaskSetup
    {
        /// <summary>
        /// Adds a task at the root of the connection's service.
        /// </summary>
        public static ManagedTaskConstruct AddTask(OperationManager manager, AMConnection connection, string name)
        {
            return manager.AddTask(connection.ID, new ManagedTaskConstruct { Name = name, ParentID = string.Empty }, string.Empty, false);
        }

        /// <summary>
        /// The task's history of the last and next hour, oldest first, as "instance ID: text".
        /// </summary>
        public static string[] History(OperationManager manager, AMConnection connection, string taskID)
        {
            return manager.GetTaskExecutionHistory(connection.ID, taskID, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), 100, true)
                .Events.Cast<TaskServiceEventConstruct>().Select(e => e.InstanceID + ": " + e.Text).ToArray();
        }
    }
}
