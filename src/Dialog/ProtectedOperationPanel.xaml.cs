using System.Windows;
using System.Windows.Controls;
using BelveNex.Utilities.v10;
using BelveNex.Constructs.v10;
using BelveNex.Resources.AMTA.Managers;

namespace BelveNex.AMTA.Managers.Dialog
{
    /// <summary>
    /// Interaction logic for ProtectedOperationPanel.xaml
    /// </summary>
    public partial class ProtectedOperationPanel : ManagerPresentationBase
    {
        #region Public Props
        /// <summary>
        /// Gets the task password.
        /// </summary>
        /// <value>The task password.</value>
        public string TaskPassword { get { return maskPassword.Password; } }

        /// <summary>
        /// Gets a value indicating whether [use same password].
        /// </summary>
        /// <value><c>true</c> if [use same password]; otherwise, <c>false</c>.</value>
        public bool UseSamePassword { get { return chkRememberPassword.IsChecked.Value; } }

        /// <summary>
        /// Gets a value indicating whether this instance is skip.
        /// </summary>
        /// <value><c>true</c> if this instance is skip; otherwise, <c>false</c>.</value>
        public bool IsSkip { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedOperationPanel" /> class.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        /// <param name="remainingTasks">The remaining tasks.</param>
        public ProtectedOperationPanel(string taskName, int remainingTasks)
        {
            InitializeComponent();

            IsSkip = false;

            txtMessage.Text = string.Format(R.DialogsProtectedOperationPanelMessage, taskName);

            //	Suppress and hide skip and remember options
            if (remainingTasks > 0)
                chkRememberPassword.Content = string.Format(R.DialogsProtectedOperationPanelSamePassword, remainingTasks);
            else
            {
                chkRememberPassword.IsChecked = true;
                chkRememberPassword.Visibility = Visibility.Collapsed;
                btnSkip.Visibility = Visibility.Collapsed;
            }

            maskPassword.Focus();
        }
        #endregion

        #region Control Event Handlers
        /// <summary>
        /// Handles the Click event of the btnSkip control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.DialogResult = true;
            IsSkip = true;

            ParentWindow.Close();
        }

        /// <summary>
        /// Handles the Click event of the btnOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.DialogResult = true;
            ParentWindow.Close();
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.DialogResult = false;

            ParentWindow.Close();
        }
        #endregion
    }
}
