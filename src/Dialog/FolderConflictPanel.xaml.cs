using System;
using System.Windows;
using System.Windows.Controls;
using BelveNex.Utilities.v10;
using BelveNex.Constructs.v10;
using BelveNex.Resources.AMTA.Managers;

namespace BelveNex.AMTA.Managers.Dialog
{
    /// <summary>
    /// Interaction logic for FolderConflictPanel.xaml
    /// </summary>
    public partial class FolderConflictPanel : ManagerPresentationBase
    {
        #region Public Props
        /// <summary>
        /// Gets a value indicating whether [apply to remaining].
        /// </summary>
        /// <value><c>true</c> if [apply to remaining]; otherwise, <c>false</c>.</value>
        public bool ApplyToRemaining { get { return chkApplyToAll.IsChecked.Value; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderConflictPanel" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="sourceComputerIdentifier">The source computer identifier.</param>
        /// <param name="destinationComputerIdentifier">The destination computer identifier.</param>
        public FolderConflictPanel(string name, string sourceComputerIdentifier, string destinationComputerIdentifier)
        {
            InitializeComponent();

            txtWarning.Text = string.Format(R.FolderConflictPanelWarning, name);
            txtDestName.Text = name;
            txtSourceName.Text = name;
            txtDestComputer.Text = destinationComputerIdentifier;
            txtSourceComputer.Text = sourceComputerIdentifier;
        }
        #endregion

        #region Control Event Handlers
        /// <summary>
        /// Handles the Click event of the btnYes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ParentWindow.DialogResult = true;
                ParentWindow.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the btnNo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ParentWindow.DialogResult = false;
                ParentWindow.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }
        #endregion
    }
}
