using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelveNex.Communications.Client.AMTS;
using BelveNex.Constructs.v10;
using BelveNex.Triggers.Stock;
using System.ServiceModel;
using BelveNex.Triggers;
using BelveNex.Triggers.Stock.Runtime;
using BelveNex.Utilities.v10;
using BelveNex.Constructs.v10.Licensing;

namespace BelveNex.AMTA.Managers
{
    public partial class OperationManager : IAMTSClient
    {
        /// <summary>
        /// Event fires when attempts to connect to a local or remote endpoint fail
        /// </summary>
        public event ConnectionFailedDelegate ConnectionFailed;
        protected void RaiseConnectionFailed(string hostName, string message)
        {
            // A null delegate means nobody has subscribed, so raising simply does nothing instead
            // of throwing a NullReferenceException. Every raiser below follows the same rule, and
            // all of them call handlers synchronously on the raising thread in subscription order.
            if (ConnectionFailed != null)
                ConnectionFailed(hostName, message);
        }

        /// <summary>
        /// Event fires when a connection to a local or remote endpoint is broken
        /// </summary>
        public event ConnectionBrokenDelegate ConnectionBroken;
        /// <summary>
        /// This identifies the broken connection by connectionID together with hostName, unlike
        /// ConnectionFailed, which has no ID to give.
        /// </summary>
        protected void RaiseConnectionBroken(string connectionID, string hostName)
        {
            if (ConnectionBroken != null)
                ConnectionBroken(connectionID, hostName);
        }

        /// <summary>
        /// Event fires when a connection to a local or remote endpoint is authenticated
        /// </summary>
        public event ConnectionAuthenticatedDelegate ConnectionAuthenticated;
        protected void RaiseConnectionAuthenticated(string connectionID)
        {
            if (ConnectionAuthenticated != null)
                ConnectionAuthenticated(connectionID);
        }

        /// <summary>
        /// Event fires when a connection to a local or remote endpoint is NOT authenticated
        /// </summary>
        public event ConnectionNotAuthenticatedDelegate ConnectionNotAuthenticated;
        /// <summary>
        /// Only the host name and port identify the failure here, because no connection ID exists
        /// until authentication succeeds.
        /// </summary>
        protected void RaiseConnectionNotAuthenticated(string hostName, int hostPort)
        {
            if (ConnectionNotAuthenticated != null)
                ConnectionNotAuthenticated(hostName, hostPort);
        }

        /// <summary>
        /// Event fires when an operation fails due to a connection not being defined or selected
        /// </summary>
        public event RemoteConnectionNotSetDelegate RemoteConnectionNotSet;
        protected void RaiseRemoteConnectionNotSet(string hostName)
        {
            if (RemoteConnectionNotSet != null)
                RemoteConnectionNotSet(hostName);
        }

        /// <summary>
        /// Event fires when the tree is refreshed.
        /// </summary>
        public event TreeRefreshedDelegate TreeRefreshed;
        /// <summary>
        /// isRename tells subscribers whether the refresh follows a rename, so they can keep
        /// selectedID selected.
        /// </summary>
        protected void RaiseTreeRefreshed(string selectedID, bool isRename)
        {
            if (TreeRefreshed != null)
                TreeRefreshed(selectedID, isRename);
        }

        /// <summary>
        /// Event fires when the selected list is refreshed
        /// </summary>
        public event ListRefreshedDelegate ListRefreshed;
        /// <summary>
        /// selectedConstructID names the construct to reselect after the list is rebuilt.
        /// </summary>
        protected void RaiseListRefreshed(string selectedConstructID, bool isRename)
        {
            if (ListRefreshed != null)
                ListRefreshed(selectedConstructID, isRename);
        }

        /// <summary>
        /// Event fires when the recursive content of a folder is refreshed.
        /// </summary>
        public event RecursiveFolderContentRefreshedDelegate RecursiveFolderContentRefreshed;
        /// <summary>
        /// Every subscriber receives the same list instance, so a handler that changes it changes
        /// what later handlers see.
        /// </summary>
        protected void RaiseRecursiveFolderContentRefreshed(string connectionID, System.Collections.Generic.List<TaskServiceObjectInformationBriefConstruct> content)
        {
            if (RecursiveFolderContentRefreshed != null)
                RecursiveFolderContentRefreshed(connectionID, content);
        }

        /// <summary>
        /// Fired when license validation information is received.
        /// </summary>
        public event ValidationInfoReceivedDelegate ValidationInfoReceived;
        protected void RaiseValidationInfoReceived(LicenseValidationResult licenseResult, ProductSKU product)
        {
            if (ValidationInfoReceived != null)
            {
                // An exception thrown by any licence handler propagates to the caller and stops
                // the remaining subscribers from running.
                ValidationInfoReceived(licenseResult, product);
            }
        }

        /// <summary>
        /// Event fires when the a message has been recieved from the agent
        /// </summary>
        public event AMTSMessageReceivedDelegate AMTSMessageReceived;
        /// <summary>
        /// The message and errorMessage arrive together, so handlers should check both rather than
        /// assume that one of them is set.
        /// </summary>
        protected void RaiseAMTSMessageReceived(string computerName, TaskServiceMessageConstruct message, string errorMessage)
        {
            if (AMTSMessageReceived != null)
                AMTSMessageReceived(computerName, message, errorMessage);
        }

        public event ShowOutputMessageDelegate ShowOutputMessage;
        /// <summary>
        /// Unlike the other raisers, this one is internal, so any code in the same assembly can
        /// push output text, not only this class and its subclasses.
        /// </summary>
        internal void RaiseShowOutputMessage(string computerName, string message, bool isError)
        {
            if (ShowOutputMessage != null)
                ShowOutputMessage(computerName, message, isError);
        }


        /// <summary>
        /// Event fires when the task service information has been refreshed
        /// </summary>
        public event TaskServiceInformationRefreshedDelegate TaskServiceInformationRefreshed;
        protected void RaiseTaskServiceInformationRefreshed(string connectionID, TaskServiceInformationConstruct taskServiceInformation)
        {
            if (TaskServiceInformationRefreshed != null)
                TaskServiceInformationRefreshed(connectionID, taskServiceInformation);
        }

        public event DesktopPreferencesSavedDelegate DesktopPreferencesSaved;

        /// <summary>
        /// This carries no arguments, so subscribers must reread the preferences themselves.
        /// </summary>
        protected void RaiseDesktopPreferencesSaved()
        {
            if (DesktopPreferencesSaved != null)
                DesktopPreferencesSaved();
        }

        /// <summary>
        /// Event fires when system events have been received
        /// </summary>
        public event SystemEventsReceivedDelegate SystemEventsReceived;
        /// <summary>
        /// The events arrive as an untyped ArrayList, so handlers must cast each element
        /// themselves. A wrong cast fails inside the handler and propagates back to this call.
        /// </summary>
        protected void RaiseSystemEventsReceived(string connectionID, ArrayList events)
        {
            if (SystemEventsReceived != null)
                SystemEventsReceived(connectionID, events);
        }

        /// <summary>
        /// Event fires when audit events have been received
        /// </summary>
        public event AuditEventsReceivedDelegate AuditEventsReceived;
        protected void RaiseAuditEventsReceived(string connectionID, ArrayList events)
        {
            if (AuditEventsReceived != null)
                AuditEventsReceived(connectionID, events);
        }

        /// <summary>
        /// Event fires when task events have been received
        /// </summary>
        public event TaskEventsReceivedDelegate TaskEventsReceived;
        protected void RaiseTaskEventsReceived(string connectionID, ArrayList events)
        {
            if (TaskEventsReceived != null)
                TaskEventsReceived(connectionID, events);
        }

        /// <summary>
        /// This lets subscribers tell when a batch of system, audit or task events for a connection
        /// is complete, as distinct from each partial delivery.
        /// </summary>
        public event LogEventsReceivedFinishedDelegate LogEventsReceivedFinished;

        /// <summary>
        /// Raise this after the last received-events call for the same connectionID, so that
        /// subscribers do not act on an incomplete set.
        /// </summary>
        protected void RaiseLogEventsReceivedFinished(string connectionID)
        {

            if (LogEventsReceivedFinished != null)
                LogEventsReceivedFinished(connectionID);
        }

        /// <summary>
        /// Event fires when scheduled run dates have been received
        /// </summary>
        public event ScheduledRunDatesReceivedDelegate ScheduledRunDatesReceived;
        /// <summary>
        /// The run dates travel in an untyped ArrayList under a parameter named events; the element
        /// type is whatever the caller supplies.
        /// </summary>
        protected void RaiseScheduledRunDatesReceived(string connectionID, ArrayList events)
        {
            if (ScheduledRunDatesReceived != null)
                ScheduledRunDatesReceived(connectionID, events);
        }

        public event ScheduledRunDatesReceivedFinishedDelegate ScheduledRunDatesReceivedFinished;

        /// <summary>
        /// Raise this after the final ScheduledRunDatesReceived call for this connectionID, so that
        /// subscribers do not treat a partial batch as final.
        /// </summary>
        protected void RaiseScheduledRunDatesReceivedFinished(string connectionID)
        {

            if (ScheduledRunDatesReceivedFinished != null)
                ScheduledRunDatesReceivedFinished(connectionID);
        }


        /// <summary>
        /// Event fires when running tasks have been received
        /// </summary>
        public event RunningTasksReceivedDelegate RunningTaskReceived;
        /// <summary>
        /// The event is named RunningTaskReceived, while the delegate and this raiser use the
        /// plural form. Subscribers must attach to the singular event name.
        /// </summary>
        protected void RaiseRunningTasksReceived(AMConnection connection, ArrayList tasks)
        {
            if (RunningTaskReceived != null)
                RunningTaskReceived(connection, tasks);
        }


        /// <summary>
        /// Event fires when the task service needs to show a task execution error window
        /// </summary>
        public event ShowTaskExecutionErrorWindowDelegate ShowTaskExecutionErrorWindow;
        /// <summary>
        /// The connection is passed along with the error record so the window can show which server
        /// produced it.
        /// </summary>
        protected void RaiseShowTaskExecutionErrorWindow(AMConnection connection, ManagedTaskErrorRecordConstruct managedTaskErrorRecordConstruct)
        {
            if (ShowTaskExecutionErrorWindow != null)
                ShowTaskExecutionErrorWindow(connection, managedTaskErrorRecordConstruct);
        }

        /// <summary>
        /// Event fires when an error message needs to be shown
        /// </summary>
        public event ShowErrorMessageDelegate ShowErrorMessage;
        protected void RaiseShowErrorMessage(string title, string message)
        {
            if (ShowErrorMessage != null)
                ShowErrorMessage(title, message);
        }


        /// <summary>
        /// Event fires when several error messages need to be shown
        /// </summary>
        public event ShowErrorMessagesDelegate ShowErrorMessages;
    }
}
