using BelveNex.Constructs.v10;

namespace BelveNex.AMTA.Managers.RequestInfos
{
    /// <summary>
    /// Stores data pertinent to a cut or copy task
    /// Used for the password protected operation and resubmitting the request with the proper password
    /// </summary>
    class CutCopyInfo
    {
        /// <summary>
        /// Gets or sets the task ID.
        /// </summary>
        /// <value>The task ID.</value>
        public string TaskID { get; set; }

        /// <summary>
        /// Gets or sets the name of the task.
        /// </summary>
        /// <value>The name of the task.</value>
        public string TaskName { get; set; }

        /// <summary>
        /// Gets or sets the managed object access request construct.
        /// </summary>
        /// <value>The managed object access request construct.</value>
        public ManagedObjectAccessRequestConstruct ManagedObjectAccessRequestConstruct { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CutCopyInfo" /> class.
        /// </summary>
        /// <param name="taskID">The task ID.</param>
        /// <param name="taskName">Name of the task.</param>
        /// <param name="taskPassword">The task password.</param>
        public CutCopyInfo(string taskID, string taskName, string taskPassword)
        {
            TaskID = taskID;
            TaskName = taskName;
            ManagedObjectAccessRequestConstruct = new ManagedObjectAccessRequestConstruct() { ID = taskID, Password = taskPassword };
        }
    } 
}
