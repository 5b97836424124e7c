using System;
using System.Windows;
using System.Windows.Controls;
using BelveNex.Utilities.v10;
using BelveNex.Constructs.v10;
using BelveNex.Resources.AMTA.Managers;

namespace BelveNex.AMTA.Managers.Dialog
{
    /// <summary>
    /// Interaction logic for TaskConflictPanel.xaml
    /// </summary>
    public partial class TaskConflictPanel : ManagerPresentationBase
    {
        #region Public Props
        /// <summary>
        /// Gets the type of the resolution.
        /// </summary>
        /// <value>The type of the resolution.</value>
        public ConflictResolutionType ResolutionType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [apply to remaining].
        /// </summary>
        /// <value><c>true</c> if [apply to remaining]; otherwise, <c>false</c>.</value>
        public bool ApplyToRemaining { get { return chkApplyToAll.IsChecked.Value; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskConflictPanel" /> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="modified">The modified.</param>
        public TaskConflictPanel(string fileName, DateTime modified)
        {
            InitializeComponent();

            btnReplace.ContentStringFormat = fileName;
            btnNoMove.ContentStringFormat = fileName;

            if (modified == DateTime.MinValue)
            {
                btnReplace.DataContext = string.Empty;
                btnNoMove.DataContext = string.Empty;
            }
            else
            {
                btnReplace.DataContext = string.Format(R.TaskConflictPanelMoveAndReplaceStringFormat, System.DateTime.Now);
                btnNoMove.DataContext = string.Format(R.TaskConflictPanelNoMoveStringFormat, modified);
            }

            btnCancel.Focus();
        }
        #endregion

        #region Control Event Handlers
        /// <summary>
        /// Handles the Click event of the btnReplace control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResolutionType = ConflictResolutionType.Overwrite;
                ParentWindow.DialogResult = true;
                ParentWindow.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the btnNoMove control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnNoMove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResolutionType = ConflictResolutionType.NoChange;
                ParentWindow.DialogResult = true;
                ParentWindow.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the btnKeepBoth control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnKeepBoth_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResolutionType = ConflictResolutionType.KeepBoth;
                ParentWindow.DialogResult = true;
                ParentWindow.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResolutionType = ConflictResolutionType.Cancel;
                ParentWindow.DialogResult = false;
                ParentWindow.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }

        private void ManagerPresentationBase_Loaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.Closed += new EventHandler(ParentWindow_Closed);
        }

        void ParentWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                if (ResolutionType == ConflictResolutionType.NotResolved)
                {
                    ParentWindow.DialogResult = false;
                    ResolutionType = ConflictResolutionType.Cancel;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }
        #endregion
    }
}
